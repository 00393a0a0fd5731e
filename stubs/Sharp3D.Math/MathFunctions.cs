// Replacement for Sharp3D.Math, the vector-maths library, which no package registry here serves.
// It holds only the members Fenlefen calls, doing real maths.
using System;

namespace Sharp3D.Math.Core
{
	/// <summary>
	/// Single-precision maths helpers.
	/// </summary>
	public static class MathFunctions
	{
		/// <summary>
		/// Default tolerance of <see cref="ApproxEquals(float, float)"/>: 2^-21.
		/// </summary>
		private const float EpsilonF = 4.76837158203125E-7f;

		/// <summary>
		/// Tells whether |a - b| &lt;= 2^-21.
		/// </summary>
		public static bool ApproxEquals(float a, float b)
		{
			return ApproxEquals(a, b, EpsilonF);
		}

		/// <summary>
		/// Tells whether |a - b| &lt;= tolerance.
		/// </summary>
		public static bool ApproxEquals(float a, float b, float tolerance)
		{
			return System.Math.Abs(a - b) <= tolerance;
		}

		/// <summary>
		/// Sine of an angle in radians.
		/// </summary>
		public static float Sin(float angle)
		{
			return (float)System.Math.Sin(angle);
		}

		/// <summary>
		/// Cosine of an angle in radians.
		/// </summary>
		public static float Cos(float angle)
		{
			return (float)System.Math.Cos(angle);
		}

		/// <summary>
		/// Tangent of an angle in radians.
		/// </summary>
		public static float Tan(float angle)
		{
			return (float)System.Math.Tan(angle);
		}

		/// <summary>
		/// Square root.
		/// </summary>
		public static float Sqrt(float value)
		{
			return (float)System.Math.Sqrt(value);
		}
	}
}
