using System;
using System.Collections.Generic;

namespace Fenlefen.Meshes.Generic
{
	public partial class Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits>
	{
		/// <summary>
		/// A mesh vertex.
		/// </summary>
		[Serializable]
		public class Vertex
		{
			/// <summary>
			/// The user data of the vertex.
			/// </summary>
			public TVertexTraits Traits;

			internal Vertex(TVertexTraits traits)
			{
				Traits = traits;
			}

			/// <summary>
			/// The mesh the vertex belongs to.
			/// </summary>
			public Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits> Mesh { get; internal set; }

			/// <summary>
			/// Position of the vertex in <see cref="Mesh{TEdgeTraits,TFaceTraits,THalfedgeTraits,TVertexTraits}.Vertices"/>.
			/// </summary>
			public int Index { get; internal set; }

			/// <summary>
			/// An outgoing halfedge, an open one if the vertex is on a boundary; null for an
			/// isolated vertex.
			/// </summary>
			public Halfedge Halfedge { get; internal set; }

			/// <summary>
			/// The outgoing halfedges, circulating around the vertex.
			/// </summary>
			public IEnumerable<Halfedge> Halfedges
			{
				get
				{
					Halfedge start = Halfedge;
					if (start == null)
						yield break;
					Halfedge h = start;
					do
					{
						yield return h;
						h = h.Previous.Opposite;
					}
					while (h != start);
				}
			}

			/// <summary>
			/// True if the vertex is isolated or has an outgoing halfedge without a face.
			/// </summary>
			public bool OnBoundary
			{
				get
				{
					if (Halfedge == null)
						return true;
					foreach (Halfedge h in Halfedges)
					{
						if (h.OnBoundary)
							return true;
					}
					return false;
				}
			}

			/// <summary>
			/// The number of neighbouring vertices (outgoing halfedges); 0 for an isolated vertex.
			/// </summary>
			public int VertexCount
			{
				get
				{
					int count = 0;
					foreach (Halfedge h in Halfedges)
						count++;
					return count;
				}
			}

			/// <summary>
			/// Returns the halfedge from this vertex to <paramref name="v"/>, or null.
			/// </summary>
			public Halfedge FindHalfedgeTo(Vertex v)
			{
				foreach (Halfedge h in Halfedges)
				{
					if (h.ToVertex == v)
						return h;
				}
				return null;
			}

			/// <summary>
			/// Returns the edge joining this vertex and <paramref name="v"/>, or null.
			/// </summary>
			public Edge FindEdgeTo(Vertex v)
			{
				Halfedge h = FindHalfedgeTo(v);
				return h == null ? null : h.Edge;
			}
		}

		/// <summary>
		/// One side of an edge, pointing to <see cref="ToVertex"/>; its traits belong to the face
		/// corner at that vertex.
		/// </summary>
		[Serializable]
		public class Halfedge
		{
			/// <summary>
			/// The user data of the halfedge (face corner at <see cref="ToVertex"/>).
			/// </summary>
			public THalfedgeTraits Traits;

			internal Halfedge()
			{
			}

			/// <summary>
			/// Position of the halfedge in <see cref="Mesh{TEdgeTraits,TFaceTraits,THalfedgeTraits,TVertexTraits}.Halfedges"/>.
			/// </summary>
			public int Index { get; internal set; }

			/// <summary>
			/// The vertex the halfedge points to.
			/// </summary>
			public Vertex ToVertex { get; internal set; }

			/// <summary>
			/// The vertex the halfedge leaves.
			/// </summary>
			public Vertex FromVertex
			{
				get { return Opposite.ToVertex; }
			}

			/// <summary>
			/// The face on this side, null on the open side of a boundary edge.
			/// </summary>
			public Face Face { get; internal set; }

			/// <summary>
			/// The other halfedge of the edge.
			/// </summary>
			public Halfedge Opposite { get; internal set; }

			/// <summary>
			/// The next halfedge in the face (or boundary) loop.
			/// </summary>
			public Halfedge Next { get; internal set; }

			/// <summary>
			/// The previous halfedge in the face (or boundary) loop.
			/// </summary>
			public Halfedge Previous { get; internal set; }

			/// <summary>
			/// The edge the halfedge belongs to.
			/// </summary>
			public Edge Edge { get; internal set; }

			/// <summary>
			/// True if the halfedge has no face.
			/// </summary>
			public bool OnBoundary
			{
				get { return Face == null; }
			}
		}

		/// <summary>
		/// A mesh edge, made of two halfedges.
		/// </summary>
		[Serializable]
		public class Edge
		{
			/// <summary>
			/// The user data of the edge.
			/// </summary>
			public TEdgeTraits Traits;

