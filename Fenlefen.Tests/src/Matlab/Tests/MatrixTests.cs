/*
 * Checks a Matrix type's construction, element access, shape flags, conversions and disposal
 * through NUnit tests. One 2x3 matrix holding 0 to 5 in row order is built once for the whole
 * fixture and disposed after the last test. The tests that read it share that state and must leave
 * its values unchanged, while other tests build and dispose their own matrices. The tests fix two
 * element layouts: the two-index indexer takes row then column, while the single-index indexer
 * walks the data column by column. Empty shapes, invalid sizes and use after disposal each get
 * their own cases.
 */
using NUnit.Framework;
using System;
using System.Linq;

namespace Fenlefen.Matlab.Tests
{
    [TestFixture]
    public class MatrixTests
    {
        /// <summary>
        /// Fixture-wide matrix shared by the read-only tests; it is set up once in Init and
        /// released in Dispose, so a test that wrote to it would change what later tests see.
        /// </summary>
        Matrix m;

        /// <summary>
        /// TestFixtureSetUp runs once before the fixture's tests, not before each one.
        /// </summary>
        [TestFixtureSetUp]
        public void Init()
        {
            // Each element is set to its row-major position, row*3+col, so the conversion tests
            // can check ordering by value alone.
            m = new Matrix(2, 3);
            m[0, 0] = 0;
            m[0, 1] = 1;
            m[0, 2] = 2;
            m[1, 0] = 3;
            m[1, 1] = 4;
            m[1, 2] = 5;
        }

        /// <summary>
        /// Runs once after the fixture's tests and releases the shared matrix.
        /// </summary>
        [TestFixtureTearDown]
        public void Dispose()
        {
            m.Dispose();
        }

        [Test]
        public void Accessors()
        {
            for (int row = 0; row < m.Rows; row++)
                for (int col = 0; col < m.Cols; col++)
                    Assert.AreEqual(m[row, col], m[col * m.Rows + row]);
        }

        [Test]
        public void SetAfterDispose()
        {
            // Both indexer forms, single-index and two-index, must refuse writes once the matrix
            // is disposed.
            Matrix d = new Matrix(2, 2);
            d.Dispose();
            Assert.Throws<ObjectDisposedException>(delegate { d[0] = 1; });
            Assert.Throws<ObjectDisposedException>(delegate { d[0, 1] = 1; });
        }

