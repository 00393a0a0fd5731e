/*
 * Holds an ordered sequence of 2D points and offers arclength queries, smoothing, resampling and a
 * box-intersection test on it. Points enter through Add, which may drop one lying too close to the
 * previous point, or through AddRange, which takes them as given. Arclength is recomputed by
 * summing segment lengths from the first point each time it is needed. InsertSmoothPoints and
 * Resample build a new list and swap it in, so indices taken before those calls no longer name the
 * same points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sharp3D.Math.Core;
using Sharp3D.Math.Geometry2D;

namespace Fenlefen.Utilities
{
    [Serializable]
    public class PolyLine : IEnumerable<Vector2F>
    {
        /// <summary>
        /// Spacing threshold consulted only by Add; zero, the default, or a negative value turns
        /// the check off.
        /// </summary>
        private float minSampleDistance;
        private List<Vector2F> points = new List<Vector2F>();

        public PolyLine()
        {
        }

        public PolyLine(float minSampleDistance)
        {
            this.minSampleDistance = minSampleDistance;
        }

        public PolyLine(IEnumerable<Vector2F> points)
        {
            AddRange(points);
        }

        public Vector2F this[int index]
        {
            get { return points[index]; }
        }

        public int Count
        {
            get { return points.Count; }
        }

        public float MinSampleDistance
        {
            get { return minSampleDistance; }
            set { minSampleDistance = value; }
        }

        /// <summary>
        /// Yields from the live list, so changing the line while enumerating makes the list
        /// enumerator throw.
        /// </summary>
        public IEnumerator<Vector2F> GetEnumerator()
        {
            foreach (Vector2F point in points)
                yield return point;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns false and leaves the line unchanged when the point lies closer than
        /// minSampleDistance to the last point; squared lengths are compared, which avoids a square
        /// root. Example: threshold 0.5, last point (0,0), new point (0.3,0.3) gives 0.18 &lt;
        /// 0.25, so it is rejected.
        /// </summary>
        public bool Add(Vector2F point)
        {
            if (minSampleDistance > 0 && points.Count > 0 &&
                (points[points.Count - 1] - point).GetLengthSquared() < minSampleDistance * minSampleDistance)
                return false;

            points.Add(point);

            return true;
        }

        /// <summary>
        /// Appends without the spacing check that Add applies.
        /// </summary>
        public void AddRange(IEnumerable<Vector2F> points)
        {
            this.points.AddRange(points);
        }

        public float ComputeArclength()
        {
            return ComputeArclength(points.Count - 1);
        }

        /// <summary>
        /// Sums segment lengths from point 0 up to point index; an index of 0 or below, or an empty
        /// line, gives 0.
        /// </summary>
        public float ComputeArclength(int index)
        {
            float arclength = 0.0f;

            for (int i = 1; i <= index; i++)
                arclength += (points[i] - points[i - 1]).GetLength();

            return arclength;
        }

        public Vector2F GetPointAtArclength(float targetArclength)
        {
            int index;
            return GetPointAtArclength(targetArclength, out index);
        }

        /// <summary>
        /// Accumulates segment lengths and stops at the first segment whose end reaches
        /// targetArclength; index receives that segment's start point. Throws when the target
        /// exceeds the total length, or when there are fewer than two points.
        /// </summary>
        public Vector2F GetPointAtArclength(float targetArclength, out int index)
        {
            float arclength = 0.0f;

            for (int i = 1; i < points.Count; i++)
            {
                float next = (points[i] - points[i - 1]).GetLength() + arclength;

                if (next >= targetArclength)
                {
                    index = i - 1;
                    // s is the blend weight between the segment's start and end points that the
                    // next line uses.
                    float s = Functions.ValueCrossing(arclength, next, targetArclength);
                    return (1.0f - s) * points[i - 1] + s * points[i];
                }

                arclength = next;
            }

            throw new ArgumentException(
                "The target arclength must not exceed the arclength of the poly line.", "targetArclength");
        }

        public void InsertSmoothPoints()
        {
            InsertSmoothPoints(false);
        }

        /// <summary>
        /// Inserts a Catmull-Rom midpoint after each point, so p0,p1,p2 become p0,m01,p1,m12,p2.
        /// The outer neighbours clamp to the end points on an open line and wrap around when loop
        /// is set, which also appends a closing midpoint between the last and first point.
        /// </summary>
        public void InsertSmoothPoints(bool loop)
        {
            List<Vector2F> list = new List<Vector2F>();

            for (int i = 1; i < points.Count; i++)
            {
                list.Add(points[i - 1]);

                int j = i - 2;
                if (j < 0)
                {
                    if (loop)
                        j = points.Count - 1;
                    else
                        j = 0;
                }

                int k = i + 1;
                if (k > points.Count - 1)
                {
                    if (loop)
                        k = 0;
                    else
                        k = points.Count - 1;
                }

                list.Add(InterpolationFunctions.CatmullRom(points[i - 1], points[i], points[j], points[k], 0.5f));
            }

            if (points.Count > 0)
                list.Add(points[points.Count - 1]);

            if (loop)
            {
                list.Add(InterpolationFunctions.CatmullRom(points[points.Count - 1], points[0],
                    points[points.Count - 2], points[1], 0.5f));
            }

            points = list;
        }

        /// <summary>
        /// Accepts the line if any vertex lies inside the box, edges included; otherwise it tests
        /// segments against the four box edges.
        /// </summary>
        public bool Intersects(AxisAlignedBox box)
        {
            foreach (Vector2F point in points)
            {
                if (point.X <= box.Max.X && point.X >= box.Min.X &&
                    point.Y <= box.Max.Y && point.Y >= box.Min.Y)
                    return true;
            }

            for (int i = 0; i < points.Count - 1; i++)
            {
                // Cheap filter: a segment is tested against the edges only if its start lies
                // beyond one box side and its end reaches back to that side's line.
                if (((points[i].X < box.Min.X && points[i + 1].X >= box.Min.X) ||
                     (points[i].X > box.Max.X && points[i + 1].X <= box.Max.X) ||
                     (points[i].Y < box.Min.Y && points[i + 1].Y >= box.Min.Y) ||
                     (points[i].Y > box.Max.Y && points[i + 1].Y <= box.Max.Y)))
                {
                    if (SegmentsIntersect(points[i], points[i + 1], box.Min,
                                          new Vector2F(box.Min.X, box.Max.Y)) ||
                        SegmentsIntersect(points[i], points[i + 1],
                                          new Vector2F(box.Min.X, box.Max.Y), box.Max) ||
                        SegmentsIntersect(points[i], points[i + 1], box.Max,
                                          new Vector2F(box.Max.X, box.Min.Y)) ||
                        SegmentsIntersect(points[i], points[i + 1],
                                          new Vector2F(box.Max.X, box.Min.Y), box.Min))
                        return true;
                }
            }

            return false;
        }

        public void RemoveAt(int index)
        {
            points.RemoveAt(index);
        }

        public void RemoveDuplicatePoints()
        {
            RemoveDuplicatePoints(0.000001f);
        }

        /// <summary>
        /// Compares only neighbouring points; minDistance is squared to match GetLengthSquared.
        /// </summary>
        public void RemoveDuplicatePoints(float minDistance)
        {
            minDistance *= minDistance;

            for (int i = 1; i < points.Count; i++)
            {
                if ((points[i - 1] - points[i]).GetLengthSquared() < minDistance)
                {
                    points.RemoveAt(i);
                    // Stays at i so the point that moved into slot i is compared with the same
                    // kept predecessor; (0,0),(0,0),(0,0),(1,0) becomes (0,0),(1,0).
                    i--;
                }
            }
        }

        /// <summary>
        /// Keeps the first and last points and puts n = floor(length / sampleLength) evenly spaced
        /// samples between them. Example: length 10 and spacing 3 give n = 3, startOffset (10-6)/2
        /// = 2, samples at 2, 5 and 8, and five points in all.
        /// </summary>
        public void Resample(float sampleLength)
        {
            if (sampleLength <= 0.0f)
                throw new ArgumentOutOfRangeException("sampleLength", "Sample length must be positive.");

            if (points.Count < 2)
                return;

            float arclength = ComputeArclength();
            int n = (int) (arclength/sampleLength);

            List<Vector2F> list = new List<Vector2F>(n + 2);

            list.Add(points[0]);

            if (n > 0)
            {
                // Centres the samples, so the leftover length is split equally between both ends.
                float startOffset = (arclength - (n - 1)*sampleLength)/2.0f;

                float offset = startOffset;
                float lastArclength = 0.0f;
                float currentArclength = (points[1] - points[0]).GetLength();

                int samplesAdded = 0;
                int current = 0;

                // lastArclength and currentArclength bracket segment current; in exact arithmetic
                // the largest offset, (length + (n-1)*sampleLength)/2, stays below length.
                while (samplesAdded < n)
                {
                    if (currentArclength > offset)
                    {
                        float s = (offset - lastArclength)/(currentArclength - lastArclength);
                        list.Add(points[current + 1]*s + points[current]*(1.0f - s));

                        samplesAdded++;

                        offset = startOffset + samplesAdded*sampleLength;
                    }
                    else
                    {
                        current++;
                        lastArclength = currentArclength;
                        currentArclength += (points[current + 1] - points[current]).GetLength();
                    }
                }
            }

            list.Add(points[points.Count - 1]);

            points = list;
        }

        /// <summary>
        /// Solves both segments' parametric equations: sa and sb are positions along A and B, and a
        /// hit needs both within [0, 1], endpoints included. A zero den means the segments are
        /// parallel or collinear, which is reported as no intersection.
        /// </summary>
        private static bool SegmentsIntersect(Vector2F startPointA, Vector2F endPointA, Vector2F startPointB,
                                              Vector2F endPointB)
        {
            float den = (endPointB.Y - startPointB.Y)*(endPointA.X - startPointA.X) -
                        (endPointB.X - startPointB.X)*(endPointA.Y - startPointA.Y);

            if (den == 0)
                return false;

            float sa = ((endPointB.X - startPointB.X)*(startPointA.Y - startPointB.Y) -
                        (endPointB.Y - startPointB.Y)*(startPointA.X - startPointB.X))/den;

            float sb = ((endPointA.X - startPointA.X)*(startPointA.Y - startPointB.Y) -
                        (endPointA.Y - startPointA.Y)*(startPointA.X - startPointB.X))/den;

            if (sa < 0 || sa > 1 || sb < 0 || sb > 1)
                return false;

            return true;
        }
    }
}
