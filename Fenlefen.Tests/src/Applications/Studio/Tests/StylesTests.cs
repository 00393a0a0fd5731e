using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Fenlefen.Applications.Studio.Styles;
using Fenlefen.Matlab;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using NUnit.Framework;
using static Fenlefen.Applications.Tests.FormDriver;

namespace Fenlefen.Applications.Studio.Tests
{
	/// <summary>
	/// Chooses the Studio's styles from its menu on Files/Example.scene.xml and works its
	/// configuration window as a user does, checking the drawn pixels, the status text, the
	/// segment labels and the written files. Where a file dialog would open, the test does what
	/// the dialog leads to with the file name; message boxes are closed as a user would.
	/// </summary>
	[TestFixture]
	public class StylesTests
	{
		string temp;
		ViewerForm form;
		Form configForm;

		[SetUp]
		public void Start()
		{
			temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(temp);
			form = new ViewerForm();
			form.Show();
			configForm = (Form)Field(form, "configForm");
			// What File > Open Scene does with the file name. The scene names its files relative
			// to the current directory, which is needed while the scene and its textures load.
			string directory = Environment.CurrentDirectory;
			Environment.CurrentDirectory = Path.Combine(directory, "Files");
			try
			{
				SceneLoader loader = new SceneLoader();
				typeof(ViewerForm).GetField("sceneLoader", Private).SetValue(form, loader);
				loader.SceneLoaded += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form,
					typeof(ViewerForm).GetMethod("sceneLoader_SceneLoaded", Private));
				loader.Load("Example.scene.xml");
				Pump(() => Status.StartsWith("Loaded"), 10);
			}
			finally
			{
				Environment.CurrentDirectory = directory;
			}
		}

		[TearDown]
		public void Stop()
		{
			// None disposes the style and the segmentation (and with it the MATLAB engine).
			Click(form, "noneToolStripMenuItem");
			form.Close();
			form.Dispose();
			Directory.Delete(temp, true);
		}

		[Test]
		public void EachStyleDrawsItsOwnImage()
		{
			Dictionary<string, int[]> drawn = new Dictionary<string, int[]>();
			drawn["None"] = Pixels(Shown());
			// Mat Export draws nothing of its own and Toon's contours are off at first: both have
			// their own tests.
			foreach (ToolStripMenuItem item in ((ToolStripMenuItem)Field(form, "styleToolStripMenuItem"))
				.DropDownItems.OfType<ToolStripMenuItem>().Where(i => i.Text != "Mat Export" && i.Text != "Toon"))
			{
				item.PerformClick();
				int[] pixels = Pixels(Shown());
				Assert.Greater(pixels.Count(p => p != pixels[0]), pixels.Length / 50, item.Text + " is blank");
				foreach (KeyValuePair<string, int[]> other in drawn.Where(d => d.Key != item.Text))
				{
					Assert.Greater(Differing(pixels, other.Value), 0.005, item.Text + " looks like " + other.Key);
				}
				drawn[item.Text] = pixels;
			}
			Assert.AreEqual(18, drawn.Count);
			// No style leaves OpenGL state behind that changes the plain rendering.
			Click(form, "noneToolStripMenuItem");
			Assert.Less(Differing(drawn["None"], Pixels(Shown())), 0.001);
		}

		[Test]
		public void ContourTexturesComeBackAfterTurningThemOff()
		{
			string checker = Path.GetFullPath(Path.Combine("Files", "Checker.png"));
			Click(form, "contoursToolStripMenuItem");
			Pump(() => false, 0.3);
			ContoursConfigControl contours = (ContoursConfigControl)StyleControl;
			contours.TextureFileName = checker;
			TextureComesBack(use => contours.UseTexture = use);

			Click(form, "segmentContoursToolStripMenuItem");
			Pump(() => false, 0.3);
			SegmentContoursConfigControl segmentContours = (SegmentContoursConfigControl)StyleControl;
			segmentContours.ExteriorTextureFileName = segmentContours.InteriorTextureFileName = checker;
			TextureComesBack(use => segmentContours.ExteriorUseTexture = segmentContours.InteriorUseTexture = use);
		}

		/// <summary>Turns the texture on, off and on again: the last image is the first.</summary>
		void TextureComesBack(Action<bool> useTexture)
		{
			useTexture(true);
			Redraw();
			int[] textured = Pixels(Shown());
			useTexture(false);
			Redraw();
			Assert.Greater(Differing(textured, Pixels(Shown())), 0.001);
			useTexture(true);
			Redraw();
			Assert.Less(Differing(textured, Pixels(Shown())), 0.0001);
		}

