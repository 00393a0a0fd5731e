using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using Tao.OpenGl;
using Fenlefen.Utilities;

namespace Fenlefen.OpenGL
{
    /// <summary>
    /// Provides several helpful OpenGL-related functions.
    /// </summary>
    public static class OpenGLFunctions
    {
        #region Public Methods

        /// <summary>
        /// Check for OpenGL errors and if one occurs, throw
        /// an exception of a type corresponding to the error.
        /// </summary>
        /// <exception cref="OpenGLInvalidEnumException">OpenGL reported GL_INVALID_ENUM.</exception>
        /// <exception cref="OpenGLInvalidValueException">OpenGL reported GL_INVALID_VALUE.</exception>
        /// <exception cref="OpenGLInvalidOperationException">OpenGL reported GL_INVALID_OPERATION.</exception>
        /// <exception cref="OpenGLStackOverflowException">OpenGL reported GL_STACK_OVERFLOW.</exception>
        /// <exception cref="OpenGLStackUnderflowException">OpenGL reported GL_STACK_UNDERFLOW.</exception>
        /// <exception cref="OpenGLOutOfMemoryException">OpenGL reported GL_OUT_OF_MEMORY.</exception>
        /// <exception cref="OpenGLException">OpenGL reported an unknown error.</exception>
        public static void CheckErrors()
        {
            // glGetError returns one recorded error flag and clears it. If several flags were set,
            // only this one becomes an exception and the rest remain for later calls.
            int error = Gl.glGetError();

            // When there is no error this method returns and changes nothing. Every other code
            // throws, so a caller never continues past a reported error.
            if (error != Gl.GL_NO_ERROR)
                switch (error)
                {
                    case Gl.GL_INVALID_ENUM:
                        throw new OpenGLInvalidEnumException(
                            "An unacceptable value has been specified for an enumerated argument. The offending function has been ignored.");
                    case Gl.GL_INVALID_VALUE:
                        throw new OpenGLInvalidValueException(
                            "A numeric argument is out of range. The offending function has been ignored.");
                    case Gl.GL_INVALID_OPERATION:
                        throw new OpenGLInvalidOperationException(
                            "The specified operation is not allowed in the current state. The offending function has been ignored.");
                    case Gl.GL_STACK_OVERFLOW:
                        throw new OpenGLStackOverflowException(
                            "This function would cause a stack overflow. The offending function has been ignored.");
                    case Gl.GL_STACK_UNDERFLOW:
                        throw new OpenGLStackUnderflowException(
                            "This function would cause a stack underflow. The offending function has been ignored.");
                    case Gl.GL_OUT_OF_MEMORY:
                        throw new OpenGLOutOfMemoryException(
                            "There is not enough memory left to execute the function. The state of OpenGL has been left undefined.");

                    // Any code other than the six above, such as one defined by an extension, is
                    // thrown as the base type. Catching OpenGLException therefore covers every
                    // case.
                    default:
                        throw new OpenGLException("Unknown GL error. Something has gone horrifically wrong.");
                }
        }


        /// <summary>
        /// Creates an OpenGL texture object based on the provided texture file and
        /// makes it the current 2D texture.  Provided for backwards compatibility -- shaded textures.
        /// </summary>
        /// <param name="fileName">Image file name.</param>
        /// <returns>Texture handle</returns>
        public static int CreateTexture(String fileName)
        {
            int textureHandle;

            Gl.glGenTextures(1, out textureHandle);
            // The new name is bound right away because LoadTexture writes into whatever is bound
            // to GL_TEXTURE_2D. The texture is still bound when this method returns.
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureHandle);

            // This goes through LoadTexture(Bitmap), so it uses its defaults: alpha channel, no
            // mipmaps, repeat wrapping. A file that cannot be loaded leaves no texture behind.
            try
            {
                LoadTexture(fileName);
            }
            catch
            {
                Gl.glDeleteTextures(1, ref textureHandle);
                throw;
            }

            Gl.glPixelStorei(Gl.GL_UNPACK_ALIGNMENT, 1);

            return textureHandle;
        }


        /// <summary>
        /// Creates an OpenGL texture object based on the provided bitmap and
        /// makes it the current 2D texture.  Provided for backwards compatibility -- shaded textures.
        /// </summary>
        /// <param name="texture">Image bitmap.</param>
        /// <returns>Texture handle</returns>
        public static int CreateTexture(Bitmap texture)
        {
            int textureHandle;

            Gl.glGenTextures(1, out textureHandle);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureHandle);

