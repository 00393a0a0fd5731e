using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Fenlefen.Applications.Tests
{
	/// <summary>
	/// Drives the applications' windows in the GUI tests as a user does: their private fields, menu
	/// items, events, the message loop and what the screen shows.
	/// </summary>
	internal static class FormDriver
	{
		internal const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		internal static object Field(object o, string name)
		{
			return o.GetType().GetField(name, Private).GetValue(o);
		}

		/// <summary>Clicks the menu item kept in the form's field of that name.</summary>
		internal static void Click(Form form, string item)
		{
			((ToolStripItem)Field(form, item)).PerformClick();
		}

		/// <summary>Calls the control's On<paramref name="name"/> handler with the event's arguments.</summary>
		internal static void Raise(Control control, string name, EventArgs e)
		{
			typeof(Control).GetMethod("On" + name, Private).Invoke(control, new object[] { e });
		}

		/// <summary>Types the key in the view: through the form's key processing, as a menu's mnemonic may take it, then to the view.</summary>
		internal static void Key(Control view, char key)
		{
			Message message = Message.Create(view.Handle, 0x0102, (IntPtr)key, IntPtr.Zero); // WM_CHAR
			if (!view.PreProcessMessage(ref message))
				Raise(view, "KeyPress", new KeyPressEventArgs(key));
		}

		/// <summary>Runs the message loop until done or the time is up.</summary>
		internal static void Pump(Func<bool> done, double seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>What the screen shows in the view, once the message loop ran for the given time.</summary>
		internal static Bitmap Shown(Control view, double seconds)
		{
			Pump(() => false, seconds);
			Bitmap b = new Bitmap(view.Width, view.Height, PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(b))
				g.CopyFromScreen(view.PointToScreen(Point.Empty), Point.Empty, view.Size);
			return b;
		}

		internal static int[] Pixels(Bitmap b)
		{
			BitmapData data = b.LockBits(new Rectangle(Point.Empty, b.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			int[] pixels = new int[b.Width * b.Height];
			Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
			b.UnlockBits(data);
			return pixels;
		}

		/// <summary>The control's controls, theirs and so on.</summary>
		internal static IEnumerable<Control> Controls(Control c)
		{
			return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x)));
		}
	}
}
