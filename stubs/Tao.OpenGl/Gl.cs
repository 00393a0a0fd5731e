// Replacement for Tao.OpenGl (the Tao framework's OpenGL binding), which no package registry here
// serves. It binds only the members Fenlefen calls, with DllImport, to Mesa's libGL.so.1; every
// call is a real OpenGL call on the context current on the calling thread.
using System;
using System.Runtime.InteropServices;

namespace Tao.OpenGl
{
	/// <summary>
	/// OpenGL functions and constants. Enums, bitmasks and names are passed as int; arrays passed
	/// as pixel data are pinned for the duration of the call.
	/// </summary>
	public static class Gl
	{
		/// <summary>
		/// The library is named directly as libGL.so.1, so these calls resolve only where that file
		/// can be loaded; Tao.OpenGl names opengl32.dll here instead.
		/// </summary>
		private const string Library = "libGL.so.1";

		#region Constants

		// Standard values from the OpenGL headers (1.1 core, 1.2 BGR/BGRA/RESCALE_NORMAL,
		// EXT_stencil_wrap, EXT_stencil_two_side, NV_depth_clamp).
		public const int GL_ALPHA = 0x1906;
		public const int GL_ALWAYS = 0x0207;
		public const int GL_AMBIENT = 0x1200;
		public const int GL_AMBIENT_AND_DIFFUSE = 0x1602;
		public const int GL_BACK = 0x0405;
		public const int GL_BGR = 0x80E0;
		public const int GL_BGRA = 0x80E1;
		public const int GL_BLEND = 0x0BE2;
		public const int GL_CLAMP = 0x2900;
		public const int GL_COLOR_BUFFER_BIT = 0x4000;
		public const int GL_COMPILE = 0x1300;
		public const int GL_CULL_FACE = 0x0B44;
		public const int GL_CURRENT_BIT = 0x0001;
		public const int GL_DECR_WRAP_EXT = 0x8508;
		public const int GL_DEPTH_BUFFER_BIT = 0x0100;
		public const int GL_DEPTH_CLAMP_NV = 0x864F;
		public const int GL_DEPTH_COMPONENT = 0x1902;
		public const int GL_DEPTH_TEST = 0x0B71;
		public const int GL_DIFFUSE = 0x1201;
		public const int GL_ENABLE_BIT = 0x2000;
		public const int GL_EQUAL = 0x0202;
		public const int GL_FALSE = 0;
		public const int GL_FLOAT = 0x1406;
		public const int GL_FRONT = 0x0404;
		public const int GL_FRONT_AND_BACK = 0x0408;
		public const int GL_INCR_WRAP_EXT = 0x8507;
		public const int GL_INVALID_ENUM = 0x0500;
		public const int GL_INVALID_OPERATION = 0x0502;
		public const int GL_INVALID_VALUE = 0x0501;
		public const int GL_KEEP = 0x1E00;
		public const int GL_LESS = 0x0201;
		public const int GL_LIGHT0 = 0x4000;
		public const int GL_LIGHT1 = 0x4001;
		public const int GL_LIGHT2 = 0x4002;
		public const int GL_LIGHTING = 0x0B50;
		public const int GL_LIGHTING_BIT = 0x0040;
		public const int GL_LIGHT_MODEL_AMBIENT = 0x0B53;
		public const int GL_LINEAR = 0x2601;
		public const int GL_LINEAR_MIPMAP_LINEAR = 0x2703;
		public const int GL_LINES = 0x0001;
		public const int GL_LINE_BIT = 0x0004;
		public const int GL_LINE_LOOP = 0x0002;
		public const int GL_LUMINANCE = 0x1909;
		public const int GL_MAX_LIGHTS = 0x0D31;
		public const int GL_MODELVIEW = 0x1700;
		public const int GL_MODULATE = 0x2100;
		public const int GL_NORMALIZE = 0x0BA1;
		public const int GL_NO_ERROR = 0;
		public const int GL_ONE = 1;
		public const int GL_ONE_MINUS_SRC_ALPHA = 0x0303;
		public const int GL_OUT_OF_MEMORY = 0x0505;
		public const int GL_POINTS = 0x0000;
		public const int GL_POINT_BIT = 0x0002;
		public const int GL_POLYGON_BIT = 0x0008;
		public const int GL_POLYGON_OFFSET_FILL = 0x8037;
		public const int GL_POSITION = 0x1203;
		public const int GL_PROJECTION = 0x1701;
		public const int GL_QUADS = 0x0007;
		public const int GL_QUAD_STRIP = 0x0008;
		public const int GL_RED = 0x1903;
		public const int GL_REPEAT = 0x2901;
		public const int GL_RESCALE_NORMAL = 0x803A;
		public const int GL_RGB = 0x1907;
		public const int GL_RGB8 = 0x8051;
		public const int GL_RGBA = 0x1908;
		public const int GL_RGBA8 = 0x8058;
		public const int GL_SPECULAR = 0x1202;
		public const int GL_SRC_ALPHA = 0x0302;
		public const int GL_STACK_OVERFLOW = 0x0503;
		public const int GL_STACK_UNDERFLOW = 0x0504;
		public const int GL_STENCIL_BUFFER_BIT = 0x0400;
		public const int GL_STENCIL_TEST = 0x0B90;
		public const int GL_STENCIL_TEST_TWO_SIDE_EXT = 0x8910;
		public const int GL_TEXTURE_2D = 0x0DE1;
		public const int GL_TEXTURE_BIT = 0x40000;
		public const int GL_TEXTURE_ENV = 0x2300;
		public const int GL_TEXTURE_ENV_MODE = 0x2200;
		public const int GL_TEXTURE_MAG_FILTER = 0x2800;
		public const int GL_TEXTURE_MIN_FILTER = 0x2801;
		public const int GL_TEXTURE_WRAP_S = 0x2802;
		public const int GL_TEXTURE_WRAP_T = 0x2803;
		public const int GL_TRIANGLES = 0x0004;
		public const int GL_UNPACK_ALIGNMENT = 0x0CF5;
		public const int GL_UNSIGNED_BYTE = 0x1401;

