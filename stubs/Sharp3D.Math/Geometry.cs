// Replacement for Sharp3D.Math, the vector-maths library, which no package registry here serves.
// It holds only the members Fenlefen calls, doing real maths.
using System;
using Sharp3D.Math.Core;

namespace Sharp3D.Math.Geometry3D
{
	/// <summary>
	/// A ray: an origin and a direction, stored as given.
	/// </summary>
	[Serializable]
	public struct Ray
	{
		private Vector3F origin, direction;

		/// <summary>
		/// Creates a ray.
		/// </summary>
		public Ray(Vector3F origin, Vector3F direction)
		{
			this.origin = origin;
			this.direction = direction;
		}

		/// <summary>
		/// Gets the origin.
		/// </summary>
		public Vector3F Origin
		{
			get
			{
				return origin;
			}
		}

		/// <summary>
		/// Gets the direction.
		/// </summary>
		public Vector3F Direction
		{
			get
			{
				return direction;
			}
		}

		/// <summary>
		/// Returns Origin + Direction * t.
		/// </summary>
		public Vector3F GetPointOnRay(float t)
		{
			return origin + direction * t;
		}
	}

	/// <summary>
	/// A sphere given by its center and radius.
	/// </summary>
	[Serializable]
	public struct Sphere
	{
		/// <summary>
		/// Creates a sphere.
		/// </summary>
		public Sphere(Vector3F center, float radius) : this()
		{
			Center = center;
			Radius = radius;
		}

		/// <summary>
		/// Gets or sets the center.
		/// </summary>
		public Vector3F Center { get; set; }

		/// <summary>
		/// Gets or sets the radius.
		/// </summary>
		public float Radius { get; set; }
	}

	/// <summary>
	/// A 3D box aligned with the axes, given by its minimum and maximum corners.
	/// </summary>
	[Serializable]
	public struct AxisAlignedBox
	{
		private Vector3F min, max;

		/// <summary>
		/// Creates a box from its minimum and maximum corners.
		/// </summary>
		public AxisAlignedBox(Vector3F min, Vector3F max)
		{
			this.min = min;
			this.max = max;
		}

		/// <summary>
		/// Gets the minimum corner.
		/// </summary>
		public Vector3F Min
		{
			get
			{
				return min;
			}
		}

		/// <summary>
		/// Gets the maximum corner.
		/// </summary>
		public Vector3F Max
		{
			get
			{
				return max;
			}
		}
	}
}

namespace Sharp3D.Math.Geometry2D
{
	/// <summary>
	/// A 2D box aligned with the axes, given by its minimum and maximum corners.
	/// </summary>
	[Serializable]
	public struct AxisAlignedBox
	{
		private Vector2F min, max;

		/// <summary>
		/// Gets the minimum corner.
		/// </summary>
		public Vector2F Min
		{
			get
			{
				return min;
			}
		}

		/// <summary>
		/// Gets the maximum corner.
		/// </summary>
		public Vector2F Max
		{
			get
			{
				return max;
			}
		}
	}
}
