// Stand-in for Tao.Platform.Windows' Kernel (Windows' kernel32), which can't be had here: only
// the member Fenlefen's OpenGL controls call. Trimming the working set has no counterpart here.
using System;

namespace Tao.Platform.Windows
{
	/// <summary>
	/// Process functions.
	/// </summary>
	public static class Kernel
	{
		/// <summary>
		/// Does nothing and reports success.
		/// </summary>
		public static bool SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize)
		{
			return true;
		}
	}
}