		[Test]
		public void MatExportWritesTheTenMatricesOnceWithTheSceneValues()
		{
			Click(form, "matExportToolStripMenuItem");
			Pump(() => false, 0.3);
			MatExportConfigControl control = (MatExportConfigControl)StyleControl;
			control.FileName = Path.Combine(temp, "scene.mat");
			control.Export = true;
			Assert.AreEqual(1, MessagesClosed(Redraw));
			Assert.IsFalse(control.Export);
			Assert.AreEqual(0, MessagesClosed(Redraw));

			Dictionary<string, double[]> m = new Dictionary<string, double[]>();
			using (MatFile file = new MatFile(control.FileName))
			{
				foreach (string name in file.VariableList())
					using (Matrix matrix = file.GetVariable(name))
					{
						Assert.AreEqual(480, matrix.Rows);
						Assert.AreEqual(640, matrix.Cols);
						m[name] = matrix.ToArray(false);
					}
			}
			CollectionAssert.AreEquivalent(new[] { "colorRed", "colorGreen", "colorBlue", "depth",
				"normalX", "normalY", "normalZ", "object", "group", "importance" }, m.Keys);
			Scene scene = (Scene)Field(form, "scene");
			SceneTraits traits = (SceneTraits)Field(form, "sceneTraits");
			CollectionAssert.AreEquivalent(Enumerable.Range(-1, scene.Elements.Count + 1), m["object"].Distinct());
			float far = (float)((Fenlefen.OpenGL.OpenGLCameraControl)Field(form, "openGLControl")).FarDistance;
			for (int i = 0; i < m["object"].Length; i++)
			{
				int e = (int)m["object"][i];
				Assert.AreEqual(e == -1 ? -1 : traits.Groups[e], m["group"][i]);
				Assert.AreEqual(e == -1 ? traits.BackgroundImportance : traits.Importances[e], m["importance"][i]);
				if (e == -1)
				{
					Assert.AreEqual(scene.BackgroundColor.Red, m["colorRed"][i], 0.003);
					Assert.AreEqual(scene.BackgroundColor.Green, m["colorGreen"][i], 0.003);
					Assert.AreEqual(scene.BackgroundColor.Blue, m["colorBlue"][i], 0.003);
					Assert.AreEqual(far, m["depth"][i], 0.01);
				}
				else
					Assert.Less(m["depth"][i], 15);
			}
			// The element covering the most pixels is the floor, and most of it is its top, whose
			// normal is the world's up direction, seen in camera coordinates.
			int[] floor = Enumerable.Range(0, m["object"].Length).Where(i => m["object"][i] >= 0)
				.GroupBy(i => m["object"][i]).OrderByDescending(g => g.Count()).First().ToArray();
			int top = floor.GroupBy(i => Math.Round(m["normalY"][i], 1)).OrderByDescending(g => g.Count()).First().First();
			Assert.AreEqual(0, m["normalX"][top], 0.02);
			Assert.AreEqual(scene.Camera.UpVector.Y, m["normalY"][top], 0.02);
			Assert.AreEqual(-scene.Camera.ViewVector.Y, m["normalZ"][top], 0.02);
		}

		[Test]
		public void SegmentationLabelsEveryPixelWithAutomaticOrFixedThresholdAndCoherency()
		{
			Click(form, "highlightSegmentsToolStripMenuItem");
			Pump(() => false, 0.3);
			SegmentationConfigControl control = SegmentationControl;
			int automatic = Segmented();
			// The automatic search writes back the threshold it used; a fixed one stays.
			Assert.Less(control.CondensingThreshold, 1);
			control.UseCondensingThreshold = true;
			control.CondensingThreshold = 0.9f;
			Redraw();
			Assert.Greater(Segmented(), automatic);
			Assert.AreEqual(0.9f, control.CondensingThreshold);
			control.UseCondensingThreshold = false;
			control.UseCoherency = true;
			Redraw();
			Redraw();
			Segmented();
		}

		[Test]
		public void MatlabSegmentationGroupsTheCondensedNodesThroughOctave()
		{
			Click(form, "highlightSegmentsToolStripMenuItem");
			Pump(() => false, 0.3);
			// Without MATLAB every condensed node is a segment; Segment.m joins the two
			// one-pixel nodes to their neighbours.
			int nodes = Segmented();
			SegmentationControl.UseMatlab = true;
			Assert.AreEqual(0, MessagesClosed(Redraw));
			Assert.Less(Segmented(), nodes);
		}

