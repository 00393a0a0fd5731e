// Replacement for Tao.OpenGl's extension loader (part of the Tao framework, which no package
// registry here serves). Only the two methods Fenlefen calls: the supported extensions are read
// from the current context, and entry points are resolved with glXGetProcAddress from Mesa's
// libGL.so.1.
using System;
using System.Runtime.InteropServices;

namespace Tao.OpenGl
{
	/// <summary>
	/// Checks and loads OpenGL extensions of the context current on the calling thread.
	/// </summary>
	public static class GlExtensionLoader
	{
		private const int GL_EXTENSIONS = 0x1F03;

		/// <summary>
		/// Tells whether the current context lists the extension in its GL_EXTENSIONS string.
		/// False when no context is current.
		/// </summary>
		/// <param name="extensionName">Extension name, e.g. GL_NV_depth_clamp.</param>
		public static bool IsExtensionSupported(string extensionName)
		{
			IntPtr extensions = Gl.glGetString(GL_EXTENSIONS);
			if (extensions == IntPtr.Zero)
				return false;
			return Array.IndexOf(Marshal.PtrToStringAnsi(extensions).Split(' '), extensionName) >= 0;
		}

		/// <summary>
		/// Loads the entry points of a supported extension. Of the extensions Fenlefen uses only
		/// GL_EXT_stencil_two_side has any (glActiveStencilFaceEXT); the others need none.
		/// </summary>
		/// <param name="extensionName">Extension name.</param>
		/// <returns>True if the extension is supported and its entry points were found.</returns>
		public static bool LoadExtension(string extensionName)
		{
			if (!IsExtensionSupported(extensionName))
				return false;
			if (extensionName == "GL_EXT_stencil_two_side")
				return Gl.LoadActiveStencilFaceEXT();
			return true;
		}

		/// <summary>
		/// Address of a GL entry point, or zero if the driver does not know it.
		/// </summary>
		internal static IntPtr GetProcAddress(string name)
		{
			try
			{
				return glXGetProcAddress(name);
			}
			catch (EntryPointNotFoundException)
			{
				return glXGetProcAddressARB(name);
			}
		}

		[DllImport("libGL.so.1")]
		private static extern IntPtr glXGetProcAddress(string procName);

		[DllImport("libGL.so.1")]
		private static extern IntPtr glXGetProcAddressARB(string procName);
	}
}
