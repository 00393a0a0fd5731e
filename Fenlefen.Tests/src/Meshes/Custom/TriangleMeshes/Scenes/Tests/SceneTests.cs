/*
 * Tests scene loading, saving and ray casting on one small scene that WriteScene writes to a temp
 * file. The loader reports completion through its SceneLoaded event, so the test waits on a
 * ManualResetEvent before reading the scene or the error. The save test writes under a German
 * culture and reads the file back under the original one. The ray-casting test checks which
 * element a pixel's ray hits first, and at what depth.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using NUnit.Framework;
using Sharp3D.Math.Core;
using Sharp3D.Math.Geometry3D;

namespace Fenlefen.Meshes.Custom.TriangleMeshes.Scenes.Tests
{
	[TestFixture]
	public class SceneTests
	{
		/// <summary>
		/// Camera at (0,0,6) looking down -Z, one light, the cube at the origin and the
		/// tetrahedron at (3,0,0), which moves to (3,2,0) in two seconds.
		/// </summary>
		static string WriteScene()
		{
			string element = "<Element><MeshIndex>{0}</MeshIndex><Transform><Translate><X>{1}</X><Y>{2}</Y><Z>0</Z></Translate></Transform></Element>";
			// The keyframes reuse the element template with an empty mesh index, rename MeshIndex
			// to Index and then fill in 1. Each keyframe therefore names element 1, the
			// tetrahedron, with its translation at that time.
			string xml = "<Scene>" +
				"<Camera><Transform><Translate><X>0</X><Y>0</Y><Z>6</Z></Translate></Transform></Camera>" +
				"<Light><Color><Red>1</Red><Green>1</Green><Blue>1</Blue></Color>" +
				"<Transform><Translate><X>0</X><Y>4</Y><Z>5</Z></Translate></Transform></Light>" +
				"<Mesh>" + Path.GetFullPath("Files/Cube.obj") + "</Mesh>" +
				"<Mesh>" + Path.GetFullPath("Files/Tetrahedron.obj") + "</Mesh>" +
				string.Format(element, 0, 0, 0) + string.Format(element, 1, 3, 0) +
				"<Animation><FrameRate>24</FrameRate>" +
				"<KeyFrame><Time>0</Time>" + string.Format(element, "", 3, 0).Replace("MeshIndex", "Index").Replace("<Index></Index>", "<Index>1</Index>") + "</KeyFrame>" +
				"<KeyFrame><Time>2</Time>" + string.Format(element, "", 3, 2).Replace("MeshIndex", "Index").Replace("<Index></Index>", "<Index>1</Index>") + "</KeyFrame>" +
				"</Animation></Scene>";
			// Every call writes to the same fixed name, so each test overwrites the previous
			// test's file.
			string file = Path.Combine(Path.GetTempPath(), "FenlefenSceneTests.scene.xml");
			File.WriteAllText(file, xml);
			return file;
		}

		[Test()]
		public void SceneLoaderLoadsAnimatedScene()
		{
			SceneLoader loader = new SceneLoader();
			ManualResetEvent loaded = new ManualResetEvent(false);
			// The event can come after Load returns; the wait below gives up after 30 seconds.
			loader.SceneLoaded += delegate { loaded.Set(); };
			loader.Load(WriteScene());
			Assert.IsTrue(loaded.WaitOne(30000), "SceneLoaded not raised.");

			Scene scene = loader.Scene;
			Assert.AreEqual(2, scene.Meshes.Count, "Meshes.");
			Assert.AreEqual(4, scene.Meshes[1].Faces.Count, "Tetrahedron faces.");
			Assert.AreEqual(2, scene.Elements.Count, "Elements.");
			Assert.AreEqual(1, scene.Lights.Count, "Lights.");
			// MaxTime is the last keyframe's time, 2.
			Assert.AreEqual(2f, scene.MaxTime, "MaxTime.");

			// At time 2 the tetrahedron's Y is the second keyframe's 2. Element 0 has no keyframe
			// and stays at 0.
			scene.SetTime(2);
			Assert.AreEqual(2f, scene.Elements[1].Transform.Translation.Y, 1e-4f, "Element moved.");
			Assert.AreEqual(0f, scene.Elements[0].Transform.Translation.Y, "Static element.");

			// A file that is no scene is reported through the same event, with the cause.
			loaded.Reset();
			string broken = Path.Combine(Path.GetTempPath(), "FenlefenSceneTests.broken.scene.xml");
			// An unclosed root element fails XML parsing, so Scene must be null and Error an
			// XmlException.
			File.WriteAllText(broken, "<Scene>");
			loader.Load(broken);
			Assert.IsTrue(loaded.WaitOne(30000), "SceneLoaded not raised for a broken file.");
			Assert.IsNull(loader.Scene);
			Assert.IsInstanceOf<XmlException>(loader.Error);
		}

		[Test()]
		public void SavedSceneLoadsAgainWhateverTheCulture()
		{
			Scene scene = Scene.FromXmlFile(WriteScene());
			scene.Camera.Position = new Vector3F(0, 0.5f, 6);
			string file = Path.Combine(Path.GetTempPath(), "FenlefenSceneTests.saved.scene.xml");
			// The culture is kept so that the finally block restores it for the loading below and
			// for later tests.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// German writes 0.5 as 0,5.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				scene.Save(File.Create(file));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
			// This read runs under the original culture, so the 0.5 only comes back if Save wrote
			// it independent of culture.
			Scene again = Scene.FromXmlFile(file);
			Assert.AreEqual(0.5f, again.Camera.Position.Y);
			Assert.AreEqual(2, again.Elements.Count);
		}

		[Test()]
		public void RayCasterFindsElementAndDepth()
		{
			Scene scene = Scene.FromXmlFile(WriteScene());
			RayCaster caster = new RayCaster(scene, 101, 101, 60, 0.1f, 100);
			caster.UpdateAll();
			float distance;

			// The centre pixel looks straight at the cube's front face, z = 1.
			Element e = caster.FirstIntersection(caster.CameraToImagePlaneRay(50, 50), out distance);
			// Pixel (50, 50) is the middle of the 101 by 101 image.
			Assert.AreSame(scene.Elements[0], e, "Element under the centre pixel.");
			// The camera is at z = 6 and the face at z = 1, so the depth is 6 − 1 = 5.
			Assert.AreEqual(5f, distance, 1e-4f, "Depth of the cube.");

			// The pixel the tetrahedron's centre projects to shows the tetrahedron.
			Vector2F pixel = caster.ProjectToImagePlane(new Vector3F(3, 0, 0));
			e = caster.FirstIntersection(caster.CameraToImagePlaneRay(pixel.X, pixel.Y), out distance);
			Assert.AreSame(scene.Elements[1], e, "Element under the tetrahedron's pixel.");

			// Two separate triangles: the far one comes first, and the near one is so large that
			// the camera stands inside its bounding sphere and far from its corners.
			string mesh = Path.Combine(Path.GetTempPath(), "FenlefenSceneTests.obj");
			File.WriteAllText(mesh, "v -1 -1 -3\nv 1 -1 -3\nv 0 1 -3\nv -10 -10 -1\nv 10 -10 -1\nv 0 10 -1\nf 1 2 3\nf 4 5 6\n");
			string file = Path.Combine(Path.GetTempPath(), "FenlefenSceneTests.near.scene.xml");
			File.WriteAllText(file, "<Scene><Mesh>" + mesh + "</Mesh><Element/></Scene>");
			caster = new RayCaster(Scene.FromXmlFile(file), 101, 101, 60, 0.1f, 100);
			caster.UpdateAll();
			caster.FirstIntersection(caster.CameraToImagePlaneRay(50, 50), out distance);
			// The triangles lie at z = −3 and z = −1, and the expected depth 1 is the near one's.
			// A hit on the far triangle listed first would give 3.
			Assert.AreEqual(1f, distance, 1e-4f, "Depth of the near triangle.");
		}
	}
}
