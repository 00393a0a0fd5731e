using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using Fenlefen.OpenGL;
using NUnit.Framework;
using static Fenlefen.Applications.Tests.FormDriver;

namespace Fenlefen.Applications.Studio.Tests
{
	/// <summary>
	/// Runs the Studio's jobs on Files/Example.scene.xml (a textured box, a tetrahedron and a floor,
	/// one light, 21 frames) as a user does: menu items, keys and mouse on the view; reads the
	/// status text, the saved files and the drawn pixels. File dialogs block, so where one would
	/// open, the test does what the dialog leads to with the file name.
	/// </summary>
	[TestFixture]
	public class SceneJobsTests
	{
		string directory, temp;
		ViewerForm form;
		OpenGLCameraControl view;

		[SetUp]
		public void Start()
		{
			directory = Environment.CurrentDirectory;
			// Scene files name their meshes and textures relative to the current directory.
			Environment.CurrentDirectory = Path.Combine(directory, "Files");
			temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(temp);
			form = new ViewerForm();
			form.Show();
			view = (OpenGLCameraControl)Field(form, "openGLControl");
		}

		[TearDown]
		public void Stop()
		{
			if (!form.IsDisposed)
				form.Close();
			form.Dispose();
			Environment.CurrentDirectory = directory;
			Directory.Delete(temp, true);
		}

		[Test]
		public void OpenSceneShowsItReadsOrWritesItsTraitsAndEscapeCancels()
		{
			string traits = "Example.scene.traits.xml";
			File.Delete(traits);
			Open("Example.scene.xml");
			Assert.AreEqual("Loaded 2 meshes, 1 lights, 1 textures, 3 scene elements, 2 second animation", Status);
			Bitmap drawn = view.CopyColorBuffer();
			Assert.AreNotEqual(drawn.GetPixel(0, 0), drawn.GetPixel(320, 240));
			Assert.AreEqual(3, File.ReadAllText(traits).Split(new[] { "<int>0</int>" }, StringSplitOptions.None).Length - 1);

			File.WriteAllText(traits, File.ReadAllText(traits).Replace("<int>0</int>", "<int>4</int>"));
			Open("Example.scene.xml");
			Assert.AreEqual(new[] { 4, 4, 4 }, ((SceneTraits)Field(form, "sceneTraits")).Groups);
			File.Delete(traits);

			string many = Path.Combine(temp, "Many.scene.xml");
			File.WriteAllText(many, "<Scene>" + string.Concat(Enumerable.Repeat(
				"<Mesh>" + Path.GetFullPath("Box.obj") + "</Mesh>", 300)) + "</Scene>");
			Open(many, false);
			Key((char)Keys.Escape);
			Assert.AreEqual("Scene loading canceled", Status);
			Pump(() => false, 1);
			Assert.AreEqual("Scene loading canceled", Status);

			// A file that is no scene: the failure is shown and the scene shown before stays.
			string broken = Path.Combine(temp, "Broken.scene.xml");
			File.WriteAllText(broken, "<Scene>");
			Open(broken, false);
			Assert.AreEqual(1, StylesTests.MessagesClosed(() => Pump(() => Status == "Scene loading failed", 10)));
			Assert.AreEqual(3, ((Scene)Field(form, "scene")).Elements.Count);
		}

		[Test]
		public void SaveScreenshotWritesWhatTheViewShowsInEachFormat()
		{
			Open("Example.scene.xml");
			// A click draws reference images into the buffer the screenshot reads.
			Mouse("MouseClick", MouseButtons.Left, 300, 300);
			foreach (ImageFormat format in new[] { ImageFormat.Bmp, ImageFormat.Jpeg, ImageFormat.Png, ImageFormat.Tiff })
			{
				string file = Path.Combine(temp, "shot." + format);
				// What File > Save Screenshot does with the dialog's file name and type.
				typeof(ViewerForm).GetMethod("SaveScreenshot", Private).Invoke(form, new object[] { file, format });
				using (Bitmap saved = new Bitmap(file))
				{
					Assert.AreEqual(format.Guid, saved.RawFormat.Guid);
					Assert.Less(Difference(saved, Shown(view, 0.3)), 3, format.ToString());
				}
			}
		}

		[Test]
		public void PlaybackPlaysPausesStopsAndFollowsSliderAndFrameBox()
		{
			Open("Example.scene.xml");
			TrackBar slider = (TrackBar)Field(form, "frameTrackBar");
			NumericUpDown box = (NumericUpDown)Field(form, "frameNumericUpDown");
			Bitmap first = view.CopyColorBuffer();
			Key('p');
			Assert.AreEqual("Playing animation", Status);
			Pump(() => Status.StartsWith("Rendered"), 10);
			StringAssert.IsMatch(@"^Rendered 21 frames in [\d.]+ seconds \([\d.]+ frames per second\)$", Status);
			Assert.AreEqual(20, slider.Value);
			Assert.AreEqual(20, box.Value);
			Assert.Greater(Difference(first, view.CopyColorBuffer()), 0.5);

			Key('o');
			Assert.AreEqual(0, box.Value);
			Assert.AreEqual(0, Difference(first, view.CopyColorBuffer()));

			Key('p');
			Pump(() => slider.Value >= 3, 5);
			Key('p');
			Pump(() => Status.StartsWith("Rendered"), 5);
			int paused = slider.Value;
			Pump(() => false, 0.5);
			Assert.That(paused, Is.InRange(3, 19));
			Assert.AreEqual(paused, box.Value);

			slider.Value = 10;
			typeof(TrackBar).GetMethod("OnScroll", Private).Invoke(slider, new object[] { EventArgs.Empty });
			Assert.AreEqual(10, box.Value);
			// Typed in the box, then Enter.
			TextBox typed = box.Controls.OfType<TextBox>().Single();
			typed.Text = "5";
			Raise(typed, "KeyPress", new KeyPressEventArgs('\r'));
			Assert.AreEqual(5, slider.Value);
		}

