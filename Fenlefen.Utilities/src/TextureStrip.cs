using System;
using System.Collections.Generic;

using Sharp3D.Math.Core;

namespace Fenlefen.Utilities
{
	/// <summary>
	/// Represents a strip defined by a collection of points used in texture mapping algorithms.  It is derived from a list of points as seen by an observer.
	/// </summary>
	/// <remarks>
	/// Useful for drawing and computing tractors and trailers used in farming applications.
	/// </remarks>
    [Serializable]
	public class TextureStrip : IEnumerable<StripPoint>
	{
		private bool loop;
        /// <summary>
        /// Kept in step with stripPoints: one strip point per center point, plus one closing strip
        /// point when looping.
        /// </summary>
        private List<Vector2F> centerPoints = new List<Vector2F>();
        private List<StripPoint> stripPoints = new List<StripPoint>();
		private float width = 1;

		/// <summary>
		/// Constructor for <see cref="TextureStrip"/> class.
		/// </summary>
		public TextureStrip() { }

		/// <summary>
		/// Constructor for <see cref="TextureStrip"/> class.
		/// </summary>
		/// <param name="points">Collection of points of the center of the strip as seen by an observer.</param>
        public TextureStrip(IEnumerable<Vector2F> points)
		{
			ComputeStrip(points);
		}

		/// <summary>
		/// Constructor for <see cref="TextureStrip"/> class.
		/// </summary>
		/// <param name="points">Collection of points of the center of the strip as seen by an observer.</param>
		/// <param name="width">The width of the strip.</param>
		/// <remarks>
		/// The points of the strip are perpendicular to the points of the center.
		/// </remarks>
		public TextureStrip(IEnumerable<Vector2F> points, float width)
		{
			ComputeStrip(points, width);
		}

		/// <summary>
		/// Constructor for <see cref="TextureStrip"/> class.
		/// </summary>
		/// <param name="points">Collection of points of the center of the strip as seen by an observer.</param>
		/// <param name="width">The width of the strip.</param>
		/// <param name="loop">A flag indicating if the center is a first-last loop back.</param>
		/// <remarks>
		/// The points of the strip are perpendicular to the points of the center.
		/// </remarks>
        public TextureStrip(IEnumerable<Vector2F> points, float width, bool loop)
		{
			ComputeStrip(points, width, loop);
		}

		/// <summary>
		/// Gets the strip point at the specified index.
		/// </summary>
		/// <param name="index">The index of the strip point.</param>
		/// <returns>The strip point at the specified index.</returns>
		public StripPoint this[int index]
		{
			get { return stripPoints[index]; }
		}

		/// <summary>
		/// Returns count of points in strip.
		/// </summary>
		public int Count
		{
			get { return stripPoints.Count; }
		}

		/// <summary>
		/// A flag indicating if the center is a first-last loop back.
		/// </summary>
		public bool Loop
		{
			get { return loop; }
		}

		/// <summary>
		/// The width of the strip.
		/// </summary>
		public float Width
		{
			get { return width; }
		}

		#region IEnumerable<StripPoint> Members

