// Stand-in for Tao.Platform.Windows (WGL, GDI, User and Kernel of Windows), which can't be had
// here: these are the Xlib and GLX calls through which the stand-in does the same work on the X
// window Mono's WinForms gives a control, on the X display connection WinForms itself uses.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Tao.Platform.Windows
{
	/// <summary>
	/// Xlib and GLX calls used by the stand-in.
	/// </summary>
	internal static class Glx
	{
		private const string GL = "libGL.so.1";
		private const string X11 = "libX11.so.6";

		internal const int None = 0;
		internal const int GLX_USE_GL = 1;
		internal const int GLX_RGBA = 4;
		internal const int GLX_DOUBLEBUFFER = 5;
		internal const int GLX_RED_SIZE = 8;
		internal const int GLX_GREEN_SIZE = 9;
		internal const int GLX_BLUE_SIZE = 10;
		internal const int GLX_ALPHA_SIZE = 11;
		internal const int GLX_DEPTH_SIZE = 12;
		internal const int GLX_STENCIL_SIZE = 13;
		internal const int GLX_ACCUM_RED_SIZE = 14;
		internal const int GLX_ACCUM_GREEN_SIZE = 15;
		internal const int GLX_ACCUM_BLUE_SIZE = 16;

		internal const int VisualIDMask = 0x1;
		internal const int VisualScreenMask = 0x2;
		internal const int VisualDepthMask = 0x4;

		private static IntPtr display = IntPtr.Zero;

		/// <summary>
		/// The X display of Mono's X11 WinForms driver (XplatUIX11.DisplayHandle), or zero when
		/// WinForms does not run on X11.
		/// </summary>
		internal static IntPtr Display
		{
			get
			{
				if (display == IntPtr.Zero)
				{
					Type driver = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
					FieldInfo field = driver == null ? null :
						driver.GetField("DisplayHandle", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
					if (field != null)
						display = (IntPtr) field.GetValue(null);
				}
				return display;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct XVisualInfo
		{
			public IntPtr visual;
			public IntPtr visualid;
			public int screen;
			public int depth;
			public int c_class;
			public IntPtr red_mask;
			public IntPtr green_mask;
			public IntPtr blue_mask;
			public int colormap_size;
			public int bits_per_rgb;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct XWindowAttributes
		{
			public int x;
			public int y;
			public int width;
			public int height;
			public int border_width;
			public int depth;
			public IntPtr visual;
			public IntPtr root;
			public int c_class;
			public int bit_gravity;
			public int win_gravity;
			public int backing_store;
			public IntPtr backing_planes;
			public IntPtr backing_pixel;
			public int save_under;
			public IntPtr colormap;
			public int map_installed;
			public int map_state;
			public IntPtr all_event_masks;
			public IntPtr your_event_mask;
			public IntPtr do_not_propagate_mask;
			public int override_redirect;
			public IntPtr screen;
		}

		/// <summary>
		/// Reads the visual infos XGetVisualInfo finds for the template, and frees Xlib's list.
		/// </summary>
		internal static XVisualInfo[] GetVisualInfos(int mask, XVisualInfo template)
		{
			int count;
			IntPtr list = XGetVisualInfo(Display, (IntPtr) mask, ref template, out count);
			if (list == IntPtr.Zero)
				return new XVisualInfo[0];
			XVisualInfo[] infos = new XVisualInfo[count];
			int size = Marshal.SizeOf(typeof(XVisualInfo));
			for (int i = 0; i < count; i++)
				infos[i] = (XVisualInfo) Marshal.PtrToStructure(new IntPtr(list.ToInt64() + i * size), typeof(XVisualInfo));
			XFree(list);
			return infos;
		}

		[DllImport(X11)]
		internal static extern int XFree(IntPtr data);

		[DllImport(X11)]
		internal static extern IntPtr XGetVisualInfo(IntPtr display, IntPtr vinfoMask, ref XVisualInfo template, out int count);

		[DllImport(X11)]
		internal static extern int XGetWindowAttributes(IntPtr display, IntPtr window, out XWindowAttributes attributes);

		[DllImport(GL)]
		internal static extern IntPtr glXChooseVisual(IntPtr display, int screen, int[] attributes);

		[DllImport(GL)]
		internal static extern IntPtr glXCreateContext(IntPtr display, ref XVisualInfo visual, IntPtr shareList, bool direct);

		[DllImport(GL)]
		internal static extern void glXDestroyContext(IntPtr display, IntPtr context);

		[DllImport(GL)]
		internal static extern int glXGetConfig(IntPtr display, ref XVisualInfo visual, int attribute, out int value);

		[DllImport(GL)]
		internal static extern bool glXMakeCurrent(IntPtr display, IntPtr drawable, IntPtr context);

		[DllImport(GL)]
		internal static extern void glXSwapBuffers(IntPtr display, IntPtr drawable);
	}
}