		#endregion Constants

		#region Functions

		private delegate void ActiveStencilFaceEXTDelegate(int face);

		private static ActiveStencilFaceEXTDelegate activeStencilFaceEXT;

		/// <summary>
		/// glActiveStencilFaceEXT (GL_EXT_stencil_two_side), resolved through glXGetProcAddress
		/// by <see cref="GlExtensionLoader.LoadExtension" /> or on the first call.
		/// </summary>
		/// <exception cref="EntryPointNotFoundException">The driver has no such function.</exception>
		public static void glActiveStencilFaceEXT(int face)
		{
			if (activeStencilFaceEXT == null && !LoadActiveStencilFaceEXT())
				throw new EntryPointNotFoundException("glActiveStencilFaceEXT is not available.");
			activeStencilFaceEXT(face);
		}

		/// <summary>
		/// Resolves glActiveStencilFaceEXT; false if the driver does not offer it.
		/// </summary>
		internal static bool LoadActiveStencilFaceEXT()
		{
			IntPtr address = GlExtensionLoader.GetProcAddress("glActiveStencilFaceEXT");
			if (address == IntPtr.Zero)
				return false;
			activeStencilFaceEXT = (ActiveStencilFaceEXTDelegate) Marshal.GetDelegateForFunctionPointer(
				address, typeof(ActiveStencilFaceEXTDelegate));
			return true;
		}

		/// <summary>glBegin.</summary>
		[DllImport(Library)]
		public static extern void glBegin(int mode);

		/// <summary>glBindTexture.</summary>
		[DllImport(Library)]
		public static extern void glBindTexture(int target, int texture);

		/// <summary>glBindTexture with an unsigned texture name.</summary>
		[DllImport(Library)]
		public static extern void glBindTexture(int target, uint texture);

		/// <summary>glBlendFunc.</summary>
		[DllImport(Library)]
		public static extern void glBlendFunc(int sfactor, int dfactor);

		/// <summary>glCallList.</summary>
		[DllImport(Library)]
		public static extern void glCallList(int list);

		/// <summary>glClear.</summary>
		[DllImport(Library)]
		public static extern void glClear(int mask);

		/// <summary>glClearColor.</summary>
		[DllImport(Library)]
		public static extern void glClearColor(float red, float green, float blue, float alpha);

		/// <summary>glColor3f.</summary>
		[DllImport(Library)]
		public static extern void glColor3f(float red, float green, float blue);

		/// <summary>glColor3ub.</summary>
		[DllImport(Library)]
		public static extern void glColor3ub(byte red, byte green, byte blue);

		/// <summary>glColor4f.</summary>
		[DllImport(Library)]
		public static extern void glColor4f(float red, float green, float blue, float alpha);

		/// <summary>glColorMask; each flag is GL_TRUE or GL_FALSE.</summary>
		public static void glColorMask(int red, int green, int blue, int alpha)
		{
			glColorMaskNative((byte) red, (byte) green, (byte) blue, (byte) alpha);
		}

