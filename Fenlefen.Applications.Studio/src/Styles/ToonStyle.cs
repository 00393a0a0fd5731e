using System.Windows.Forms;

using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using Fenlefen.Utilities.Colors;
using Tao.OpenGl;

namespace Fenlefen.Applications.Studio.Styles
{
	/// <summary>
	/// Cartoon look: every segment is filled flat with its average color and, if chosen, the
	/// segment contours are inked on top.
	/// </summary>
	class ToonStyle : ArtisticStyle
	{
		private SegmentContoursStyle contoursStyle;
		private ToonConfigControl configControl;
		private byte[, ,] color;

		/// <summary>
		/// The contours are drawn by a segment contours style whose settings control is hosted by
		/// the toon settings control.
		/// </summary>
		public ToonStyle(Scene scene, SceneTraits sceneTraits, RayCaster rayCaster)
		{
			contoursStyle = new SegmentContoursStyle(scene, sceneTraits, rayCaster);
			configControl = new ToonConfigControl(
				(SegmentContoursConfigControl)contoursStyle.ConfigControl);
		}

		public override Control ConfigControl
		{
			get
			{
				return configControl;
			}
		}

		public override bool NeedsColor
		{
			get
			{
				return true;
			}
		}

		public override bool NeedsSegmentation
		{
			get
			{
				return true;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Frees the contour textures.
			contoursStyle.Dispose();

			base.Dispose(disposing);
		}

		protected override void DrawStyle()
		{
			ColorRgb[] averageColors = ComputeAverageColors();

			if (color == null)
			{
				color = new byte[height, width, 3];
			}

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int segment = refImg.GetSegment(x, y);
					color[y, x, 0] = averageColors[segment].RedAsByte;
					color[y, x, 1] = averageColors[segment].GreenAsByte;
					color[y, x, 2] = averageColors[segment].BlueAsByte;
				}
			}
			Gl.glDrawPixels(width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, color);

			if (configControl.UseContours)
			{
				contoursStyle.Draw(refImg);
			}
		}
	}
}
