using System;
using System.Drawing;
using Fenlefen.Utilities;
using Fenlefen.Utilities.Colors;
using Fenlefen.OpenGL;
using Fenlefen.Meshes.Generic;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using Tao.OpenGl;
using Sharp3D.Math.Core;

namespace Fenlefen.Applications.Studio.Styles
{
	/// <summary>
	/// Oil paint look: strokes are drawn twice, once with the paint textures for color and once
	/// with height textures for relief, then the two are combined with per-pixel lighting.
	/// </summary>
	class OilPaintStyle : AcrylicStyle
	{
		byte[, ,] color;			// RGB for each pixel.
		byte[] paintColors;			// Read back color of the paint.
		byte[] heightField;			// The height of the paint.

		int heightTextureName;
		int heightShortTextureName;
		int heightDetailTextureName;
		int saveTextureName;
		int saveShortTextureName;
		int saveDetailTextureName;

		//**********************************************************************

		public OilPaintStyle(Scene scene, RayCaster rayCaster)
			: base(scene, rayCaster)
		{
			// Create height textures
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            using (System.IO.Stream stream = assembly.GetManifestResourceStream("Fenlefen.Applications.Studio.Textures.StrokeHeight.png"))
			using (Bitmap bitmap = new Bitmap(stream))
				heightTextureName = OpenGLFunctions.CreateTexture(bitmap, true, false, false);
			using (System.IO.Stream stream = assembly.GetManifestResourceStream("Fenlefen.Applications.Studio.Textures.StrokeShortHeight.png"))
			using (Bitmap bitmap = new Bitmap(stream))
				heightShortTextureName = OpenGLFunctions.CreateTexture(bitmap, true, false, false);
			using (System.IO.Stream stream = assembly.GetManifestResourceStream("Fenlefen.Applications.Studio.Textures.StrokeDetailHeight.png"))
			using (Bitmap bitmap = new Bitmap(stream))
				heightDetailTextureName = OpenGLFunctions.CreateTexture(bitmap, true, false, false);
		}

		//**********************************************************************

		// Initializations/cleanups that depend on the OpenGL context must be
		// done here.
		protected override void Dispose(bool disposing)
		{
			// Delete height textures
			Gl.glDeleteTextures(1, ref heightTextureName);
			Gl.glDeleteTextures(1, ref heightShortTextureName);
			Gl.glDeleteTextures(1, ref heightDetailTextureName);

			base.Dispose(disposing);
		}

		//**********************************************************************

		// Called by Draw() after rendering has finished and frame
		// buffer content has been copied into the reference image.
		protected override void DrawStyle()
		{
			// Create the color array.
			if (color == null)
			{
				// Buffers are sized once on first use, so width and height must not change between
				// calls without resetting color to null.
				color = new byte[height, width, 3];
				paintColors = new byte[width * height * 3];
				heightField = new byte[width * height];
			}

			// Draw the original stroke pattern.
			base.DrawStyle();

			// Read back the paint color.
			Gl.glReadPixels(0, 0, width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, paintColors);

			// Draw paint 'height' field.
			Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_POLYGON_BIT | Gl.GL_CURRENT_BIT);
			EnableOrthographicProjection();
			Gl.glClearColor(0, 0, 0, 0);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
			Gl.glColor3f(1, 1, 1);
			Gl.glDisable(Gl.GL_DEPTH_TEST);
			Gl.glDisable(Gl.GL_CULL_FACE);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
			Gl.glEnable(Gl.GL_BLEND);
			// Swaps the stroke textures so PaintStroke draws height values, and RestoreTextures
			// must follow before any later color pass.
			UseHeightTexture();
			foreach (StrokeSeed seed in strokeSeeds)
			{
				// Strokes near a segment boundary get taller paint: distance 0 gives ratio 1,
				// distance 8 gives 0.5, and the ratio never drops below 0.1.
				float heightRatio = Math.Max(0.1f, 8 / (8 + (float)Math.Sqrt(refImg.GetSquaredBoundaryDistance(
					(int)(seed.Position.X + 0.5f), (int)(seed.Position.Y + 0.5f)))));
				// Boundary strokes are raised a further 0.1, capped at 1.
				if (seed.Type == StrokeType.Boundary)
					heightRatio = Math.Min(1, heightRatio + 0.1f);
				Gl.glColor4f(heightRatio, heightRatio, heightRatio, 1);
				PaintStroke(seed, 1, false);
			}
			// Only the red channel is read, since strokes are drawn in gray and red carries the
			// height.
			Gl.glReadPixels(0, 0, width, height, Gl.GL_RED, Gl.GL_UNSIGNED_BYTE, heightField);
			RestoreTextures();
			DisableOrthographicProjection();
			Gl.glPopAttrib();

			// Apply shading and color.
			Vector3F light = new Vector3F(-1, -2, 3);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int x1 = Math.Max(0, x - 1);
					int x2 = Math.Min(width - 1, x + 1);
					int y1 = Math.Max(0, y - 1);
					int y2 = Math.Min(height - 1, y + 1);

					// Compute the normal.
					float n1 = (GetHeight(x2, y) - GetHeight(x1, y)) / 255.0f;
					float n2 = (GetHeight(x, y2) - GetHeight(x, y1)) / 255.0f;
					Vector3F n = new Vector3F(-n1, -n2, 1);
					n.Normalize();

					// Compute the direction to the light.
					Vector3F pixelOffset = new Vector3F((float)(x - width / 2) / height, (float)(y - height / 2) / height, 0);
					// The light position minus the pixel's offset from the image center gives the
					// per-pixel light direction.
					Vector3F lightDirection = light - pixelOffset;
					lightDirection.Normalize();
					Vector3F eyeDir = new Vector3F(-pixelOffset.X, -pixelOffset.Y, 1);
					eyeDir.Normalize();

					// Do the lighting calculation.
					float diffuse = Math.Max(0, Vector3F.DotProduct(lightDirection, n));
					// Specular term with exponent 3, using the reflected light direction against
					// the eye direction.
					float refl = (float)Math.Pow(Math.Max(0, Vector3F.DotProduct(2 * n * Vector3F.DotProduct(n,
						lightDirection) - lightDirection, eyeDir)), 3);

					// Write the result into the color array.
					for (int c = 0; c < 3; c++)
						color[y, x, c] = (byte)Math.Min(255, 1.2f * (0.2f + 0.7f * diffuse) * GetPaintColor(x, y, c) + 51 * refl);
				}
			}

			// Write the result into the frame buffer.
			Gl.glDrawPixels(width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, color);
		}

		//**********************************************************************

		private byte GetHeight(int x, int y)
		{
			// Row-major index matching the bottom-up layout returned by glReadPixels.
			return heightField[x + y * width];
		}

		//**********************************************************************

		// Gets the paint color at a pixel position.
		private byte GetPaintColor(int x, int y, int c)
		{
			// Three bytes per pixel in RGB order, as read back with GL_RGB.
			return paintColors[3 * (x + y * width) + c];
		}

		//**********************************************************************

		// Sets the paint textures to the saved versions.
		private void RestoreTextures()
		{
			textureName = saveTextureName;
			shortTextureName = saveShortTextureName;
			detailTextureName = saveDetailTextureName;
		}

		//**********************************************************************

		// Sets the paint textures to the height versions but saves the paint
		// texture names.
		private void UseHeightTexture()
		{
			saveTextureName = textureName;
			saveShortTextureName = shortTextureName;
			saveDetailTextureName = detailTextureName;
			textureName = heightTextureName;
			shortTextureName = heightShortTextureName;
			detailTextureName = heightDetailTextureName;
		}
	}
}