		[DllImport(Library, EntryPoint = "glColorMask")]
		private static extern void glColorMaskNative(byte red, byte green, byte blue, byte alpha);

		/// <summary>glDeleteLists.</summary>
		[DllImport(Library)]
		public static extern void glDeleteLists(int list, int range);

		/// <summary>glDeleteTextures.</summary>
		[DllImport(Library)]
		public static extern void glDeleteTextures(int n, int[] textures);

		/// <summary>glDeleteTextures of a single texture name.</summary>
		[DllImport(Library)]
		public static extern void glDeleteTextures(int n, ref int texture);

		/// <summary>glDepthFunc.</summary>
		[DllImport(Library)]
		public static extern void glDepthFunc(int func);

		/// <summary>glDepthMask; flag is GL_TRUE or GL_FALSE.</summary>
		public static void glDepthMask(int flag)
		{
			glDepthMaskNative((byte) flag);
		}

		/// <summary>glDepthMask.</summary>
		public static void glDepthMask(bool flag)
		{
			glDepthMaskNative(flag ? (byte) 1 : (byte) 0);
		}

		[DllImport(Library, EntryPoint = "glDepthMask")]
		private static extern void glDepthMaskNative(byte flag);

		/// <summary>glDisable.</summary>
		[DllImport(Library)]
		public static extern void glDisable(int cap);

		/// <summary>glDrawPixels from an array (byte[], byte[,], byte[,,], float[]), pinned during the call.</summary>
		public static void glDrawPixels(int width, int height, int format, int type, object pixels)
		{
			GCHandle handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
			try
			{
				glDrawPixels(width, height, format, type, handle.AddrOfPinnedObject());
			}
			finally
			{
				handle.Free();
			}
		}

		/// <summary>glDrawPixels from unmanaged memory.</summary>
		[DllImport(Library)]
		public static extern void glDrawPixels(int width, int height, int format, int type, IntPtr pixels);

		/// <summary>glEnable.</summary>
		[DllImport(Library)]
		public static extern void glEnable(int cap);

		/// <summary>glEnd.</summary>
		[DllImport(Library)]
		public static extern void glEnd();

		/// <summary>glEndList.</summary>
		[DllImport(Library)]
		public static extern void glEndList();

		/// <summary>glFlush.</summary>
		[DllImport(Library)]
		public static extern void glFlush();

		/// <summary>glGenLists.</summary>
		[DllImport(Library)]
		public static extern int glGenLists(int range);

		/// <summary>glGenTextures.</summary>
		[DllImport(Library)]
		public static extern void glGenTextures(int n, [Out] int[] textures);

		/// <summary>glGenTextures of a single texture name.</summary>
		[DllImport(Library)]
		public static extern void glGenTextures(int n, out int texture);

		/// <summary>glGenTextures of a single unsigned texture name.</summary>
		[DllImport(Library)]
		public static extern void glGenTextures(int n, out uint texture);

		/// <summary>glGetError.</summary>
		[DllImport(Library)]
		public static extern int glGetError();

		/// <summary>glGetIntegerv for a single-valued parameter.</summary>
		[DllImport(Library)]
		public static extern void glGetIntegerv(int pname, out int param);

		/// <summary>glGetString; the returned pointer belongs to OpenGL.</summary>
		[DllImport(Library)]
		internal static extern IntPtr glGetString(int name);

		/// <summary>glIsList; returns GL_TRUE or GL_FALSE.</summary>
		public static int glIsList(int list)
		{
			return glIsListNative(list);
		}

		[DllImport(Library, EntryPoint = "glIsList")]
		private static extern byte glIsListNative(int list);

		/// <summary>glLightModelfv.</summary>
		[DllImport(Library)]
		public static extern void glLightModelfv(int pname, float[] parameters);

		/// <summary>glLightfv.</summary>
		[DllImport(Library)]
		public static extern void glLightfv(int light, int pname, float[] parameters);

		/// <summary>glLineWidth.</summary>
		[DllImport(Library)]
		public static extern void glLineWidth(float width);

		/// <summary>glLoadIdentity.</summary>
		[DllImport(Library)]
		public static extern void glLoadIdentity();

		/// <summary>glMaterialfv.</summary>
		[DllImport(Library)]
		public static extern void glMaterialfv(int face, int pname, float[] parameters);

		/// <summary>glMatrixMode.</summary>
		[DllImport(Library)]
		public static extern void glMatrixMode(int mode);

