using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenlefen.Utilities
{
	/// <summary>
	/// Helper object for interpolating between a set of values at specific points in time.
	/// </summary>
	/// <typeparam name="T">Type of object to interpolate.</typeparam>
	[Serializable]
	public class Interpolator<T>
	{
		/// <summary>
		/// points and times are parallel lists kept sorted by strictly increasing time. AddPoint
		/// preserves this.
		/// </summary>
		private List<T> points = new List<T>();
		private List<float> times = new List<float>();
		/// <summary>
		/// Cached interval index that speeds up lookups for times that move forward in small steps.
		/// Inserting points does not update it.
		/// </summary>
		private int lastInterval;

		/// <summary>
		/// A function for computing the result of interpolating between two points with knowledge of the previous point.
		/// </summary>
		/// <param name="start">Starting point.</param>
		/// <param name="end">Ending point.</param>
		/// <param name="previous">Previous point.</param>
		/// <param name="next">Next point.</param>
		/// <param name="t">Interpolation ratio.</param>
		/// <returns>The result of calling the function.</returns>
		public delegate T CubicInterpolationFunction(T start, T end, T previous, T next, float t);

		/// <summary>
		/// A function for computing the result of interpolating between two points without knowledge of the previous point.
		/// </summary>
		/// <param name="start">Starting point.</param>
		/// <param name="end">Ending point.</param>
		/// <param name="t">Interpolation ratio.</param>
		/// <returns>The result of calling the function.</returns>
		public delegate T LinearInterpolationFunction(T start, T end, float t);

		/// <summary>
		/// Gets the number of control points.
		/// </summary>
		public int Count
		{
			get { return times.Count; }
		}

		/// <summary>
		/// Adds a control point.  Throws an exception if a point already exists at the specified time.
		/// </summary>
		/// <param name="point">Control point.</param>
		/// <param name="time">Time.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">If a control point already exists at this time.</exception>
		public void AddPoint(T point, float time)
		{
			// Appending and prepending are O(1) and O(n) fast paths. The first point and times
			// outside the current range skip the search.
			if (times.Count == 0 || time > times[times.Count - 1])
			{
				// Control point is last point.
				points.Add(point);
				times.Add(time);
			}
			else if (time < times[0])
			{
				// Control point is first point.
				points.Insert(0, point);
				times.Insert(0, time);
			}
			else
			{
				// The time is inside [first, last], so FindInterval returns i with times[i] <=
				// time <= times[i+1].
				int index = FindInterval(time);

				// Duplicate times would make the interval width zero and break ValueCrossing.
				if (time == times[index] || time == times[index + 1])
					throw new ArgumentOutOfRangeException("time", "Control points must have unique times.");

				// Control point is in the middle.
				points.Insert(index + 1, point);
				times.Insert(index + 1, time);
			}
		}

/// <summary>
		/// Wrapper for interpolating values.
		/// </summary>
		/// <typeparam name="T">Type of values.</typeparam>
		/// <param name="time">Desired time.</param>
		/// <param name="f">Interpolation method.</param>
		/// <returns>Interpolated value.</returns>
		public T Interpolate(float time, CubicInterpolationFunction f)
		{
			if (times.Count == 0)
				throw new InvalidOperationException("There must be at least one control point to interpolate.");

			// Clamps to the end points by passing the same point as all four inputs with t = 0. A
			// single point always returns through this path.
			if (time <= times[0])
			{
				// Time was before first control point.
				return f(points[0], points[0], points[0], points[0], 0);
			}

			if (time >= times[times.Count - 1])
			{
				// Time was after last control point.
				return f(points[times.Count - 1], points[times.Count - 1], points[times.Count - 1], points[times.Count - 1], 0);
			}

			// Find the time interval that the time exists.
			int index = FindIntervalFromPrevious(time);
			// At the ends the missing neighbour repeats the boundary point, which flattens the
			// tangent there.
			int previousIndex = (index > 0) ? index - 1 : 0;
			int nextIndex = (index + 2 < points.Count) ? index + 2 : points.Count - 1;

			// Compute a normalized range.
			float t = Functions.ValueCrossing(times[index], times[index + 1], time);

			// Create a transition point.
			return f(points[index], points[index + 1], points[previousIndex], points[nextIndex], t);
		}

		/// <summary>
		/// Wrapper for interpolating values.
		/// </summary>
		/// <typeparam name="T">Type of values.</typeparam>
		/// <param name="time">Desired time.</param>
		/// <param name="f">Interpolation method.</param>
		/// <returns>Interpolated value.</returns>
		public T Interpolate(float time, LinearInterpolationFunction f)
		{
			if (times.Count == 0)
				throw new InvalidOperationException("There must be at least one control point to interpolate.");

			if (time <= times[0])
			{
				// Time was before first control point.
				return f(points[0], points[0], 0);
			}

			if (time >= times[times.Count - 1])
			{
				// Time was after last control point.
				return f(points[times.Count - 1], points[times.Count - 1], 0);
			}

			// Find the time interval that the time exists.
			int index = FindIntervalFromPrevious(time);

			// Compute a normalized range.
			float t = Functions.ValueCrossing(times[index], times[index + 1], time);

			// Create a transition point.
			return f(points[index], points[index + 1], t);
		}

		/// <summary>
		/// Efficient method to find the index of the lower control point.
		/// </summary>
		/// <param name="time">Time between control points.</param>
		/// <returns>The index of the lower control point.</returns>
		protected int FindInterval(float time)
		{
			// Binary search to find time values.
			int lowIndex = 0;
			int highIndex = times.Count - 1;

			// Narrows the range until the two indices are adjacent. On an exact hit both are set
			// to the match, and the loop exits returning it.
			while (lowIndex + 1 < highIndex)
			{
				int midIndex = (lowIndex + highIndex) / 2;
				if (times[midIndex] == time)
					lowIndex = highIndex = midIndex;
				else if (times[midIndex] < time)
					lowIndex = midIndex;
				else if (times[midIndex] > time)
					highIndex = midIndex;
			}

			// If time equals the last time, the hit sets lowIndex to the final index. A caller
			// then reading index + 1 would be out of range. Interpolate and AddPoint handle that
			// time before reaching this point.
			return lowIndex;
		}

		/// <summary>
		/// Efficient method to find the index of the lower control point, with a known previous control point.
		/// </summary>
		/// <param name="time">Time between control points.</param>
		/// <returns>The index of the lower control point.</returns>
		protected int FindIntervalFromPrevious(float time)
		{
			int index = lastInterval;

			// Checks only the next interval before falling back to the binary search, which suits
			// forward playback.
			if (time > times[index + 1])
				++index;

			// The extra check is needed because a cached index from a stale or smaller list, or a
			// backward jump, can leave the time outside the interval.
			if (time < times[index] || time > times[index + 1])
				index = FindInterval(time);

			lastInterval = index;
			return index;
		}

		/// <summary>
		/// Gets the control point at the specified index.
		/// </summary>
		/// <param name="index">The index of the control point.</param>
		/// <returns>The control point at the specified index.</returns>
		public T GetPoint(int index)
		{
			return points[index];
		}

		/// <summary>
		/// Gets the time where the control point at the specified index is located.
		/// </summary>
		/// <param name="index">The index of the control point.</param>
		/// <returns>The time where the control point at the specified index is located.</returns>
		public float GetTime(int index)
		{
			return times[index];
		}
	}
}
