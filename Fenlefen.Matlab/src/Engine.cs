using System;
using System.Runtime.InteropServices;

namespace Fenlefen.Matlab
{
    /// <summary>
    /// A MATLAB engine object.
    /// </summary>
    public class Engine : IDisposable
    {
        /// <summary>
        /// Null when engOpen failed or after Dispose. Connected tests exactly this, and every
        /// native call receives it unchecked.
        /// </summary>
        private IntPtr enginePtr;
        /// <summary>
        /// Stays true until the first successful Evaluate, so Result never reads the output buffer
        /// before the engine has written to it.
        /// </summary>
        private bool bufferEmpty;

        private int bufferSize;
        /// <summary>
        /// Unmanaged block of bufferSize bytes registered with engOutputBuffer. This object owns
        /// it, and it is freed in Dispose or when BufferSize changes.
        /// </summary>
        private IntPtr bufferPtr;

        /// <summary>
        /// Creates a new Engine.
        /// </summary>
        public Engine()
            : this(0)
        {
        }

        /// <summary>
        /// Creates a new Engine with a given buffer size.
        /// </summary>
        /// <param name="bufferSize">The buffer size in characters.</param>
        public Engine(int bufferSize)
        {
            // A null start command opens the engine with its default startup. A failure leaves
            // enginePtr null rather than throwing, so callers must check Connected.
            this.enginePtr = NativeMethods.engOpen(null);
            this.bufferEmpty = true;
            // Must be zero before BufferSize is set, because the setter frees any non-zero
            // pointer.
            this.bufferPtr = IntPtr.Zero;
            // Goes through the setter so the buffer is allocated and registered with the engine. A
            // size of zero equals the field's default, so in that case the setter does nothing.
            this.BufferSize = bufferSize;
        }

        /// <summary>
        /// Closes the engine and releases all its resources.
        /// </summary>
        public void Close()
        {
            // Skipped when not connected, so Close after Close does nothing.
            if (this.Connected)
            {
                this.Dispose();
            }
        }

        /// <summary>
        /// Closes the engine and releases all its resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the engine object.
        /// </summary>
        /// <param name="disposing">A value indicating whether we are
        /// disposing or finalizing the engine.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls, and a later finalizer run, close the engine
            // only once.
            if (this.Connected)
            {
                // The engine is closed before its output buffer is freed, so it is never left
                // pointing at released memory.
                NativeMethods.engClose(this.enginePtr);
                this.enginePtr = IntPtr.Zero;
            }

            // Freed also when the engine never opened; FreeHGlobal ignores a zero pointer.
            Marshal.FreeHGlobal(this.bufferPtr);
            this.bufferPtr = IntPtr.Zero;

