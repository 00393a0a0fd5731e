using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Fenlefen.Matlab
{
    /// <summary>
    /// A matrix with real, double-precision values in MATLAB.
    /// </summary>
    /// <remarks>
    /// Indices in the matrix start at zero in C#.
    /// </remarks>
    public class Matrix : IDisposable
    {
        /// <summary>
        /// Owned mxArray, destroyed in Dispose. Zero means the matrix is disposed.
        /// </summary>
        private IntPtr mxPtr;
        /// <summary>
        /// Start of the real data in column-major order. Element (r, c) sits at r + c * rows.
        /// </summary>
        private IntPtr realPtr;

        /// <summary>
        /// Cached from mxGetM and mxGetN, or from the requested size, when the matrix is created.
        /// </summary>
        private int rows;
        private int cols;

        /// <summary>
        /// Constructs a new matrix of the given size.
        /// </summary>
        /// <param name="rows">The number of rows.</param>
        /// <param name="cols">The number of columns.</param>
        public Matrix(int rows, int cols)
        {
            this.CreateEmpty(rows, cols);
        }

        /// <summary>
        /// Constructs a new matrix around the given pointer.
        /// </summary>
        /// <param name="matrix">The pointer to use in creating the matrix.</param>
        private Matrix(IntPtr matrix)
        {
            this.CopyMxPtr(matrix);
        }

        /// <summary>
        /// Deallocates any resources used by the matrix.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Deallocates any memory associated with the matrix.
        /// </summary>
        /// <param name="disposing">Whether we are disposing or finalizing the matrix.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (this.mxPtr != IntPtr.Zero)
            {
                NativeMethods.mxDestroyArray(this.mxPtr);
                this.mxPtr = IntPtr.Zero;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Finalizes the matrix and releases any associated memory.
        /// </summary>
        ~Matrix()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// The number of columns.
        /// </summary>
        public int Cols
        {
            get
            {
                return this.cols;
            }
        }

        /// <summary>
        /// A value indicating whether we're a column vector (Cols == 1 and Rows > 1).
        /// </summary>
        /// <remarks>
        /// Note that scalars are carved out correctly.
        /// </remarks>
        public bool IsColVector
        {
            get
            {
                return this.Cols == 1 && this.Rows > 1;
            }
        }

        /// <summary>
        /// A value indicating whether we're a matrix (Cols > 1 and Rows > 1).
        /// </summary>
        public bool IsMatrix
        {
            get
            {
                return this.Cols > 1 && this.Rows > 1;
            }
        }

        /// <summary>
        /// A value indicating whether we're a row vector (Rows == 1 and Cols > 1).
        /// </summary>
        /// <remarks>
        /// Note that scalars are carved out correctly.
        /// </remarks>
        public bool IsRowVector
        {
            get
            {
                return this.Rows == 1 && this.Cols > 1;
            }
        }

        /// <summary>
        /// A value indictaing whether we're a scalar (Rows == 1 and Cols == 1).
        /// </summary>
        public bool IsScalar
        {
            get
            {
                return this.Cols == 1 && this.Rows == 1;
            }
        }

        /// <summary>
        /// A value indicating whether we're a vector (row vector or column vector).
        /// </summary>
        public bool IsVector
        {
            get
            {
                return this.IsRowVector || this.IsColVector;
            }
        }

        /// <summary>
        /// The underlying pointer to the MATLAB mxArray object.
        /// </summary>
        internal IntPtr MxPtr
        {
            get
            {
                return this.mxPtr;
            }
        }

        /// <summary>
        /// The number of rows.
        /// </summary>
        public int Rows
        {
            get
            {
                return this.rows;
            }
        }

        /// <summary>
        /// Gets or sets the (double) at a given index in the matrix.
        /// </summary>
        public unsafe double this[int index]
        {
            get
            {
                if (this.mxPtr == IntPtr.Zero)
                {
                    throw new ObjectDisposedException(null, "Cannot access a disposed matrix.");
                }

                // The index is linear over column-major storage. In a 2x3 matrix, index 3 is row
                // 1, column 1.
                if (index < 0 || index >= this.Rows * this.Cols)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                double* ptr = (double*)this.realPtr.ToPointer();
                double result = ptr[index];

                GC.KeepAlive(this);

                return result;
            }

            set
            {
                if (this.mxPtr == IntPtr.Zero)
                {
                    throw new ObjectDisposedException(null, "Cannot access a disposed matrix.");
                }

                if (index < 0 || index >= this.Rows * this.Cols)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                double* ptr = (double*)this.realPtr.ToPointer();
                ptr[index] = value;

                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Gets or sets the (double) at a given row and column in the matrix.
        /// </summary>
        public unsafe double this[int row, int col]
        {
            get
            {
                if (this.mxPtr == IntPtr.Zero)
                {
                    throw new ObjectDisposedException(null, "Cannot access a disposed matrix.");
                }

                if (row < 0 || col < 0 || row >= this.Rows || col >= this.Cols)
                {
                    throw new ArgumentOutOfRangeException();
                }

                double* ptr = (double*)this.realPtr.ToPointer();
                // Column-major offset. In a 2x3 matrix, element (1, 2) is at 2 * 2 + 1 = 5.
                double result = ptr[this.Rows * col + row];

                GC.KeepAlive(this);

                return result;
            }

            set
            {
                if (this.mxPtr == IntPtr.Zero)
                {
                    throw new ObjectDisposedException(null, "Cannot access a disposed matrix.");
                }

                if (row < 0 || col < 0 || row >= this.Rows || col >= this.Cols)
                {
                    throw new ArgumentOutOfRangeException();
                }

                double* ptr = (double*)this.realPtr.ToPointer();
                ptr[this.Rows * col + row] = value;

                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Converts the matrix to a vector in row-major form (normal C order).
        /// </summary>
        /// <returns>An array with <code>Rows * Cols</code> elements.</returns>
        public double[] ToArray()
        {
            return this.ToArray(true);
        }

        /// <summary>
        /// Converts the matrix to a vector in either row-major or column-major form.
        /// </summary>
        /// <param name="rowMajor">If true, the matrix is converted in row-major order (C convention), otherwise it is converted in column-major order (FORTRAN convention).</param>
        /// <returns>An array with <code>Rows * Cols</code> elements.</returns>
        public double[] ToArray(bool rowMajor)
        {
            if (this.mxPtr == IntPtr.Zero)
            {
                throw new ObjectDisposedException(null, "Cannot access disposed matrix.");
            }

            double[] result = new double[this.rows * this.cols];

            // The copy is skipped for an empty matrix, so its data pointer is never read.
            if (this.rows * this.cols > 0)
            {
                Marshal.Copy(NativeMethods.mxGetPr(this.mxPtr), result, 0, this.rows * this.cols);
                GC.KeepAlive(this);
            }

            // Reorders column-major storage into row-major. For a 2x3 matrix stored as [a b c d e
            // f], with a and b forming column 0, the result is [a c e b d f].
            if (rowMajor)
            {
                double[] transResult = new double[result.Length];

                for (int row = 0, index = 0; row < this.rows; row++)
                {
                    for (int col = 0; col < this.cols; col++)
                    {
                        transResult[index] = result[col * this.rows + row];
                        index++;
                    }
                }

                result = transResult;
            }

            return result;
        }

        /// <summary>
        /// Converts the matrix to a jagged array in row-major form (normal C order).
        /// </summary>
        /// <returns>A jagged array with <code>Rows * Cols</code> elements.</returns>
        public double[][] ToJaggedArray()
        {
            if (this.mxPtr == IntPtr.Zero)
            {
                throw new ObjectDisposedException(null, "Cannot access disposed matrix.");
            }

            double[][] result = new double[this.rows][];

            for (int row = 0; row < this.rows; row++)
            {
                result[row] = new double[this.cols];
            }

            // Reads the column-major copy in storage order and places each value at its row and
            // column.
            double[] temp = this.ToArray(false);

            for (int col = 0, index = 0; col < this.cols; col++)
            {
                for (int row = 0; row < this.rows; row++)
                {
                    result[row][col] = temp[index];
                    index++;
                }
            }

            return result;
        }

        /// <summary>
        /// Converts the matrix to a multidimensional array in row-major form (normal C order).
        /// </summary>
        /// <returns>An array with <code>Rows * Cols</code> elements.</returns>
        public double[,] ToMultiArray()
        {
            if (this.mxPtr == IntPtr.Zero)
            {
                throw new ObjectDisposedException(null, "Cannot access disposed matrix.");
            }

            double[,] result = new double[this.rows, this.cols];

            // Same scatter as in ToJaggedArray: index walks column-major storage while row varies
            // fastest.
            double[] temp = this.ToArray(false);

            for (int col = 0, index = 0; col < this.cols; col++)
            {
                for (int row = 0; row < this.rows; row++)
                {
                    result[row, col] = temp[index];
                    index++;
                }
            }

            return result;
        }

        /// <summary>
        /// Converts the matrix to a scalar (the first element).
        /// </summary>
        /// <returns>The first element of the matrix in row-major form (assuming there is at least one element).</returns>
        public double ToScalar()
        {
            // Index 0 is element (0, 0) in either order. It throws ArgumentOutOfRangeException on
            // an empty matrix.
            return this[0];
        }

        /// <summary>
        /// Converts the matrix to a string consisting of the matrix entries inside of brackets.
        /// </summary>
        /// <returns>A string representing the matrix.</returns>
        public override string ToString()
        {
            if (this.mxPtr == IntPtr.Zero)
            {
                throw new ObjectDisposedException(null, "Cannot access disposed matrix.");
            }

            // Empty shapes return here, so lastRow and lastCol below are at least zero.
            if (this.rows == 0 || this.cols == 0)
            {
                return "[]";
            }

            StringBuilder buffer = new StringBuilder();
            // The last column and last row are written without trailing separators. A 2x2 matrix
            // of 1, 2, 3, 4 prints as "[1 2; 3 4]".
            int lastRow = this.rows - 1;
            int lastCol = this.cols - 1;

            buffer.Append("[");
            for (int row = 0; row < lastRow; row++)
            {
                for (int col = 0; col < lastCol; col++)
                {
                    buffer.Append(this[row, col]);
                    buffer.Append(" ");
                }

                buffer.Append(this[row, lastCol]);
                buffer.Append("; ");
            }

            for (int col = 0; col < lastCol; col++)
            {
                buffer.Append(this[lastRow, col]);
                buffer.Append(" ");
            }

            // Always true here, because empty shapes returned earlier.
            if (lastRow >= 0 && lastCol >= 0)
            {
                buffer.Append(this[lastRow, lastCol]);
            }

            buffer.Append("]");

            return buffer.ToString();
        }

        /// <summary>
        /// Converts the matrix to a vector in column-major form (FORTRAN order).
        /// </summary>
        /// <returns>A vector with <code>Rows * Cols</code> elements.</returns>
        public double[] ToVector()
        {
            return this.ToArray(false);
        }

        /// <summary>
        /// Copies a C# array of doubles into the matrix.
        /// Do not call on a disposed matrix.
        /// </summary>
        /// <param name="matrix">The array to copy.</param>
        /// <param name="rowMajor">If true, the array is considered to be in row-major order (C convention), otherwise it is considered to be in column-major order (FORTRAN convention).</param>
        private void CopyArray(double[] matrix, bool rowMajor)
        {
            // Reorders row-major input into column-major storage. Requires matrix.Length == rows *
            // cols.
            if (rowMajor)
            {
                double[] temp = new double[matrix.Length];

                for (int col = 0, index = 0; col < this.cols; col++)
                {
                    for (int row = 0; row < this.rows; row++)
                    {
                        // With rows = 2 and cols = 3, input [a b c d e f] is read as a, d, b, e,
                        // c, f.
                        temp[index] = matrix[row * this.cols + col];
                        index++;
                    }
                }

                Marshal.Copy(temp, 0, this.realPtr, temp.Length);
            }
            else
            {
                Marshal.Copy(matrix, 0, this.realPtr, matrix.Length);
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Copies a C# jagged array of doubles into the matrix in row-major form (normal C order).
        /// Do not call on a disposed matrix.
        /// </summary>
        /// <param name="matrix">The jagged array to copy.</param>
        private void CopyJaggedArray(double[][] matrix)
        {
            // Each row must have at least cols elements, and extra elements in longer rows are
            // ignored.
            double[] temp = new double[this.rows * this.cols];

            for (int col = 0, index = 0; col < this.cols; col++)
            {
                for (int row = 0; row < this.rows; row++)
                {
                    temp[index] = matrix[row][col];
                    index++;
                }
            }

            Marshal.Copy(temp, 0, this.realPtr, temp.Length);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Copies a C# multidimensional array of doubles into the matrix in row-major form (normal C order).
        /// Do not call on a disposed matrix.
        /// </summary>
        /// <param name="matrix">The multidimensional array to copy.</param>
        private void CopyMultiArray(double[,] matrix)
        {
            // Length equals rows * cols here, because the matrix dimensions were taken from this
            // same array.
            double[] temp = new double[matrix.Length];

            for (int col = 0, index = 0; col < this.cols; col++)
            {
                for (int row = 0; row < this.rows; row++)
                {
                    temp[index] = matrix[row, col];
                    index++;
                }
            }

            Marshal.Copy(temp, 0, this.realPtr, temp.Length);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Copies from a native mxArray pointer.
        /// </summary>
        /// <param name="matrix">The mxArray pointer.</param>
        private void CopyMxPtr(IntPtr matrix)
        {
            // All checks run before mxPtr is assigned, so a rejected pointer is never owned or
            // destroyed by this object.
            if (matrix == IntPtr.Zero)
            {
                throw new ArgumentException("Cannot set mxArray pointer to null.", "matrix");
            }

            if (NativeMethods.mxGetClassID(matrix) != NativeMethods.mxClassID.Double)
            {
                throw new MatlabBadTypeException("Matrix class can only represent double matrices");
            }

            if (NativeMethods.mxIsComplex(matrix))
            {
                throw new MatlabBadTypeException("Matrix class can only represent real matrices");
            }

            this.mxPtr = matrix;
            this.rows = NativeMethods.mxGetM(this.mxPtr);
            this.cols = NativeMethods.mxGetN(this.mxPtr);
            // Read once and cached. The indexers use it without calling mxGetPr again.
            this.realPtr = NativeMethods.mxGetPr(this.mxPtr);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Frees the underlying pointer and reallocates the matrix of the given size.
        /// </summary>
        /// <param name="rows">The number of rows.</param>
        /// <param name="cols">The number of columns.</param>
        private void CreateEmpty(int rows, int cols)
        {
            if (rows < 0)
            {
                throw new ArgumentOutOfRangeException("rows", "Matrix must have a nonnegative number of rows.");
            }

            if (cols < 0)
            {
                throw new ArgumentOutOfRangeException("cols", "Matrix must have a nonnegative number of columns.");
            }

            // Elements start at zero.
            this.mxPtr = NativeMethods.mxCreateDoubleMatrix(rows, cols, NativeMethods.mxComplexity.Real);
            // A null result means the native allocation failed.
            if (this.mxPtr == IntPtr.Zero)
            {
                throw new MatlabOutOfMemoryException();
            }

            this.rows = rows;
            this.cols = cols;
            this.realPtr = NativeMethods.mxGetPr(this.mxPtr);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Converts a C# array of double to a row-major represented vector.
        /// </summary>
        /// <param name="matrix">The array to convert.</param>
        /// <returns>A vector constructed from the array.</returns>
        public static Matrix FromArray(double[] matrix)
        {
            // Gives one row of Length columns. An empty array gives a 0x0 matrix.
            return Matrix.FromArray(matrix, matrix.Length, true);
        }

        /// <summary>
        /// Converts a C# array of double to a row-major represented matrix.
        /// </summary>
        /// <param name="matrix">The array to convert.</param>
        /// <param name="cols">The number of columns to use in the matrix.  Must be positive unless the array is empty.</param>
        /// <returns>A matrix constructed from the array.</returns>
        public static Matrix FromArray(double[] matrix, int cols)
        {
            return Matrix.FromArray(matrix, cols, true);
        }

        /// <summary>
        /// Converts a C# array of double to a represented vector in given form (row-major of column-major).
        /// </summary>
        /// <param name="matrix">The array to convert.</param>
        /// <param name="cols">The number of columns to use in the matrix.  Must be positive unless the array is empty.</param>
        /// <param name="rowMajor">If true, the array is considered to be in row-major order (C convention), otherwise it is considered to be in column-major order (FORTRAN convention).</param>
        /// <returns>A matrix constructed from the array.</returns>
        public static Matrix FromArray(double[] matrix, int cols, bool rowMajor)
        {
            if (matrix == null)
            {
                throw new ArgumentNullException("matrix");
            }

            Matrix result;

            if (matrix.Length == 0)
            {
                if (cols < 0)
                {
                    throw new ArgumentOutOfRangeException("cols", "Must have a nonnegative number of columns for an empty matrix.");
                }

                // An empty array gives a matrix with 0 rows and cols columns, so cols may be zero
                // here.
                result = new Matrix(0, cols);
            }
            else
            {
                if (cols < 1)
                {
                    throw new ArgumentOutOfRangeException("cols", "Must have a positive number of columns for a nonempty matrix.");
                }

                // Integer division. Six elements with cols = 4 give rows = 1, and 1 * 4 is not 6,
                // so the array is rejected.
                int rows = matrix.Length / cols;
                if (rows * cols != matrix.Length)
                {
                    throw new ArgumentOutOfRangeException("matrix", "Array's size does not match number of columns specified.");
                }

                result = new Matrix(rows, cols);
                result.CopyArray(matrix, rowMajor);
            }

            return result;
        }

        /// <summary>
        /// Converts a jagged C# array of doubles to a row-major represented matrix.
        /// </summary>
        /// <param name="matrix">The jagged array to convert.  Must contain at least one element, because we can't otherwise know the row size of the matrix.</param>
        /// <returns>A matrix constructed from the jagged array.</returns>
        public static Matrix FromJaggedArray(double[][] matrix)
        {
            if (matrix == null)
            {
                throw new ArgumentNullException("matrix");
            }

            Matrix result;

            if (matrix.Length < 1)
            {
                result = new Matrix(0, 0);
            }
            else
            {
                // The column count comes from the first row only.
                result = new Matrix(matrix.Length, matrix[0].Length);

                // The copy is skipped when the first row is empty.
                if (matrix[0].Length > 0)
                {
                    result.CopyJaggedArray(matrix);
                }
            }

            return result;
        }

        /// <summary>
        /// Converts a multidimensional C# array of doubles to a row-major represented matrix.
        /// </summary>
        /// <param name="matrix">The multidimensional array to convert.  Must contain at least one element, because we can't otherwise know the row size of the matrix.</param>
        /// <returns>A matrix constructed from the multidimensional array.</returns>
        public static Matrix FromMultiArray(double[,] matrix)
        {
            if (matrix == null)
            {
                throw new ArgumentNullException("matrix");
            }

            Matrix result = new Matrix(matrix.GetLength(0), matrix.GetLength(1));

            if (matrix.Length > 0)
            {
                result.CopyMultiArray(matrix);
            }

            return result;
        }

        /// <summary>
        /// Converts a native mxArray pointer into a matrix.
        /// The pointer is NOT destroyed.
        /// </summary>
        /// <param name="matrix">The mxArray pointer.</param>
        internal static Matrix FromMxPtr(IntPtr matrix)
        {
            // The new Matrix owns the pointer and destroys it on Dispose or finalization.
            return new Matrix(matrix);
        }

        /// <summary>
        /// Creates a matrix with a single element.
        /// </summary>
        /// <param name="scalar">The value of the element.</param>
        /// <returns>A matrix representing the given scalar.</returns>
        public static Matrix FromScalar(double scalar)
        {
            Matrix result = new Matrix(1, 1);
            result[0] = scalar;
            return result;
        }

        /// <summary>
        /// Converts a C# array of double to a column-major represented vector.
        /// </summary>
        /// <param name="matrix">The array to convert.</param>
        /// <returns>A vector constructed from the array.</returns>
        public static Matrix FromVector(double[] matrix)
        {
            // Gives a column vector of Length rows and one column. Order does not matter for a
            // single column.
            return Matrix.FromArray(matrix, 1, false);
        }
    }
}
