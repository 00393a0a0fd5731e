/*
 * Stores three Euler angles in degrees, each wrapped into [0, 360) by its setter, plus the order
 * in which the axis rotations apply. ToMatrix composes the three single-axis matrices in that
 * order, and Inverse reverses the order while negating the angles. FromQuaternion and
 * FromRotationMatrix extract angles and return the default XZY order. Equality, hashing and the
 * operators compare the order and the exact stored angles.
 */
using System;
using System.Xml.Serialization;

using Sharp3D.Math.Core;

namespace Fenlefen.Utilities
{
	[Serializable]
	public class Rotation
	{
		private const float oneEightyOverPi = (float)(180.0/System.Math.PI);
		private const float piOverOneEighty = (float)(System.Math.PI/180.0);
		
		/// <summary>
		/// Angles in degrees, kept in [0, 360) by the property setters. Copy, Equals and the hash
		/// read these fields directly.
		/// </summary>
		float x, y, z;
		RotateOrder order;

		public Rotation() : this(0, 0, 0, RotateOrder.XZY) { }

        public Rotation(float x, float y, float z) : this(x, y, z, RotateOrder.XZY) { }

        public Rotation(float x, float y, float z, RotateOrder order) 
        {
            X = x;
            Y = y;
            Z = z;
            Order = order;
        }

		public RotateOrder Order
		{
			get { return order; }
			set { order = value; }
		}

		public float X
		{
			get { return x; }
			set
			{
				x = value;
				// Normalises to [0, 360), e.g. 370 becomes 10, -30 becomes 330 and -360 becomes 0.
				if ( x >= 360 ) x %= 360;
				else if ( x < 0 ) x = (360 + x % 360) % 360;
			}
		}

		public float XRadians
		{
			// The getter converts the stored degrees, so setting -π/2 radians stores 270 degrees
			// and reads back as 3π/2.
			get { return X * piOverOneEighty; }
			set { X = value * oneEightyOverPi; }
		}

		public float Y
		{
			get { return y; }
			set
			{
				y = value;
				if ( y >= 360 ) y %= 360;
				else if ( y < 0 ) y = (360 + y % 360) % 360;
			}
		}

		public float YRadians
		{
			get { return Y * piOverOneEighty; }
			set { Y = value * oneEightyOverPi; }
		}

		public float Z
		{
			get { return z; }
			set
			{
				z = value;
				if ( z >= 360 ) z %= 360;
				if ( z < 0 ) z = (360 + z % 360) % 360;
			}
		}

		public float ZRadians
		{
			get { return Z * piOverOneEighty; }
			set { Z = value * oneEightyOverPi; }
		}

        public Rotation Copy()
        {
            return new Rotation(x, y, z, order);
        }

        public bool Equals(Rotation r)
        {
            // Angles are compared exactly, so rotations that differ only by rounding, such as
            // 359.9999 and 0 degrees, are unequal.
            if (r != null)
                return order == r.order && x == r.x && y == r.y && z == r.z;
            
            return false;
        }

        /// <summary>
        /// Reverses the axis sequence, so XZY becomes YZX. The default branch maps the remaining
        /// order, ZYX, to XYZ.
        /// </summary>
        public Rotation Inverse()
        {
            RotateOrder o;
            switch (order)
            {
                case RotateOrder.XYZ:
                    o = RotateOrder.ZYX;
                    break;
                case RotateOrder.XZY:
                    o = RotateOrder.YZX;
                    break;
                case RotateOrder.YXZ:
                    o = RotateOrder.ZXY;
                    break;
                case RotateOrder.YZX:
                    o = RotateOrder.XZY;
                    break;
                case RotateOrder.ZXY:
                    o = RotateOrder.YXZ;
                    break;
                default:
                    o = RotateOrder.XYZ;
                    break;
            }
			// The setters wrap the negated angles, so 30 becomes 330. With the reversed order,
			// ToMatrix multiplies the single-axis inverses in reverse sequence, which gives the
			// inverse matrix.
			return new Rotation(-X, -Y, -Z, o);
        }

