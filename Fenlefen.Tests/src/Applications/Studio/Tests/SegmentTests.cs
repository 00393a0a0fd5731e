using System;
using NUnit.Framework;

using Fenlefen.Matlab;

namespace Fenlefen.Applications.Studio.Tests
{
	/// <summary>
	/// Tests the MATLAB function Segment.m, which the Studio's Segmentation evaluates in the engine
	/// (copied to the test output, the engine's current directory).
	/// </summary>
	[TestFixture]
	public class SegmentTests
	{
		/// <summary>
		/// Two triangles of strong edges joined by one weak edge split into the two triangles with
		/// each algorithm (0 = NormalizedCut, 1 = SpectralClustering).
		/// </summary>
		[Test]
		public void TwoClusters([Values(0, 1)] int algorithm)
		{
			double[,] w = new double[6, 6];
			int[,] edges = { { 0, 1 }, { 1, 2 }, { 0, 2 }, { 3, 4 }, { 4, 5 }, { 3, 5 } };
			for (int i = 0; i < edges.GetLength(0); i++)
			{
				w[edges[i, 0], edges[i, 1]] = w[edges[i, 1], edges[i, 0]] = 1;
			}
			w[2, 3] = w[3, 2] = 0.05;

			Engine engine = new Engine();
			try
			{
				// The same calls as Segmentation.MatlabSegmentation; stale results are cleared
				// first, as the engine does not report errors inside the evaluation.
				engine.Evaluate("clear segments k");
				using (Matrix matrix = Matrix.FromMultiArray(w))
				{
					engine.SetMatrix("w", matrix);
				}
				using (Matrix matrix = Matrix.FromScalar(1))
				{
					engine.SetMatrix("segCountWeight", matrix);
				}
				engine.Evaluate("[segments, k] = Segment(w, segCountWeight, " + algorithm + ");");
				using (Matrix k = engine.GetMatrix("k"))
				{
					Assert.AreEqual(2, (int)k.ToScalar());
				}
				using (Matrix segments = engine.GetMatrix("segments"))
				{
					int first = (int)segments[0];
					Assert.That(first == 0 || first == 1);
					for (int i = 0; i < 6; i++)
					{
						Assert.AreEqual(i < 3 ? first : 1 - first, (int)segments[i], "Node " + i);
					}
				}
			}
			finally
			{
				engine.Close();
			}
		}
	}
}
