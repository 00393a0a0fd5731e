using Sharp3D.Math.Core;
using System;

namespace Fenlefen.Utilities
{
	/// <summary>
	/// A static class containing helper functions.
	/// </summary>
	public static class Functions
	{
		/// <summary>
		/// Modifies a number to avoid being equal to a "bad" value, for example to avoid division by zero.
		/// </summary>
		/// <param name="value">The number to check and adjust if necessary.</param>
		/// <param name="avoid">The number to avoid.</param>
		/// <returns>An equal number if it was not equal to the "bad" number, or a number slightly smaller or larger than the "bad" number.</returns>
		public static float AvoidValue(float value, float avoid)
		{
			// The default tolerance is about 2^-21.
			return AvoidValue(value, avoid, 4.7683716e-07F);
		}

		/// <summary>
		/// Modifies a number to avoid being equal to a "bad" value, for example to avoid division by zero.
		/// </summary>
		/// <param name="value">The number to check and adjust if necessary.</param>
		/// <param name="avoid">The number to avoid.</param>
		/// <param name="tolerance">How close (in absolute value) a number is allowed to be before considered "equal".</param>
		/// <returns>An equal number if it was not equal to the "bad" number, or a number slightly smaller or larger than the "bad" number.</returns>
		public static float AvoidValue(float value, float avoid, float tolerance)
		{
			if (MathFunctions.ApproxEquals(value, avoid, tolerance))
			{
				// Pushes the value to the near edge of the tolerance band on its own side. A value
				// exactly equal to avoid goes to avoid + tolerance.
				if (value < avoid)
					value = avoid - tolerance;
				else
					value = avoid + tolerance;
			}

			return value;
		}

		/// <summary>
		/// Modifies a number to avoid being zero, for example to avoid division by zero.
		/// </summary>
		/// <param name="value">The number to check and adjust if necessary.</param>
		/// <returns>The same number if it was not zero, or a number slightly larger or smaller than zero if it was.</returns>
		public static float AvoidZero(float value)
		{
			return AvoidZero(value, 4.7683716e-07F);
		}

		/// <summary>
		/// Modifies a number to avoid being zero, for example to avoid division by zero.
		/// </summary>
		/// <param name="value">The number to check and adjust if necessary.</param>
		/// <param name="tolerance">How close (in absolute value) a number is allowed to be to zero before considered "equal".</param>
		/// <returns>The same number if it was not zero, or a number slightly larger or smaller than zero if it was.</returns>
		public static float AvoidZero(float value, float tolerance)
		{
			if (Math.Abs(value) < tolerance)
			{
				// Exactly zero, including -0, becomes +tolerance, because -0 < 0 is false.
				if (value < 0)
					value = -tolerance;
				else
					value = tolerance;
			}

			return value;
		}

		/// <summary>
		/// Clamps a value so it is in the range [0,1].
		/// </summary>
		/// <param name="value">A value.</param>
		/// <returns>The given value if it is in the range [0,1], otherwise its clamped equivalent.</returns>
		public static float ClampRange(float value)
		{
			// NaN input comes back as NaN, because Math.Max and Math.Min pass NaN through.
			return Math.Min(Math.Max(value, 0.0F), 1.0F);
		}

		/// <summary>
		/// Clamps a value so it is within a given range.
		/// </summary>
		/// <param name="value">A value.</param>
		/// <param name="min">The minimum value.</param>
		/// <param name="max">The maximum value.</param>
		/// <returns>The given value if it is in the range [min,max], otherwise its clamped equivalent.</returns>
		public static float ClampRange(float value, float min, float max)
		{
			return Math.Min(Math.Max(value, min), max);
		}

		/// <summary>
		/// Clamps an integer value so it is within a given range.
		/// </summary>
		/// <param name="value">A value.</param>
		/// <param name="min">The minimum value.</param>
		/// <param name="max">The maximum value.</param>
		/// <returns>The given value if it is in the range [min,max], otherwise its clamped equivalent.</returns>
		public static int ClampRange(int value, int min, int max)
		{
			return Math.Min(Math.Max(value, min), max);
		}

		/// <summary>
		/// Determines if an integer is a power of two.
		/// </summary>
		/// <param name="number">A number.</param>
		/// <returns><c>true</c> if the number is a power of two.</returns>
		public static bool IsPowerOfTwo(int number)
		{
			// Zero and negative numbers are never powers of two.
			if (number < 1)
				return false;

			// Shifts right until the lowest set bit reaches bit 0. The number is a power of two
			// only if no other bit remains. The loop covers bits 0 to 30, which is every bit a
			// positive int can have.
			for (int i = 0; i < sizeof(int) * 8 - 1; i++)
			{
				if ((number & 1) == 1)
					return (number >> 1) == 0;
				number >>= 1;
			}
			return false;
		}