        /// <summary>
        /// Builds the standard rotation about each axis for column vectors, then multiplies them so
        /// that the first axis named in the order is the rightmost factor and acts first.
        /// </summary>
        public Matrix3F ToMatrix()
        {
			// x
			float s = MathFunctions.Sin(XRadians);
			float c = MathFunctions.Cos(XRadians);

			Matrix3F x = Matrix3F.Identity;
			x.M22 = c;
			x.M23 = -s;
			x.M32 = s;
			x.M33 = c;

			// y
			s = MathFunctions.Sin(YRadians);
			c = MathFunctions.Cos(YRadians);

			Matrix3F y = Matrix3F.Identity;
			y.M11 = c;
			y.M13 = s;
			y.M31 = -s;
			y.M33 = c;

			// z
			s = MathFunctions.Sin(ZRadians);
			c = MathFunctions.Cos(ZRadians);

			Matrix3F z = Matrix3F.Identity;
			z.M11 = c;
			z.M12 = -s;
			z.M21 = s;
			z.M22 = c;

            Matrix3F result;
            // For XYZ the product is z*y*x, so a vector is turned about X, then Y, then Z. ZYX and
            // any unlisted value fall to the default x*y*z.
            switch (order)
            {
                case RotateOrder.XYZ:
                    result = z*y*x;
                    break;
                case RotateOrder.XZY:
                    result = y*z*x;
                    break;
                case RotateOrder.YXZ:
                    result = z*x*y;
                    break;
                case RotateOrder.YZX:
                    result = x*z*y;
                    break;
                case RotateOrder.ZXY:
                    result = y*x*z;
                    break;
                default:
                    result = x*y*z;
                    break;
            }

            return result;
        }

        public QuaternionF ToQuaternion()
        {
            return RotationMatrixToQuaternion(ToMatrix());
        }

        public static Rotation FromQuaternion(QuaternionF q)
        {
            Rotation result = new Rotation();
            float sqw = q.W * q.W;
            float sqx = q.X * q.X;
            float sqy = q.Y * q.Y;
            float sqz = q.Z * q.Z;
            float length = sqw + sqx + sqy + sqz; // (if normalised is one, otherwise is correction factor)
            // length is the squared norm, so the tests and the Asin also work on quaternions that
            // are not normalised. When q.X*q.Y + q.Z*q.W exceeds 0.499 of it, sin Z exceeds 0.998,
            // which is Z beyond about 86.4 degrees. There X and Y cannot be separated, so X is set
            // to 0 and the whole turn goes into Y.
            if (q.X * q.Y + q.Z * q.W > 0.499f * length)
            {
                result.XRadians = 0;
                result.YRadians = 2 * (float)System.Math.Atan2(q.X, q.W);
                result.ZRadians = (float)(System.Math.PI/2);
            }
            else if (q.X * q.Y + q.Z * q.W < -0.499f * length)
            {
                result.XRadians = 0;
				result.YRadians = -2 * (float)System.Math.Atan2(q.X, q.W);
				result.ZRadians = -(float)(System.Math.PI / 2);
            }
            else
            {
                // Atan2 returns values in (-π, π], which the radian setters wrap, so -π/4 is
                // stored as 315 degrees.
                result.XRadians = (float)System.Math.Atan2(2 * q.X * q.W - 2 * q.Y * q.Z, sqw - sqx + sqy - sqz);
                result.YRadians = (float)System.Math.Atan2(2 * q.Y * q.W - 2 * q.X * q.Z, sqw + sqx - sqy - sqz);
                result.ZRadians = (float)System.Math.Asin((2 * q.X * q.Y + 2 * q.Z * q.W) / length);

            }
            return result;
        }

		public static Rotation FromRotationMatrix(Matrix3F m)
		{
			Rotation result = new Rotation();
			// The element formulas match the XZY product y*z*x, in which M21 equals sin Z. Near
			// ±1, beyond about 86.4 degrees, X is fixed at 0 and the remaining turn goes into Y.
			if (m.M21 > 0.998f ) { // singularity at north pole
				result.XRadians = 0;
				result.YRadians = (float)System.Math.Atan2(m.M13, m.M33);
				result.ZRadians = (float)System.Math.PI/2;
			} else if (m.M21 < -0.998f ) { // singularity at south pole
				result.XRadians = 0;
				result.YRadians = (float)System.Math.Atan2(m.M13, m.M33);
				result.ZRadians = -(float)System.Math.PI/2;
			} else {
				result.XRadians = (float)System.Math.Atan2(-m.M23,m.M22);
				result.YRadians = (float)System.Math.Atan2(-m.M31,m.M11);
				result.ZRadians = (float)System.Math.Asin(m.M21);
			}
			return result;
		}

