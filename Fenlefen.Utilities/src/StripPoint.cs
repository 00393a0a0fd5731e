/*
 * An immutable value that pairs a bottom and a top 2D edge point with a texture coordinate.
 * TextureStrip builds one for each center point, with the coordinate running from 0 to 1 by
 * distance travelled along the center.
 */
using System;

using Sharp3D.Math.Core;

namespace Fenlefen.Utilities
{
	[Serializable]
	public struct StripPoint
	{
		private Vector2F bottomPoint;
		private Vector2F topPoint;
		private float textureCoordinate;

        public StripPoint(Vector2F bottom, Vector2F top, float texture)
        {
            bottomPoint = bottom;
            topPoint = top;
            textureCoordinate = texture;
        }

        public Vector2F BottomPoint { get { return bottomPoint; } }

        public float TextureCoordinate { get { return textureCoordinate; } }

        public Vector2F TopPoint { get { return topPoint; } }
	}
}