        [Test]
        public void CreateEmptyInit()
        {
            // This local hides the shared field, so the fixture matrix is not touched.
            Matrix m = new Matrix(2, 2);

            // A freshly built matrix reads as all zeros.
            Assert.AreEqual(0, m[0, 0]);
            Assert.AreEqual(0, m[0, 1]);
            Assert.AreEqual(0, m[1, 0]);
            Assert.AreEqual(0, m[1, 1]);

            // A 2x2 shape counts only as a matrix; none of the scalar or vector flags hold.
            Assert.IsFalse(m.IsScalar);
            Assert.IsFalse(m.IsVector);
            Assert.IsFalse(m.IsColVector);
            Assert.IsFalse(m.IsRowVector);
            Assert.IsTrue(m.IsMatrix);

            m.Dispose();
        }
        [Test]
        public void CreateSizeOneZero()
        {
            // A shape with one zero dimension keeps both sizes as given rather than collapsing to
            // 0x0.
            Matrix m = new Matrix(1, 0);
            Assert.AreEqual(1, m.Rows);
            Assert.AreEqual(0, m.Cols);

            // With no elements, each of the five shape flags is false, IsMatrix included.
            Assert.IsFalse(m.IsScalar);
            Assert.IsFalse(m.IsVector);
            Assert.IsFalse(m.IsColVector);
            Assert.IsFalse(m.IsRowVector);
            Assert.IsFalse(m.IsMatrix);

            Assert.AreEqual(0, m.ToArray().Length);
            Assert.AreEqual(0, m.ToVector().Length);
            // The jagged form keeps the single row, now holding no columns, while the flat forms
            // are simply empty.
            double[][] jagged = m.ToJaggedArray();
            Assert.AreEqual(1, jagged.Length);
            Assert.AreEqual(0, jagged[0].Length);
            // The rectangular array keeps the 1x0 shape, with a total length of zero.
            double[,] multi = m.ToMultiArray();
            Assert.AreEqual(0, multi.Length);
            Assert.AreEqual(1, multi.GetLength(0));
            Assert.AreEqual(0, multi.GetLength(1));

            // Each empty shape tested here prints as a bare pair of square brackets.
            Assert.AreEqual("[]", m.ToString());

            m.Dispose();
        }
        [Test]
        public void CreateSizeZeroZero()
        {
            Matrix m = new Matrix(0, 0);
            Assert.AreEqual(0, m.Rows);
            Assert.AreEqual(0, m.Cols);

            Assert.IsFalse(m.IsScalar);
            Assert.IsFalse(m.IsVector);
            Assert.IsFalse(m.IsColVector);
            Assert.IsFalse(m.IsRowVector);
            Assert.IsFalse(m.IsMatrix);

            Assert.AreEqual(0, m.ToArray().Length);
            Assert.AreEqual(0, m.ToVector().Length);
            // With zero rows the jagged array holds no row arrays at all.
            Assert.AreEqual(0, m.ToJaggedArray().Length);
            double[,] multi = m.ToMultiArray();
            Assert.AreEqual(0, multi.Length);
            Assert.AreEqual(0, multi.GetLength(0));
            Assert.AreEqual(0, multi.GetLength(1));

            Assert.AreEqual("[]", m.ToString());

            m.Dispose();
        }
        [Test]
        public void CreateSizeZeroOne()
        {
            Matrix m = new Matrix(0, 1);
            Assert.AreEqual(0, m.Rows);
            Assert.AreEqual(1, m.Cols);

            Assert.IsFalse(m.IsScalar);
            Assert.IsFalse(m.IsVector);
            Assert.IsFalse(m.IsColVector);
            Assert.IsFalse(m.IsRowVector);
            Assert.IsFalse(m.IsMatrix);

            Assert.AreEqual(0, m.ToArray().Length);
            Assert.AreEqual(0, m.ToVector().Length);
            // Unlike the 1x0 case, the jagged form cannot record the one column when there are no
            // rows, so it is empty, while the rectangular array still reports one column.
            Assert.AreEqual(0, m.ToJaggedArray().Length);
            double[,] multi = m.ToMultiArray();
            Assert.AreEqual(0, multi.Length);
            Assert.AreEqual(0, multi.GetLength(0));
            Assert.AreEqual(1, multi.GetLength(1));

            Assert.AreEqual("[]", m.ToString());

            m.Dispose();
        }