		/// <summary>
		/// Uses the unit-quaternion formula. The input is not normalised here, so a quaternion of
		/// any other length gives a matrix that is not orthonormal.
		/// </summary>
		public static Matrix3F QuaternionToRotationMatrix(QuaternionF q)
		{
			float Two_X = 2*q.X;
			float Two_Y = 2*q.Y;
			float Two_Z = 2*q.Z;

			float Two_XW = Two_X*q.W;
			float Two_YW = Two_Y*q.W;
			float Two_ZW = Two_Z*q.W;

			float Two_XX = Two_X*q.X;
			float Two_YX = Two_Y*q.X;
			float Two_ZX = Two_Z*q.X;

			float Two_YY = Two_Y*q.Y;
			float Two_ZY = Two_Z*q.Y;

			float Two_ZZ = Two_Z*q.Z;

			return new Matrix3F(1 - Two_YY - Two_ZZ,     Two_YX - Two_ZW,     Two_ZX + Two_YW,
			                           Two_YX + Two_ZW, 1 - Two_XX - Two_ZZ,     Two_ZY - Two_XW, 
			                           Two_ZX - Two_YW,     Two_ZY + Two_XW, 1 - Two_XX - Two_YY);
		}

		public static QuaternionF RotationMatrixToQuaternion(Matrix3F m)
		{
			QuaternionF q = new QuaternionF();
			
			float trace = m.Trace();
			// Takes the square root of the largest available term so that S stays well away from
			// zero before the division. For the identity matrix, the trace is 3, S = 2, W = 1, S
			// then becomes 0.25, and X, Y and Z are 0.
			if (trace > 0)
			{
				float S = MathFunctions.Sqrt(trace + 1);
				q.W = .5f*S;
				S = .5f/S;
				q.X = (m.M32 - m.M23)*S;
				q.Y = (m.M13 - m.M31)*S;
				q.Z = (m.M21 - m.M12)*S;
			}
			else
			{
				float S;
				if ((m.M11 > m.M22) && (m.M11 > m.M33))
				{
					S = MathFunctions.Sqrt(m.M11 - m.M22 - m.M33 + 1);
					q.X = .5f*S;
					S = .5f/S;
					q.Y = (m.M21 + m.M12)*S;
					q.Z = (m.M13 + m.M31)*S;
					q.W = (m.M32 - m.M23)*S;
				} 
				else if (m.M22 > m.M33)
				{
					S = MathFunctions.Sqrt(m.M22 - m.M11 - m.M33 + 1);
					q.Y = .5f*S;
					S = .5f/S;
					q.X = (m.M21 + m.M12)*S;
					q.Z = (m.M32 + m.M23)*S;
					q.W = (m.M13 - m.M31)*S;
				}
				else
				{
					S = MathFunctions.Sqrt(m.M33 - m.M11 - m.M22 + 1);
					q.Z = .5f*S;
					S = .5f/S;
					q.X = (m.M13 + m.M31)*S;
					q.Y = (m.M32 + m.M23)*S;
					q.W = (m.M21 - m.M12)*S;
				}
			}
			
			return q;
		}

		/// <summary>
		/// Uses the same four fields as Equals, so equal rotations hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return order.GetHashCode() ^ x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Rotation);
		}

        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3})", x, y, z, order.ToString());
        }

        public static bool operator ==(Rotation u, Rotation v)
        {
            // object.Equals returns true for two nulls and false for exactly one null. Otherwise
            // it calls Equals(object).
            return object.Equals(u, v);
        }

        public static bool operator !=(Rotation u, Rotation v)
        {
            return !object.Equals(u, v);
        }
	}
}
