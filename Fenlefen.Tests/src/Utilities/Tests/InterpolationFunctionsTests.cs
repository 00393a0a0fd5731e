using System;
using NUnit.Framework;
using Sharp3D.Math.Core;

namespace Fenlefen.Utilities.Tests
{
	[TestFixture]
	public class InterpolationFunctionsTests
	{
		/// <summary>
		/// Test performing normalized linear interpolation quaternions.
		/// </summary>
		[Test]
		public void LerpQuaternionF()
		{
			// Both inputs are normalized first so the endpoints compare equal to what a normalized
			// interpolation returns.
			QuaternionF y = new QuaternionF(1, 1, 0, 0);
			QuaternionF z = new QuaternionF(1, 0, 0, 1);
			y.Normalize(); z.Normalize();
			
			// At t = 0 and t = 1 the result must reproduce the endpoints exactly, since AreEqual
			// uses no tolerance.
			Assert.AreEqual(y, InterpolationFunctions.Linear(y, z, 0));
			Assert.AreEqual(z, InterpolationFunctions.Linear(y, z, 1));
		}
		
		[Test]
		public void LinearFloat()
		{
			Assert.AreEqual(1, InterpolationFunctions.Linear(0f, 2f, 0.5f));

			Vector3F v0 = new Vector3F(0, 0, 0);
			Vector3F v1 = new Vector3F(0, 1, 2);
			Vector3F expected = new Vector3F(0, 0.5f, 1);
			// Each component is interpolated separately: halfway from (0,0,0) to (0,1,2) gives
			// (0,0.5,1).
			Assert.AreEqual(expected, InterpolationFunctions.Linear(v0, v1, 0.5f));
		}
		
		/// <summary>
		/// Test performing spherical linear interpolation of quaternions.
		/// </summary>
		[Test]
		public void SlerpQuaternionF()
		{
			QuaternionF y = new QuaternionF(1, 1, 0, 0);
			QuaternionF z = new QuaternionF(1, 0, 0, 1);
			y.Normalize(); z.Normalize();
			
			Assert.AreEqual(y, InterpolationFunctions.SphericalLinear(y, z, 0));
			Assert.AreEqual(z, InterpolationFunctions.SphericalLinear(y, z, 1));

			// -z is the same rotation as z, so the blend towards it takes the same shortest arc.
			QuaternionF quarter = InterpolationFunctions.SphericalLinear(y, z, 0.25f);
			QuaternionF flipped = InterpolationFunctions.SphericalLinear(y, -1 * z, 0.25f);
			Assert.AreEqual(1, Math.Abs(QuaternionF.DotProduct(quarter, flipped)), 1e-5);
		}
	}
}