        [Test]
        public void FromArrayColMajor()
        {
            // Column-major input for a 2x3 matrix: each pair is one column, so 0,3 is column 0 and
            // 1,4 is column 1.
            double[] arr = new double[] { 0, 3, 1, 4, 2, 5 };
            // The second argument is the column count, here 3, so 6 elements give 2 rows; false
            // selects column-major reading.
            Matrix m = Matrix.FromArray(arr, 3, false);
            Assert.AreEqual(2, m.Rows);
            Assert.AreEqual(3, m.Cols);
            // Input element k lands at row k % 2 and column k / 2; for k = 3 that is (1, 1).
            Assert.AreEqual(arr[0], m[0, 0]);
            Assert.AreEqual(arr[1], m[1, 0]);
            Assert.AreEqual(arr[2], m[0, 1]);
            Assert.AreEqual(arr[3], m[1, 1]);
            Assert.AreEqual(arr[4], m[0, 2]);
            Assert.AreEqual(arr[5], m[1, 2]);
            
            Assert.IsFalse(m.IsScalar);
            Assert.IsFalse(m.IsVector);
            Assert.IsFalse(m.IsColVector);
            Assert.IsFalse(m.IsRowVector);
            Assert.IsTrue(m.IsMatrix);

            m.Dispose();
        }
        [Test]
        public void FromArrayRowMajor()
        {
            double[] arr = new double[] { 0, 1, 2, 3, 4, 5 };
            // Row-major is the layout when the flag is omitted: element k goes to row k / 3 and
            // column k % 3, so arr[4] lands at (1, 1).
            Matrix m = Matrix.FromArray(arr, 3);
            Assert.AreEqual(2, m.Rows);
            Assert.AreEqual(3, m.Cols);
            Assert.AreEqual(arr[0], m[0, 0]);
            Assert.AreEqual(arr[1], m[0, 1]);
            Assert.AreEqual(arr[2], m[0, 2]);
            Assert.AreEqual(arr[3], m[1, 0]);
            Assert.AreEqual(arr[4], m[1, 1]);
            Assert.AreEqual(arr[5], m[1, 2]);
            
            Assert.IsFalse(m.IsScalar);
            Assert.IsFalse(m.IsVector);
            Assert.IsFalse(m.IsColVector);
            Assert.IsFalse(m.IsRowVector);
            Assert.IsTrue(m.IsMatrix);

            m.Dispose();
        }
        [Test]
        public void FromColVector()
        {
            double[] arr = new double[] { 0, 1, 2 };
            // A flat vector becomes a single column, here 3x1.
            Matrix m = Matrix.FromVector(arr);
            Assert.AreEqual(3, m.Rows);
            Assert.AreEqual(1, m.Cols);
            Assert.AreEqual(arr[0], m[0, 0]);
            Assert.AreEqual(arr[1], m[1, 0]);
            Assert.AreEqual(arr[2], m[2, 0]);
            // With one column, the column-major single index equals the row index.
            Assert.AreEqual(arr[0], m[0]);
            Assert.AreEqual(arr[1], m[1]);
            Assert.AreEqual(arr[2], m[2]);

            Assert.IsFalse(m.IsScalar);
            Assert.IsTrue(m.IsVector);
            Assert.IsTrue(m.IsColVector);
            Assert.IsFalse(m.IsRowVector);
            Assert.IsFalse(m.IsMatrix);

            m.Dispose();
        }
        [Test]
        public void FromJaggedArray()
        {
            double[][] arr = new double[2][];
            arr[0] = new double[] { 0, 1, 2 };
            arr[1] = new double[] { 3, 4, 5 };
            Matrix m = Matrix.FromJaggedArray(arr);
            Assert.AreEqual(2, m.Rows);
            Assert.AreEqual(3, m.Cols);
            Assert.AreEqual(arr[0][0], m[0, 0]);
            Assert.AreEqual(arr[0][1], m[0, 1]);
            Assert.AreEqual(arr[0][2], m[0, 2]);
            Assert.AreEqual(arr[1][0], m[1, 0]);
            Assert.AreEqual(arr[1][1], m[1, 1]);
            Assert.AreEqual(arr[1][2], m[1, 2]);
            
            Assert.IsFalse(m.IsScalar);
            Assert.IsFalse(m.IsVector);
            Assert.IsFalse(m.IsColVector);
            Assert.IsFalse(m.IsRowVector);
            Assert.IsTrue(m.IsMatrix);

            m.Dispose();
        }
        [Test]
        public void FromMultiArray()
        {
            double[,] arr = new double[,]{
                {0, 1, 2},
                {3, 4, 5}
            };
            Matrix m = Matrix.FromMultiArray(arr);
            Assert.AreEqual(2, m.Rows);
            Assert.AreEqual(3, m.Cols);
            Assert.AreEqual(arr[0, 0], m[0, 0]);
            Assert.AreEqual(arr[0, 1], m[0, 1]);
            Assert.AreEqual(arr[0, 2], m[0, 2]);
            Assert.AreEqual(arr[1, 0], m[1, 0]);
            Assert.AreEqual(arr[1, 1], m[1, 1]);
            Assert.AreEqual(arr[1, 2], m[1, 2]);
            
            Assert.IsFalse(m.IsScalar);
            Assert.IsFalse(m.IsVector);
            Assert.IsFalse(m.IsColVector);
            Assert.IsFalse(m.IsRowVector);
            Assert.IsTrue(m.IsMatrix);

            m.Dispose();
        }
        [Test]
        public void FromRowVector()
        {
            double[] arr = new double[] { 0, 1, 2 };
            // Without a column count, a flat array becomes one row, the opposite of FromVector.
            Matrix m = Matrix.FromArray(arr);
            Assert.AreEqual(1, m.Rows);
            Assert.AreEqual(3, m.Cols);
            Assert.AreEqual(arr[0], m[0, 0]);
            Assert.AreEqual(arr[1], m[0, 1]);
            Assert.AreEqual(arr[2], m[0, 2]);
            // With one row, the single index equals the column index, since col*1+0 = col.
            Assert.AreEqual(arr[0], m[0]);
            Assert.AreEqual(arr[1], m[1]);
            Assert.AreEqual(arr[2], m[2]);

            Assert.IsFalse(m.IsScalar);
            Assert.IsTrue(m.IsVector);
            Assert.IsFalse(m.IsColVector);
            Assert.IsTrue(m.IsRowVector);
            Assert.IsFalse(m.IsMatrix);

            m.Dispose();
        }
        [Test]
        public void FromScalar()
        {
            double scalar = 2;
            Matrix m = Matrix.FromScalar(scalar);
            Assert.AreEqual(1, m.Rows);
            Assert.AreEqual(1, m.Cols);
            Assert.AreEqual(m[0, 0], m[0]);
            Assert.AreEqual(scalar, m[0]);
            Assert.AreEqual(scalar, m.ToScalar());

            // A 1x1 matrix counts as a scalar and not also as a vector.
            Assert.IsTrue(m.IsScalar);
            Assert.IsFalse(m.IsVector);
            Assert.IsFalse(m.IsColVector);
            Assert.IsFalse(m.IsRowVector);
            Assert.IsFalse(m.IsMatrix);

            m.Dispose();
        }
        [Test]
        public void FromSizeZero()
        {
            // An empty array with no column count gives 0x0, while a column count of 1 gives 0x1;
            // the count is kept even with no data.
            Matrix m = Matrix.FromArray(new double[0]);
            Assert.AreEqual(0, m.Rows);
            Assert.AreEqual(0, m.Cols);
            m.Dispose();

            m = Matrix.FromArray(new double[0], 1);
            Assert.AreEqual(0, m.Rows);
            Assert.AreEqual(1, m.Cols);

            m.Dispose();
            // An empty jagged array has no row to take a width from, so it yields 0x0.
            m = Matrix.FromJaggedArray(new double[0][]);
            Assert.AreEqual(0, m.Rows);
            Assert.AreEqual(0, m.Cols);
            m.Dispose();
            // One empty row gives 1x0, so the row count survives even with no columns.
            m = Matrix.FromJaggedArray(new double[1][] { new double[0] });
            Assert.AreEqual(1, m.Rows);
            Assert.AreEqual(0, m.Cols);

            m.Dispose();
            m = Matrix.FromMultiArray(new double[0, 0]);
            Assert.AreEqual(0, m.Rows);
            Assert.AreEqual(0, m.Cols);
            m.Dispose();
            m = Matrix.FromMultiArray(new double[0, 1]);
            Assert.AreEqual(0, m.Rows);
            Assert.AreEqual(1, m.Cols);
            m.Dispose();
            m = Matrix.FromMultiArray(new double[1, 0]);
            Assert.AreEqual(1, m.Rows);
            Assert.AreEqual(0, m.Cols);
            m.Dispose();
        }
        [Test]
        public void ToArrayRowMajor()
        {
            // Row-major output of the shared matrix reads back 0,1,2,3,4,5.
            double[] arr = m.ToArray();
            Assert.AreEqual(m[0, 0], arr[0]);
            Assert.AreEqual(m[0, 1], arr[1]);
            Assert.AreEqual(m[0, 2], arr[2]);
            Assert.AreEqual(m[1, 0], arr[3]);
            Assert.AreEqual(m[1, 1], arr[4]);
            Assert.AreEqual(m[1, 2], arr[5]);
        }
        [Test]
        public void ToArrayColMajor()
        {
            // Column-major output walks down each column in turn: 0,3,1,4,2,5.
            double[] arr = m.ToArray(false);
            Assert.AreEqual(m[0, 0], arr[0]);
            Assert.AreEqual(m[1, 0], arr[1]);
            Assert.AreEqual(m[0, 1], arr[2]);
            Assert.AreEqual(m[1, 1], arr[3]);
            Assert.AreEqual(m[0, 2], arr[4]);
            Assert.AreEqual(m[1, 2], arr[5]);
        }
        [Test]
        public void ToJaggedArray()
        {
            double[][] arr = m.ToJaggedArray();
            Assert.AreEqual(m[0, 0], arr[0][0]);
            Assert.AreEqual(m[0, 1], arr[0][1]);
            Assert.AreEqual(m[0, 2], arr[0][2]);
            Assert.AreEqual(m[1, 0], arr[1][0]);
            Assert.AreEqual(m[1, 1], arr[1][1]);
            Assert.AreEqual(m[1, 2], arr[1][2]);
        }
        [Test]
        public void ToMultiArray()
        {
            double[,] arr = m.ToMultiArray();
            Assert.AreEqual(m[0, 0], arr[0, 0]);
            Assert.AreEqual(m[0, 1], arr[0, 1]);
            Assert.AreEqual(m[0, 2], arr[0, 2]);
            Assert.AreEqual(m[1, 0], arr[1, 0]);
            Assert.AreEqual(m[1, 1], arr[1, 1]);
            Assert.AreEqual(m[1, 2], arr[1, 2]);
        }

