using NUnit.Framework;

namespace Fenlefen.Utilities.Tests
{
	[TestFixture]
	public class FunctionsTests
	{
		/// <summary>
		/// Make sure this function avoids a value and a default value.
		/// </summary>
		[Test]
		public void AvoidValue()
		{
			Assert.AreEqual(1, Functions.AvoidValue(0, 0, 1));
			Assert.AreEqual(1, Functions.AvoidValue(0.5f, 0, 1));
			Assert.AreEqual(0.5f, Functions.AvoidValue(0.5f, 0, 0.1f));
			// When the value to avoid equals the default, the expected result here is 0, not the
			// default.
			Assert.AreEqual(0, Functions.AvoidValue(0.5f, 1, 1));
			
			// A negative input keeps its sign, so -0.5 is pushed to -1 rather than 1.
			Assert.AreEqual(-1, Functions.AvoidValue(-0.5f, 0, 1));
			
			// With no explicit default, only inequality is required, so these calls do not fix the
			// default's value.
			Assert.AreNotEqual(0, Functions.AvoidValue(0, 0));
			Assert.AreNotEqual(1, Functions.AvoidValue(1, 1));
			Assert.AreNotEqual(-1, Functions.AvoidValue(-1, -1));
		}
		
		/// <summary>
		/// Make sure a zero value is avoided, and a default value is suitable
		/// for avoiding zero.
		/// </summary>
		[Test]
		public void AvoidZero()
		{
			Assert.AreEqual(0.25f, Functions.AvoidZero(0.1f, 0.25f));
			// The replacement keeps the input's sign: -0.1 becomes -0.25.
			Assert.AreEqual(-0.25f, Functions.AvoidZero(-0.1f, 0.25f));
			Assert.AreEqual(1, Functions.AvoidZero(1));
			Assert.AreEqual(-1, Functions.AvoidZero(-1));
			
			Assert.AreNotEqual(0, Functions.AvoidZero(0));
		}
		
		/// <summary>
		/// Make sure the powers of two are detected.
		/// </summary>
		[Test]
		public void PowersOfTwo()
		{
			int p = 1;
			// Stops at 2^30; one more doubling overflows int to a negative value, checked next.
			for (int i = 0; i < 31; i++)
			{
				Assert.IsTrue(
					Functions.IsPowerOfTwo(p),
					p + " = 2^" + i + " is a power of two");
				p *= 2;
			}
			Assert.IsFalse(
				Functions.IsPowerOfTwo(p),
				p + " should be negative, and not a power of two");
			
			// Zero and negatives must be rejected as well as odd and composite positives.
			foreach (int x in new int[] { -2, -1, 0, 3, 5, 6, 7, 9, 10 })
				Assert.IsFalse(
					Functions.IsPowerOfTwo(x),
					x + " is not a power of two");
		}
		
		/// <summary>
		/// Make sure the shuffling function properly shuffles.
		/// </summary>
		[Test]
		public void Shuffle()
		{
			int[] ints = new int[] { 0, 1, 2, 3 };
			// The second argument is passed as 0; the test only checks the result is a
			// permutation, not any order.
			Functions.Shuffle(ints, 0);
			
			// count should end with all ones as elements.
			int[] count = new int[ints.Length];
			
			// Make sure there's at least a count for each element.
			for (int i = 0; i < count.Length; i++)
				for (int j = 0; j < ints.Length; j++)
					if (ints[j] == i)
						count[i]++;
			
			// Make sure each element appears once.
			for (int i = 0; i < count.Length; i++)
				Assert.IsTrue(count[i] == 1);
		}
		
		/// <summary>
		/// Make sure it swaps arrays.
		/// </summary>
		[Test]
		public void SwapArrays()
		{
			int[] a = new int[] { 0, 1 };
			int[] b = new int[] { 2, 3 };
			Functions.Swap(ref a, ref b);
			
			// NUnit compares arrays element by element here, so the contents are checked, not the
			// references.
			Assert.AreEqual(a, new int[] { 2, 3 });
			Assert.AreEqual(b, new int[] { 0, 1 });
		}
		/// <summary>
		/// Make sure it swaps ints.
		/// </summary>
		[Test]
		public void SwapInts()
		{
			int a = 0;
			int b = 1;
			Functions.Swap(ref a, ref b);
			
			Assert.AreEqual(a, 1);
			Assert.AreEqual(b, 0);
		}
		
		/// <summary>
		/// Make sure the first value is found that crosses the default value
		/// for values.
		/// </summary>
		[Test]
		public void ValueCrossing()
		{
			// Starting on default.
			Assert.AreEqual(0, Functions.ValueCrossing(0, 1, 0));
			// The result is the fraction along a to b where the crossing value is met: from 1 to 0
			// crossing 0 gives 1.
			Assert.AreEqual(1, Functions.ValueCrossing(1, 0, 0));
			Assert.AreEqual(1, Functions.ValueCrossing(2, 1, 1));
			Assert.AreEqual(0, Functions.ValueCrossing(1, 2, 1));
			
			// Ending on default.
			Assert.AreEqual(0.5f, Functions.ValueCrossing(-2, 0, -1));
			// From 0 to -2, crossing -1 lies halfway, so 0.5.
			Assert.AreEqual(0.5f, Functions.ValueCrossing(0, -2, -1));
			
			// Default value argument.
			Assert.AreEqual(2, Functions.ValueCrossing(0, 1, 2));
			// A crossing outside the segment extrapolates: from 1 to 0, the value 2 lies at -1.
			Assert.AreEqual(-1, Functions.ValueCrossing(1, 0, 2));
		}
		
		/// <summary>
		/// Make sure the zero crossing function crosses and respects the
		/// behavior of <see cref="Functions.ValueCrossing"/> with default
		/// value zero.
		/// </summary>
		[Test]
		public void ZeroCrossing()
		{
			Assert.AreEqual(0, Functions.ZeroCrossing(0, 1));
			Assert.AreEqual(1, Functions.ZeroCrossing(1, 0));
			Assert.AreEqual(0.5f, Functions.ZeroCrossing(-1, 1));
			Assert.AreEqual(0.5f, Functions.ZeroCrossing(1, -1));
			// Even with a tiny nonzero end, a start exactly on zero yields 0.5 here, unlike the
			// (0, 1) case.
			Assert.AreEqual(0.5f, Functions.ZeroCrossing(0, 1e-12f));
			Assert.AreEqual(0.5f, Functions.ZeroCrossing(1e-12f, 0));
			// From -1 to 3 zero is one quarter of the way, so 0.25; the reverse gives 0.75.
			Assert.AreEqual(0.25f, Functions.ZeroCrossing(-1, 3));
			Assert.AreEqual(0.75f, Functions.ZeroCrossing(3, -1));
		}
	}
}
