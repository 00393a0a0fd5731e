/*
 * Exception types for the OpenGL controls: one for failures to create, activate or find the native
 * context, and a hierarchy rooted at OpenGLException with one subclass per glGetError code that
 * OpenGLFunctions.CheckErrors translates. Each type offers the standard three constructors, plus
 * the protected serialization constructor that [Serializable] exception types need in order to be
 * rebuilt on deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Fenlefen.OpenGLControls
{
	/// <summary>
	/// Thrown by OpenGLControl when a window handle, device context, pixel format or rendering
	/// context cannot be obtained, when drawing is attempted before InitializeContext, and when
	/// pixel-format settings change after the context exists.
	/// </summary>
	[Serializable]
	public class ContextException : Exception
	{

		#region Constructors

		public ContextException()
			: base()
		{
		}
		public ContextException(string message)
			: base(message)
		{
		}
		public ContextException(string message, Exception inner)
			: base(message, inner)
		{
		}
		protected ContextException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

	}

	/// <summary>
	/// Base of the GL error types, thrown directly for an unrecognised error code and for an
	/// unsupported extension; catching it, as OpenGLCameraControl.Refresh does, also catches every
	/// subclass below.
	/// </summary>
	[Serializable]
	public class OpenGLException : Exception
	{

		#region Constructors

		public OpenGLException()
			: base()
		{
		}
		public OpenGLException(string message)
			: base(message)
		{
		}
		public OpenGLException(string message, Exception inner)
			: base(message, inner)
		{
		}
		protected OpenGLException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

	}

	/// <summary>
	/// Raised for GL_INVALID_ENUM.
	/// </summary>
	[Serializable]
	public class OpenGLInvalidEnumException : OpenGLException
	{

		#region Constructors

		public OpenGLInvalidEnumException()
			: base()
		{
		}
		public OpenGLInvalidEnumException(string message)
			: base(message)
		{
		}
		public OpenGLInvalidEnumException(string message, Exception inner)
			: base(message, inner)
		{
		}
		protected OpenGLInvalidEnumException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

	}

	/// <summary>
	/// Raised for GL_INVALID_VALUE.
	/// </summary>
	[Serializable]
	public class OpenGLInvalidValueException : OpenGLException
	{

		#region Constructors

		public OpenGLInvalidValueException()
			: base()
		{
		}
		public OpenGLInvalidValueException(string message)
			: base(message)
		{
		}
		public OpenGLInvalidValueException(string message, Exception inner)
			: base(message, inner)
		{
		}
		protected OpenGLInvalidValueException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

	}

	/// <summary>
	/// Raised for GL_INVALID_OPERATION.
	/// </summary>
	[Serializable]
	public class OpenGLInvalidOperationException : OpenGLException
	{

		#region Constructors

		public OpenGLInvalidOperationException()
			: base()
		{
		}
		public OpenGLInvalidOperationException(string message)
			: base(message)
		{
		}
		public OpenGLInvalidOperationException(string message, Exception inner)
			: base(message, inner)
		{
		}
		protected OpenGLInvalidOperationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

	}

	/// <summary>
	/// Raised for GL_STACK_OVERFLOW, a push onto a matrix or attribute stack beyond its depth.
	/// </summary>
	[Serializable]
	public class OpenGLStackOverflowException : OpenGLException
	{

		#region Constructors

		public OpenGLStackOverflowException()
			: base()
		{
		}
		public OpenGLStackOverflowException(string message)
			: base(message)
		{
		}
		public OpenGLStackOverflowException(string message, Exception inner)
			: base(message, inner)
		{
		}
		protected OpenGLStackOverflowException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

	}

	/// <summary>
	/// Raised for GL_STACK_UNDERFLOW, a pop from an empty stack.
	/// </summary>
	[Serializable]
	public class OpenGLStackUnderflowException : OpenGLException
	{

		#region Constructors

		public OpenGLStackUnderflowException()
			: base()
		{
		}
		public OpenGLStackUnderflowException(string message)
			: base(message)
		{
		}
		public OpenGLStackUnderflowException(string message, Exception inner)
			: base(message, inner)
		{
		}
		protected OpenGLStackUnderflowException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

	}

	/// <summary>
	/// Raised for GL_OUT_OF_MEMORY; unlike the other codes, this one leaves GL state undefined.
	/// </summary>
	[Serializable]
	public class OpenGLOutOfMemoryException : OpenGLException
	{

		#region Constructors

		public OpenGLOutOfMemoryException()
			: base()
		{
		}
		public OpenGLOutOfMemoryException(string message)
			: base(message)
		{
		}
		public OpenGLOutOfMemoryException(string message, Exception inner)
			: base(message, inner)
		{
		}
		protected OpenGLOutOfMemoryException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

	}

}