            LoadTexture(texture);

            return textureHandle;
        }

        /// <summary>
        /// Creates an OpenGL texture object based on the provided texture file and
        /// makes it the current 2D texture.
        /// </summary>
        /// <param name="fileName">Image file name.</param>
        /// <param name="hasAlpha">Does the image have an alpha channel?</param>
        /// <param name="generateMipmaps">Should mipmaps be generated?</param>
        /// <param name="wrapRepeat">Should wrap mode be repeat (true) or clamp (false)?</param>
        /// <returns>The new texture's handle</returns>
        public static int CreateTexture(String fileName, bool hasAlpha, bool generateMipmaps, bool wrapRepeat)
        {
            int textureHandle;

            Gl.glGenTextures(1, out textureHandle);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureHandle);

            try
            {
                LoadTexture(fileName, hasAlpha, generateMipmaps, wrapRepeat);
            }
            catch
            {
                Gl.glDeleteTextures(1, ref textureHandle);
                throw;
            }

            return textureHandle;
        }


        /// <summary>
        /// Creates an OpenGL texture object based on the provided bitmap and
        /// makes it the current 2D texture.
        /// </summary>
        /// <param name="texture">Image bitmap.</param>
        /// <param name="hasAlpha">Does the image have an alpha channel?</param>
        /// <param name="generateMipmaps">Should mipmaps be generated?</param>
        /// <param name="wrapRepeat">Should wrap mode be repeat (true) or clamp (false)?</param>
        /// <returns>The new texture's handle</returns>
        public static int CreateTexture(Bitmap texture, bool hasAlpha, bool generateMipmaps, bool wrapRepeat)
        {
            int textureHandle;

            Gl.glGenTextures(1, out textureHandle);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureHandle);

            LoadTexture(texture, hasAlpha, generateMipmaps, wrapRepeat);

            return textureHandle;
        }


        /// <summary>
        /// Simplifies the loading of OpenGL extensions.
        /// </summary>
        /// <param name="extensionName">Name of extension to load (example: GL_ARB_shading_language_100)</param>
        /// <exception cref="OpenGLException">Thrown when the extension is not supported.</exception>
        public static void LoadExtension(string extensionName)
        {
            //Check to see whether the extension is supported
            if (Tao.OpenGl.GlExtensionLoader.IsExtensionSupported(extensionName))
                //Obtain address of the method
                Tao.OpenGl.GlExtensionLoader.LoadExtension(extensionName);
            else
                throw new OpenGLException(extensionName + " is not supported.");
        }


        /// <summary>
        /// Load a texture file into the texture currently bound to GL_TEXTURE_2D.
        /// The texture object must be created (by glGenTextures and glBindTexture) before
        /// calling this function. Texture file type is determined automatically based on
        /// file name.
        /// </summary>
        /// <param name="fileName">Image file name.</param>
        public static void LoadTexture(String fileName)
        {
            // OpenGL copies the pixels during the upload, so the bitmap is not needed afterwards.
            using (Bitmap bitmap = new Bitmap(fileName))
            {
                LoadTexture(bitmap);
            }
        }


        /// <summary>
        /// Load a texture bitmap into the texture currently bound to GL_TEXTURE_2D.  The
        /// texture object must be created (by glGenTextures and glBindTexture) before calling
        /// this function.  Provided for backwards compatibility -- shaded textures.
        /// </summary>
        /// <param name="texture">Image bitmap.</param>
        public static void LoadTexture(Bitmap texture)
        {
            // Defaults are hasAlpha true, no mipmaps, and repeat wrapping.
            LoadTexture(texture, true, false, true);
        }


        /// <summary>
        /// Load a texture file into the texture currently bound to GL_TEXTURE_2D.
        /// The texture object must be created (by glGenTextures and glBindTexture) before
        /// calling this function. Texture file type is determined automatically based on
        /// file name.
        /// </summary>
        /// <param name="fileName">Image file name.</param>
        /// <param name="hasAlpha">Does the image have an alpha channel?</param>
        /// <param name="generateMipmaps">Should mipmaps be generated?</param>
        /// <param name="wrapRepeat">Should wrap mode be repeat (true) or clamp (false)?</param>
        public static void LoadTexture(String fileName, bool hasAlpha, bool generateMipmaps, bool wrapRepeat)
        {
            using (Bitmap bitmap = new Bitmap(fileName))
            {
                LoadTexture(bitmap, hasAlpha, generateMipmaps, wrapRepeat);
            }
        }


        /// <summary>
        /// Load a texture bitmap into the texture currently bound to GL_TEXTURE_2D.  The
        /// texture object must be created (by glGenTextures and glBindTexture) before calling
        /// this function.
        /// </summary>
        /// <param name="texture">Image bitmap.</param>
        /// <param name="hasAlpha">Does the image have an alpha channel?</param>
        /// <param name="generateMipmaps">Should mipmaps be generated?</param>
        /// <param name="wrapRepeat">Should wrap mode be repeat (true) or clamp (false)?</param>
        public static void LoadTexture(Bitmap texture, bool hasAlpha, bool generateMipmaps, bool wrapRepeat)
        {
            // Both sides are checked before anything touches OpenGL state, so a rejected image
            // leaves the bound texture unchanged.
            if (!Functions.IsPowerOfTwo(texture.Width) || !Functions.IsPowerOfTwo(texture.Height))
            {
                throw new IOException("Texture width and height must both be powers of 2.");
            }

            // Rotating 180 degrees and then mirroring in X is a vertical flip. GDI+ stores the top
            // row first, but OpenGL takes the first row as the bottom. This flips the caller's
            // bitmap in place, so loading the same Bitmap twice uploads it upside down the second
            // time.
            texture.RotateFlip(RotateFlipType.Rotate180FlipX);

            // LockBits converts to the requested format whatever the source format is. 32bppArgb
            // lies in memory as B,G,R,A bytes and 24bppRgb as B,G,R, which is why the upload
            // formats are GL_BGRA and GL_BGR.
            BitmapData textureData = texture.LockBits(
                new Rectangle(new Point(0, 0), texture.Size),
                ImageLockMode.ReadOnly, hasAlpha ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);

            if (generateMipmaps)
            {
                // This builds every mipmap level from the base image down to 1x1, so the mipmapped
                // minification filter set below has all the levels it needs.
                Glu.gluBuild2DMipmaps(
                    Gl.GL_TEXTURE_2D,
                    hasAlpha ? Gl.GL_RGBA8 : Gl.GL_RGB8,
                    textureData.Width,
                    textureData.Height,
                    hasAlpha ? Gl.GL_BGRA : Gl.GL_BGR,
                    Gl.GL_UNSIGNED_BYTE,
                    textureData.Scan0);
            }
            else
            {
                // Only level 0 is defined here. The minification filter below must therefore avoid
                // mipmaps, or the texture is incomplete.
                Gl.glTexImage2D(
                    Gl.GL_TEXTURE_2D,
                    0, // Level of detail
                    hasAlpha ? Gl.GL_RGBA8 : Gl.GL_RGB8,
                    textureData.Width,
                    textureData.Height,
                    0, // Border width
                    hasAlpha ? Gl.GL_BGRA : Gl.GL_BGR,
                    Gl.GL_UNSIGNED_BYTE,
                    textureData.Scan0);
            }

            // The pixels were copied by the calls above, so the lock can be released. Scan0 must
            // not be used after this.
            texture.UnlockBits(textureData);

            Gl.glPixelStorei(Gl.GL_UNPACK_ALIGNMENT, 1);
            // MODULATE multiplies texels by the current color and lighting. This is texture-unit
            // state, not part of the texture object, so it affects every texture drawn on this
            // unit.
            Gl.glTexEnvi(Gl.GL_TEXTURE_ENV, Gl.GL_TEXTURE_ENV_MODE, Gl.GL_MODULATE);

            // The default minification filter uses mipmaps. A texture with only level 0 would be
            // incomplete unless it is replaced with GL_LINEAR.
            if (generateMipmaps)
            {
                Gl.glTexParameterf(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR_MIPMAP_LINEAR);
            }
            else
            {
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
            }

            // To wrap we could also use GL_CLAMP. Mostly for particle textures.
            if (wrapRepeat)
            {
                // Wrap modes are stored in the texture object, so they stay with this texture when
                // other textures are bound.
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_REPEAT);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_REPEAT);
            }
            else
            {
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP);
            }
        }

        #endregion Public Methods

    }
}
