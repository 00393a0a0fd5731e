/*
 * Interpolates between values in three ways: Catmull-Rom cubic curves, straight linear blends and
 * spherical blends of quaternions. The parameter orders match Interpolator's two delegate types:
 * (start, end, previous, next, t) for cubic and (start, end, t) for linear. Overloads for compound
 * types split the value into parts, interpolate each part with the overload for its type, and
 * build a new object from the results. Rotations are converted to quaternions, blended, normalised
 * and converted back.
 */
using System;
using Fenlefen.Utilities;
using Fenlefen.Utilities.Colors;
using Sharp3D.Math.Core;

namespace Fenlefen.Utilities {
	/// <summary>
	/// A class containing various interpolation functions for use with Interpolator.
	/// </summary>
	public static class InterpolationFunctions {
		/// <summary>
		/// Position and rotation are interpolated separately; the rotation uses the quaternion
		/// curve.
		/// </summary>
		public static Camera CatmullRom(Camera start, Camera end, Camera previous, Camera next, float t) {
			return new Camera(CatmullRom(start.Position, end.Position, previous.Position, next.Position, t),
				CatmullRom(start.Rotation, end.Rotation, previous.Rotation, next.Rotation, t));
		}

		/// <summary>
		/// The ColorRgb constructor clamps each channel to [0,1], so curve overshoot past pure
		/// black or white is cut off.
		/// </summary>
		public static ColorRgb CatmullRom(ColorRgb start, ColorRgb end, ColorRgb previous, ColorRgb next, float t) {
			return new ColorRgb(CatmullRom(start.Red, end.Red, previous.Red, next.Red, t),
				CatmullRom(start.Green, end.Green, previous.Green, next.Green, t),
				CatmullRom(start.Blue, end.Blue, previous.Blue, next.Blue, t));
		}

		public static float CatmullRom(float start, float end, float previous, float next, float t) {
			// The tangent at start comes from the chord previous→end, and the tangent at end from
			// start→next, each halved.
			float v1 = 0.5F * (end - previous), v2 = 0.5F * (next - start);

			// The four Hermite basis weights at t=0 are 1,0,0,0 and at t=1 are 0,0,1,0, so the
			// curve passes through start and end. For example, start=0, end=1, previous=0, next=1,
			// t=0.5 gives tangents 0.5 and weights 0.5, 0.125, 0.5, -0.125, so the result is 0.5.
			return (2.0F * t * t * t - 3.0F * t * t + 1.0F) * start
				 + (1.0F * t * t * t - 2.0F * t * t + t) * v1
				 + (-2.0F * t * t * t + 3.0F * t * t) * end
				 + (1.0F * t * t * t - 1.0F * t * t) * v2;
		}

		/// <summary>
		/// Position and Color each go through the overload that matches their type.
		/// </summary>
		public static Light CatmullRom(Light start, Light end, Light previous, Light next, float t) {
			return new Light(CatmullRom(start.Position, end.Position, previous.Position,
					next.Position, t), CatmullRom(start.Color, end.Color, previous.Color, next.Color, t));
		}

		public static QuaternionF CatmullRom(QuaternionF start, QuaternionF end, QuaternionF previous, QuaternionF next, float t) {
			QuaternionF v1 = 0.5F * (end - previous), v2 = 0.5F * (next - start);

			// The curve is built component by component, so the result is not unit length until it
			// is normalised.
			QuaternionF q = (2.0F * t * t * t - 3.0F * t * t + 1.0F) * start
						  + (1.0F * t * t * t - 2.0F * t * t + t) * v1
						  + (-2.0F * t * t * t + 3.0F * t * t) * end
						  + (1.0F * t * t * t - 1.0F * t * t) * v2;

			q.Normalize();
			return q;
		}

		public static Rotation CatmullRom(Rotation start, Rotation end, Rotation previous, Rotation next, float t) {
			return Rotation.FromQuaternion(CatmullRom(start.ToQuaternion(), end.ToQuaternion(), previous.ToQuaternion(), next.ToQuaternion(), t));
		}

		public static Transform CatmullRom(Transform start, Transform end, Transform previous, Transform next, float t) {
			Vector3F translation = CatmullRom(start.Translation, end.Translation,
				previous.Translation, next.Translation, t);

			Vector3F scale = CatmullRom(start.Scaling, end.Scaling, previous.Scaling, next.Scaling, t);

			Rotation rotation = CatmullRom(start.Rotation, end.Rotation,
				previous.Rotation, next.Rotation, t);

			return new Transform(translation, rotation, scale);
		}