        [Test]
        public void ZeroRowsFromArray()
        {
            double[] arr = new double[0];

            Matrix m = Matrix.FromArray(arr, 1);
            Assert.AreEqual(0, m.Rows);
            Assert.AreEqual(1, m.Cols);
            m.Dispose();

            // With no data a column count of zero is accepted, unlike the six-element case in
            // WrongNumRowsFromArray2.
            m = Matrix.FromArray(arr, 0);
            Assert.AreEqual(0, m.Rows);
            Assert.AreEqual(0, m.Cols);
            m.Dispose();
        }

        [Test]
        public void ZeroRowsFromJaggedArray()
        {
            double[][] arr = new double[0][];
            
            Matrix m = Matrix.FromJaggedArray(arr);
            Assert.AreEqual(0, m.Rows);
            Assert.AreEqual(0, m.Cols);
            m.Dispose();
        }

        [Test]
        public void ZeroRowsFromMultiArray()
        {
            double[,] arr = new double[0, 1];

            Matrix m = Matrix.FromMultiArray(arr);
            Assert.AreEqual(0, m.Rows);
            Assert.AreEqual(1, m.Cols);
            m.Dispose();

            arr = new double[1,0];

            m = Matrix.FromMultiArray(arr);
            Assert.AreEqual(1, m.Rows);
            Assert.AreEqual(0, m.Cols);
            m.Dispose();
        }

