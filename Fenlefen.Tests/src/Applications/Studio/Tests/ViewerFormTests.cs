using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Fenlefen.Applications.Studio.Styles;
using NUnit.Framework;
using static Fenlefen.Applications.Tests.FormDriver;

namespace Fenlefen.Applications.Studio.Tests
{
	/// <summary>
	/// Starts the Studio's main window and changes the style through its menu, as a user does.
	/// </summary>
	[TestFixture]
	public class ViewerFormTests
	{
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
				Assert.Less(Shown(view, 0.5).GetPixel(320, 240).GetBrightness(), 0.1f);

				Click(form, "depthToolStripMenuItem");
				Assert.IsTrue(configForm.Visible);
				Assert.AreEqual(1, Controls(configForm).OfType<DepthConfigControl>().Count());
				// The empty scene lies at the far plane, which the depth style shows white.
				Assert.Greater(Shown(view, 0.5).GetPixel(320, 240).GetBrightness(), 0.95f);

				// Also disposes the style, whose finalizer would otherwise throw.
				Click(form, "noneToolStripMenuItem");
				Assert.IsFalse(configForm.Visible);
			}
			finally
			{
				form.Close();
				form.Dispose();
			}
		}
	}
}