		/// <summary>glNewList.</summary>
		[DllImport(Library)]
		public static extern void glNewList(int list, int mode);

		/// <summary>glNormal3f.</summary>
		[DllImport(Library)]
		public static extern void glNormal3f(float nx, float ny, float nz);

		/// <summary>glOrtho.</summary>
		[DllImport(Library)]
		public static extern void glOrtho(double left, double right, double bottom, double top, double zNear, double zFar);

		/// <summary>glPixelStorei.</summary>
		[DllImport(Library)]
		public static extern void glPixelStorei(int pname, int param);

		/// <summary>glPointSize.</summary>
		[DllImport(Library)]
		public static extern void glPointSize(float size);

		/// <summary>glPolygonOffset.</summary>
		[DllImport(Library)]
		public static extern void glPolygonOffset(float factor, float units);

		/// <summary>glPopAttrib.</summary>
		[DllImport(Library)]
		public static extern void glPopAttrib();

		/// <summary>glPopMatrix.</summary>
		[DllImport(Library)]
		public static extern void glPopMatrix();

		/// <summary>glPushAttrib.</summary>
		[DllImport(Library)]
		public static extern void glPushAttrib(int mask);

		/// <summary>glPushMatrix.</summary>
		[DllImport(Library)]
		public static extern void glPushMatrix();

		/// <summary>glReadPixels into an array (byte[], float[]), pinned during the call.</summary>
		public static void glReadPixels(int x, int y, int width, int height, int format, int type, object pixels)
		{
			GCHandle handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
			try
			{
				glReadPixels(x, y, width, height, format, type, handle.AddrOfPinnedObject());
			}
			finally
			{
				handle.Free();
			}
		}

		/// <summary>glReadPixels into unmanaged memory.</summary>
		[DllImport(Library)]
		public static extern void glReadPixels(int x, int y, int width, int height, int format, int type, IntPtr pixels);

		/// <summary>glRotatef.</summary>
		[DllImport(Library)]
		public static extern void glRotatef(float angle, float x, float y, float z);

		/// <summary>glScalef.</summary>
		[DllImport(Library)]
		public static extern void glScalef(float x, float y, float z);

		/// <summary>glStencilFunc; a mask of ~0 selects every bit.</summary>
		[DllImport(Library)]
		public static extern void glStencilFunc(int func, int reference, int mask);

		/// <summary>glStencilMask; a mask of ~0 selects every bit.</summary>
		[DllImport(Library)]
		public static extern void glStencilMask(int mask);

		/// <summary>glStencilOp.</summary>
		[DllImport(Library)]
		public static extern void glStencilOp(int fail, int zfail, int zpass);

		/// <summary>glTexCoord2f.</summary>
		[DllImport(Library)]
		public static extern void glTexCoord2f(float s, float t);

		/// <summary>glTexEnvi.</summary>
		[DllImport(Library)]
		public static extern void glTexEnvi(int target, int pname, int param);

		/// <summary>glTexImage2D from an array (byte[,,]), pinned during the call.</summary>
		public static void glTexImage2D(int target, int level, int internalFormat, int width, int height, int border, int format, int type, object pixels)
		{
			GCHandle handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
			try
			{
				glTexImage2D(target, level, internalFormat, width, height, border, format, type, handle.AddrOfPinnedObject());
			}
			finally
			{
				handle.Free();
			}
		}

		/// <summary>glTexImage2D from unmanaged memory.</summary>
		[DllImport(Library)]
		public static extern void glTexImage2D(int target, int level, int internalFormat, int width, int height, int border, int format, int type, IntPtr pixels);

		/// <summary>glTexParameterf.</summary>
		[DllImport(Library)]
		public static extern void glTexParameterf(int target, int pname, float param);

		/// <summary>glTexParameteri.</summary>
		[DllImport(Library)]
		public static extern void glTexParameteri(int target, int pname, int param);

		/// <summary>glTranslatef.</summary>
		[DllImport(Library)]
		public static extern void glTranslatef(float x, float y, float z);

		/// <summary>glVertex2f.</summary>
		[DllImport(Library)]
		public static extern void glVertex2f(float x, float y);

		/// <summary>glVertex2i.</summary>
		[DllImport(Library)]
		public static extern void glVertex2i(int x, int y);

		/// <summary>glVertex3f.</summary>
		[DllImport(Library)]
		public static extern void glVertex3f(float x, float y, float z);

		/// <summary>glViewport.</summary>
		[DllImport(Library)]
		public static extern void glViewport(int x, int y, int width, int height);

		#endregion Functions
	}
}