		/// <summary>
		/// Returns an enumerator that iterates through the strip points.
		/// </summary>
		/// <returns>A <see cref="StripPoint"/>Enumerator.</returns>
		public IEnumerator<StripPoint> GetEnumerator()
		{
			foreach (StripPoint p in stripPoints)
				yield return p;
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Computes the strip points based on the center points.
		/// </summary>
		/// <param name="points">A collection of points.</param>
        public void ComputeStrip(IEnumerable<Vector2F> points) { ComputeStrip(points, width, loop); }

		/// <summary>
        /// Computes the strip points, as seen by an observer, based on the observer’s center points.
		/// </summary>
		/// <param name="points">A collection of center points.</param>
		/// <param name="width">The width of the strip.</param>
		public void ComputeStrip(IEnumerable<Vector2F> points, float width) { ComputeStrip(points, width, loop); }

		/// <summary>
        /// Computes the strip points, as seen by an observer, based on the observer’s center points.
		/// </summary>
		/// <param name="points">A collection of center points.</param>
		/// <param name="width">The width of the strip.</param>
		/// <param name="loop">A flag indicating if the center is a first-last loop back.</param>
		public void ComputeStrip(IEnumerable<Vector2F> points, float width, bool loop)
		{
			// Every call rebuilds from scratch, replacing earlier points, width and loop flag.
			this.centerPoints = new List<Vector2F>(points);
			this.stripPoints = new List<StripPoint>();
			this.width = width;
			this.loop = loop;

			// Fewer than two points cannot define a direction, so the strip is left empty.
			if (centerPoints.Count < 2)
				return;

            // Temporarily repeats the first point at the end so the closing segment is measured
            // and indexed like any other; removed again below.
            if (loop) { centerPoints.Add(centerPoints[0]); }

			// Total path length, used to turn running distance into a 0..1 texture coordinate.
			// Coordinates are proportional to arc length, so with segment lengths 3 and 1 the
			// middle point gets 0.75.
			float distance = 0;
			for (int i = 1; i < centerPoints.Count; ++i)
				distance += (centerPoints[i] - centerPoints[i - 1]).GetLength();

			int last = centerPoints.Count - 1;
			float halfWidth = width*0.5f;
            Vector2F bottom;
            Vector2F top;

			// Special case 1.
            if (loop && centerPoints[last-1] != centerPoints[1])
            {
                PerpendicularPoints(centerPoints[last-1], centerPoints[1], centerPoints[0], halfWidth, out bottom, out top);
                
            }
            // Special case 2.
            else
            {
                PerpendicularPoints(centerPoints[0], centerPoints[1], centerPoints[0], halfWidth, out bottom, out top);
            }

            stripPoints.Add(new StripPoint(bottom, top, 0));

			float currentDistance = 0;
			for (int i = 1; i < last; ++i)
			{
                // Special case 3.
                if (centerPoints[i-1] != centerPoints[i+1])
                {
                    PerpendicularPoints(centerPoints[i-1], centerPoints[i+1], centerPoints[i], halfWidth, out bottom, out top);
                }
                // Special case 4.
                else
                {
                    PerpendicularPoints(centerPoints[i], centerPoints[i + 1], centerPoints[i], halfWidth, out bottom, out top);
                }
				currentDistance += (centerPoints[i] - centerPoints[i - 1]).GetLength();
                stripPoints.Add(new StripPoint(bottom, top, currentDistance/distance));
			}

            // Close the loop.
            if (loop)
            {
                bottom = stripPoints[0].BottomPoint;
                top = stripPoints[0].TopPoint;
            }
            // Normal case.
            else
            {
                PerpendicularPoints(centerPoints[last - 1], centerPoints[last], centerPoints[last], halfWidth, out bottom, out top);
            }

            stripPoints.Add(new StripPoint(bottom, top, 1));
            
            // Remove duplicate, added when looping.
            if (loop) centerPoints.RemoveAt(last);
            
            centerPoints.TrimExcess();
            stripPoints.TrimExcess();
		}

		/// <summary>
		/// Theoretically, the strip points should not overlap, but sometimes due to rounding and computational errors they do. This method 
        /// identifies those cases and upsizes the point to from the greater of the left side and right side into the area of intersection.
		/// </summary>
		public void RemoveOverlaps()
		{
			Vector2F point;
            for (int i = 1; i < stripPoints.Count; ++i)
			{
				int j = i;
                // The closing strip point of a loop has no center of its own; it pairs with the
                // first center point.
                if (loop && (j >= centerPoints.Count)) j = 0;
				for (int k = 0; k < i; ++k)
				{
                    // If the side segment from an earlier center crosses this one, this side point
                    // is replaced by the earlier side point; the other side is checked only when
                    // the bottom did not cross.
                    if (SegmentsIntersect(centerPoints[k], stripPoints[k].BottomPoint, centerPoints[j],stripPoints[i].BottomPoint, out point))
                    {
                        stripPoints[i] = new StripPoint(stripPoints[k].BottomPoint, stripPoints[i].TopPoint, 
                            stripPoints[i].TextureCoordinate);
                    }
                    else if (SegmentsIntersect(centerPoints[k], stripPoints[k].TopPoint, centerPoints[j], stripPoints[i].TopPoint, out point))
                    {
                        stripPoints[i] = new StripPoint(stripPoints[i].BottomPoint, stripPoints[k].TopPoint,
                            stripPoints[i].TextureCoordinate);
                    }
				}
			}
		}


		/// <summary>
		/// Changes the strip to an averaging of the strip points.  The distance from the center to the side is averaged, the direction is not.
		/// </summary>
		/// <remarks>
		/// What does this do? Well, it works best with quadratics that are paralell to the axis of symetry. Since the perpendicular to such a point is seldom parallel the 
		/// width is deceived... the averaging corrects this.  It is not correct for all cases though, i.e., perpendicular to the axis of symetry.
		/// </remarks>
		public void SmoothPerpendiculars()
		{
            // Fast Gaussian Blurring: Less Variance, non-uniform (curved) center points because interpolation uses more center points.
            float[] filter = {0.054488685f,0.24420135f,0.40261996f,0.24420135f,0.054488685f }; 

			SmoothPerpendiculars(filter);
		}

		/// <summary>
		/// Changes the strip to an averaging of the strip points.  The distance from the center to the side is averaged, the direction is not.
		/// </summary>
		/// <param name="filter">A array of floats to multiply the points by before averaging.</param>
		/// <remarks>
		/// What does this do? Well, it works best with quadratics that are paralell to the axis of symetry. Since the perpendicular to such a point is seldom parallel the 
		/// width is deceived... the averaging corrects this.  It is not correct for all cases though, i.e., perpendicular to the axis of symetry.
		/// </remarks>
		public void SmoothPerpendiculars(float[] filter)
		{
            // The filter must be odd-length so it centres on the sample; e.g. five weights give
            // halfFilter 2.
            int halfFilter = filter.Length / 2;
			if (halfFilter*2 == filter.Length)
				throw new ArgumentOutOfRangeException("filter", "Filter must have an odd number of elements.");
			// For a loop the final strip point duplicates the first and is skipped here, then
			// rebuilt from the smoothed first point at the end.
			int count = loop ? stripPoints.Count - 1 : stripPoints.Count;
			Vector2F[] w = new Vector2F[count];
			for (int i = 0; i < count; ++i)
				w[i] = stripPoints[i].TopPoint - stripPoints[i].BottomPoint;
			
			for (int i = 0; i < count; ++i)
			{
				Vector2F b = new Vector2F();
				for (int f = -halfFilter; f <= halfFilter; ++f)
				{
					int j = i + f;
					// Out-of-range neighbours wrap around for a loop and clamp to the ends
					// otherwise.
					if (j < 0)
					{
						if (loop)
							j = ((j % count) + count) % count;
						else
							j = 0;
					}
					else if (j >= count)
					{
						if (loop)
							j = j % count;
						else
							j = count - 1;
					}
                    b += w[j] * filter[f + halfFilter];
				}
                // The blended side-to-side vector is recentred on the original center point, so
                // strip points no longer need to be symmetric around it before the call.
                stripPoints[i] = new StripPoint(centerPoints[i] - b * 0.5f, centerPoints[i] + b * 0.5f, stripPoints[i].TextureCoordinate);
			}
			if (loop)
				stripPoints[stripPoints.Count - 1] = new StripPoint(stripPoints[0].BottomPoint, stripPoints[0].TopPoint, 1);
		}

        /// <summary>
        /// Using two points to define a line segment, and the center to indicate the half-height normal, the method
        /// calculats the left and right points in that normal at that point.
        /// </summary>
        private static void PerpendicularPoints(Vector2F endPointA, Vector2F endPointB, Vector2F centerPoint, float halfWidth, out Vector2F pointA, out Vector2F pointB)
        {
            // Rotates the A-to-B direction by a quarter turn to get the normal; which side becomes
            // pointA depends on the direction of travel.
            Vector2F perpendicular = new Vector2F(endPointB[1] - endPointA[1], endPointA[0] - endPointB[0]);
            try
            {
                perpendicular.Normalize();
                pointA = halfWidth * perpendicular + centerPoint;
                pointB = -halfWidth * perpendicular + centerPoint;
            }
            catch (DivideByZeroException)
            {
                pointA = centerPoint;
                pointB = centerPoint;
            }
        }

        private static bool SegmentsIntersect(Vector2F startPointA, Vector2F endPointA, Vector2F startPointB, Vector2F endPointB, out Vector2F intersection)
        {
            float mA;
            float deltaAX = endPointA.X - startPointA.X;
            float deltaAY = endPointA.Y - startPointA.Y;
            float deltaBX = endPointB.X - startPointB.X;
            float deltaBY = endPointB.Y - startPointB.Y;

            // Cross product of the two directions; zero means parallel or collinear, and collinear
            // overlaps count as no intersection.
            float d = deltaBY * deltaAX - deltaBX * deltaAY;
            intersection = new Vector2F();
            // Paralell.
            if (d == 0) return false;

            mA = (deltaBX * (startPointA.Y - startPointB.Y) - deltaBY * (startPointA.X - startPointB.X)) / d;
            float mB = (deltaAX * (startPointA.Y - startPointB.Y) - deltaAY * (startPointA.X - startPointB.X)) / d;

            // Not inline with line segments.
            if (mA < 0 || mA > 1 || mB < 0 || mB > 1)
                return false;

            intersection = mA * (endPointA - startPointA) + startPointA;
            return true;
        }
	}
}
