using System;
using System.Runtime.InteropServices;

namespace Fenlefen.Matlab
{
    /// <summary>
    /// A representation of a MAT file.
    /// </summary>
    public class MatFile : IDisposable
    {
        /// <summary>
        /// Null after Close or Dispose. Every public member checks it before use.
        /// </summary>
        private IntPtr matFilePtr;

        /// <summary>
        /// Possible open modes for MAT files.
        /// </summary>
        public enum OpenMode
        {
            Read,
            Update,
            Write,
            WriteLevel4,
            WriteSysCharSet,
            WriteCompressed
        }

        /// <summary>
        /// Opens a new MAT file.
        /// This defaults to a read-only open.
        /// </summary>
        /// <param name="fileName">The file name of the MAT file.</param>
        public MatFile(string fileName)
            : this(fileName, OpenMode.Read)
        {
        }

        /// <summary>
        /// Opens a new MAT file in a specified mode.
        /// </summary>
        /// <param name="fileName">The file name of the MAT file.</param>
        /// <param name="mode">The mode to use in opening the MAT file.</param>
        public MatFile(string fileName, OpenMode mode)
        {
            string modeStr = String.Empty;

            switch (mode)
            {
            case OpenMode.Read:
                modeStr = "r";
                break;

            case OpenMode.Update:
                modeStr = "u";
                break;

            case OpenMode.Write:
                modeStr = "w";
                break;

            case OpenMode.WriteLevel4:
                modeStr = "w4";
                break;

            case OpenMode.WriteSysCharSet:
                modeStr = "wL";
                break;

            case OpenMode.WriteCompressed:
                modeStr = "wz";
                break;
            }

            // A null return means the open failed, and the constructor throws instead of leaving a
            // half-built object.
            this.matFilePtr = NativeMethods.matOpen(fileName, modeStr);
            if (this.matFilePtr == IntPtr.Zero)
            {
                throw new MatlabUnspecifiedException("MAT file open failed");
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Closes the MAT file, releasing all its resources.
        /// </summary>
        public void Close()
        {
            // Skipped when already closed, so repeated Close calls do nothing.
            if (this.IsOpen)
            {
                this.Dispose();
            }
        }

        /// <summary>
        /// Closes the MAT file, releasing all its resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the MAT file and releases all its resources.
        /// </summary>
        /// <param name="disposing">Indicates whether we are disposing or finalizing the object.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls and a later finalizer run do nothing.
            if (this.matFilePtr != IntPtr.Zero)
            {
                // The file is closed before the pointer is cleared, while the handle is still
                // valid.
                NativeMethods.matClose(this.matFilePtr);
                GC.KeepAlive(this);
                this.matFilePtr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Releases the MAT file's resources.
        /// </summary>
        ~MatFile()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Gets a value indicating whether the file is open.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return this.matFilePtr != IntPtr.Zero;
            }
        }

        /// <summary>
        /// Deletes a variable from the MAT file.
        /// </summary>
        /// <param name="name">The name of the variable to delete.</param>
        public void DeleteVariable(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (this.matFilePtr == IntPtr.Zero)
            {
                throw new ObjectDisposedException(null, "Cannot access disposed MAT file.");
            }

            // Any nonzero status is reported as MatlabDeleteVariableFailedException.
            int error = NativeMethods.matDeleteVariable(this.matFilePtr, name);
            if (error != 0)
            {
                throw new MatlabDeleteVariableFailedException();
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Gets a variable from the MAT file.
        /// </summary>
        /// <param name="name">The name of the variable to get.</param>
        /// <returns>A copy of the variable's internal data structures.</returns>
        public Matrix GetVariable(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (this.matFilePtr == IntPtr.Zero)
            {
                throw new ObjectDisposedException(null, "Cannot access disposed MAT file.");
            }

            // Each call returns a fresh array. The returned Matrix owns it and destroys it on
            // Dispose.
            IntPtr variable = NativeMethods.matGetVariable(this.matFilePtr, name);
            GC.KeepAlive(this);

            if (variable == IntPtr.Zero)
            {
                throw new MatlabGetVariableFailedException();
            }

            // Throws MatlabBadTypeException for non-double or complex variables.
            return Matrix.FromMxPtr(variable);
        }

        /// <summary>
        /// Puts a variable into the MAT file.
        /// </summary>
        /// <param name="name">The name of the variable to put into the MAT file.</param>
        /// <param name="var">The variable to put into the file.</param>
        public void PutVariable(string name, Matrix var)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (var == null)
            {
                throw new ArgumentNullException("var");
            }

            if (this.matFilePtr == IntPtr.Zero)
            {
                throw new ObjectDisposedException(null, "Cannot access disposed MAT file.");
            }

            if (var.MxPtr == IntPtr.Zero)
            {
                throw new ObjectDisposedException("var", "Cannot operate on disposed matrix.");
            }

            // The file copies the data, so var remains owned by the caller.
            int error = NativeMethods.matPutVariable(this.matFilePtr, name, var.MxPtr);
            GC.KeepAlive(var);
            GC.KeepAlive(this);

            if (error != 0)
            {
                throw new MatlabPutVariableFailedException();
            }
        }

        /// <summary>
        /// Puts a global variable into the MAT file.
        /// </summary>
        /// <param name="name">The name of the global variable to put into the MAT file.</param>
        /// <param name="var">The variable to put into the file.</param>
        public void PutVariableAsGlobal(string name, Matrix var)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (var == null)
            {
                throw new ArgumentNullException("var");
            }

            if (this.matFilePtr == IntPtr.Zero)
            {
                throw new ObjectDisposedException(null, "Cannot access disposed MAT file.");
            }

            if (var.MxPtr == IntPtr.Zero)
            {
                throw new ObjectDisposedException("var", "Cannot operate on disposed matrix.");
            }

            // Same as PutVariable, but the variable is stored as global.
            int error = NativeMethods.matPutVariableAsGlobal(this.matFilePtr, name, var.MxPtr);
            GC.KeepAlive(var);
            GC.KeepAlive(this);

            if (error != 0)
            {
                throw new MatlabPutVariableFailedException();
            }
        }

        /// <summary>
        /// Gets a list of the variables in the MAT file.
        /// </summary>
        /// <returns>An array of strings of variable names.</returns>
        public unsafe string[] VariableList()
        {
            if (this.matFilePtr == IntPtr.Zero)
            {
                throw new ObjectDisposedException(null, "Cannot access disposed MAT file.");
            }

            int count;
            // count is filled by matGetDir and sizes the result array.
            IntPtr names = NativeMethods.matGetDir(this.matFilePtr, out count);

            // A null block with a count of zero is a file without variables; otherwise it is a
            // failure.
            if (names == IntPtr.Zero && count != 0)
            {
                throw new MatlabUnspecifiedException();
            }

            string[] result = new string[count];
            // The block is an array of count pointers to null-terminated ANSI names.
            byte** ptr = (byte**)names.ToPointer();

            for (int i = 0; i < count; i++)
            {
                result[i] = Marshal.PtrToStringAnsi((IntPtr)ptr[i]);
            }

            // The names are copied into managed strings first, because this frees the block they
            // live in.
            NativeMethods.mxFree(names);

            GC.KeepAlive(this);

            return result;
        }
    }
}
