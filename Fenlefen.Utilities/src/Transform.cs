using System;
using Fenlefen.Utilities;
using Sharp3D.Math.Core;

namespace Fenlefen.Utilities
{
	/// <summary>
	/// This class holds a single spatial transform with translation, rotation, and scale.
	/// </summary>
	[Serializable]
	public class Transform
	{
		/// <summary>
		/// Scaling is only set through ScaleX, ScaleY and ScaleZ, or the vector constructor. No
		/// check prevents zero components, which the inverse and normal matrices divide by.
		/// </summary>
		private Vector3F translation;
		private Vector3F scaling;
		private Rotation rotation;

		/// <summary>
		/// Constructs a transform with identity translation (all zeros), identity rotation (all zeros), and
		/// identity scaling (all ones).
		/// </summary>
		public Transform() : this(0, 0, 0, 0, 0, 0, 1, 1, 1)
		{
		}

		/// <summary>
		/// Constructs a transform with specific component values.
		/// </summary>
		/// <param name="x">X position.</param>
		/// <param name="y">Y position.</param>
		/// <param name="z">Z position.</param>
		/// <param name="rotateX">X rotation in degrees.</param>
		/// <param name="rotateY">Y rotation in degrees.</param>
		/// <param name="rotateZ">Z rotation in degrees.</param>
		/// <param name="scaleX">X scale.</param>
		/// <param name="scaleY">Y scale.</param>
		/// <param name="scaleZ">Z scale.</param>
		public Transform(float x, float y, float z, float rotateX, float rotateY, float rotateZ,
				float scaleX, float scaleY, float scaleZ)
		{
			X = x;
			Y = y;
			Z = z;
			// The angles are passed straight to Rotation. The unit shown in this class's docs is
			// degrees.
			rotation = new Rotation(rotateX, rotateY, rotateZ);
			ScaleX = scaleX;
			ScaleY = scaleY;
			ScaleZ = scaleZ;
		}

		/// <summary>
		/// Constructs a transform to same specification as an existing transform.
		/// </summary>
		/// <param name="translate">Translation vector.</param>
		/// <param name="rotate">Rotation object.</param>
		/// <param name="scale">Scaling vector.</param>
		/// <exception cref="System.ArgumentNullException">If rotate = null</exception>
		public Transform(Vector3F translate, Rotation rotate, Vector3F scale)
		{
			// Rotation is the one reference member and is dereferenced by the matrix methods, so
			// null is rejected.
			if (rotate == null)
				throw new ArgumentNullException("rotate");

			translation = translate;
			rotation = rotate;
			scaling = scale;
		}

		/// <summary>
		/// Flag indicating whether the any component of the rotation is nonzero.
		/// </summary>
		public bool IsRotated
		{
			get
			{
				// Tests the Rotation's X, Y and Z fields for exact zero. There is no tolerance, so
				// tiny float residue counts as rotated.
				return rotation.X != 0 || rotation.Y != 0 || rotation.Z != 0;
			}
		}

		/// <summary>
		/// Flag indicating whether any component of the scaling is not equal to one.
		/// </summary>
		public bool IsScaled
		{
			get
			{
				return ScaleX != 1 || ScaleY != 1 || ScaleZ != 1;
			}
		}

		/// <summary>
		/// Flag indicating whether the any component of the translation is nonzero.
		/// </summary>
		public bool IsTranslated
		{
			get
			{
				return X != 0 || Y != 0 || Z != 0;
			}
		}

		/// <summary>
		/// Flag indicating whether all the scaling components are equal.
		/// </summary>
		public bool IsUniformlyScaled
		{
			get
			{
				return ScaleX == ScaleY && ScaleX == ScaleZ;
			}
		}

		/// <summary>
		/// Gets or sets the rotation.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">If rotate = null</exception>
		public Rotation Rotation
		{
			get { return rotation; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				rotation = value;
			}
		}

		/// <summary>
		/// Gets or sets the scaling in the x component.
		/// </summary>
		public float ScaleX
		{
			get { return scaling.X; }
			set
			{
				scaling.X = value;
			}
		}

		/// <summary>
		/// Gets or sets the scaling in the y component.
		/// </summary>
		public float ScaleY
		{
			get { return scaling.Y; }
			set
			{
				scaling.Y = value;
			}
		}

		/// <summary>
		/// Gets or sets the scaling in the z component.
		/// </summary>
		public float ScaleZ
		{
			get { return scaling.Z; }
			set
			{
				scaling.Z = value;
			}
		}

		/// <summary>
		/// Gets or sets the scaling.
		/// </summary>
		public Vector3F Scaling
		{
			get { return scaling; }
			set
			{
				ScaleX = value.X;
				ScaleY = value.Y;
				ScaleZ = value.Z;
			}
		}

		/// <summary>
		/// Gets or sets the translation.
		/// </summary>
		public Vector3F Translation
		{
			get { return translation; }
			set
			{
				X = value.X;
				Y = value.Y;
				Z = value.Z;
			}
		}

		/// <summary>
		/// Gets or sets the x position.
		/// </summary>
		public float X
		{
			get { return translation.X; }
			set
			{
				translation.X = value;
			}
		}

		/// <summary>
		/// Gets or sets the y position.
		/// </summary>
		public float Y
		{
			get { return translation.Y; }
			set
			{
				translation.Y = value;
			}
		}

