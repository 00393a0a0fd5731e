// Stand-in for Tao.Platform.Windows' User (Windows' user32), which can't be had here: only the
// members Fenlefen's OpenGL controls call. The device context of a window is the X window itself.
using System;

namespace Tao.Platform.Windows
{
	/// <summary>
	/// Device contexts of windows.
	/// </summary>
	public static class User
	{
		/// <summary>
		/// The device context of the window: the X window itself, or zero when WinForms does not
		/// run on X11.
		/// </summary>
		public static IntPtr GetDC(IntPtr windowHandle)
		{
			return Glx.Display == IntPtr.Zero ? IntPtr.Zero : windowHandle;
		}

		/// <summary>
		/// Nothing to release for an X window; reports success (1).
		/// </summary>
		public static int ReleaseDC(IntPtr windowHandle, IntPtr deviceContext)
		{
			return 1;
		}
	}
}
