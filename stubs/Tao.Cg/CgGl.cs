// Stand-in for Tao.Cg's CgGl (the OpenGL part of NVIDIA's Cg runtime), which can't be had here:
// only the members Fenlefen's Studio renderers call. Profiles are named, and loading, binding,
// enabling and setting are accepted and change nothing, so OpenGL's fixed pipeline does the
// shading.
using System;

namespace Tao.Cg
{
	/// <summary>
	/// Cg profiles, programs and parameters on OpenGL.
	/// </summary>
	public static class CgGl
	{
		/// <summary>Profile class of vertex programs.</summary>
		public const int CG_GL_VERTEX = 8;

		/// <summary>Profile class of fragment programs.</summary>
		public const int CG_GL_FRAGMENT = 9;

		/// <summary>State matrix transform: the matrix as it is.</summary>
		public const int CG_GL_MATRIX_IDENTITY = 0;

		/// <summary>State matrix transform: inverse transpose.</summary>
		public const int CG_GL_MATRIX_INVERSE_TRANSPOSE = 3;

		/// <summary>State matrix: modelview.</summary>
		public const int CG_GL_MODELVIEW_MATRIX = 4;

		/// <summary>State matrix: projection.</summary>
		public const int CG_GL_PROJECTION_MATRIX = 5;

		/// <summary>State matrix: modelview times projection.</summary>
		public const int CG_GL_MODELVIEW_PROJECTION_MATRIX = 7;

		private const int CG_PROFILE_UNKNOWN = 6145;
		private const int CG_PROFILE_ARBVP1 = 6150;
		private const int CG_PROFILE_ARBFP1 = 7000;

		/// <summary>
		/// The profile for a profile class: ARB vertex or fragment programs.
		/// </summary>
		public static int cgGLGetLatestProfile(int profileClass)
		{
			if (profileClass == CG_GL_VERTEX)
				return CG_PROFILE_ARBVP1;
			if (profileClass == CG_GL_FRAGMENT)
				return CG_PROFILE_ARBFP1;
			return CG_PROFILE_UNKNOWN;
		}

		/// <summary>Accepted; changes nothing.</summary>
		public static void cgGLSetOptimalOptions(int profile)
		{
		}

		/// <summary>Accepted; changes nothing.</summary>
		public static void cgGLLoadProgram(IntPtr program)
		{
		}

		/// <summary>Accepted; changes nothing.</summary>
		public static void cgGLBindProgram(IntPtr program)
		{
		}

		/// <summary>Accepted; changes nothing.</summary>
		public static void cgGLEnableProfile(int profile)
		{
		}

		/// <summary>Accepted; changes nothing.</summary>
		public static void cgGLDisableProfile(int profile)
		{
		}

		/// <summary>Accepted; changes nothing.</summary>
		public static void cgGLSetStateMatrixParameter(IntPtr parameter, int matrix, int transform)
		{
		}

		/// <summary>Accepted; changes nothing.</summary>
		public static void cgGLSetParameter4fv(IntPtr parameter, float[] values)
		{
		}

		/// <summary>Accepted; changes nothing.</summary>
		public static void cgGLSetParameter4f(IntPtr parameter, float x, float y, float z, float w)
		{
		}

		/// <summary>Accepted; changes nothing.</summary>
		public static void cgGLSetTextureParameter(IntPtr parameter, int textureName)
		{
		}

		/// <summary>Accepted; changes nothing.</summary>
		public static void cgGLEnableTextureParameter(IntPtr parameter)
		{
		}

		/// <summary>Accepted; changes nothing.</summary>
		public static void cgGLDisableTextureParameter(IntPtr parameter)
		{
		}
	}
}
