using System;
using NUnit.Framework;

namespace Fenlefen.Matlab.Tests
{
	/// <summary>
	/// Summary description for InteractionTests.
	/// </summary>
	[TestFixture]
	public class InteractionTests
	{
		#region Data
		/// <summary>
		/// Shared by every test in this fixture and opened once, so variables set by one test can
		/// still be present in the engine for the next.
		/// </summary>
		private Engine e = null;
		#endregion Data

		#region Set-up and Tear-down
		[TestFixtureSetUp()]
		public void Init()
		{
			// Command() asserts this BufferSize of 1024; the expected outputs here are a few dozen
			// characters each.
			e = new Engine(1024); // 1024-character buffer should be fine for following tests.
		}

		[TestFixtureTearDown()]
		public void Dispose()
		{
			// Runs once after all tests in the fixture, so the single engine session spans the
			// whole fixture.
			e.Close();
		}
		#endregion Set-up and Tear-down

		#region Test cases
		[Test()]
		public void Command()
		{
			// String for a displaying "ans = 0"
			string ansZero = "ans = 0" + "\n";

			// String for a displaying "ans = 1"
			string ansOne = "ans = 1" + "\n";

			// Test default settings.
			Assert.AreEqual(1024, e.BufferSize);

			// Test putting in commands.
			Assert.AreEqual(ansZero, e.EvaluateToString("0"));
			// Result holds the output of the last evaluation, so it must match what
			// EvaluateToString just returned.
			Assert.AreEqual(ansZero, e.Result);
			Assert.AreEqual(ansZero, e.EvaluateToString("1-1"));
			Assert.AreEqual(ansZero, e.Result);
			Assert.AreEqual(ansZero, e.EvaluateToString("sin(0)"));
			Assert.AreEqual(ansZero, e.Result);
			Assert.AreEqual(ansZero, e.EvaluateToString("min([0 1 2 3 4 5 6 7 8 9 10])"));
			Assert.AreEqual(ansZero, e.Result);
			// A value of 1 changes only the digit line, so the same layout as ansZero is expected.
			Assert.AreEqual(ansOne, e.EvaluateToString("max([0 1])"));
			Assert.AreEqual(ansOne, e.Result);
		}

		[Test()]
		public void GetMatrix()
		{
			// Put a matrix into Matlab.
			e.Evaluate("m = [0 1; 2 3];");

			// Retrieve it.
			Matrix m = e.GetMatrix("m");

			// Compare its values.
			Assert.AreEqual(0, m[0, 0]);
			Assert.AreEqual(1, m[0, 1]);
			Assert.AreEqual(2, m[1, 0]);
			Assert.AreEqual(3, m[1, 1]);
		}

		[Test()]
		public void SetMatrix()
		{
			// Fills in the same values GetMatrix() reads back, so both directions of transfer are
			// checked against one layout.
			Matrix m = new Matrix(2,2);
			m[0, 0] = 0;
			m[0, 1] = 1;
			m[1, 0] = 2;
			m[1, 1] = 3;

			// Send matrix into Matlab.
			e.SetMatrix("m", m);

			// Verify that the matrix arrives properly.
			Matrix n = e.GetMatrix("m");

			// Compare its values.
			Assert.AreEqual(0, n[0, 0]);
			Assert.AreEqual(1, n[0, 1]);
			Assert.AreEqual(2, n[1, 0]);
			Assert.AreEqual(3, n[1, 1]);
		}

		[Test()]
		public void SetMatrixFromMultiArray()
		{
			// Row and column indices are kept in the same order on both sides, so a transposed
			// transfer would fail on the off-diagonal entries.
			double[,] a = new double[2, 2];
			a[0, 0] = 0;
			a[0, 1] = 1;
			a[1, 0] = 2;
			a[1, 1] = 3;

			// Send matrix into Matlab.
			e.SetMatrix("a", Matrix.FromMultiArray(a));

			// Work around a "bad memory access" in Matlab due to GC.
			GC.Collect();

			// Verify that the matrix arrives properly.
			Matrix m = e.GetMatrix("a");

			// Compare its values.
			Assert.AreEqual(a[0, 0], m[0, 0]);
			Assert.AreEqual(a[0, 1], m[0, 1]);
			Assert.AreEqual(a[1, 0], m[1, 0]);
			Assert.AreEqual(a[1, 1], m[1, 1]);
		}
		#endregion Test cases
	}
}	