		/// <summary>
		/// Shuffles an array using a random number generator.
		/// </summary>
		/// <typeparam name="T">Type of array objects.</typeparam>
		/// <param name="array">An array.</param>
		public static void Shuffle<T>(T[] array)
		{
			// A new Random per call is seeded from the clock, so rapid repeated calls can shuffle
			// the same way.
			Shuffle(array, new Random());
		}

		/// <summary>
		/// Shuffles an array using a random number generator with a specified seed.
		/// </summary>
		/// <typeparam name="T">Type of array objects.</typeparam>
		/// <param name="array">An array.</param>
		/// <param name="seed">A seed.</param>
		public static void Shuffle<T>(T[] array, int seed)
		{
			Shuffle(array, new Random(seed));
		}

		private static void Shuffle<T>(T[] array, Random randomGenerator)
		{
			int count = array.Length;

			// Fisher-Yates shuffle: position i swaps with a uniformly chosen index in [i, count).
			// Next(count - i) is always below count - i, so the index stays in bounds.
			for (int i = 0; i < array.Length; i++)
				Swap(ref array[i], ref array[i + randomGenerator.Next(count - i)]);
		}

		/// <summary>
		/// Swaps two values.
		/// </summary>
		/// <typeparam name="T">Type of values.</typeparam>
		/// <param name="itemA">First item to swap.</param>
		/// <param name="itemB">Second item to swap.</param>
		public static void Swap<T>(ref T itemA, ref T itemB)
		{
			T temp = itemA;
			itemA = itemB;
			itemB = temp;
		}

		/// <summary>
		/// Converts a 3x3 rotation matrix into a 4x4 homogeneous transformation rotation matrix.
		/// </summary>
		/// <param name="matrix">Rotation matrix.</param>
		/// <returns>A homogeneous rotation matrix.</returns>
		public static Matrix4F ToHomogeneous(Matrix3F matrix)
		{
			return new Matrix4F(matrix.M11, matrix.M12, matrix.M13, 0,
				matrix.M21, matrix.M22, matrix.M23, 0,
				matrix.M31, matrix.M32, matrix.M33, 0,
				0, 0, 0, 1);
		}

		/// <summary>
		/// Transforms a 3D point with a homogeneous matrix.
		/// </summary>
		/// <param name="transformMatrix">Transformation matrix.</param>
		/// <param name="point">3-dimensional coordinate point.</param>
		/// <returns>The point transformed by the matrix.</returns>
		public static Vector3F TransformPoint(Matrix4F transformMatrix, Vector3F point)
		{
			Vector4F vector = transformMatrix * new Vector4F(point.X, point.Y, point.Z, 1);
			// Divides by w for projective matrices. For affine matrices w is 1 and the point is
			// unchanged.
			return new Vector3F(vector.X, vector.Y, vector.Z) * (1.0F / vector.W);
		}

		/// <summary>
		/// Computes the value where a function crossed a given value, using two domain/range pairs.
		/// </summary>
		/// <param name="valueA">First range value.</param>
		/// <param name="valueB">Second range value.</param>
		/// <param name="target">Desired range value.</param>
		/// <returns>The crossing value.</returns>
		public static float ValueCrossing(float valueA, float valueB, float target)
		{
			// Only when all three values are approximately equal is the midpoint returned. If A
			// equals B but target differs, the division yields infinity or NaN.
			if (MathFunctions.ApproxEquals(valueA, valueB) && MathFunctions.ApproxEquals(valueA, target) && MathFunctions.ApproxEquals(valueB, target))
				return 0.5F;

			// Linear fraction of the way from A to B. For A = 2, B = 6 and target 3, this gives
			// 0.25.
			return ((target - valueA) / (valueB - valueA));
		}

		/// <summary>
		/// Computes the value where a function, which crossed zero at one domain, crosses zero at another domain.
		/// </summary>
		/// <param name="valueA">First range value.</param>
		/// <param name="valueB">Second range value.</param>
		/// <returns>The zero-crossing value.</returns>
		public static float ZeroCrossing(float valueA, float valueB)
		{
			return ValueCrossing(valueA, valueB, 0.0F);
		}
	}
}
