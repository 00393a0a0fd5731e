// Replacement for Tao.OpenGl's GLU binding (part of the Tao framework, which no package registry
// here serves). It binds only the members Fenlefen calls, with DllImport, to Mesa's libGLU.so.1.
using System;
using System.Runtime.InteropServices;

namespace Tao.OpenGl
{
	/// <summary>
	/// GLU functions and constants.
	/// </summary>
	public static class Glu
	{
		private const string Library = "libGLU.so.1";

		/// <summary>Quadric draw style: filled polygons.</summary>
		public const int GLU_FILL = 100012;

		/// <summary>Quadric draw style: silhouette lines.</summary>
		public const int GLU_SILHOUETTE = 100013;

		/// <summary>
		/// Opaque handle of a GLU quadric object.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct GLUquadric
		{
			private IntPtr handle;
		}

		/// <summary>gluBuild2DMipmaps from unmanaged memory; returns 0 on success or a GLU error code.</summary>
		[DllImport(Library)]
		public static extern int gluBuild2DMipmaps(int target, int internalFormat, int width, int height, int format, int type, IntPtr data);

		/// <summary>gluDeleteQuadric.</summary>
		[DllImport(Library)]
		public static extern void gluDeleteQuadric(GLUquadric quadric);

		/// <summary>gluLookAt.</summary>
		[DllImport(Library)]
		public static extern void gluLookAt(double eyeX, double eyeY, double eyeZ, double centerX, double centerY, double centerZ, double upX, double upY, double upZ);

		/// <summary>gluNewQuadric.</summary>
		[DllImport(Library)]
		public static extern GLUquadric gluNewQuadric();

		/// <summary>gluPerspective.</summary>
		[DllImport(Library)]
		public static extern void gluPerspective(double fovY, double aspect, double zNear, double zFar);

		/// <summary>gluQuadricDrawStyle.</summary>
		[DllImport(Library)]
		public static extern void gluQuadricDrawStyle(GLUquadric quadric, int drawStyle);

		/// <summary>gluSphere.</summary>
		[DllImport(Library)]
		public static extern void gluSphere(GLUquadric quadric, double radius, int slices, int stacks);
	}
}
