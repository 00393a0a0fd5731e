using System;
using System.Runtime.InteropServices;

namespace Fenlefen.Matlab
{
    /// <summary>
    /// Raw .NET interop methods for accessing MATLAB via C DLL.
    /// </summary>
    static class NativeMethods
    {
        // ******************
        // C++ DLL Interfaces
        // ******************
        //
        // The DLLs below are used to interface with MATLAB
        // from C only.  They can be used from other 
        // languages by wrapping these DLLs
        // in whatever manner the language requires.
        //
        // C# wraps them with Engine.cs and Matrix.cs.
        //
        // The C code names of the parameter types for both
        // engine and matfile API's are abbreviated in the
        // API documentation as follows:
        //
        //		mp 		- mxArray pointer
        //		mfp 	- MAT-file pointer
        //		ep 		- engine pointer
        //		name 	- string
        //		filename	- string
        //		n		- number 
        //		p		- pointer to buffer

        /// <summary>
        /// Closes the MATLAB engine.
        /// </summary>
        [DllImport("libeng.dll")]
        public static extern Int32 engClose(IntPtr ep);

        /// <summary>
        /// Evaluates an expression string.
        /// </summary>
        [DllImport("libeng.dll")]
        public static extern Int32 engEvalString(IntPtr ep, String str);

        /// <summary>
        /// Gets a variable from the MATLAB workspace.
        /// </summary>
        [DllImport("libeng.dll")]
        public static extern IntPtr engGetVariable(IntPtr ep, String name);

        /// <summary>
        /// Determines whether the MATLAB engine window is visible.
        /// </summary>
        [DllImport("libeng.dll")]
        public static extern int engGetVisible(IntPtr ep, [MarshalAs(UnmanagedType.U1)] ref bool value);

        /// <summary>
        /// Open or connect MATLAB process with engine through shared memory.
        /// </summary>
        [DllImport("libeng.dll")]
        public static extern IntPtr engOpen(String startcmd);

        /// <summary>
        /// Set size of output buffer.
        /// </summary>
        [DllImport("libeng.dll")]
        public static extern Int32 engOutputBuffer(IntPtr ep, IntPtr p, Int32 n);

        /// <summary>
        /// Puts the variable to the MATLAB workspace.  Copies the array.
        /// </summary>
        [DllImport("libeng.dll")]
        public static extern Int32 engPutVariable(IntPtr ep, String name, IntPtr mp);

        /// <summary>
        /// Sets the visibility of the MATLAB engine's window.
        /// </summary>
        [DllImport("libeng.dll")]
        public static extern Int32 engSetVisible(IntPtr ep, [MarshalAs(UnmanagedType.U1)] bool value);

        /// <summary>
        /// Closes a MAT-file.
        /// </summary>
        [DllImport("libmat.dll")]
        public static extern Int32 matClose(IntPtr mfp);

        /// <summary>
        /// Deletes the specified variable name from MAT-file mfp.  
        /// Keeps the MAT-file open so that changes are tracked incrementally. 
        /// Memory is not actually freed until after the file is closed. 
        /// </summary>
        [DllImport("libmat.dll")]
        public static extern Int32 matDeleteVariable(IntPtr mfp, String name);

        /// <summary>
        /// Gets directory from a MAT-file.
        /// </summary>
        [DllImport("libmat.dll")]
        public static extern IntPtr matGetDir(IntPtr mfp, out Int32 num);

        /// <summary>
        /// Gets  mxArray named name from MAT-file mfp.
        /// </summary>
        [DllImport("libmat.dll")]
        public static extern IntPtr matGetVariable(IntPtr mfp, String name);

