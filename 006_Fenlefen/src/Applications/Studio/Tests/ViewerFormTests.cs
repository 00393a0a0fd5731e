using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Fenlefen.Applications.Studio.Styles;
using NUnit.Framework;

namespace Fenlefen.Applications.Studio.Tests
{
	/// <summary>
	/// Starts the Studio's main window and changes the style through its menu, as a user does.
	/// </summary>
	[TestFixture]
	public class ViewerFormTests
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		[Test]
		public void StyleChangeShowsItsControlInTheConfigurationWindowAndDraws()
		{
			ViewerForm form = new ViewerForm();
			try
			{
				form.Show();
				Control view = (Control)Field(form, "openGLControl");
				Form configForm = (Form)Field(form, "configForm");
				Assert.IsFalse(configForm.Visible);
				Assert.Less(Shown(view).GetPixel(320, 240).GetBrightness(), 0.1f);

				((ToolStripItem)Field(form, "depthToolStripMenuItem")).PerformClick();
				Assert.IsTrue(configForm.Visible);
				Assert.AreEqual(1, Controls(configForm).OfType<DepthConfigControl>().Count());
				// The empty scene lies at the far plane, which the depth style shows white.
				Assert.Greater(Shown(view).GetPixel(320, 240).GetBrightness(), 0.95f);

				// Also disposes the style, whose finalizer would otherwise throw.
				((ToolStripItem)Field(form, "noneToolStripMenuItem")).PerformClick();
				Assert.IsFalse(configForm.Visible);
			}
			finally
			{
				form.Close();
				form.Dispose();
			}
		}

		static object Field(ViewerForm form, string name)
		{
			return typeof(ViewerForm).GetField(name, Private).GetValue(form);
		}

		static IEnumerable<Control> Controls(Control c)
		{
			return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x)));
		}

		/// <summary>What the screen shows in the view, once pending events (and redraws) ran.</summary>
		static Bitmap Shown(Control view)
		{
			DateTime end = DateTime.Now.AddSeconds(0.5);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			Bitmap b = new Bitmap(view.Width, view.Height);
			using (Graphics g = Graphics.FromImage(b))
				g.CopyFromScreen(view.PointToScreen(Point.Empty), Point.Empty, view.Size);
			return b;
		}
	}
}