		[Test]
		public void StyleSettingChangesTheImageAndSavesAndLoads()
		{
			Click(form, "toonToolStripMenuItem");
			int[] plain = Pixels(Shown());
			ToonConfigControl control = (ToonConfigControl)StyleControl;
			control.UseContours = true;
			Redraw();
			int[] inked = Pixels(Shown());
			Assert.Greater(Differing(plain, inked), 0.002);
			Assert.Greater(inked.Count(p => (p & 0xFFFFFF) == 0), plain.Count(p => (p & 0xFFFFFF) == 0) + 500);

			string file = Path.Combine(temp, "toon.xml");
			Invoke("SaveSettings", control, file);
			control.UseContours = false;
			control.ExteriorContourWidth = 9;
			Invoke("LoadSettings", control, file);
			Assert.IsTrue(control.UseContours);
			Assert.AreNotEqual(9, control.ExteriorContourWidth);
			Assert.Less(Differing(inked, Pixels(Shown())), 0.001);
		}

		[Test]
		public void KeyframesDriveTheSegmentationParametersDuringPlayback()
		{
			Click(form, "highlightSegmentsToolStripMenuItem");
			Pump(() => false, 0.3);
			SegmentationConfigControl control = SegmentationControl;
			configForm.GetType().GetMethod("LoadKeyframes", Private)
				.Invoke(configForm, new object[] { Path.Combine("Files", "Example.segmentation.xml") });
			Assert.AreEqual(10, control.ColorWeight, 1e-4);
			Assert.AreEqual(1, control.SegmentCountWeight, 1e-4);

			// The frame box and the slider draw a frame as the playback timer does.
			NumericUpDown frame = (NumericUpDown)Field(form, "frameNumericUpDown");
			frame.Value = 10;
			Assert.That(control.ColorWeight, Is.GreaterThan(10).And.LessThan(40));
			Segmented();
			frame.Value = 20;
			Assert.AreEqual(40, control.ColorWeight, 1e-4);
			Assert.AreEqual(3, control.SegmentCountWeight, 1e-4);
			Segmented();
		}

		/// <summary>
		/// Checks the status text and the segment labels of the image; returns the number of
		/// segments.
		/// </summary>
		int Segmented()
		{
			Match match = Regex.Match(Status, @"^(\d+) condensed nodes, (\d+) segments$");
			Assert.IsTrue(match.Success, Status);
			int segments = int.Parse(match.Groups[2].Value);
			object images = Field(form, "referenceImages");
			Assert.AreEqual(segments, Field(images, "segmentCount"));
			int[,] labels = (int[,])Field(images, "segmentation");
			// Every pixel has a segment, and every segment has a pixel.
			CollectionAssert.AreEquivalent(Enumerable.Range(0, segments), labels.Cast<int>().Distinct());
			// Without MATLAB each condensed node is a segment.
			if (!SegmentationControl.UseMatlab)
				Assert.AreEqual(int.Parse(match.Groups[1].Value), segments);
			return segments;
		}

		string Status
		{
			get { return ((ToolStripItem)Field(form, "toolStripStatusLabel")).Text; }
		}

		Control StyleControl
		{
			get { return (Control)configForm.GetType().GetProperty("StyleControl").GetValue(configForm, null); }
		}

		SegmentationConfigControl SegmentationControl
		{
			get { return (SegmentationConfigControl)configForm.GetType().GetProperty("SegmentationControl").GetValue(configForm, null); }
		}

		/// <summary>The configuration window's Redraw button.</summary>
		void Redraw()
		{
			((Button)Field(configForm, "redrawButton")).PerformClick();
		}

		/// <summary>What a Save or Load button of the configuration window does with a file name.</summary>
		void Invoke(string method, Control control, string file)
		{
			configForm.GetType().GetMethod(method, Private, null, new[] { typeof(Control), typeof(string) }, null)
				.Invoke(configForm, new object[] { control, file });
		}

		/// <summary>Runs an action, closing the message boxes it shows; returns how many.</summary>
		internal static int MessagesClosed(Action action)
		{
			int closed = 0;
			using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
			{
				timer.Interval = 200;
				timer.Tick += delegate
				{
					foreach (Form box in Application.OpenForms.OfType<Form>().Where(f => f.Modal).ToList())
					{
						box.Close();
						closed++;
					}
				};
				timer.Start();
				action();
			}
			return closed;
		}

		/// <summary>What the screen shows in the view, once pending redraws ran.</summary>
		Bitmap Shown()
		{
			return Applications.Tests.FormDriver.Shown((Control)Field(form, "openGLControl"), 0.3);
		}

		/// <summary>The share of pixels whose colours differ by more than a little.</summary>
		static double Differing(int[] a, int[] b)
		{
			int n = 0;
			for (int i = 0; i < a.Length; i++)
				for (int shift = 0; shift < 24; shift += 8)
					if (Math.Abs(((a[i] >> shift) & 255) - ((b[i] >> shift) & 255)) > 8)
					{
						n++;
						break;
					}
			return (double)n / a.Length;
		}
	}
}
