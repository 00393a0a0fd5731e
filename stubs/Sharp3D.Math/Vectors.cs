// Replacement for Sharp3D.Math, the vector-maths library, which no package registry here serves.
// It holds only the members Fenlefen calls, doing real maths: value types, exact component
// equality, Normalize in place (DivideByZeroException on a zero vector), static products.
using System;

namespace Sharp3D.Math.Core
{
	/// <summary>
	/// A 2D vector of single-precision components.
	/// </summary>
	[Serializable]
	public struct Vector2F
	{
		/// <summary>
		/// The X component.
		/// </summary>
		public float X;

		/// <summary>
		/// The Y component.
		/// </summary>
		public float Y;

		/// <summary>
		/// Creates a vector from its components.
		/// </summary>
		public Vector2F(float x, float y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Gets the component at the given index (0 for X, 1 for Y).
		/// </summary>
		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0:
						return X;
					case 1:
						return Y;
					default:
						throw new IndexOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Returns the length of the vector.
		/// </summary>
		public float GetLength()
		{
			return (float)System.Math.Sqrt(X * X + Y * Y);
		}

		/// <summary>
		/// Returns the squared length of the vector.
		/// </summary>
		public float GetLengthSquared()
		{
			return X * X + Y * Y;
		}

		/// <summary>
		/// Scales the vector to unit length in place.
		/// </summary>
		/// <exception cref="DivideByZeroException">The vector has zero length.</exception>
		public void Normalize()
		{
			float length = GetLength();
			if (length == 0)
				throw new DivideByZeroException("Cannot normalize a vector of zero length.");

			X /= length;
			Y /= length;
		}

		/// <summary>
		/// Returns the dot product of two vectors.
		/// </summary>
		public static float DotProduct(Vector2F u, Vector2F v)
		{
			return u.X * v.X + u.Y * v.Y;
		}

		public static Vector2F operator +(Vector2F u, Vector2F v)
		{
			return new Vector2F(u.X + v.X, u.Y + v.Y);
		}

		public static Vector2F operator -(Vector2F u, Vector2F v)
		{
			return new Vector2F(u.X - v.X, u.Y - v.Y);
		}

		public static Vector2F operator -(Vector2F u)
		{
			return new Vector2F(-u.X, -u.Y);
		}

		public static Vector2F operator *(Vector2F u, float s)
		{
			return new Vector2F(u.X * s, u.Y * s);
		}

		public static Vector2F operator *(float s, Vector2F u)
		{
			return new Vector2F(s * u.X, s * u.Y);
		}

		public static bool operator ==(Vector2F u, Vector2F v)
		{
			return u.X == v.X && u.Y == v.Y;
		}

		public static bool operator !=(Vector2F u, Vector2F v)
		{
			return !(u == v);
		}

		/// <summary>
		/// Exact component-wise equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is Vector2F && this == (Vector2F)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ (Y.GetHashCode() * 397);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", X, Y);
		}
	}

	/// <summary>
	/// A 3D vector of single-precision components.
	/// </summary>
	[Serializable]
	public struct Vector3F
	{
		/// <summary>
		/// The zero vector.
		/// </summary>
		public static readonly Vector3F Zero = new Vector3F(0, 0, 0);

		/// <summary>
		/// The X component.
		/// </summary>
		public float X;

		/// <summary>
		/// The Y component.
		/// </summary>
		public float Y;

		/// <summary>
		/// The Z component.
		/// </summary>
		public float Z;

		/// <summary>
		/// Creates a vector from its components.
		/// </summary>
		public Vector3F(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>
		/// Gets or sets the component at the given index (0, 1, 2 for X, Y, Z).
		/// </summary>
		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0:
						return X;
					case 1:
						return Y;
					case 2:
						return Z;
					default:
						throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
					case 0:
						X = value;
						break;
					case 1:
						Y = value;
						break;
					case 2:
						Z = value;
						break;
					default:
						throw new IndexOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Returns the length of the vector.
		/// </summary>
		public float GetLength()
		{
			return (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);
		}

		/// <summary>
		/// Returns the squared length of the vector.
		/// </summary>
		public float GetLengthSquared()
		{
			return X * X + Y * Y + Z * Z;
		}

		/// <summary>
		/// Scales the vector to unit length in place.
		/// </summary>
		/// <exception cref="DivideByZeroException">The vector has zero length.</exception>
		public void Normalize()
		{
			float length = GetLength();
			if (length == 0)
				throw new DivideByZeroException("Cannot normalize a vector of zero length.");

			X /= length;
			Y /= length;
			Z /= length;
		}

		/// <summary>
		/// Returns a unit-length copy of the vector, leaving this one unchanged.
		/// </summary>
		/// <exception cref="DivideByZeroException">The vector has zero length.</exception>
		public Vector3F GetUnit()
		{
			Vector3F unit = this;
			unit.Normalize();
			return unit;
		}

		/// <summary>
		/// Returns the dot product of two vectors.
		/// </summary>
		public static float DotProduct(Vector3F u, Vector3F v)
		{
			return u.X * v.X + u.Y * v.Y + u.Z * v.Z;
		}

		/// <summary>
		/// Returns the right-handed cross product u x v.
		/// </summary>
		public static Vector3F CrossProduct(Vector3F u, Vector3F v)
		{
			return new Vector3F(
				u.Y * v.Z - u.Z * v.Y,
				u.Z * v.X - u.X * v.Z,
				u.X * v.Y - u.Y * v.X);
		}

		public static Vector3F operator +(Vector3F u, Vector3F v)
		{
			return new Vector3F(u.X + v.X, u.Y + v.Y, u.Z + v.Z);
		}

		public static Vector3F operator -(Vector3F u, Vector3F v)
		{
			return new Vector3F(u.X - v.X, u.Y - v.Y, u.Z - v.Z);
		}

		public static Vector3F operator *(Vector3F u, float s)
		{
			return new Vector3F(u.X * s, u.Y * s, u.Z * s);
		}

		public static Vector3F operator *(float s, Vector3F u)
		{
			return new Vector3F(s * u.X, s * u.Y, s * u.Z);
		}

		public static Vector3F operator /(Vector3F u, float s)
		{
			return new Vector3F(u.X / s, u.Y / s, u.Z / s);
		}

		public static bool operator ==(Vector3F u, Vector3F v)
		{
			return u.X == v.X && u.Y == v.Y && u.Z == v.Z;
		}

		public static bool operator !=(Vector3F u, Vector3F v)
		{
			return !(u == v);
		}

		/// <summary>
		/// Exact component-wise equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is Vector3F && this == (Vector3F)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2})", X, Y, Z);
		}
	}

	/// <summary>
	/// A 4D (homogeneous) vector of single-precision components.
	/// </summary>
	[Serializable]
	public struct Vector4F
	{
		private float x, y, z, w;

		/// <summary>
		/// Creates a vector from its components.
		/// </summary>
		public Vector4F(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		/// <summary>
		/// Gets the X component.
		/// </summary>
		public float X
		{
			get
			{
				return x;
			}
		}

		/// <summary>
		/// Gets the Y component.
		/// </summary>
		public float Y
		{
			get
			{
				return y;
			}
		}

		/// <summary>
		/// Gets the Z component.
		/// </summary>
		public float Z
		{
			get
			{
				return z;
			}
		}

		/// <summary>
		/// Gets the W component.
		/// </summary>
		public float W
		{
			get
			{
				return w;
			}
		}
	}
}
