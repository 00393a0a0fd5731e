using System;
using Fenlefen.Utilities;
using Fenlefen.Utilities.Colors;
using Tao.OpenGl;

namespace Fenlefen.Applications.Studio.Styles
{
	/// <summary>
	/// Watercolor look: each pixel is tinted toward its segment's average color and varied by
	/// layered noise.
	/// </summary>
	class WatercolorStyle : ArtisticStyle
	{
		// Constants.
		private readonly float[] SCALES = { 64.0f, 128.0f };

		byte[, ,] color;		// RGB colors for each pixel.
		
		//**********************************************************************

		public WatercolorStyle()
		{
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
			
			This function tints and rings each color according to frequencies.
			The ring frequency is based on the size of the sample.  The tinting
			frequencies are based on the sample size, with added modifications
			based on the color (normal color or desaturated color).
			Some things to try: increasing (or decreasing) scales[1] can make
			the rings wider (tighter).  scales[1] must be a power of two, doesn't
			matter exactly what size it is.  Too small can give you
			interpolation artifacts.
			*/

			float invWidthScale = 1.0f / width;

			// Create the boundary distance field around the segments.
			refImg.ComputeSquaredBoundaryDistance();

			// Compute the average color of each segment.
			ColorRgb[] averageColors = ComputeAverageColors();

			// Construct the color array used for drawing.
			if (color == null)
				color = new byte[height, width, 3];

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int segment = refImg.GetSegment(x, y);

					// Ring the sample based on size (power of 2).
					float p = 0.0f;
					foreach (float scale in SCALES)
					{
						// Scales are divided by the image width so the noise pattern keeps its
						// size relative to the image; the segment index as third coordinate gives
						// each segment its own pattern.
						float loopScale = scale * invWidthScale;
						// Each octave is mapped to 0..1, so p ranges 0..2 with two scales.
						p += Noise.At(x * loopScale, y * loopScale, segment * 0.5f) * 0.5f + 0.5f;
					}

					// Create a ring value based on the distance to the segment
					// boundary.
					float squaredBoundaryDistance = refImg.GetSquaredBoundaryDistance(x, y);
					float boundaryDistance = (float)Math.Sqrt(squaredBoundaryDistance);
					// Boundary term saturates at 0.2 once the pixel is 10 pixels from the
					// boundary.
					float boundaryScale = Math.Min(boundaryDistance * 0.02f, 0.2f);

					// Select the average color of the region for tinting.
					ColorRgb avgColor = averageColors[segment];

					// Mix the current color with the average color.
					ColorRgb colorA = new ColorRgb(avgColor.Red * 0.7f + refImg.GetColorRed(x, y) / 255f * 0.3f, avgColor.Green * 0.7f + refImg.GetColorGreen(x, y) / 255f * 0.3f, avgColor.Blue * 0.7f + refImg.GetColorBlue(x, y) / 255f * 0.3f);

					// Get the saturation of the finished color.
					ColorHsb hsba = colorA.ToColorHsb();
					float sat = hsba.Saturation;

					// Pump up the saturation of desaturated colors, and
					// pump down the saturation of bright colors.
					hsba.Saturation = sat - (p * 0.1f + 0.05f);
					hsba.Brightness = hsba.Brightness + 0.1f;
					colorA = hsba.ToColorRgb();
					color[y, x, 0] = colorA.RedAsByte;
					color[y, x, 1] = colorA.GreenAsByte;
					color[y, x, 2] = colorA.BlueAsByte;
				}
			}
			// Write the result into the frame buffer.
			Gl.glDrawPixels(width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, color);
		}
	}
}
