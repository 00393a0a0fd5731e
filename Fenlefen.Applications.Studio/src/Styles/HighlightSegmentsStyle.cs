/*
 * Overlays the segmentation on the rendered image. Each pixel gets a color chosen by its segment
 * number from the palette returned by GetHighlightColors, blended at about half opacity or drawn
 * opaque. Optional white outlines mark where neighbouring pixels belong to different segments,
 * with the config control supplying both switches.
 */
using System.Windows.Forms;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using Fenlefen.Utilities;
using Tao.OpenGl;

namespace Fenlefen.Applications.Studio.Styles
{
	internal class HighlightSegmentsStyle : ArtisticStyle
	{
		private byte[][] colors;
		private byte[, ,] color;
		private HighlightSegmentsConfigControl configControl;


		public HighlightSegmentsStyle()
		{
			colors = GetHighlightColors();
			configControl = new HighlightSegmentsConfigControl();
		}


		public override Control ConfigControl
		{
			get {
				return configControl;
			}
		}

		public override bool NeedsSegmentation
		{
			get {
				return true;
			}
		}


		protected override void DrawStyle()
		{
			// Saving the color-buffer attributes lets glPopAttrib restore the blend function and
			// blend enable afterward.
			Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
			Gl.glEnable(Gl.GL_BLEND);
			// Allocated on first draw at height×width×4 bytes and reused afterward.
			if (color == null) color = new byte[height, width, 4];
			for (int y = 0; y < height; ++y) {
				for (int x = 0; x < width; ++x) {
					bool interior;
					if (configControl.TraceBoundaries) {
						// A pixel is interior when every in-bounds 4-neighbour has the same
						// segment; sides at the image edge count as matching.
						interior = (x >= width - 1 || refImg.GetSegment(x, y) == refImg.GetSegment(x + 1, y)) &&
						           (x < 1 || refImg.GetSegment(x, y) == refImg.GetSegment(x - 1, y)) &&
						           (y >= height - 1 || refImg.GetSegment(x, y) == refImg.GetSegment(x, y + 1)) &&
						           (y < 1 || refImg.GetSegment(x, y) == refImg.GetSegment(x, y - 1));
					}
					else {
						interior = true;
					}
					if (!interior) {
						color[y, x, 0] = 255;
						color[y, x, 1] = 255;
						color[y, x, 2] = 255;
						color[y, x, 3] = 255;
					}
					else {
						// Segments wrap through the palette, e.g. segment 7 with 5 colors uses
						// colors[2].
						color[y, x, 0] = colors[refImg.GetSegment(x, y) % colors.Length][0];
						color[y, x, 1] = colors[refImg.GetSegment(x, y) % colors.Length][1];
						color[y, x, 2] = colors[refImg.GetSegment(x, y) % colors.Length][2];
						color[y, x, 3] = 0x7F;
					}
				}
			}
			// With transparency off, every alpha becomes 255 so blending leaves the pixels opaque.
			if (!configControl.Transparency) {
				for(int y = 0; y < height; ++y) {
					for(int x = 0; x < width; ++x) {
						color[y, x, 3] = 0xFF;
					}
				}
			}
			Gl.glDrawPixels(width, height, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, color);
			Gl.glPopAttrib();
		}
	}
}
