using System;
using System.Runtime.Serialization;

namespace Fenlefen.Matlab
{
    /// <summary>
    /// Base class for all custom MATLAB exceptions.
    /// </summary>
    [Serializable]
    public class MatlabException : Exception
    {
        /// <summary>
        /// Base type, so callers can catch the library's failures in one handler.
        /// </summary>
        public MatlabException()
        {
        }
 
        public MatlabException(string message) : base(message)
        {
        }

        public MatlabException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Needed so serialized instances can be rebuilt. Each derived type repeats this
        /// constructor for the same reason.
        /// </summary>
        protected MatlabException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
    
    /// <summary>
    /// Indicates that a matrix must be
    /// double-precision, real, and full with a
    /// Cartesian coordinate system.
    /// </summary>
    [Serializable]
    public class MatlabBadTypeException : MatlabException
    {
        /// <summary>
        /// Thrown when a native array is not a real double matrix.
        /// </summary>
        public MatlabBadTypeException()
        {
        }

        public MatlabBadTypeException(string message): base(message)
        {
        }

        public MatlabBadTypeException(string message, Exception inner) : base(message, inner)
        {
        }

        protected MatlabBadTypeException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Indicates that the attempt to delete a variable failed.
    /// </summary>
    [Serializable]
    public class MatlabDeleteVariableFailedException : MatlabException
    {
        /// <summary>
        /// Thrown when matDeleteVariable returns a nonzero status.
        /// </summary>
        public MatlabDeleteVariableFailedException()
        {
        }

        public MatlabDeleteVariableFailedException(string message) : base(message)
        {
        }

        public MatlabDeleteVariableFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected MatlabDeleteVariableFailedException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Indicates that an attempt to get a variable from MATLAB failed.
    /// </summary>
    [Serializable]
    public class MatlabGetVariableFailedException : MatlabException
    {
        /// <summary>
        /// Thrown when the engine or MAT file returns a null array for a name.
        /// </summary>
        public MatlabGetVariableFailedException()
        {
        }

        public MatlabGetVariableFailedException(string message): base(message)
        {
        }

        public MatlabGetVariableFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected MatlabGetVariableFailedException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Indicates that the MATLAB engine was not connected prior to an attempt to Run it.
    /// </summary>
    [Serializable]
    public class MatlabNotConnectedException : MatlabException
    {
        /// <summary>
        /// Thrown when engEvalString returns a nonzero status.
        /// </summary>
        public MatlabNotConnectedException()
        {
        }

        public MatlabNotConnectedException(string message) : base(message)
        {
        }

        public MatlabNotConnectedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected MatlabNotConnectedException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Indicates that MATLAB ran out of memory.
    /// </summary>
    [Serializable]
    public class MatlabOutOfMemoryException : MatlabException
    {
        /// <summary>
        /// Thrown when mxCreateDoubleMatrix returns null.
        /// </summary>
        public MatlabOutOfMemoryException()
        {
        }

        public MatlabOutOfMemoryException(string message) : base(message)
        {
        }

        public MatlabOutOfMemoryException(string message, Exception inner) : base(message, inner)
        {
        }

        protected MatlabOutOfMemoryException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Indicates that the attempt to put a variable into MATLAB failed.
    /// </summary>
    [Serializable]
    public class MatlabPutVariableFailedException : MatlabException
    {
        /// <summary>
        /// Thrown when the engine or a MAT file refuses a variable.
        /// </summary>
        public MatlabPutVariableFailedException()
        {
        }

        public MatlabPutVariableFailedException(string message) : base(message)
        {
        }

        public MatlabPutVariableFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected MatlabPutVariableFailedException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Indicates that an unspecified general failure has occurred.
    /// </summary>
    [Serializable]
    public class MatlabUnspecifiedException : MatlabException
    {
        /// <summary>
        /// Thrown for failed opens, visibility queries and directory reads.
        /// </summary>
        public MatlabUnspecifiedException()
        {
        }

        public MatlabUnspecifiedException(string message) : base(message)
        {
        }

        public MatlabUnspecifiedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected MatlabUnspecifiedException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