        /// <summary>
        /// ExpectedException makes the test pass only if the body throws that type; here the read
        /// after Dispose must throw.
        /// </summary>
        [Test]
        [ExpectedException(typeof(ObjectDisposedException))]
        public void DisposedAccess()
        {
            Matrix m = new Matrix(2, 2);
            m.Dispose();
            double n = m[0, 0];
        }
        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void NegativeSizeCol()
        {
            Matrix m = new Matrix(2, -1);
        }
        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void NegativeSizeRow()
        {
            Matrix m = new Matrix(-1, 2);
        }
        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void OutOfBoundsAccess1()
        {
            // Row 3 is past the last row, row 1, of the shared 2x3 matrix.
            double n = m[3, 0];
        }
        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void OutOfBoundsAccess2()
        {
            // The negative column has to be rejected before any store, otherwise the shared matrix
            // would change for later tests.
            m[0, -1] = 0;
        }
        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void WrongNumRowsFromArray1()
        {
            double[] arr = new double[] { 0, 1, 2, 3, 4, 5 };
            // Six elements cannot be split into rows of 5 columns, so a column count that does not
            // divide the length is rejected.
            Matrix tmp = Matrix.FromArray(arr, 5);
        }
        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void WrongNumRowsFromArray2()
        {
            double[] arr = new double[] { 0, 1, 2, 3, 4, 5 };
            // A zero column count with non-empty data cannot give a whole number of rows and is
            // rejected.
            Matrix tmp = Matrix.FromArray(arr, 0);
        }
    }
}
