/*
 * Static helpers for the OpenGL controls: they translate the GL error flag into exceptions, load
 * extensions, and upload bitmaps as 2D textures. Every CreateTexture overload generates a texture
 * name, binds it and passes on to a LoadTexture overload, which uploads into whatever texture is
 * currently bound. The file overloads open the image as a Bitmap and dispose it after the upload.
 * All of these helpers need a current GL context.
 */
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Tao.OpenGl;
using Fenlefen.Utilities;

namespace Fenlefen.OpenGLControls
{
	public static class OpenGLFunctions
	{

	#region Static Methods

		public static void CheckErrors()
		{
			// glGetError returns and clears one flag per call, so only the first pending error is
			// raised; any others stay for later checks.
			int err = Gl.glGetError();
			if (err != Gl.GL_NO_ERROR)
			{
				switch (err)
				{
					case Gl.GL_INVALID_ENUM:
						throw new OpenGLInvalidEnumException("An unacceptable value has been specified for an enumerated argument. The offending function has been ignored.");
					case Gl.GL_INVALID_VALUE:
						throw new OpenGLInvalidValueException("A numeric argument is out of range. The offending function has been ignored.");
					case Gl.GL_INVALID_OPERATION:
						throw new OpenGLInvalidOperationException("The specified operation is not allowed in the current state. The offending function has been ignored.");
					case Gl.GL_STACK_OVERFLOW:
						throw new OpenGLStackOverflowException("This function would cause a stack overflow. The offending function has been ignored.");
					case Gl.GL_STACK_UNDERFLOW:
						throw new OpenGLStackUnderflowException("This function would cause a stack underflow. The offending function has been ignored.");
					case Gl.GL_OUT_OF_MEMORY:
						throw new OpenGLOutOfMemoryException("There is not enough memory left to execute the function. The state of OpenGL has been left undefined.");
					default:
						throw new OpenGLException("Unknown GL error. Something has gone horrifically wrong.");
				}
			}
		}

		public static int CreateTexture(string fileName)
		{
			int texture;
			Gl.glGenTextures(1, out texture);
			// Binding first makes the following upload and parameter calls apply to this new
			// texture.
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, texture);
			try
			{
				LoadTexture(fileName);
			}
			catch
			{
				// A file that cannot be loaded leaves no texture behind.
				Gl.glDeleteTextures(1, ref texture);
				throw;
			}
			Gl.glPixelStorei(Gl.GL_UNPACK_ALIGNMENT, 1);
			return texture;
		}

		/// <summary>
		/// Returns the new name with the texture still bound.
		/// </summary>
		public static int CreateTexture(Bitmap texture)
		{
			int t;
			Gl.glGenTextures(1, out t);
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, t);
			LoadTexture(texture);
			return t;
		}

		public static int CreateTexture(string fileName, bool hasAlpha, bool generateMipmaps, bool wrapRepeat)
		{
			int texture;
			Gl.glGenTextures(1, out texture);
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, texture);
			try
			{
				LoadTexture(fileName, hasAlpha, generateMipmaps, wrapRepeat);
			}
			catch
			{
				Gl.glDeleteTextures(1, ref texture);
				throw;
			}
			return texture;
		}

		public static int CreateTexture(Bitmap texture, bool hasAlpha, bool generateMipmaps, bool wrapRepeat)
		{
			int t;
			Gl.glGenTextures(1, out t);
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, t);
			LoadTexture(texture, hasAlpha, generateMipmaps, wrapRepeat);
			return t;
		}

		/// <summary>
		/// The extension must be supported by the current context; otherwise an OpenGLException
		/// names it.
		/// </summary>
		public static void LoadExtension(string extensionName)
		{
			// See http://taoframework.com/wiki/Tao.OpenGl.GlExtensionLoader for directions on how to integrate the extension files.
			if (GlExtensionLoader.IsExtensionSupported(extensionName))
				GlExtensionLoader.LoadExtension(extensionName);
			else
				throw new OpenGLException(extensionName + " is not supported.");
		}

		public static void LoadTexture(string fileName)
		{
			// The bitmap lives only for the upload, so the in-place flip in LoadTexture is never
			// seen outside.
			using (Bitmap texture = new Bitmap(fileName))
				LoadTexture(texture);
		}

		/// <summary>
		/// Uses alpha, no mipmaps and repeat wrapping. The caller's bitmap is left flipped
		/// afterwards.
		/// </summary>
		public static void LoadTexture(Bitmap texture)
		{
			LoadTexture(texture, true, false, true);
		}

		public static void LoadTexture(string fileName, bool hasAlpha, bool generateMipmaps, bool wrapRepeat)
		{
			using (Bitmap texture = new Bitmap(fileName))
				LoadTexture(texture, hasAlpha, generateMipmaps, wrapRepeat);
		}

		public static void LoadTexture(Bitmap texture, bool hasAlpha, bool generateMipmaps, bool wrapRepeat)
		{
			// A 256x128 image passes; a 100x64 image throws IOException before any GL call.
			if (!Functions.IsPowerOfTwo(texture.Width) || !Functions.IsPowerOfTwo(texture.Height))
				throw new IOException("Texture width and height must both be powers of 2.");
			// Flips vertically in place, since GL expects the bottom row first and the bitmap
			// stores the top row first; the caller's bitmap keeps this flip.
			texture.RotateFlip(RotateFlipType.Rotate180FlipX);
			// LockBits converts to the requested layout, whose bytes in memory run blue, green,
			// red (then alpha), hence GL_BGR or GL_BGRA as the source format.
			BitmapData data = texture.LockBits(new Rectangle(new Point(0, 0), texture.Size), ImageLockMode.ReadOnly, hasAlpha ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
			// gluBuild2DMipmaps uploads every mipmap level; otherwise only level 0 is uploaded.
			if (generateMipmaps)
				Glu.gluBuild2DMipmaps(Gl.GL_TEXTURE_2D, hasAlpha ? Gl.GL_RGBA8 : Gl.GL_RGB8, data.Width, data.Height, hasAlpha ? Gl.GL_BGRA : Gl.GL_BGR, Gl.GL_UNSIGNED_BYTE, data.Scan0);
			else
				Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, hasAlpha ? Gl.GL_RGBA8 : Gl.GL_RGB8, data.Width, data.Height, 0, hasAlpha ? Gl.GL_BGRA : Gl.GL_BGR, Gl.GL_UNSIGNED_BYTE, data.Scan0);
			texture.UnlockBits(data);
			Gl.glPixelStorei(Gl.GL_UNPACK_ALIGNMENT, 1);
			// Texture colour is multiplied by the fragment colour; this is texture-environment
			// state, not part of the bound texture.
			Gl.glTexEnvi(Gl.GL_TEXTURE_ENV, Gl.GL_TEXTURE_ENV_MODE, Gl.GL_MODULATE);
			// A mipmap minifying filter is used only when levels were built; with only level 0
			// present, it would leave the texture incomplete.
			if (generateMipmaps)
				Gl.glTexParameterf(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR_MIPMAP_LINEAR);
			else
				Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
			// REPEAT tiles coordinates outside 0..1, while CLAMP holds them at the edge.
			if (wrapRepeat)
			{
				Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_REPEAT);
				Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_REPEAT);
			}
			else
			{
				Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP);
				Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP);
			}
		}

	#endregion

	}

}