            // Keeps this object reachable until the native calls return, so the finalizer
            // cannot run in the middle of them.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Releases all resources associated with the finalizer.
        /// </summary>
        ~Engine()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Gets or sets the buffer size in characters.
        /// </summary>
        public int BufferSize
        {
            get
            {
                return this.bufferSize;
            }

            set
            {
                // Setting the same size is a no-op and keeps the buffer and its contents.
                if (this.bufferSize != value)
                {
                    if (this.bufferPtr != IntPtr.Zero)
                    {
                        // The old buffer is freed first, and the engine is re-pointed to the new
                        // buffer or to none right after, within the same call.
                        Marshal.FreeHGlobal(this.bufferPtr);
                        this.bufferPtr = IntPtr.Zero;
                    }

                    this.bufferSize = value;
                    // The new buffer holds nothing the engine wrote yet.
                    this.bufferEmpty = true;

                    if (this.bufferSize > 0)
                    {
                        // AllocHGlobal takes bytes, and Result reads the buffer as one byte per
                        // ANSI character. A size of 1024 therefore holds at most 1024 characters,
                        // including the terminator.
                        this.bufferPtr = Marshal.AllocHGlobal(value);
                        NativeMethods.engOutputBuffer(this.enginePtr, this.bufferPtr, this.bufferSize);
                    }
                    else
                    {
                        // A zero or negative size turns output capture off. A negative value is
                        // stored as given.
                        NativeMethods.engOutputBuffer(this.enginePtr, IntPtr.Zero, 0);
                    }

                    // Keeps the object alive across the native calls above, so the finalizer
                    // cannot free the buffer in the middle.
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether we're properly connected.
        /// </summary>
        public bool Connected
        {
            get
            {
                return this.enginePtr != IntPtr.Zero;
            }
        }

        /// <summary>
        /// Gets the buffer contents as a string or the empty string if nothing was evaluated.
        /// </summary>
        public string Result
        {
            get
            {
                // Before any Evaluate, the buffer holds uninitialized memory, so it is not read.
                if (this.bufferEmpty)
                {
                    return String.Empty;
                }
                else
                {
                    // Reads up to the first null byte. With a BufferSize of zero, bufferPtr is
                    // zero and this returns null.
                    return Marshal.PtrToStringAnsi(this.bufferPtr);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the engine window is visible.
        /// </summary>
        public bool Visible
        {
            get
            {
                bool result = false;
                // A nonzero status means the engine could not report, and the out value is then
                // ignored.
                int error = NativeMethods.engGetVisible(this.enginePtr, ref result);
                GC.KeepAlive(this);

                if (error != 0)
                {
                    throw new MatlabUnspecifiedException("Unable to get visibility status of window.");
                }

                return result;
            }

            set
            {
                NativeMethods.engSetVisible(this.enginePtr, value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Execute a string in MATLAB.
        /// </summary>
        /// <param name="expression">The string to evaluate.</param>
        public void Evaluate(string expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            // Any nonzero status from the engine is reported as MatlabNotConnectedException.
            if (NativeMethods.engEvalString(this.enginePtr, expression) != 0)
            {
                throw new MatlabNotConnectedException();
            }

            GC.KeepAlive(this);

            // Set only after the call succeeds, so a failed call leaves Result unchanged.
            this.bufferEmpty = false;
       }

        /// <summary>
        /// Executes a string in MATLAB and returns the result.
        /// </summary>
        /// <param name="expression">The string to evaluate.</param>
        /// <returns>A string containing the output of the engine.  Null iff the <code>BufferSize</code> is zero.</returns>
        public string EvaluateToString(string expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            // With no output buffer there is nothing to capture, and the expression is not
            // evaluated at all.
            if (this.BufferSize == 0)
            {
                return null;
            }

            this.Evaluate(expression);

            return this.Result;
        }

        /// <summary>
        /// Gets a copy of a variable from the engine joint workspace.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <returns>The matrix of the variable.</returns>
        public Matrix GetMatrix(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // The engine returns a fresh copy. The Matrix built from it owns that copy and
            // destroys it on Dispose.
            IntPtr mat = NativeMethods.engGetVariable(this.enginePtr, name);
            GC.KeepAlive(this);

            if (mat == IntPtr.Zero)
            {
                throw new MatlabGetVariableFailedException();
            }

            // Throws MatlabBadTypeException for non-double or complex variables.
            return Matrix.FromMxPtr(mat);
        }

        /// <summary>
        /// Puts a matrix into the engine joint workspace.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <param name="matrix">The matrix to put.</param>
        public void SetMatrix(string name, Matrix matrix)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (matrix == null)
            {
                throw new ArgumentNullException("matrix");
            }

            if (matrix.MxPtr == IntPtr.Zero)
            {
                throw new ObjectDisposedException("matrix", "Cannot operate on disposed matrix.");
            }

            // The engine copies the array, so the matrix remains owned by the caller.
            int error = NativeMethods.engPutVariable(this.enginePtr, name, matrix.MxPtr);
            GC.KeepAlive(matrix);
            GC.KeepAlive(this);

            if (error != 0)
            {
                throw new MatlabPutVariableFailedException();
            }
        }

        /// <summary>
        /// Formats the engine as a string.
        /// </summary>
        /// <returns>If the engine isn't connected, returns "Not connected."  If the buffer size is zero, returns "Zero size result buffer."  Otherwise, it returns the output buffer.</returns>
        public override string ToString()
        {
            // Checked first, so a closed engine reports this whatever the buffer size.
            if (this.enginePtr == IntPtr.Zero)
            {
                return "Not connected";
            }

            if (this.BufferSize == 0)
            {
                return "Zero size result buffer";
            }

            return this.Result;
        }
    }
}
