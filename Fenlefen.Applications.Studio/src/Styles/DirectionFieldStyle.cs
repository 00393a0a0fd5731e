/*
 * Paints the scene's direction field as an image of fully saturated hues, one per pixel, and can
 * overlay white arrows on a 10-pixel grid. DrawStyle first has the reference images compute
 * boundary distances and the direction field, then reads each pixel's direction.
 */
using System;
using Fenlefen.Utilities.Colors;
using Sharp3D.Math.Core;
using Tao.OpenGl;
using System.Windows.Forms;

namespace Fenlefen.Applications.Studio.Styles
{
	/// <summary>
	/// A style that can be applied to a rendered scene.
	/// Indicates the direction field computed from the shape contours computed from the scene.
	/// </summary>
	class DirectionFieldStyle : ArtisticStyle
	{
		private byte[, ,] color;
		private DirectionFieldConfigControl configControl;

		public DirectionFieldStyle()
		{
			configControl = new DirectionFieldConfigControl();
		}

		public override Control ConfigControl
		{
			get
			{
				return configControl;
			}
		}

		public override bool NeedsSegmentation
		{
			get
			{
				return true;
			}
		}

		protected override void DrawStyle()
		{
			refImg.ComputeSquaredBoundaryDistance();
			refImg.ComputeDirectionField();

			if (color == null)
            {
				color = new byte[height, width, 3];
			}
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Vector2F dir = refImg.GetDirection(x, y);
					// Atan2 gives (-180, 180] degrees; adding 180 and taking modulo 180 folds
					// opposite directions together, and doubling spreads them over the hue circle,
					// e.g. (0, 1) gives 270 % 180 * 2 = 180, while (1, 0) and (-1, 0) both give 0.
					float angle = ((float)(Math.Atan2(dir.Y, dir.X) * 180 / Math.PI) + 180) % 180 * 2;
					ColorRgb c = new ColorHsb(angle, 1, 1).ToColorRgb();
					color[y, x, 0] = c.RedAsByte;
					color[y, x, 1] = c.GreenAsByte;
					color[y, x, 2] = c.BlueAsByte;
				}
			}
			Gl.glDrawPixels(width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, color);

			if (configControl.ShowArrows)
			{
				// Saving these attributes lets glPopAttrib undo the white color, point size and
				// disabled depth test set below.
				Gl.glPushAttrib(Gl.GL_CURRENT_BIT | Gl.GL_POINT_BIT | Gl.GL_DEPTH_BUFFER_BIT);
				EnableOrthographicProjection();
				Gl.glPointSize(2);
				Gl.glDisable(Gl.GL_DEPTH_TEST);
				Gl.glColor3f(1, 1, 1);

				for (int y = 4; y < height; y += 10)
				{
					for (int x = 4; x < width; x += 10)
					{
						DrawArrow(x, y, refImg.GetDirection(x, y));
					}
				}
				DisableOrthographicProjection();
				Gl.glPopAttrib();
			}
		}

		private static void DrawArrow(int x, int y, Vector2F direction)
		{
			Gl.glBegin(Gl.GL_LINES);
			Gl.glVertex2i(x, y);
			Gl.glVertex2f(x + 5 * direction.X, y + 5 * direction.Y);
			Gl.glEnd();
			Gl.glBegin(Gl.GL_POINTS);
			Gl.glVertex2i(x, y);
			Gl.glEnd();
		}
	}
}
