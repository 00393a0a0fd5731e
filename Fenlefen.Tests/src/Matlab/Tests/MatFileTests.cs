using System.IO;
using NUnit.Framework;

namespace Fenlefen.Matlab.Tests
{
	[TestFixture]
	public class MatFileTests
	{
		private MatFile mf;
		
		/// <summary>
		/// Make sure a matrix written to a MAT file can be read back after
		/// closing and reopening the file.
		/// </summary>
		[Test]
		public void CreateAndAccess()
		{
			double[,] d = new double[2, 3]{{0, 1, 2}, {3, 4, 5}};
			Matrix m = Matrix.FromMultiArray(d);
			
			// A leftover file from an earlier failed run is removed first, so the listing below
			// sees only the variables written here.
			string fileName = "temp.mat";
			if (File.Exists(fileName))
				File.Delete(fileName);
			
			// Create a file and add a matrix.
			mf = new MatFile(fileName, MatFile.OpenMode.Write);
			Assert.IsTrue(File.Exists(fileName), "Could not make MAT file.");
			mf.PutVariable("m", m);
			mf.PutVariable("n", Matrix.FromScalar(1));
			mf.PutVariable("o", Matrix.FromScalar(2));
			// Deleting "o" before closing is what makes the reopened file hold exactly two
			// variables.
			mf.DeleteVariable("o");
			mf.Close();
			m.Dispose();
			
			// Reopening with the default mode reads back what Close flushed, so the check covers
			// the file on disk and not cached state.
			mf = new MatFile(fileName);
			
			// Make sure the matrix is there.
			string[] list = mf.VariableList();
			Assert.AreEqual(list.Length, 2);
			Assert.AreEqual("m", list[0]);
			Assert.AreEqual("n", list[1]);
			m = mf.GetVariable("m");
			Assert.AreEqual(2, m.Rows);
			Assert.AreEqual(3, m.Cols);
			Assert.AreEqual(d[0, 0], m[0, 0]);
			Assert.AreEqual(d[0, 1], m[0, 1]);
			Assert.AreEqual(d[0, 2], m[0, 2]);
			Assert.AreEqual(d[1, 0], m[1, 0]);
			Assert.AreEqual(d[1, 1], m[1, 1]);
			Assert.AreEqual(d[1, 2], m[1, 2]);
			
			mf.Close();
			m.Dispose();
			File.Delete(fileName);
		}
	}
}
