using System;
using Sharp3D.Math.Core;

namespace Fenlefen.Utilities
{
	/// <summary>
	/// <para>Camera holds the position and rotation state of a camera in 3D space.</para>
	/// <para>This is a convenience class to help manipulate and transform objects.</para>
	/// </summary>
	[SerializableAttribute]
	public class Camera
	{
		/// <summary>
		/// These field initializers are overwritten by every constructor.
		/// </summary>
		private Vector3F position = new Vector3F(0, 0, 0);
		private Rotation rotation = new Rotation();

		/// <summary>
		/// Creates a new camera with position 0,0,0.
		/// No transformation.
		/// </summary>
		public Camera() : this(new Vector3F(0, 0, 0), new Rotation())
		{
		}

		/// <summary>
		/// Creates a new camera.
		/// </summary>
		/// <param name="position">Camera position.</param>
		/// <param name="rotation">Camera rotation.</param>
		public Camera(Vector3F position, Rotation rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		/// <summary>
		/// Creates a new camera.
		/// </summary>
		/// <param name="x">Camera x position.</param>
		/// <param name="y">Camera y position.</param>
		/// <param name="z">Camera z position.</param>
		/// <param name="rotateX">Camera x rotation.</param>
		/// <param name="rotateY">Camera y rotation.</param>
		/// <param name="rotateZ">Camera z rotation.</param>
		public Camera(float x, float y, float z, float rotateX, float rotateY, float rotateZ)
		{
			this.position = new Vector3F(x, y, z);
			this.rotation = new Rotation(rotateX, rotateY, rotateZ);
		}

		/// <summary>
		/// Gets the left vector of the lookat point of the camera.
		/// </summary>
		public Vector3F LeftVector
		{
			// The camera-local axes are the rotation applied to unit vectors. Left and right are
			// -X and +X, up is +Y, and the view looks along -Z.
			get { return CameraToWorldRotationMatrix() * new Vector3F(-1, 0, 0); }
		}

		/// <summary>
		/// Gets or sets the position of the camera.
		/// </summary>
		public Vector3F Position
		{
			get { return position; }
			// Position is a struct, so it is assigned field by field through X, Y and Z.
			set
			{
				X = value.X;
				Y = value.Y;
				Z = value.Z;
			}
		}

		/// <summary>
		/// Gets the right vector of the lookat point of the camera.
		/// </summary>
		public Vector3F RightVector
		{
			get { return CameraToWorldRotationMatrix() * new Vector3F(1, 0, 0); }
		}

		/// <summary>
		/// Gets or sets the rotation of the camera.
		/// </summary>
		public Rotation Rotation
		{
			get { return rotation; }
			set { rotation = value; }
		}

		/// <summary>
		/// Gets the up vector of the lookat point of the camera.
		/// </summary>
		public Vector3F UpVector
		{
			get { return CameraToWorldRotationMatrix() * new Vector3F(0, 1, 0); }
		}

		/// <summary>
		/// Gets the view vector of the camera.
		/// </summary>
		public Vector3F ViewVector
		{
			get { return CameraToWorldRotationMatrix() * new Vector3F(0, 0, -1); }
		}

		/// <summary>
		/// Gets or sets the x position of the camera.
		/// </summary>
		public float X
		{
			get { return position.X; }
			set
			{
				position.X = value;
			}
		}

		/// <summary>
		/// Gets or sets the y position of the camera.
		/// </summary>
		public float Y
		{
			get { return position.Y; }
			set
			{
				position.Y = value;
			}
		}

		/// <summary>
		/// Gets or sets the z position of the camera.
		/// </summary>
		public float Z
		{
			get { return position.Z; }
			set
			{

				position.Z = value;
			}
		}

		/// <summary>
		/// Computes a matrix for transformation from camera space to world space.
		/// </summary>
		/// <returns>A camera-to-world transformation matrix.</returns>
		public Matrix4F CameraToWorldMatrix()
		{
			Matrix3F rotateMatrix = CameraToWorldRotationMatrix();

			// Embeds the 3x3 rotation in a homogeneous 4x4 with no translation, the same as
			// Functions.ToHomogeneous.
			Matrix4F rotateHomogenous = new Matrix4F(
				rotateMatrix.M11, rotateMatrix.M12, rotateMatrix.M13, 0,
				rotateMatrix.M21, rotateMatrix.M22, rotateMatrix.M23, 0,
				rotateMatrix.M31, rotateMatrix.M32, rotateMatrix.M33, 0,
				0, 0, 0, 1);

			Matrix4F translateMatrix = Matrix4F.Identity;
			translateMatrix.M14 = X;
			translateMatrix.M24 = Y;
			translateMatrix.M34 = Z;
			// The camera is rotated about its own origin first and then moved to its position, so
			// p_world = T * R * p_camera.
			return translateMatrix * rotateHomogenous;
		}

		/// <summary>
		/// Computes a matrix for rotation from camera space to world space.
		/// </summary>
		/// <returns>A camera-to-world rotation matrix.</returns>
		public Matrix3F CameraToWorldRotationMatrix()
		{
			return rotation.ToMatrix();
		}

		/// <summary>
		/// Deep copy of this camera.
		/// </summary>
		/// <returns>A deep copy of this camera object.</returns>
		public Camera Copy()
		{
			// The position is a value type, so it is copied by assignment. Only the rotation needs
			// an explicit Copy to avoid sharing it.
			return new Camera(position, rotation.Copy());
		}

		/// <summary>
		/// Computes a matrix for transformation from world space to camera space.
		/// </summary>
		/// <returns>A world-to-camera transformation matrix.</returns>
		public Matrix4F WorldToCameraMatrix()
		{
			Matrix3F rotateMatrix = WorldToCameraRotationMatrix();

			Matrix4F rotateHomogenous = new Matrix4F(
				rotateMatrix.M11, rotateMatrix.M12, rotateMatrix.M13, 0,
				rotateMatrix.M21, rotateMatrix.M22, rotateMatrix.M23, 0,
				rotateMatrix.M31, rotateMatrix.M32, rotateMatrix.M33, 0,
				0, 0, 0, 1);

			Matrix4F translateMatrix = Matrix4F.Identity;
			translateMatrix.M14 = -X;
			translateMatrix.M24 = -Y;
			translateMatrix.M34 = -Z;
			// This is the reverse order of CameraToWorldMatrix: first it translates by -position,
			// then it applies the inverse rotation. The result is the inverse of T * R.
			return rotateHomogenous * translateMatrix;
		}

		/// <summary>
		/// Computes a matrix for rotation from world space to camera space.
		/// </summary>
		/// <returns>A world-to-camera rotation matrix.</returns>
		public Matrix3F WorldToCameraRotationMatrix()
		{
			// The inverse rotation gives the world-to-camera direction.
			return rotation.Inverse().ToMatrix();
		}

		/// <summary>
		/// Moves the camera right in its current coordinate system.
		/// </summary>
		/// <param name="distance">Distance.</param>
		public void TranslateRight(float distance)
		{
			// Moves along the current rotated axis, so the effect depends on the rotation at the
			// time of the call.
			position += RightVector * distance;
		}

		/// <summary>
		/// Moves the camera up in its current coordinate system.
		/// </summary>
		/// <param name="distance">Distance.</param>
		public void TranslateUp(float distance)
		{
			position += UpVector * distance;
		}
		/// <summary>
		/// Moves the camera forward in its current coordinate system.
		/// </summary>
		/// <param name="distance">Distance.</param>
		public void TranslateForward(float distance)
		{
			position += ViewVector * distance;
		}
	}
}