			internal Edge()
			{
			}

			/// <summary>
			/// Position of the edge in <see cref="Mesh{TEdgeTraits,TFaceTraits,THalfedgeTraits,TVertexTraits}.Edges"/>.
			/// </summary>
			public int Index { get; internal set; }

			/// <summary>
			/// The halfedge on the side of the face that created the edge.
			/// </summary>
			public Halfedge Halfedge0 { get; internal set; }

			/// <summary>
			/// The other halfedge, whose face is null on a boundary.
			/// </summary>
			public Halfedge Halfedge1
			{
				get { return Halfedge0.Opposite; }
			}

			/// <summary>
			/// The face of <see cref="Halfedge0"/>, null on an open side.
			/// </summary>
			public Face Face0
			{
				get { return Halfedge0.Face; }
			}

			/// <summary>
			/// The face of <see cref="Halfedge1"/>, null on an open side.
			/// </summary>
			public Face Face1
			{
				get { return Halfedge1.Face; }
			}

			/// <summary>
			/// The vertex <see cref="Halfedge0"/> points to.
			/// </summary>
			public Vertex Vertex0
			{
				get { return Halfedge0.ToVertex; }
			}

			/// <summary>
			/// The vertex <see cref="Halfedge1"/> points to.
			/// </summary>
			public Vertex Vertex1
			{
				get { return Halfedge1.ToVertex; }
			}

			/// <summary>
			/// True if either side of the edge has no face.
			/// </summary>
			public bool OnBoundary
			{
				get { return Halfedge0.OnBoundary || Halfedge1.OnBoundary; }
			}
		}

		/// <summary>
		/// A mesh face. Its halfedges, and so its vertices, run counter-clockwise seen from the
		/// front.
		/// </summary>
		[Serializable]
		public class Face
		{
			/// <summary>
			/// The user data of the face.
			/// </summary>
			public TFaceTraits Traits;

			internal Face()
			{
			}

			/// <summary>
			/// The mesh the face belongs to.
			/// </summary>
			public Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits> Mesh { get; internal set; }

			/// <summary>
			/// Position of the face in <see cref="Mesh{TEdgeTraits,TFaceTraits,THalfedgeTraits,TVertexTraits}.Faces"/>.
			/// </summary>
			public int Index { get; internal set; }

			/// <summary>
			/// The first halfedge of the face.
			/// </summary>
			public Halfedge Halfedge { get; internal set; }

			/// <summary>
			/// The halfedges of the face loop, starting at <see cref="Halfedge"/>.
			/// </summary>
			public IEnumerable<Halfedge> Halfedges
			{
				get
				{
					Halfedge h = Halfedge;
					do
					{
						yield return h;
						h = h.Next;
					}
					while (h != Halfedge);
				}
			}

			/// <summary>
			/// The vertices the halfedges of <see cref="Halfedges"/> point to, in the same order.
			/// </summary>
			public IEnumerable<Vertex> Vertices
			{
				get
				{
					foreach (Halfedge h in Halfedges)
						yield return h.ToVertex;
				}
			}

			/// <summary>
			/// The faces across each side, in the order of <see cref="Halfedges"/>; null across an
			/// open side.
			/// </summary>
			public IEnumerable<Face> Faces
			{
				get
				{
					foreach (Halfedge h in Halfedges)
						yield return h.Opposite.Face;
				}
			}

			/// <summary>
			/// The number of sides, and so the number of entries of <see cref="Faces"/>.
			/// </summary>
			public int FaceCount
			{
				get
				{
					int count = 0;
					foreach (Halfedge h in Halfedges)
						count++;
					return count;
				}
			}

			/// <summary>
			/// True if a side of the face is open.
			/// </summary>
			public bool OnBoundary
			{
				get
				{
					foreach (Halfedge h in Halfedges)
					{
						if (h.Opposite.OnBoundary)
							return true;
					}
					return false;
				}
			}

			/// <summary>
			/// Returns the i-th entry of <see cref="Vertices"/>.
			/// </summary>
			public Vertex GetVertex(int i)
			{
				return GetHalfedge(i).ToVertex;
			}

			/// <summary>
			/// Returns the i-th entry of <see cref="Faces"/>, which may be null.
			/// </summary>
			public Face GetFace(int i)
			{
				return GetHalfedge(i).Opposite.Face;
			}

			private Halfedge GetHalfedge(int i)
			{
				int k = 0;
				foreach (Halfedge h in Halfedges)
				{
					if (k++ == i)
						return h;
				}
				throw new ArgumentOutOfRangeException("i");
			}
		}
	}
}
