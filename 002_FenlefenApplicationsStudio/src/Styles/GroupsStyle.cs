using Tao.OpenGl;

namespace Fenlefen.Applications.Studio.Styles
{
	/// <summary>
	/// Colors every pixel by the group of the scene element it shows, so that elements of one
	/// group share a color. The background is a checkerboard.
	/// </summary>
	class GroupsStyle : ArtisticStyle
	{
		private SceneTraits sceneTraits;
		private byte[][] colors;
		private byte[, ,] color;

		public GroupsStyle(SceneTraits sceneTraits)
		{
			this.sceneTraits = sceneTraits;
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
				color = new byte[height, width, 3];
			}

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int id = refImg.GetElementID(x, y);
					if (id == -1)
					{
						// The same 10-pixel checkerboard as the elements style.
						byte grey = (byte)((x / 10 % 2 == 0) ^ (y / 10 % 2 == 1) ? 255 : 225);
						color[y, x, 0] = grey;
						color[y, x, 1] = grey;
						color[y, x, 2] = grey;
					}
					else
					{
						// Group IDs beyond the palette wrap around.
						byte[] groupColor = colors[sceneTraits.Groups[id] % colors.Length];
						color[y, x, 0] = groupColor[0];
						color[y, x, 1] = groupColor[1];
						color[y, x, 2] = groupColor[2];
					}
				}
			}

			Gl.glDrawPixels(width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, color);
		}
	}
}
