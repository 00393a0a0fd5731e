using System;
using Fenlefen.Utilities;
using Fenlefen.Utilities.Colors;
using Tao.OpenGl;

namespace Fenlefen.Applications.Studio.Styles
{
	/// <summary>
	/// Stipple look: each pixel is either the darkened segment color or white, decided by comparing
	/// a tone value with fixed noise.
	/// </summary>
	class StippleStyle : ArtisticStyle
	{
		float[,] noise;
		byte[, ,] color;			// RGB colors for each pixel.

		//**********************************************************************

		public StippleStyle(int width, int height)
		{
			// Precompute one period of Perlin noise.
			noise = new float[width, height];
			float noiseScale = 0.75f;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					noise[x, y] += Noise.At(x * noiseScale, y * noiseScale, 0) * 0.5f + 0.5f;
				}
			}
		}

		//**********************************************************************

		// Returns true if this style needs a color segmentation.
		public override bool NeedsColor { get { return true; } }

		// Returns true if this style needs an atomic region segmentation.
		public override bool NeedsSegmentation { get { return true; } }

		//**********************************************************************

		/// <summary>
		/// Called by Draw() after rendering has finished and frame
		/// buffer content has been copied into the reference image.
		/// </summary>
		protected override void DrawStyle()
		{
			/*
			Ported from NPR Paintbox.

			Draws pixel noise mixed with the average color sampled
			from inside the boundary.
			*/

			Random random = new Random(0);

			// Create the boundary distance field around the segments.
			refImg.ComputeSquaredBoundaryDistance();

			// Set each sample color to the average color for that sample.
			ColorRgb[] colors = ComputeAverageColors();
			for (int i = 0; i < colors.Length; i++)
			{
				ColorHsb temp = colors[i].ToColorHsb();
				// Segment colors are drawn at half brightness.
				temp = new ColorHsb(temp.Hue, temp.Saturation, temp.Brightness * 0.5f);
				colors[i] = temp.ToColorRgb();
			}

			if (color == null)
				color = new byte[height, width, 3];

			// Overdraw the whole image with the region colors and speckle noise.
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					// n sums three equal thirds: a base, pixel darkness and segment darkness, so
					// it lies in 0..1 before the distance factor.
					float n = 0.333f;

					// Add the mean brightness of the pixel.
					n += (1.0f - refImg.GetColorRgb(x, y).ToColorHsb().Brightness) * 0.333f;

					// Add the mean brightness of the sample.
					int segment = refImg.GetSegment(x, y);
					n += (1.0f - colors[segment].ToColorHsb().Brightness) * 0.333f;

					// Vary the brightness based on the distance to the sample edge.
					n *= 2.0f / (float)Math.Pow(refImg.GetSquaredBoundaryDistance(x, y) + 32, 0.25);

					// Draw sample color if n is greater than the random noise.
					if (n > noise[x, y])
					{
						color[y, x, 0] = colors[segment].RedAsByte;
						color[y, x, 1] = colors[segment].GreenAsByte;
						color[y, x, 2] = colors[segment].BlueAsByte;
					}
					else
					{
						color[y, x, 0] = 255;
						color[y, x, 1] = 255;
						color[y, x, 2] = 255;
					}
				}
			}
			// Write the result into the frame buffer.
			Gl.glDrawPixels(width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, color);
		}
	}
}
