// Stand-in for Tao.Platform.Windows' Gdi (Windows GDI), which can't be had here: only the members
// Fenlefen's OpenGL controls call. A pixel format is a GLX visual of the control's X window,
// chosen from the descriptor, and SwapBuffers is glXSwapBuffers.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Tao.Platform.Windows
{
	/// <summary>
	/// Pixel formats and buffer swapping of a device context, which here is an X window.
	/// </summary>
	public static class Gdi
	{
		/// <summary>The buffer is double-buffered.</summary>
		public const int PFD_DOUBLEBUFFER = 0x1;

		/// <summary>The buffer can draw to a window.</summary>
		public const int PFD_DRAW_TO_WINDOW = 0x4;

		/// <summary>The buffer supports OpenGL drawing.</summary>
		public const int PFD_SUPPORT_OPENGL = 0x20;

		/// <summary>RGBA pixels.</summary>
		public const int PFD_TYPE_RGBA = 0;

		/// <summary>The main plane layer.</summary>
		public const int PFD_MAIN_PLANE = 0;

		private static readonly Dictionary<IntPtr, int> pixelFormats = new Dictionary<IntPtr, int>();

		/// <summary>
		/// Describes the pixel format of a drawing surface (40 bytes, as in Windows).
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct PIXELFORMATDESCRIPTOR
		{
			public short nSize;
			public short nVersion;
			public int dwFlags;
			public byte iPixelType;
			public byte cColorBits;
			public byte cRedBits;
			public byte cRedShift;
			public byte cGreenBits;
			public byte cGreenShift;
			public byte cBlueBits;
			public byte cBlueShift;
			public byte cAlphaBits;
			public byte cAlphaShift;
			public byte cAccumBits;
			public byte cAccumRedBits;
			public byte cAccumGreenBits;
			public byte cAccumBlueBits;
			public byte cAccumAlphaBits;
			public byte cDepthBits;
			public byte cStencilBits;
			public byte cAuxBuffers;
			public byte iLayerType;
			public byte bReserved;
			public int dwLayerMask;
			public int dwVisibleMask;
			public int dwDamageMask;
		}

		/// <summary>
		/// Picks a GLX visual of the window's depth with the descriptor's pixel type, buffering
		/// and at least its color, alpha, accumulation, depth and stencil bits.
		/// </summary>
		/// <param name="deviceContext">The X window, from <see cref="User.GetDC" />.</param>
		/// <param name="pixelFormat">The wanted format.</param>
		/// <returns>The visual ID, or 0 if no visual fits.</returns>
		public static int ChoosePixelFormat(IntPtr deviceContext, ref PIXELFORMATDESCRIPTOR pixelFormat)
		{
			IntPtr display = Glx.Display;
			Glx.XWindowAttributes window;
			if (display == IntPtr.Zero || Glx.XGetWindowAttributes(display, deviceContext, out window) == 0)
				return 0;
			int screen = XScreenNumberOfScreen(window.screen);

			bool rgba = pixelFormat.iPixelType == PFD_TYPE_RGBA;
			bool doubleBuffer = (pixelFormat.dwFlags & PFD_DOUBLEBUFFER) != 0;
			int channelBits = Math.Min(8, pixelFormat.cColorBits / 3);
			int accumBits = pixelFormat.cAccumBits / 4;
			int[] sizes = new int[]
			{
				Glx.GLX_RED_SIZE, channelBits,
				Glx.GLX_GREEN_SIZE, channelBits,
				Glx.GLX_BLUE_SIZE, channelBits,
				Glx.GLX_ALPHA_SIZE, pixelFormat.cAlphaBits,
				Glx.GLX_DEPTH_SIZE, pixelFormat.cDepthBits,
				Glx.GLX_STENCIL_SIZE, pixelFormat.cStencilBits,
				Glx.GLX_ACCUM_RED_SIZE, accumBits,
				Glx.GLX_ACCUM_GREEN_SIZE, accumBits,
				Glx.GLX_ACCUM_BLUE_SIZE, accumBits
			};

			List<int> attributes = new List<int>();
			if (rgba)
				attributes.Add(Glx.GLX_RGBA);
			if (doubleBuffer)
				attributes.Add(Glx.GLX_DOUBLEBUFFER);
			attributes.AddRange(sizes);
			attributes.Add(Glx.None);

			// Like Windows, a depth buffer of the asked size comes first: Mesa's glXChooseVisual
			// gives 32 bits for 24, which makes a glPolygonOffset unit 256 times smaller.
			IntPtr chosen = Glx.glXChooseVisual(display, screen, attributes.ToArray());
			if (chosen != IntPtr.Zero)
			{
				Glx.XVisualInfo info = (Glx.XVisualInfo) Marshal.PtrToStructure(chosen, typeof(Glx.XVisualInfo));
				Glx.XFree(chosen);
				if (info.depth == window.depth && DepthSize(display, info) == pixelFormat.cDepthBits)
					return (int) info.visualid;
			}

			// A visual of another depth than the window's cannot draw into it (BadMatch), so look
			// among the visuals of the window's depth for one that fits.
			Glx.XVisualInfo template = new Glx.XVisualInfo();
			template.screen = screen;
			template.depth = window.depth;
			Glx.XVisualInfo[] infos = Glx.GetVisualInfos(Glx.VisualScreenMask | Glx.VisualDepthMask, template);
			foreach (bool exact in new bool[] { true, false })
				foreach (Glx.XVisualInfo info in infos)
					if (Fits(display, info, rgba, doubleBuffer, sizes) && (!exact || DepthSize(display, info) == pixelFormat.cDepthBits))
						return (int) info.visualid;
			return 0;
		}

		/// <summary>
		/// Records the pixel format (GLX visual) for the window; contexts created for it use it.
		/// </summary>
		/// <returns>True if the format is nonzero.</returns>
		public static bool SetPixelFormat(IntPtr deviceContext, int format, ref PIXELFORMATDESCRIPTOR pixelFormat)
		{
			if (deviceContext == IntPtr.Zero || format == 0)
				return false;
			pixelFormats[deviceContext] = format;
			return true;
		}

		/// <summary>
		/// Shows the back buffer of the window's current context (glXSwapBuffers).
		/// </summary>
		public static bool SwapBuffers(IntPtr deviceContext)
		{
			if (Glx.Display == IntPtr.Zero || deviceContext == IntPtr.Zero)
				return false;
			Glx.glXSwapBuffers(Glx.Display, deviceContext);
			return true;
		}

		/// <summary>
		/// The pixel format recorded for the window, or 0.
		/// </summary>
		internal static int GetPixelFormat(IntPtr deviceContext)
		{
			int format;
			return pixelFormats.TryGetValue(deviceContext, out format) ? format : 0;
		}

		private static int DepthSize(IntPtr display, Glx.XVisualInfo info)
		{
			int value;
			Glx.glXGetConfig(display, ref info, Glx.GLX_DEPTH_SIZE, out value);
			return value;
		}

		private static bool Fits(IntPtr display, Glx.XVisualInfo info, bool rgba, bool doubleBuffer, int[] sizes)
		{
			int value;
			if (Glx.glXGetConfig(display, ref info, Glx.GLX_USE_GL, out value) != 0 || value == 0)
				return false;
			Glx.glXGetConfig(display, ref info, Glx.GLX_RGBA, out value);
			if ((value != 0) != rgba)
				return false;
			Glx.glXGetConfig(display, ref info, Glx.GLX_DOUBLEBUFFER, out value);
			if ((value != 0) != doubleBuffer)
				return false;
			for (int i = 0; i < sizes.Length; i += 2)
			{
				Glx.glXGetConfig(display, ref info, sizes[i], out value);
				if (value < sizes[i + 1])
					return false;
			}
			return true;
		}

		[DllImport("libX11.so.6")]
		private static extern int XScreenNumberOfScreen(IntPtr screen);
	}
}
