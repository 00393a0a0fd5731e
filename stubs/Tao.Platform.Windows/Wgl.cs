// Stand-in for Tao.Platform.Windows' Wgl (Windows' WGL), which can't be had here: only the members
// Fenlefen's OpenGL controls call, done with GLX rendering contexts on the control's X window.
using System;

namespace Tao.Platform.Windows
{
	/// <summary>
	/// OpenGL rendering contexts.
	/// </summary>
	public static class Wgl
	{
		/// <summary>
		/// Creates a direct GLX context for the pixel format (visual) set on the window.
		/// </summary>
		/// <returns>The context, or zero if none could be made.</returns>
		public static IntPtr wglCreateContext(IntPtr deviceContext)
		{
			int format = Gdi.GetPixelFormat(deviceContext);
			if (format == 0 || Glx.Display == IntPtr.Zero)
				return IntPtr.Zero;
			Glx.XVisualInfo template = new Glx.XVisualInfo();
			template.visualid = (IntPtr) format;
			Glx.XVisualInfo[] infos = Glx.GetVisualInfos(Glx.VisualIDMask, template);
			if (infos.Length == 0)
				return IntPtr.Zero;
			return Glx.glXCreateContext(Glx.Display, ref infos[0], IntPtr.Zero, true);
		}

		/// <summary>
		/// Destroys a context (glXDestroyContext).
		/// </summary>
		public static bool wglDeleteContext(IntPtr renderingContext)
		{
			if (renderingContext == IntPtr.Zero || Glx.Display == IntPtr.Zero)
				return false;
			Glx.glXDestroyContext(Glx.Display, renderingContext);
			return true;
		}

		/// <summary>
		/// Makes the context current on the calling thread, drawing to the window
		/// (glXMakeCurrent); zero handles release the current context.
		/// </summary>
		public static bool wglMakeCurrent(IntPtr deviceContext, IntPtr renderingContext)
		{
			if (Glx.Display == IntPtr.Zero)
				return false;
			return Glx.glXMakeCurrent(Glx.Display, deviceContext, renderingContext);
		}
	}
}
