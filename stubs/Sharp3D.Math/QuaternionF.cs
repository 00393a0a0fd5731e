// Replacement for Sharp3D.Math, the vector-maths library, which no package registry here serves.
// It holds only the members Fenlefen calls, doing real maths.
using System;

namespace Sharp3D.Math.Core
{
	/// <summary>
	/// A quaternion w + xi + yj + zk of single-precision components.
	/// </summary>
	[Serializable]
	public struct QuaternionF
	{
		/// <summary>
		/// The scalar part.
		/// </summary>
		public float W;

		/// <summary>
		/// The i component.
		/// </summary>
		public float X;

		/// <summary>
		/// The j component.
		/// </summary>
		public float Y;

		/// <summary>
		/// The k component.
		/// </summary>
		public float Z;

		/// <summary>
		/// Creates a quaternion from its scalar part w and vector part (x, y, z).
		/// </summary>
		public QuaternionF(float w, float x, float y, float z)
		{
			W = w;
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>
		/// Scales the quaternion to unit length in place. The norm and the division are computed in
		/// double, so a quaternion that is already of unit length keeps its exact value.
		/// </summary>
		/// <exception cref="DivideByZeroException">The quaternion has zero length.</exception>
		public void Normalize()
		{
			double norm = System.Math.Sqrt((double)W * W + (double)X * X + (double)Y * Y + (double)Z * Z);
			if (norm == 0)
				throw new DivideByZeroException("Cannot normalize a quaternion of zero length.");

			W = (float)(W / norm);
			X = (float)(X / norm);
			Y = (float)(Y / norm);
			Z = (float)(Z / norm);
		}

		/// <summary>
		/// Returns the 4D dot product of two quaternions.
		/// </summary>
		public static float DotProduct(QuaternionF p, QuaternionF q)
		{
			return p.W * q.W + p.X * q.X + p.Y * q.Y + p.Z * q.Z;
		}

		public static QuaternionF operator +(QuaternionF p, QuaternionF q)
		{
			return new QuaternionF(p.W + q.W, p.X + q.X, p.Y + q.Y, p.Z + q.Z);
		}

		public static QuaternionF operator -(QuaternionF p, QuaternionF q)
		{
			return new QuaternionF(p.W - q.W, p.X - q.X, p.Y - q.Y, p.Z - q.Z);
		}

		public static QuaternionF operator *(float s, QuaternionF q)
		{
			return new QuaternionF(s * q.W, s * q.X, s * q.Y, s * q.Z);
		}

		/// <summary>
		/// Exact component-wise equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is QuaternionF))
				return false;

			QuaternionF q = (QuaternionF)obj;
			return W == q.W && X == q.X && Y == q.Y && Z == q.Z;
		}

		public override int GetHashCode()
		{
			return W.GetHashCode() ^ (X.GetHashCode() * 397) ^ (Y.GetHashCode() * 7919) ^ (Z.GetHashCode() * 104729);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2}, {3})", W, X, Y, Z);
		}
	}
}
