using System;
using System.Collections;
using System.Collections.Generic;

namespace Fenlefen.Meshes.Generic
{
	public partial class Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits>
	{
		/// <summary>
		/// The vertices of a mesh.
		/// </summary>
		[Serializable]
		public class VertexCollection : IEnumerable<Vertex>
		{
			private readonly Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits> mesh;
			internal VertexCollection(Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits> m) { mesh = m; }

			/// <summary>
			/// Returns the vertex at the given index.
			/// </summary>
			public Vertex this[int index]
			{
				get { return mesh.vertices[index]; }
			}

			/// <summary>
			/// The number of vertices.
			/// </summary>
			public int Count
			{
				get { return mesh.vertices.Count; }
			}

			/// <summary>
			/// Adds an isolated vertex with the given traits.
			/// </summary>
			public Vertex Add(TVertexTraits traits)
			{
				Vertex v = new Vertex(traits);
				mesh.AppendToVertexList(v);
				return v;
			}

			public IEnumerator<Vertex> GetEnumerator()
			{
				return mesh.vertices.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		/// <summary>
		/// The edges of a mesh.
		/// </summary>
		[Serializable]
		public class EdgeCollection : IEnumerable<Edge>
		{
			private readonly Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits> mesh;
			internal EdgeCollection(Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits> m) { mesh = m; }

			/// <summary>
			/// The number of edges.
			/// </summary>
			public int Count
			{
				get { return mesh.edges.Count; }
			}

			public IEnumerator<Edge> GetEnumerator()
			{
				return mesh.edges.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		/// <summary>
		/// The faces of a mesh.
		/// </summary>
		[Serializable]
		public class FaceCollection : IEnumerable<Face>
		{
			private readonly Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits> mesh;
			internal FaceCollection(Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits> m) { mesh = m; }

			/// <summary>
			/// Returns the face at the given index.
			/// </summary>
			public Face this[int index]
			{
				get { return mesh.faces[index]; }
			}

			/// <summary>
			/// The number of faces.
			/// </summary>
			public int Count
			{
				get { return mesh.faces.Count; }
			}

			/// <summary>
			/// Adds a face over the given vertices, in counter-clockwise order seen from the front.
			/// Throws <see cref="BadTopologyException"/>, leaving the mesh unchanged, if the face
			/// would make the mesh non-manifold.
			/// </summary>
			public Face Add(params Vertex[] vertices)
			{
				return mesh.AddFace(default(TFaceTraits), vertices);
			}

			public IEnumerator<Face> GetEnumerator()
			{
				return mesh.faces.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		/// <summary>
		/// The halfedges of a mesh.
		/// </summary>
		[Serializable]
		public class HalfedgeCollection : IEnumerable<Halfedge>
		{
			private readonly Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits> mesh;
			internal HalfedgeCollection(Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits> m) { mesh = m; }

			/// <summary>
			/// Returns the halfedge at the given index.
			/// </summary>
			public Halfedge this[int index]
			{
				get { return mesh.halfedges[index]; }
			}

			/// <summary>
			/// The number of halfedges.
			/// </summary>
			public int Count
			{
				get { return mesh.halfedges.Count; }
			}

			public IEnumerator<Halfedge> GetEnumerator()
			{
				return mesh.halfedges.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		/// <summary>
		/// A value of type T for every vertex of one mesh, created with default values.
		/// </summary>
		[Serializable]
		public class VertexDynamicTrait<T>
		{
			private readonly T[] values;

			/// <summary>
			/// Creates the trait for the vertices <paramref name="mesh"/> has now.
			/// </summary>
			public VertexDynamicTrait(Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits> mesh)
			{
				Mesh = mesh;
				values = new T[mesh.Vertices.Count];
			}

			/// <summary>
			/// The mesh the trait belongs to.
			/// </summary>
			public Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits> Mesh { get; private set; }

			/// <summary>
			/// The value for a vertex; throws <see cref="MismatchedMeshException"/> for a vertex of
			/// another mesh.
			/// </summary>
			public T this[Vertex vertex]
			{
				get
				{
					if (vertex.Mesh != Mesh)
						throw new MismatchedMeshException("The vertex belongs to another mesh than the trait.");
					return values[vertex.Index];
				}
				set
				{
					if (vertex.Mesh != Mesh)
						throw new MismatchedMeshException("The vertex belongs to another mesh than the trait.");
					values[vertex.Index] = value;
				}
			}
		}

		/// <summary>
		/// A value of type T for every face of one mesh, created with default values.
		/// </summary>
		[Serializable]
		public class FaceDynamicTrait<T>
		{
			private readonly T[] values;

			/// <summary>
			/// Creates the trait for the faces <paramref name="mesh"/> has now.
			/// </summary>
			public FaceDynamicTrait(Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits> mesh)
			{
				Mesh = mesh;
				values = new T[mesh.Faces.Count];
			}

			/// <summary>
			/// The mesh the trait belongs to.
			/// </summary>
			public Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits> Mesh { get; private set; }

			/// <summary>
			/// The value for a face; throws <see cref="MismatchedMeshException"/> for a face of
			/// another mesh and <see cref="NullReferenceException"/> for null (the open side of a
			/// boundary edge).
			/// </summary>
			public T this[Face face]
			{
				get
				{
					if (face.Mesh != Mesh)
						throw new MismatchedMeshException("The face belongs to another mesh than the trait.");
					return values[face.Index];
				}
				set
				{
					if (face.Mesh != Mesh)
						throw new MismatchedMeshException("The face belongs to another mesh than the trait.");
					values[face.Index] = value;
				}
			}
		}
	}
}