		/// <summary>
		/// Gets or sets the z position.
		/// </summary>
		public float Z
		{
			get { return translation.Z; }
			set
			{
				translation.Z = value;
			}
		}

		/// <summary>
		/// Makes a deep copy of this Transform.
		/// </summary>
		/// <returns>Deep copy of this transform.</returns>
		public Transform Copy()
		{
			// Vectors are value types. Rotation is copied so that two transforms never share a
			// mutable rotation.
			return new Transform(translation, rotation.Copy(), scaling);
		}

		/// <summary>
		/// Determines whether the specified Object is equal to the current Object.
		/// </summary>
		/// <param name="t">Another transform.</param>
		/// <returns>Whether the object are equal.</returns>
		public bool Equals(Transform t)
		{
			// Rotation's == compares values through Equals.
			if (t != null)
				return translation == t.translation && rotation == t.rotation && scaling == t.scaling;
			else
				return false;
		}

		/// <summary>
		/// Composes an inverse transformation matrix.
		/// </summary>
		/// <returns>Inverse transformation matrix computed from this transform.</returns>
		public Matrix4F ToInverseMatrix()
		{
			Matrix4F translationMatrix = Matrix4F.Identity;
			translationMatrix.M14 = -X;
			translationMatrix.M24 = -Y;
			translationMatrix.M34 = -Z;

			Matrix4F rotationMatrix = Functions.ToHomogeneous(rotation.Inverse().ToMatrix());

			Matrix4F scaleMatrix = Matrix4F.Identity;
			// Inverts scale component by component. A zero scale gives infinity.
			scaleMatrix.M11 = 1 / ScaleX;
			scaleMatrix.M22 = 1 / ScaleY;
			scaleMatrix.M33 = 1 / ScaleZ;

			// This is the exact inverse of ToMatrix's T * R * S, with each factor inverted in
			// reverse order: S^-1 * R^-1 * T^-1.
			return scaleMatrix * rotationMatrix * translationMatrix;
		}

		/// <summary>
		/// Composes a transformation matrix.
		/// </summary>
		/// <returns>Transformation matrix computed from this transform.</returns>
		public Matrix4F ToMatrix()
		{
			Matrix4F translationMatrix = Matrix4F.Identity;
			translationMatrix.M14 = X;
			translationMatrix.M24 = Y;
			translationMatrix.M34 = Z;

			Matrix4F rotationMatrix = Functions.ToHomogeneous(rotation.ToMatrix());

			Matrix4F scaleMatrix = Matrix4F.Identity;
			scaleMatrix.M11 = ScaleX;
			scaleMatrix.M22 = ScaleY;
			scaleMatrix.M33 = ScaleZ;

			// Scale is applied first, then rotation, then translation, to column-vector points.
			return translationMatrix * rotationMatrix * scaleMatrix;
		}

		/// <summary>
		/// Composes a normal transformation matrix.
		/// </summary>
		/// <returns>Normal transformation matrix computed from this transform.</returns>
		public Matrix3F ToNormalMatrix()
		{
			// Starts from a Matrix3F and sets only the diagonal, so this assumes the remaining
			// entries start at zero.
			Matrix3F normalMatrix = new Matrix3F();
			normalMatrix.M11 = 1 / ScaleX;
			normalMatrix.M22 = 1 / ScaleY;
			normalMatrix.M33 = 1 / ScaleZ;

			// For normals, R * S^-1 equals the inverse transpose of R * S when R is orthonormal.
			// Normals need renormalizing afterwards if the scale is non-uniform.
			return rotation.ToMatrix() * normalMatrix;
		}

		/// <summary>
		/// Get a hash code for this transform.
		/// </summary>
		/// <returns>Hash code of this transform.</returns>
		public override int GetHashCode()
		{
			// XOR of the parts. Equal transforms hash equally only if Rotation's hash agrees with
			// the == used in Equals.
			return translation.GetHashCode()
				^ rotation.GetHashCode()
				^ scaling.GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified object is equal to this transform.
		/// </summary>
		/// <param name="obj">Another object to test for equality.</param>
		/// <returns>Whether the objects are equal.</returns>
		public override bool Equals(object obj)
		{
			return Equals(obj as Transform);
		}

		/// <summary>
		/// Gets a string representation of this transform.
		/// </summary>
		/// <returns>A string representing this transform.</returns>
		public override string ToString()
		{
			return string.Format("Translation({0}), Rotation({1}), Scaling({2})", translation.ToString(), rotation.ToString(), scaling.ToString());
		}

		/// <summary>
		/// Test for equality of two transformations.
		/// </summary>
		/// <param name="u">First transformation to compare.</param>
		/// <param name="v">Second transformation to compare.</param>
		/// <returns>Whether u equals v.</returns>
		public static bool operator ==(Transform u, Transform v) { return Object.Equals(u, v); }

		/// <summary>
		/// Test for inequality of two transformations.
		/// </summary>
		/// <param name="u">First transformation to compare.</param>
		/// <param name="v">Second transformation to compare.</param>
		/// <returns>Whether u does not equal v.</returns>
		public static bool operator !=(Transform u, Transform v) { return !Object.Equals(u, v); }
	}
}
