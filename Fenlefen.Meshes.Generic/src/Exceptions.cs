using System;
using System.Runtime.Serialization;

namespace Fenlefen.Meshes.Generic
{
	/// <summary>
	/// Base class of the errors raised by the mesh library.
	/// </summary>
	[Serializable]
	public class MeshException : Exception
	{
		public MeshException() { }
		public MeshException(string message) : base(message) { }
		public MeshException(string message, Exception inner) : base(message, inner) { }
		protected MeshException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	/// <summary>
	/// Raised when a face would make the mesh non-manifold (a third face on an edge, a face inside
	/// the mesh, inconsistent winding) or when the halfedge links are inconsistent.
	/// </summary>
	[Serializable]
	public class BadTopologyException : MeshException
	{
		public BadTopologyException() { }
		public BadTopologyException(string message) : base(message) { }
		public BadTopologyException(string message, Exception inner) : base(message, inner) { }
		protected BadTopologyException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	/// <summary>
	/// Raised when an element of one mesh is used with a dynamic trait or face of another mesh.
	/// </summary>
	[Serializable]
	public class MismatchedMeshException : MeshException
	{
		public MismatchedMeshException() { }
		public MismatchedMeshException(string message) : base(message) { }
		public MismatchedMeshException(string message, Exception inner) : base(message, inner) { }
		protected MismatchedMeshException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	/// <summary>
	/// Empty trait for mesh elements that carry no data.
	/// </summary>
	[Serializable]
	public struct NullTraits
	{
	}
}