		[Test]
		public void RecordWritesEachFrameAsANumberedImage()
		{
			Open("Example.scene.xml");
			// What the Record button does with the dialog's file name and type.
			Set("recordFileName", Path.Combine(temp, "frame"));
			Set("recordFileExtension", ".png");
			Set("recordFormat", ImageFormat.Png);
			Set("recordFrames", true);
			typeof(ViewerForm).GetMethod("Animate", Private).Invoke(form, null);
			Pump(() => Status.StartsWith("Rendered"), 10);
			CollectionAssert.AreEqual(Enumerable.Range(0, 21).Select(i => "frame" + i.ToString("d5") + ".png"),
				Directory.GetFiles(temp).Select(Path.GetFileName).OrderBy(f => f));
			using (Bitmap first = new Bitmap(Path.Combine(temp, "frame00000.png")))
			using (Bitmap last = new Bitmap(Path.Combine(temp, "frame00020.png")))
			{
				Assert.AreEqual(0, Difference(last, view.CopyColorBuffer()));
				Assert.Greater(Difference(first, last), 0.5);
			}

			// Into a folder that does not exist, the failed save stops playback and is shown.
			Set("recordFileName", Path.Combine(temp, "NoSuchFolder", "frame"));
			Set("recordFrames", true);
			Assert.AreEqual(1, StylesTests.MessagesClosed(() =>
			{
				typeof(ViewerForm).GetMethod("Animate", Private).Invoke(form, null);
				Pump(() => !(bool)Field(form, "animationPlaying"), 10);
			}));
		}

		[Test]
		public void LightsAndTexturesKeysSwitchThemOff()
		{
			Open("Example.scene.xml");
			// Unlit, only the checker texture's greys are left (153 at most).
			Key('l');
			Assert.IsFalse(((ToolStripMenuItem)Field(form, "lightsToolStripMenuItem")).Checked);
			List<Color> shown = Objects(view.CopyColorBuffer());
			Assert.That(shown.All(c => c.R == c.G && c.G == c.B && c.R <= 153));
			// Without texture either, everything is plain white.
			Key('t');
			Assert.IsFalse(((ToolStripMenuItem)Field(form, "textureToolStripMenuItem")).Checked);
			Assert.That(Objects(view.CopyColorBuffer()).All(c => c.ToArgb() == Color.White.ToArgb()));
		}

