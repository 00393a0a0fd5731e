/*
 * Drives the MeshViewer form the way a user would and checks what it reports and draws. Each test
 * gets a fresh shown form, and the view is its private OpenGL camera control, read by reflection.
 * Menu clicks that open a modal dialog or message box go through Answer, which polls for the modal
 * window on a timer and fills it in. Results are read from the status label, message box text,
 * saved files and the pixels on screen.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Fenlefen.OpenGL;
using NUnit.Framework;
using static Fenlefen.Applications.Tests.FormDriver;

namespace Fenlefen.Applications.MeshViewer.Tests
{
	/// <summary>
	/// The MeshViewer's jobs run as a user does (menu items, keys, drags, Mono's dialogs answered
	/// through their controls), read from the status bar, message, saved file and screen.
	/// </summary>
	[TestFixture]
	public class ViewerFormTests
	{
		const string Plane = "v -1 -1 0\nv 1 -1 0\nv 1 1 0\nv -1 1 0\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\nf 1/1 2/2 3/3\nf 1/1 3/3 4/4\n";
		/// <summary>Normals per face, so face vertex normals differ from vertex normals.</summary>
		const string Tetrahedron = "v 1 1 1\nv -1 -1 1\nv -1 1 -1\nv 1 -1 -1\nvn -1 1 1\nvn 1 -1 1\nvn 1 1 -1\nvn -1 -1 -1\n" +
			"f 1//1 3//1 2//1\nf 1//2 2//2 4//2\nf 1//3 4//3 3//3\nf 2//4 3//4 4//4\n";
		/// <summary>
		/// Relative to the current directory, so the test run must start where the Files folder is.
		/// </summary>
		readonly string cube = Path.GetFullPath("Files/Cube.obj");
		ViewerForm form;
		OpenGLCameraControl view;

		[SetUp]
		public void Open()
		{
			form = new ViewerForm();
			form.Show();
			view = (OpenGLCameraControl)Field(form, "openGLControl");
		}

		[TearDown]
		public void Close()
		{
			form.Dispose();
		}

		[Test]
		public void OpenMeshLoadsSmallFileAtOnce()
		{
			OpenMesh(cube);
			Assert.AreEqual("Loaded 18 edges, 12 faces, 8 vertices", Status);
			Assert.AreNotEqual(Color.Black.ToArgb(), Centre().ToArgb());
		}

		[Test]
		public void OpenMeshLoadsLargeFileInBackgroundAndEscapeCancels()
		{
			// A 150 by 150 vertex grid gives 22500 vertices. Each of the 149 by 149 = 22201 cells
			// gets two triangles, which makes 44402 faces. Edges are 22350 horizontal, 22350
			// vertical and 22201 diagonal, 66901 in all, matching the final status.
			StringBuilder obj = new StringBuilder();
			for (int i = 0; i < 150 * 150; i++)
				obj.AppendFormat("v {0} {1} 0\n", i % 150, i / 150);
			// Indices are 1-based, so i % 150 == 0 is the last column, which has no cell to its
			// right.
			for (int i = 1; i <= 150 * 149; i++)
				if (i % 150 != 0)
					obj.AppendFormat("f {0} {1} {2}\nf {0} {2} {3}\n", i, i + 1, i + 151, i + 150);
			string grid = Temp("Grid.obj", obj.ToString());
			// The test relies on the file being larger than 1 MiB for the load to run in the
			// background.
			Assert.Greater(new FileInfo(grid).Length, 1048576);
			ToolStripItem bar = (ToolStripItem)Field(form, "toolStripProgressBar1");

			OpenMesh(grid);
			Assert.AreEqual("Loading mesh... (press escape to cancel)", Status);
			Assert.IsTrue(bar.Visible);
			Key((char)Keys.Escape);
			// Waits the full time without a condition, so a late finish of the cancelled load
			// would overwrite the status.
			Pump(() => false, 2);
			Assert.AreEqual("Mesh loading canceled", Status);
			Assert.IsFalse(bar.Visible);

			OpenMesh(grid);
			Pump(() => !Status.StartsWith("Loading"), 120);
			Assert.AreEqual("Loaded 66901 edges, 44402 faces, 22500 vertices", Status);
		}

		[Test]
		public void OpenTextureReplacesTheChecker()
		{
			OpenMesh(Temp("Plane.obj", Plane));
			Key('t');
			Color checker = Centre();
			string png = Path.Combine(Path.GetTempPath(), "MeshViewerGreen.png");
			using (Bitmap green = new Bitmap(4, 4))
			{
				using (Graphics g = Graphics.FromImage(green))
					g.Clear(Color.Lime);
				green.Save(png, ImageFormat.Png);
			}
			// Opening a texture goes through Mono's file dialog. Type -1 leaves the dialog's file
			// type alone.
			Answer(() => Item("openTexture").PerformClick(), d => Choose(d, png, -1));
			Color c = Centre();
			// The checker, read before loading, must not already pass the green test; otherwise
			// the last assert would prove nothing.
			Assert.IsFalse(checker.G > 2 * checker.R && checker.G > 2 * checker.B, checker.ToString());
			Assert.IsTrue(c.G > 2 * c.R && c.G > 2 * c.B, c.ToString());
		}

		[Test]
		public void SaveScreenshotWritesWhatTheViewShows()
		{
			OpenMesh(cube);
			Key('b');
			int[] shown = Shown();
			ImageFormat[] formats = { ImageFormat.Bmp, ImageFormat.Jpeg, ImageFormat.Png, ImageFormat.Tiff };
			for (int i = 0; i < formats.Length; i++)
			{
				// The extension list and formats share an index. The index i is also the dialog's
				// file type entry, so the dialog's filter order must match this array.
				string file = Path.Combine(Path.GetTempPath(), "MeshViewerShot." + "bmp jpg png tif".Split()[i]);
				File.Delete(file);
				Answer(() => Item("saveScreenshot").PerformClick(), d => Choose(d, file, i));
				Assert.AreEqual("Screenshot saved", Status);
				using (Bitmap saved = new Bitmap(file))
				{
					Assert.AreEqual(formats[i].Guid, saved.RawFormat.Guid);
					Assert.AreEqual(view.Size, saved.Size);
					// JPEG is lossy.
					Assert.IsTrue(i == 1 || shown.SequenceEqual(Pixels(saved)), formats[i].ToString());
				}
			}
			// What the dialog leads to with a folder that does not exist: the failure is shown.
			object[] missing = { Path.Combine(Path.GetTempPath(), "NoSuchFolder", "Shot.png"), ImageFormat.Png };
			// Calls the private save method directly with a path and format, then captures the
			// failure message box the call opens.
			StringAssert.StartsWith("Unable to save screenshot:",
				Message(() => typeof(ViewerForm).GetMethod("SaveScreenshot", Private).Invoke(form, missing)));
		}

		[Test]
		public void ExitClosesTheWindow()
		{
			Item("exit").PerformClick();
			Assert.IsTrue(form.IsDisposed);
		}

		[Test]
		public void ViewItemsAndTheirKeysToggleWhatIsDrawn()
		{
			OpenMesh(Temp("Tetrahedron.obj", Tetrahedron));
			// Each item is paired by position with a character of "xgvfctrb012", its key.
			string[] items = { "axes", "edges", "vertexNormals", "faceVertexNormals", "curvature", "textureCoordinates",
				"boundingSphere", "boundingBox", "light0", "light1", "light2" };
			int[] first = Shown();
			for (int i = 0; i < items.Length; i++)
			{
				ToolStripMenuItem item = (ToolStripMenuItem)Item(items[i]);
				bool was = item.Checked;
				int[] before = Shown();
				Key("xgvfctrb012"[i]);
				Assert.AreEqual(!was, item.Checked, items[i]);
				Assert.IsFalse(before.SequenceEqual(Shown()), items[i]);
			}
			// Clicking every item once more turns each toggle back, so the picture must match the
			// first one.
			foreach (string name in items)
				Item(name).PerformClick();
			Assert.IsTrue(first.SequenceEqual(Shown()));
		}

		[Test]
		public void EdgesShowTheBoundaryRedAndTheRestGreen()
		{
			Func<Color, bool> red = c => c.R > 2 * c.G && c.R > 2 * c.B;
			OpenMesh(Temp("Plane.obj", Plane));
			Key('g');
			// The plane's four outer sides are boundary edges; the diagonal is shared by both
			// triangles.
			Assert.Greater(Shown().Select(Color.FromArgb).Count(red), 100);
			Assert.Greater(Shown().Select(Color.FromArgb).Count(c => c.G > c.R + 20 && c.G > c.B + 20), 100);
			OpenMesh(cube);
			Assert.AreEqual(0, Shown().Select(Color.FromArgb).Count(red));
		}

		[Test]
		public void KeyHReportsHolesAndLonelyVertices()
		{
			OpenMesh(cube);
			Assert.AreEqual("Mesh is closed.", Message(() => Key('h')));
			// The appended vertex is used by no face.
			OpenMesh(Temp("Lonely.obj", File.ReadAllText(cube) + "\nv 0 0 3\n"));
			Assert.AreEqual("Mesh has vertices with no neighbors.", Message(() => Key('h')));
			OpenMesh(Temp("Plane.obj", Plane));
			Assert.AreEqual("Mesh is not closed.", Message(() => Key('h')));
			OpenMesh(Temp("Lonely.obj", Plane + "v 0 0 3\n"));
			Assert.AreEqual("Mesh is not closed and has vertices with no neighbors.", Message(() => Key('h')));
		}

		[Test]
		public void CameraKeysAndDragsMoveTheView()
		{
			OpenMesh(cube);
			foreach (char c in "adqesw,/.")
			{
				int[] before = Shown();
				Key(c);
				Assert.IsFalse(before.SequenceEqual(Shown()), c.ToString());
			}
			foreach (MouseButtons b in new[] { MouseButtons.Left, MouseButtons.Right, MouseButtons.Middle })
			{
				int[] before = Shown();
				int at = 300;
				// The point moves 10 pixels per event: down at (310, 310), move to (320, 320), up
				// at (330, 330).
				foreach (string e in new[] { "MouseDown", "MouseMove", "MouseUp" })
					Raise(view, e, new MouseEventArgs(b, 1, at += 10, at, 0));
				Assert.IsFalse(before.SequenceEqual(Shown()), b.ToString());
			}
		}

		/// <summary>
		/// Menu items are private fields named with this suffix.
		/// </summary>
		ToolStripItem Item(string name)
		{
			return (ToolStripItem)Field(form, name + "ToolStripMenuItem");
		}

		string Status
		{
			get { return ((ToolStripItem)Field(form, "toolStripStatusLabel1")).Text; }
		}

		void Key(char c)
		{
			Applications.Tests.FormDriver.Key(view, c);
		}

		void OpenMesh(string file)
		{
			Answer(() => Item("openMesh").PerformClick(), d => Choose(d, file, -1));
		}

		/// <summary>The pixels the screen shows in the view.</summary>
		int[] Shown()
		{
			using (Bitmap b = Applications.Tests.FormDriver.Shown(view, 0.2))
				return Pixels(b);
		}

		Color Centre()
		{
			// Row-major index of the middle pixel: a 640 by 480 view gives 640 * 240 + 320 =
			// 153920.
			return Color.FromArgb(Shown()[view.Width * (view.Height / 2) + view.Width / 2]);
		}

		static string Temp(string name, string text)
		{
			// A fixed name under the temp folder, overwritten on each call.
			string file = Path.Combine(Path.GetTempPath(), "MeshViewer" + name);
			File.WriteAllText(file, text);
			return file;
		}

		/// <summary>Does the action and answers the modal window it opens.</summary>
		static void Answer(Action action, Action<Form> answer)
		{
			// The action blocks in the modal window's loop, which still runs this timer, so each
			// tick can look for the window.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				Form modal = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
				if (modal != null)
				{
					// Stopped before answering, so the answer runs once even if the window stays
					// open for a while.
					timer.Stop();
					answer(modal);
				}
			};
			timer.Start();
			action();
			timer.Dispose();
		}

		/// <summary>Picks the file type (unless -1), types the name, presses Open or Save.</summary>
		static void Choose(Form dialog, string file, int type)
		{
			// Mono's dialog shows the file type as a DropDownList combo box and the file name as
			// an editable DropDown combo box.
			ComboBox[] boxes = Controls(dialog).Where(c => c.GetType() == typeof(ComboBox)).Cast<ComboBox>().ToArray();
			if (type >= 0)
				boxes.First(b => b.DropDownStyle == ComboBoxStyle.DropDownList).SelectedIndex = type;
			boxes.First(b => b.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
			Controls(dialog).OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
		}

		static string Message(Action action)
		{
			string text = null;
			Answer(action, box =>
			{
				// The private field of Mono's message box that holds its text.
				text = (string)Field(box, "msgbox_text");
				Controls(box).OfType<Button>().First().PerformClick();
			});
			return text;
		}
	}
}
