using Fenlefen.Applications.Studio.Styles;
using Fenlefen.Utilities.Colors;
using Tao.OpenGl;

namespace Fenlefen.Applications.Studio.Styles
{
	/// <summary>
	/// A style that can be applied to a rendered scene.
	/// Colors all elements in distinct colors.
	/// </summary>
	class ElementsStyle : ArtisticStyle
	{
		private byte[][] colors;
		private byte[, ,] color;

		public ElementsStyle()
		{
			colors = GetHighlightColors();
		}

		public override bool NeedsElementIDs
		{
			get
			{
				return true;
			}
		}

		protected override void DrawStyle()
		{
			if (color == null)
			{
				// The buffer is allocated once at the first size; it is not rebuilt if width or
				// height change.
				color = new byte[height, width, 3];
			}

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int id = refImg.GetElementID(x, y);
					if (id == -1)
					{
						// Background pixels form a 10-pixel checkerboard of white and light grey.
						if ((x / 10 % 2 == 0) ^ (y / 10 % 2 == 1))
						{
							color[y, x, 0] = 255;
							color[y, x, 1] = 255;
							color[y, x, 2] = 255;
						}
						else
						{
							color[y, x, 0] = 225;
							color[y, x, 1] = 225;
							color[y, x, 2] = 225;
						}
					}
					else
					{
						// IDs beyond the palette wrap, so elements whose IDs differ by a multiple
						// of its length share a color.
						color[y, x, 0] = colors[ColorIndex(id) % colors.Length][0];
						color[y, x, 1] = colors[ColorIndex(id) % colors.Length][1];
						color[y, x, 2] = colors[ColorIndex(id) % colors.Length][2];
					}
				}
			}

			Gl.glDrawPixels(width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, color);
		}

		/// <summary>The palette entry of the element with the given ID: the ID itself.</summary>
		protected virtual int ColorIndex(int id)
		{
			return id;
		}
	}
}