		/// <summary>
		/// The Cg runtime is a plain stand-in, so both renderers draw through their own passes with
		/// the fixed pipeline's shading: the scene must still show, also without any texture, and
		/// Shadows must refuse an open mesh with its message.
		/// </summary>
		[Test]
		public void ShadowsAndToonRenderersDrawAndShadowsNeedClosedMeshes()
		{
			Open("Example.scene.xml");
			Click(form, "shadowsToolStripMenuItem");
			Assert.IsTrue(((ToolStripMenuItem)Field(form, "shadowsToolStripMenuItem")).Checked);
			Assert.IsNotEmpty(Objects(view.CopyColorBuffer()));

			// No texture, a box and an open triangle.
			string triangle = Path.Combine(temp, "Triangle.obj"), scene = Path.Combine(temp, "Plain.scene.xml");
			File.WriteAllText(triangle, "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
			File.WriteAllText(scene, "<Scene><Camera><Transform><Translate><Z>6</Z></Translate></Transform></Camera>" +
				"<Light><Color><Red>1</Red><Green>1</Green><Blue>1</Blue></Color><Transform><Translate>" +
				"<X>3</X><Y>5</Y><Z>2</Z></Translate></Transform></Light><Mesh>" +
				Path.GetFullPath("Box.obj") + "</Mesh><Mesh>" + triangle + "</Mesh><Element/><Element>" +
				"<MeshIndex>1</MeshIndex><Transform><Translate><X>2</X></Translate></Transform></Element></Scene>");
			Open(scene);
			Click(form, "toonRendererToolStripMenuItem");
			Assert.IsNotEmpty(Objects(view.CopyColorBuffer()));

			Click(form, "shadowsToolStripMenuItem");
			Assert.AreEqual("Mesh must be closed for shadow rendering.", Status);
			Assert.IsTrue(((ToolStripMenuItem)Field(form, "defaultToolStripMenuItem")).Checked);
			Assert.IsNotEmpty(Objects(view.CopyColorBuffer()));

			// Contours of meshes taken by their edges, where the triangle's edges border one face
			// only: black lines over the edges, on the black background.
			string traits = Path.ChangeExtension(scene, "traits.xml");
			File.WriteAllText(traits, File.ReadAllText(traits).Replace("Smooth", "Edge"));
			Open(scene);
			int shown = Objects(Shown(view, 0.3)).Count;
			Click(form, "contoursToolStripMenuItem");
			Assert.Less(Objects(Shown(view, 0.3)).Count, shown - 50);
			// The renderer that failed must not throw from its finalizer.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		[Test]
		public void CameraMovesWithKeysAndMouseAndClicksReport()
		{
			Open("Example.scene.xml");
			Mouse("MouseClick", MouseButtons.Left, 300, 400);
			StringAssert.StartsWith("(300, 79): element 2, depth: ", Status);
			Mouse("MouseClick", MouseButtons.Left, 418, 244);
			StringAssert.StartsWith("(418, 235): element 1, depth: ", Status);
			Mouse("MouseClick", MouseButtons.Left, 10, 10);
			StringAssert.StartsWith("(10, 469): element -1, depth: 128, normal: ", Status);
			Mouse("MouseClick", MouseButtons.Right, 10, 10);
			Assert.AreEqual("Camera position: (0, 2.5, 7.5)", Status);

			float z = view.Camera.Position.Z;
			Key('w');
			Assert.AreEqual(z - 0.25f * (float)Math.Cos(Math.PI / 9), view.Camera.Position.Z, 1e-4);
			Key('f');
			Assert.AreEqual("Fast navigation enabled", Status);
			z = view.Camera.Position.Z;
			Key('w');
			Assert.AreEqual(z - 2.5f * (float)Math.Cos(Math.PI / 9), view.Camera.Position.Z, 1e-3);

			Bitmap before = view.CopyColorBuffer();
			float turn = view.Camera.Rotation.Y;
			Mouse("MouseDown", MouseButtons.Left, 300, 200);
			Mouse("MouseMove", MouseButtons.Left, 320, 200);
			Mouse("MouseUp", MouseButtons.Left, 320, 200);
			Assert.AreEqual((turn + 350) % 360, view.Camera.Rotation.Y, 1e-3);
			Assert.Greater(Difference(before, view.CopyColorBuffer()), 0.5);
		}

		[Test]
		public void ExitClosesTheWindow()
		{
			Open("Example.scene.xml");
			Click(form, "exitToolStripMenuItem");
			Assert.IsTrue(form.IsDisposed);
			// A renderer left undisposed would throw from its finalizer.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// What File > Open Scene does with the dialog's file name; waits for the scene unless told not to.
		/// </summary>
		void Open(string file, bool wait = true)
		{
			SceneLoader loader = new SceneLoader();
			Set("sceneLoader", loader);
			loader.SceneLoaded += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form,
				typeof(ViewerForm).GetMethod("sceneLoader_SceneLoaded", Private));
			((ToolStripItem)Field(form, "toolStripStatusLabel")).Text = "Loading scene...";
			loader.Load(file);
			if (wait)
				Pump(() => Status.StartsWith("Loaded"), 10);
		}

		string Status
		{
			get
			{
				// What the user reads: the label whole in the strip, not moved to its hidden overflow.
				ToolStripItem label = (ToolStripItem)Field(form, "toolStripStatusLabel");
				Assert.AreEqual(ToolStripItemPlacement.Main, label.Placement, label.Text);
				Assert.GreaterOrEqual(label.Width, label.GetPreferredSize(Size.Empty).Width, label.Text);
				return label.Text;
			}
		}

		void Set(string name, object value)
		{
			typeof(ViewerForm).GetField(name, Private).SetValue(form, value);
		}

		/// <summary>A key typed in the view, offered to the form first as the message loop does.</summary>
		void Key(char key)
		{
			Applications.Tests.FormDriver.Key(view, key);
		}

		void Mouse(string handler, MouseButtons button, int x, int y)
		{
			Raise(view, handler, new MouseEventArgs(button, 1, x, y, 0));
		}

		/// <summary>The pixels that differ from the background (the top left corner).</summary>
		static List<Color> Objects(Bitmap b)
		{
			Color background = b.GetPixel(0, 0);
			List<Color> found = new List<Color>();
			for (int y = 0; y < b.Height; y += 2)
				for (int x = 0; x < b.Width; x += 2)
					if (b.GetPixel(x, y) != background)
						found.Add(b.GetPixel(x, y));
			return found;
		}

		/// <summary>Mean absolute difference of the colour channels, over every other pixel.</summary>
		static double Difference(Bitmap a, Bitmap b)
		{
			double sum = 0;
			int n = 0;
			for (int y = 0; y < a.Height; y += 2)
				for (int x = 0; x < a.Width; x += 2, n++)
				{
					Color p = a.GetPixel(x, y), q = b.GetPixel(x, y);
					sum += (Math.Abs(p.R - q.R) + Math.Abs(p.G - q.G) + Math.Abs(p.B - q.B)) / 3.0;
				}
			return sum / n;
		}
	}
}
