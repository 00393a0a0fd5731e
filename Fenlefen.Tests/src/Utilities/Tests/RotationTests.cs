/*
 * Round-trip tests for converting rotations between Euler angle triples, 3x3 float rotation
 * matrices and float quaternions. Each test walks every triple drawn from a fixed angle list,
 * tries each sign pattern on the three axes, and passes the triple to a private check method. Each
 * check builds a Rotation from the triple, converts it to a matrix or quaternion, converts back
 * through a static Rotation method, and compares the parts with MathFunctions.ApproxEquals at
 * tolerance 1e-6. The quaternion checks accept either sign of the result.
 */
using NUnit.Framework;
using Sharp3D.Math.Core;

namespace Fenlefen.Utilities.Tests
{
	[TestFixture]
	public class RotationTests
	{
		[Test()]
		public void QuaternionToMatrixAndBack()
		{
			// Angles up to 126 with all sign combinations, including 90 on each axis, which is a
			// degenerate case for Euler angle recovery.
			float[] ax = new float[5]{ 0, 22.5f, 45, 90, 126 };

			// Five angles give 5 x 5 x 5 = 125 triples, and eight sign patterns each give 1000
			// calls; because negating 0 yields the same value, some triples are checked more than
			// once.
			for(int i = 0; i < ax.Length; i++)
			{
				for(int j = 0; j < ax.Length; j++)
				{
					for(int k = 0; k < ax.Length; k++)
					{
						// Each call tries one sign pattern; the eight calls cover every
						// combination of negated axes.
						CheckQuaternionMatrix(ax[i],ax[j],ax[k]);
						CheckQuaternionMatrix(-ax[i],ax[j],ax[k]);
						CheckQuaternionMatrix(ax[i],-ax[j],ax[k]);
						CheckQuaternionMatrix(ax[i],ax[j],-ax[k]);

						CheckQuaternionMatrix(-ax[i],-ax[j],ax[k]);
						CheckQuaternionMatrix(-ax[i],ax[j],-ax[k]);
						CheckQuaternionMatrix(ax[i],-ax[j],-ax[k]);

						CheckQuaternionMatrix(-ax[i],-ax[j],-ax[k]);
					}
				}
			}
		}

		[Test()]
		public void QuaternionToEulerAngles()
		{
			// This list adds 70 to the angles used by the other two tests, so six values give 216
			// triples and 1728 calls.
			float[] ax = new float[6]{ 0, 22.5f, 45, 70, 90, 126 };

			for(int i = 0; i < ax.Length; i++)
			{
				for(int j = 0; j < ax.Length ; j++)
				{
					for(int k = 0; k < ax.Length; k++)
					{
						CheckQuaternionToEuler(ax[i],ax[j],ax[k]);
						CheckQuaternionToEuler(-ax[i],ax[j],ax[k]);
						CheckQuaternionToEuler(ax[i],-ax[j],ax[k]);
						CheckQuaternionToEuler(ax[i],ax[j],-ax[k]);

						CheckQuaternionToEuler(-ax[i],-ax[j],ax[k]);
						CheckQuaternionToEuler(-ax[i],ax[j],-ax[k]);
						CheckQuaternionToEuler(ax[i],-ax[j],-ax[k]);

						CheckQuaternionToEuler(-ax[i],-ax[j],-ax[k]);
					}
				}
			}
		}

		[Test()]
		public void RotationMatrixToEulerAngles()
		{
			// Same angle list as QuaternionToMatrixAndBack, so the matrix round trip sees the same
			// 1000 inputs.
			float[] ax = new float[5]{ 0, 22.5f, 45, 90, 126 };

			for(int i = 0; i < ax.Length; i++)
			{
				for(int j = 0; j < ax.Length; j++)
				{
					for(int k = 0; k < ax.Length; k++)
					{
						CheckMatrixToEuler(ax[i],ax[j],ax[k]);
						CheckMatrixToEuler(-ax[i],ax[j],ax[k]);
						CheckMatrixToEuler(ax[i],-ax[j],ax[k]);
						CheckMatrixToEuler(ax[i],ax[j],-ax[k]);

						CheckMatrixToEuler(-ax[i],-ax[j],ax[k]);
						CheckMatrixToEuler(-ax[i],ax[j],-ax[k]);
						CheckMatrixToEuler(ax[i],-ax[j],-ax[k]);

						CheckMatrixToEuler(-ax[i],-ax[j],-ax[k]);
					}
				}
			}
		}

