using System;
using System.Runtime.Serialization;

namespace Fenlefen.OpenGL
{
    /// <summary>
    /// ContextException
    /// </summary>
    [Serializable]
    public class ContextException : Exception
    {
        /// <summary>
        /// ContextException
        /// </summary>
        public ContextException() : base() {}
        /// <summary>
        /// ContextException
        /// </summary>
        public ContextException(string message) : base(message) {}
        /// <summary>
        /// ContextException
        /// </summary>
        public ContextException(string message, Exception inner) : base(message, inner) {}

        /// <summary>
        /// ContextException
        /// </summary>
        protected ContextException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }

    /// <summary>
    /// Base class for OpenGL exceptions.
    /// </summary>
    [Serializable]
    public class OpenGLException : Exception
    {
        /// <summary>
        /// OpenGLException
        /// </summary>
        public OpenGLException() : base() {}
        /// <summary>
        /// OpenGLException
        /// </summary>
        public OpenGLException(string message) : base(message) {}
        /// <summary>
        /// OpenGLException
        /// </summary>
        public OpenGLException(string message, Exception inner) : base(message, inner) {}

        /// <summary>
        /// OpenGLException
        /// </summary>
        protected OpenGLException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
    
    /// <summary>
    /// Thrown when OpenGL reports GL_INVALID_ENUM.
    /// </summary>
    [Serializable]
    public class OpenGLInvalidEnumException : OpenGLException
    {
        /// <summary>
        /// OpenGLInvalidEnumException
        /// </summary>
        public OpenGLInvalidEnumException() : base() {}
        /// <summary>
        /// OpenGLInvalidEnumException
        /// </summary>
        public OpenGLInvalidEnumException(string message) : base(message) {}
        /// <summary>
        /// OpenGLInvalidEnumException
        /// </summary>
        public OpenGLInvalidEnumException(string message, Exception inner) : base(message, inner) {}

        /// <summary>
        /// OpenGLInvalidEnumException
        /// </summary>
        protected OpenGLInvalidEnumException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
    
    /// <summary>
    /// Thrown when OpenGL reports GL_INVALID_VALUE.
    /// </summary>
    [Serializable]
    public class OpenGLInvalidValueException : OpenGLException
    {
        /// <summary>
        /// OpenGLInvalidValueException
        /// </summary>
        public OpenGLInvalidValueException() : base() {}
        /// <summary>
        /// OpenGLInvalidValueException
        /// </summary>
        public OpenGLInvalidValueException(string message) : base(message) {}
        /// <summary>
        /// OpenGLInvalidValueException
        /// </summary>
        public OpenGLInvalidValueException(string message, Exception inner) : base(message, inner) {}

        /// <summary>
        /// OpenGLInvalidValueException
        /// </summary>
        protected OpenGLInvalidValueException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
    
    
    /// <summary>
    /// Thrown when OpenGL reports GL_INVALID_OPERATION.
    /// </summary>
    [Serializable]
    public class OpenGLInvalidOperationException : OpenGLException
    {
        /// <summary>
        /// OpenGLInvalidOperationException
        /// </summary>
        public OpenGLInvalidOperationException() : base() {}
        /// <summary>
        /// OpenGLInvalidOperationException
        /// </summary>
        public OpenGLInvalidOperationException(string message) : base(message) {}
        /// <summary>
        /// OpenGLInvalidOperationException
        /// </summary>
        public OpenGLInvalidOperationException(string message, Exception inner) : base(message, inner) {}

        /// <summary>
        /// OpenGLInvalidOperationException
        /// </summary>
        protected OpenGLInvalidOperationException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }



    /// <summary>
    /// Thrown when OpenGL reports GL_STACK_OVERFLOW.
    /// </summary>
    [Serializable]
    public class OpenGLStackOverflowException : OpenGLException
    {
        /// <summary>
        /// OpenGLStackOverflowException
        /// </summary>
        public OpenGLStackOverflowException() : base() {}
        /// <summary>
        /// OpenGLStackOverflowException
        /// </summary>
        public OpenGLStackOverflowException(string message) : base(message) {}
        /// <summary>
        /// OpenGLStackOverflowException
        /// </summary>
        public OpenGLStackOverflowException(string message, Exception inner) : base(message, inner) {}

        /// <summary>
        /// OpenGLStackOverflowException
        /// </summary>
        protected OpenGLStackOverflowException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }


    /// <summary>
    /// Thrown when OpenGL reports GL_STACK_UNDERFLOW.
    /// </summary>
    [Serializable]
    public class OpenGLStackUnderflowException : OpenGLException
    {
        /// <summary>
        /// OpenGLStackUnderflowException
        /// </summary>
        public OpenGLStackUnderflowException() : base() {}
        /// <summary>
        /// OpenGLStackUnderflowException
        /// </summary>
        public OpenGLStackUnderflowException(string message) : base(message) {}
        /// <summary>
        /// OpenGLStackUnderflowException
        /// </summary>
        public OpenGLStackUnderflowException(string message, Exception inner) : base(message, inner) {}

        /// <summary>
        /// OpenGLStackUnderflowException
        /// </summary>
        protected OpenGLStackUnderflowException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }



    /// <summary>
    /// Thrown when OpenGL reports GL_OUT_OF_MEMORY.
    /// </summary>
    [Serializable]
    public class OpenGLOutOfMemoryException : OpenGLException
    {
        /// <summary>
        /// OpenGLOutOfMemoryException
        /// </summary>
        public OpenGLOutOfMemoryException() : base() {}
        /// <summary>
        /// OpenGLOutOfMemoryException
        /// </summary>
        public OpenGLOutOfMemoryException(string message) : base(message) {}
        /// <summary>
        /// OpenGLOutOfMemoryException
        /// </summary>
        public OpenGLOutOfMemoryException(string message, Exception inner) : base(message, inner) {}

        /// <summary>
        /// OpenGLOutOfMemoryException
        /// </summary>
        protected OpenGLOutOfMemoryException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
}