		public static Vector2F CatmullRom(Vector2F start, Vector2F end, Vector2F previous, Vector2F next, float t) {
			Vector2F v1 = 0.5F * (end - previous), v2 = 0.5F * (next - start);

			return (2.0F * t * t * t - 3.0F * t * t + 1.0F) * start
				 + (1.0F * t * t * t - 2.0F * t * t + t) * v1
				 + (-2.0F * t * t * t + 3.0F * t * t) * end
				 + (1.0F * t * t * t - 1.0F * t * t) * v2;
		}

		public static Vector3F CatmullRom(Vector3F start, Vector3F end, Vector3F previous, Vector3F next, float t) {
			Vector3F v1 = 0.5F * (end - previous), v2 = 0.5F * (next - start);

			return (2.0F * t * t * t - 3.0F * t * t + 1.0F) * start
				 + (1.0F * t * t * t - 2.0F * t * t + t) * v1
				 + (-2.0F * t * t * t + 3.0F * t * t) * end
				 + (1.0F * t * t * t - 1.0F * t * t) * v2;
		}

		/// <summary>
		/// t is not clamped, so values outside [0,1] extrapolate past the end points.
		/// </summary>
		public static Camera Linear(Camera start, Camera end, float t) {
			return new Camera(Linear(start.Position, end.Position, t),
				Linear(start.Rotation, end.Rotation, t));
		}

		public static ColorRgb Linear(ColorRgb start, ColorRgb end, float t) {
			return new ColorRgb(Linear(start.Red, end.Red, t),
				Linear(start.Green, end.Green, t),
				Linear(start.Blue, end.Blue, t));
		}

		public static float Linear(float start, float end, float t) {
			// For example, start=10, end=20, t=0.25 gives 7.5+5 = 12.5.
			return (1.0F - t) * start + t * end;
		}

		public static Light Linear(Light start, Light end, float t) {
			return new Light(Linear(start.Position, end.Position, t), Linear(start.Color, end.Color, t));
		}

		/// <summary>
		/// This blends the four components directly and then rescales. Unlike SphericalLinear, it
		/// does not flip the sign of end when the dot product is negative.
		/// </summary>
		public static QuaternionF Linear(QuaternionF start, QuaternionF end, float t) {
			QuaternionF q = new QuaternionF();
			float invT = 1.0F - t;

			q.W = invT * start.W + t * end.W;
			q.X = invT * start.X + t * end.X;
			q.Y = invT * start.Y + t * end.Y;
			q.Z = invT * start.Z + t * end.Z;

			q.Normalize();
			return q;
		}

		public static Rotation Linear(Rotation start, Rotation end, float t) {
			return Rotation.FromQuaternion(Linear(start.ToQuaternion(), end.ToQuaternion(), t));
		}

		public static Vector2F Linear(Vector2F start, Vector2F end, float t) {
			return (1.0F - t) * start + t * end;
		}

		public static Vector3F Linear(Vector3F start, Vector3F end, float t) {
			return (1.0F - t) * start + t * end;
		}

		public static QuaternionF SphericalLinear(QuaternionF start, QuaternionF end, float t) {
			QuaternionF q = new QuaternionF();
			float cosOmega = QuaternionF.DotProduct(start, end);

			// A dot product of 1 means identical unit quaternions, and -1 the same rotation with
			// the opposite sign. The threshold keeps sinOmega away from zero.
			if ((1.0F - Math.Abs(cosOmega)) < 0.000001F) {
				return Linear(start, cosOmega < 0.0F ? -1.0F * end : end, t);
			}

			// For example, a dot product of 0.7071 gives omega = π/4. At t=0.5, each weight is
			// sin(π/8)/sin(π/4) ≈ 0.541.
			float omega = (float) Math.Acos(Math.Abs(cosOmega));
			float sinOmega = MathFunctions.Sin(omega);
			float startWeight = MathFunctions.Sin((1.0F - t) * omega) / sinOmega;
			float endWeight = MathFunctions.Sin(t * omega) / sinOmega;

			// A negative dot product means the quaternions lie in opposite hemispheres, so the angle
			// is taken from its absolute value and the start weight's sign is flipped to follow the
			// shortest arc.
			if (cosOmega < 0.0F) {
				// The result is the negative of the form you would get by negating end instead. q
				// and -q stand for the same rotation.
				startWeight = -startWeight;
			}

			q.W = startWeight * start.W + endWeight * end.W;
			q.X = startWeight * start.X + endWeight * end.X;
			q.Y = startWeight * start.Y + endWeight * end.Y;
			q.Z = startWeight * start.Z + endWeight * end.Z;

			// For unit inputs these weights already give unit length. Normalising here corrects
			// rounding and inputs that are not unit length.
			q.Normalize();
			return q;
		}

		public static Rotation SphericalLinear(Rotation start, Rotation end, float t) {
			return Rotation.FromQuaternion(SphericalLinear(start.ToQuaternion(), end.ToQuaternion(), t));
		}
	}
}