        /// <summary>
        /// Opens a MAT-file.
        ///  Modes are:
        ///   - r  Open an existing MAT-file for reading.
        ///   - u  Open an existing MAT-file for reading and writing.
        ///   - w  Open or create a MAT-file for writing. Discard existing contents, if any. 
        ///   - w4  Open or create a MATLAB 4.0 MAT-file for writing. 
        ///   - wL  Open or create a MAT-file for writing, preserving system character set. 
        ///   - wz  Open or create a MAT-file for writing, in compressed format. 
        /// </summary>
        [DllImport("libmat.dll")]
        public static extern IntPtr matOpen(String filename, String mode);

        /// <summary>
        /// Writes mxArray mp as variable name to MAT-file mfp.  
        /// Copies the array.
        /// </summary>
        [DllImport("libmat.dll")]
        public static extern Int32 matPutVariable(IntPtr mfp, String name, IntPtr mp);

        /// <summary>
        /// Writes mxArray mp as global variable name to MAT-file mfp.  
        /// Copies the array.
        /// </summary>
        [DllImport("libmat.dll")]
        public static extern Int32 matPutVariableAsGlobal(IntPtr mfp, String name, IntPtr mp);

        /// <summary>
        /// Allocates the dynamic memory necessary to create and  
        /// initialize a full m-by-n MATLAB double array. If successful, returns a pointer to
        /// the newly created array. Otherwise, returns null.  
        /// </summary>
        [DllImport("libmx.dll")]
        public static extern IntPtr mxCreateDoubleMatrix(Int32 m, Int32 n, mxComplexity ComplexFlag);

        /// <summary>
        /// Destroys an array allocated by MATLAB by mxCreateDoubleMatrix.
        /// </summary>
        [DllImport("libmx.dll")]
        public static extern Int32 mxDestroyArray(IntPtr array_ptr);

        /// <summary>
        /// Frees up dynamically allocated memory.
        /// </summary>
        [DllImport("libmx.dll")]
        public static extern IntPtr mxFree(IntPtr ptr);

        /// <summary>
        /// Gets the class ID of a MATLAB variable.
        /// </summary>
        [DllImport("libmx.dll")]
        public static extern mxClassID mxGetClassID(IntPtr array_ptr);

        /// <summary>
        /// Gets the number of rows in the array pointed to by array_ptr.
        /// </summary>
        [DllImport("libmx.dll")]
        public static extern Int32 mxGetM(IntPtr array_ptr);

        /// <summary>
        /// Gets the number of columns in the array pointed to by array_ptr.
        /// </summary>
        [DllImport("libmx.dll")]
        public static extern Int32 mxGetN(IntPtr array_ptr);

        /// <summary>
        /// Gets the pr array associated with the given MATLAB 
        /// array should never be NULL. IFF THE ARRAY IS EMPTY, 
        /// then this is Safe to ignore.  
        /// </summary>
        [DllImport("libmx.dll")]
        public static extern IntPtr mxGetPr(IntPtr array_ptr);

        /// <summary>
        /// Returns true if mxArray is complex.
        /// </summary>
        [DllImport("libmx.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool mxIsComplex(IntPtr array_ptr);

        // *******
        // Enums
        // *******

        /// <summary>
        /// Array class ids.
        /// </summary>
        public enum mxClassID
        {
            /// <summary>
            /// The numbers must match libmx's class IDs, because mxGetClassID results are compared
            /// against Double. Members count up from 0, so inserting or reordering one shifts every
            /// later value.
            /// </summary>
            Unknown = 0,
            Cell,
            Struct,
            Logical,
            Char,
            Void,
            /// <summary>
            /// CopyMxPtr accepts only this class.
            /// </summary>
            Double,
            Single,
            Int8,
            Uint8,
            Int16,
            Uint16,
            Int32,
            Uint32,
            Int64,
            Uint64,
            Function,
            Opaque,
            Object
        }

        /// <summary>
        /// The complexity of an array.
        /// </summary>
        public enum mxComplexity
        {
            /// <summary>
            /// Passed to mxCreateDoubleMatrix, so Real must stay 0 and Complex must stay 1.
            /// </summary>
            Real,
            Complex
        }
    }
}