		/// <summary>
		/// Compares matrices rather than angles, since different Euler triples can describe the
		/// same rotation.
		/// </summary>
		private void CheckMatrixToEuler(float x, float y, float z)
		{
			Rotation euler = new Rotation(x, y, z);
			Matrix3F matrix = euler.ToMatrix();

			// The triple recovered here is never compared with x, y and z; only the matrix rebuilt
			// from it is checked.
			Rotation euler2 = Rotation.FromRotationMatrix(matrix);
			Matrix3F matrix2 = euler2.ToMatrix();

			// All nine entries must agree within 1e-6, and any one entry outside that fails the
			// test.
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M11, matrix2.M11, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M12, matrix2.M12, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M13, matrix2.M13, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M21, matrix2.M21, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M22, matrix2.M22, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M23, matrix2.M23, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M31, matrix2.M31, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M32, matrix2.M32, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M33, matrix2.M33, 1e-6f));
		}

		/// <summary>
		/// Builds both a matrix and a quaternion from the angles, then turns the quaternion into a
		/// matrix and that matrix back into a quaternion, so both static conversions are checked
		/// against what the Rotation produces directly.
		/// </summary>
		private void CheckQuaternionMatrix(float x, float y, float z)
		{
			Rotation euler = new Rotation(x, y, z);
			Matrix3F matrix = euler.ToMatrix();
			QuaternionF quaternion = euler.ToQuaternion();

			Matrix3F matrix2 = Rotation.QuaternionToRotationMatrix(quaternion);
			QuaternionF quaternion2 = Rotation.RotationMatrixToQuaternion(matrix2);

			// A quaternion q and its negation -q give the same rotation, so the round trip may
			// return either sign.
			float sign = 1.0f;
			// If W or X differs, the result is assumed to be the negated quaternion; the asserts
			// then check all four parts against that sign.
			if((!MathFunctions.ApproxEquals(quaternion.W, quaternion2.W, 1e-6f)) || (!MathFunctions.ApproxEquals(quaternion.X, quaternion2.X, 1e-6f)))
			{
				sign = -1.0f;
			}

			// For example, if quaternion is (0.7, 0.7, 0, 0) and quaternion2 is (-0.7, -0.7, 0,
			// 0), the W and X checks choose a sign of -1 and all four comparisons pass.
			Assert.IsTrue(MathFunctions.ApproxEquals(quaternion.W, sign*quaternion2.W, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(quaternion.X, sign*quaternion2.X, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(quaternion.Y, sign*quaternion2.Y, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(quaternion.Z, sign*quaternion2.Z, 1e-6f));

			// The matrix made from the quaternion must also match the matrix ToMatrix built
			// straight from the angles.
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M11, matrix2.M11, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M12, matrix2.M12, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M13, matrix2.M13, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M21, matrix2.M21, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M22, matrix2.M22, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M23, matrix2.M23, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M31, matrix2.M31, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M32, matrix2.M32, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(matrix.M33, matrix2.M33, 1e-6f));
		}

		/// <summary>
		/// Checks the round trip through Euler angles by comparing quaternions, again allowing for
		/// a sign flip.
		/// </summary>
		private void CheckQuaternionToEuler(float x, float y, float z)
		{
			Rotation euler = new Rotation(x, y, z);
			QuaternionF quaternion = euler.ToQuaternion();

			// The quaternion goes back to Euler angles and then forward to a new quaternion, so
			// the rotation must survive the round trip even when the angle values differ.
			Rotation euler2 = Rotation.FromQuaternion(quaternion);
			QuaternionF quaternion2 = euler2.ToQuaternion();

			float sign = 1.0f;
			if((!MathFunctions.ApproxEquals(quaternion.W, quaternion2.W, 1e-6f)) || (!MathFunctions.ApproxEquals(quaternion.X, quaternion2.X, 1e-6f)))
			{
				sign = -1.0f;
			}
			
			// Only the quaternion parts are compared here; unlike CheckQuaternionMatrix, no matrix
			// is checked.
			Assert.IsTrue(MathFunctions.ApproxEquals(quaternion.W, sign*quaternion2.W, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(quaternion.X, sign*quaternion2.X, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(quaternion.Y, sign*quaternion2.Y, 1e-6f));
			Assert.IsTrue(MathFunctions.ApproxEquals(quaternion.Z, sign*quaternion2.Z, 1e-6f));
		}
	}
}
