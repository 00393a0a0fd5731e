using System;
using System.Collections.Generic;

namespace Fenlefen.Meshes.Generic
{
	/// <summary>
	/// Halfedge mesh with user traits on edges, faces, halfedges and vertices.
	/// Faces are wound counter-clockwise seen from their front (outward) side. Every edge owns two
	/// halfedges; a halfedge on the open side of a boundary edge has a null face, and the boundary
	/// halfedges form closed Next/Previous loops. Elements are only appended, so the index of an
	/// element is always its position in its collection.
	/// </summary>
	[Serializable]
	public partial class Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits>
	{
		#region Private fields

		private List<Vertex> vertices = new List<Vertex>();
		private List<Edge> edges = new List<Edge>();
		private List<Face> faces = new List<Face>();
		private List<Halfedge> halfedges = new List<Halfedge>();

		#endregion

		#region Constructors

		/// <summary>
		/// Creates an empty mesh.
		/// </summary>
		public Mesh()
		{
			Vertices = new VertexCollection(this);
			Edges = new EdgeCollection(this);
			Faces = new FaceCollection(this);
			Halfedges = new HalfedgeCollection(this);
		}

		#endregion

		#region Public members

		/// <summary>
		/// The vertices of the mesh, in insertion order.
		/// </summary>
		public readonly VertexCollection Vertices;

		/// <summary>
		/// The edges of the mesh, in creation order.
		/// </summary>
		public readonly EdgeCollection Edges;

		/// <summary>
		/// The faces of the mesh, in insertion order.
		/// </summary>
		public readonly FaceCollection Faces;

		/// <summary>
		/// All halfedges of the mesh, boundary halfedges included; edge k owns halfedges 2k and 2k+1.
		/// </summary>
		public readonly HalfedgeCollection Halfedges;

		/// <summary>
		/// Checks the links of every halfedge and throws <see cref="BadTopologyException"/> on the
		/// first inconsistency.
		/// </summary>
		public void VerifyTopology()
		{
			foreach (Halfedge h in halfedges)
			{
				if (h.Opposite == null || h.Next == null || h.Previous == null || h.ToVertex == null || h.Edge == null)
					throw new BadTopologyException("Halfedge " + h.Index + " has a missing link.");
				if (h.Opposite.Opposite != h)
					throw new BadTopologyException("Halfedge " + h.Index + " is not the opposite of its opposite.");
				if (h.Edge != h.Opposite.Edge)
					throw new BadTopologyException("Halfedge " + h.Index + " and its opposite have different edges.");
				if (h.Previous.Next != h)
					throw new BadTopologyException("Halfedge " + h.Index + " is not the next of its previous.");
				if (h.Next.Previous != h)
					throw new BadTopologyException("Halfedge " + h.Index + " is not the previous of its next.");
				if (h.Next.Face != h.Face)
					throw new BadTopologyException("Halfedge " + h.Index + " and its next have different faces.");

				// The halfedge must be reachable by circulating around the vertex it leaves.
				Vertex from = h.FromVertex;
				bool found = false;
				int steps = 0;
				foreach (Halfedge outgoing in from.Halfedges)
				{
					if (outgoing == h)
					{
						found = true;
						break;
					}
					if (++steps > halfedges.Count)
						break;
				}
				if (!found)
					throw new BadTopologyException("Halfedge " + h.Index + " is not reached by circulating its vertex.");
			}
		}

		#endregion

		#region Element lists and copying

		/// <summary>
		/// Appends a vertex, sets its index and its mesh.
		/// </summary>
		private void AppendToVertexList(Vertex v)
		{
			v.Index = vertices.Count;
			v.Mesh = this;
			vertices.Add(v);
		}

		/// <summary>
		/// Appends an edge and sets its index.
		/// </summary>
		private void AppendToEdgeList(Edge e)
		{
			e.Index = edges.Count;
			edges.Add(e);
		}

		/// <summary>
		/// Appends a face, sets its index and its mesh.
		/// </summary>
		private void AppendToFaceList(Face f)
		{
			f.Index = faces.Count;
			f.Mesh = this;
			faces.Add(f);
		}

		/// <summary>
		/// Appends a halfedge and sets its index.
		/// </summary>
		private void AppendToHalfedgeList(Halfedge h)
		{
			h.Index = halfedges.Count;
			halfedges.Add(h);
		}

		/// <summary>
		/// Fills the empty mesh <paramref name="target"/> with a deep copy of this mesh: the same
		/// elements in the same order with the same indices, the links mapped by index and the
		/// element traits copied by value.
		/// </summary>
		protected void CopyTo(Mesh<TEdgeTraits, TFaceTraits, THalfedgeTraits, TVertexTraits> target)
		{
			if (target.vertices.Count != 0 || target.halfedges.Count != 0)
				throw new ArgumentException("The target mesh must be empty.", "target");

			foreach (Vertex v in vertices)
				target.AppendToVertexList(new Vertex(v.Traits));
			foreach (Edge e in edges)
				target.AppendToEdgeList(new Edge { Traits = e.Traits });
			foreach (Face f in faces)
				target.AppendToFaceList(new Face { Traits = f.Traits });
			foreach (Halfedge h in halfedges)
				target.AppendToHalfedgeList(new Halfedge { Traits = h.Traits });

			List<Halfedge> th = target.halfedges;
			for (int i = 0; i < halfedges.Count; i++)
			{
				Halfedge h = halfedges[i], c = th[i];
				c.ToVertex = target.vertices[h.ToVertex.Index];
				c.Opposite = th[h.Opposite.Index];
				c.Next = th[h.Next.Index];
				c.Previous = th[h.Previous.Index];
				c.Edge = target.edges[h.Edge.Index];
				c.Face = h.Face == null ? null : target.faces[h.Face.Index];
			}
			for (int i = 0; i < vertices.Count; i++)
			{
				if (vertices[i].Halfedge != null)
					target.vertices[i].Halfedge = th[vertices[i].Halfedge.Index];
			}
			for (int i = 0; i < edges.Count; i++)
				target.edges[i].Halfedge0 = th[edges[i].Halfedge0.Index];
			for (int i = 0; i < faces.Count; i++)
				target.faces[i].Halfedge = th[faces[i].Halfedge.Index];
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Adds a face over the given vertices, which are in counter-clockwise order seen from the
		/// front. Existing edges are reused when their open side matches; the boundary loops are
		/// re-linked around the new face. Everything is checked before the mesh is changed.
		/// </summary>
		private Face AddFace(TFaceTraits traits, Vertex[] v)
		{
			if (v == null)
				throw new ArgumentNullException("v");
			int n = v.Length;
			if (n < 3)
				throw new ArgumentException("A face needs at least three vertices.", "v");
			for (int i = 0; i < n; i++)
			{
				if (v[i] == null)
					throw new ArgumentNullException("v", "Vertex " + i + " is null.");
				if (v[i].Mesh != this)
					throw new MismatchedMeshException("Vertex " + i + " belongs to another mesh.");
				for (int j = 0; j < i; j++)
				{
					if (v[j] == v[i])
						throw new BadTopologyException("A face uses vertex " + v[i].Index + " twice.");
				}
			}

			// Find the existing halfedges of the sides; each must still be open.
			Halfedge[] h = new Halfedge[n];
			bool[] isNew = new bool[n];
			for (int i = 0; i < n; i++)
			{
				if (!v[i].OnBoundary)
					throw new BadTopologyException("Vertex " + v[i].Index + " is inside the mesh, so no face can be added to it.");
				h[i] = v[i].FindHalfedgeTo(v[(i + 1) % n]);
				isNew[i] = h[i] == null;
				if (!isNew[i] && !h[i].OnBoundary)
					throw new BadTopologyException("The edge from vertex " + v[i].Index + " to vertex " + v[(i + 1) % n].Index +
						" already has a face on this side: more than two faces on an edge, or inconsistent winding.");
			}

			// Where two consecutive sides exist but are not consecutive in the boundary loop, the
			// halfedges between them (a patch) must be moved to another gap at that vertex.
			Halfedge[] relink = new Halfedge[4 * n];
			int relinks = 0;
			for (int i = 0; i < n; i++)
			{
				int ii = (i + 1) % n;
				if (isNew[i] || isNew[ii])
					continue;
				Halfedge innerPrev = h[i], innerNext = h[ii];
				if (innerPrev.Next == innerNext)
					continue;

				Halfedge boundaryPrev = innerNext.Opposite;
				do
				{
					boundaryPrev = boundaryPrev.Next.Opposite;
				}
				while (!boundaryPrev.OnBoundary || boundaryPrev == innerPrev);
				Halfedge boundaryNext = boundaryPrev.Next;
				if (boundaryNext == innerNext)
					throw new BadTopologyException("Vertex " + v[ii].Index + " has no free gap for the face.");

				relink[relinks++] = boundaryPrev;
				relink[relinks++] = innerPrev.Next;       // patch start
				relink[relinks++] = innerNext.Previous;   // patch end
				relink[relinks++] = boundaryNext;
			}

			// From here on the mesh changes.
			for (int r = 0; r < relinks; r += 4)
			{
				Halfedge innerPrev = relink[r + 1].Previous, innerNext = relink[r + 2].Next;
				Link(relink[r], relink[r + 1]);
				Link(relink[r + 2], relink[r + 3]);
				Link(innerPrev, innerNext);
			}

			for (int i = 0; i < n; i++)
			{
				if (!isNew[i])
					continue;
				Edge e = new Edge();
				Halfedge inner = new Halfedge(), outer = new Halfedge();
				inner.ToVertex = v[(i + 1) % n];
				outer.ToVertex = v[i];
				inner.Opposite = outer;
				outer.Opposite = inner;
				inner.Edge = e;
				outer.Edge = e;
				e.Halfedge0 = inner;
				AppendToEdgeList(e);
				AppendToHalfedgeList(inner);
				AppendToHalfedgeList(outer);
				h[i] = inner;
			}

			Face face = new Face();
			face.Traits = traits;
			face.Halfedge = h[0];
			AppendToFaceList(face);

			// Link the boundary loops around each corner, then the inner loop. The links are
			// collected first because the cases below read the links as they were before.
			List<Halfedge> pairs = new List<Halfedge>();
			for (int i = 0; i < n; i++)
			{
				int ii = (i + 1) % n;
				Vertex vh = v[ii];
				Halfedge innerPrev = h[i], innerNext = h[ii];
				Halfedge outerPrev = innerNext.Opposite, outerNext = innerPrev.Opposite;

				if (isNew[i] && !isNew[ii])
				{
					pairs.Add(innerNext.Previous);
					pairs.Add(outerNext);
					vh.Halfedge = outerNext;
				}
				else if (!isNew[i] && isNew[ii])
				{
					Halfedge boundaryNext = innerPrev.Next;
					pairs.Add(outerPrev);
					pairs.Add(boundaryNext);
					vh.Halfedge = boundaryNext;
				}
				else if (isNew[i] && isNew[ii])
				{
					if (vh.Halfedge == null)
					{
						vh.Halfedge = outerNext;
						pairs.Add(outerPrev);
						pairs.Add(outerNext);
					}
					else
					{
						Halfedge boundaryNext = vh.Halfedge;
						pairs.Add(boundaryNext.Previous);
						pairs.Add(outerNext);
						pairs.Add(outerPrev);
						pairs.Add(boundaryNext);
					}
				}
				pairs.Add(innerPrev);
				pairs.Add(innerNext);
				innerPrev.Face = face;
			}
			for (int p = 0; p < pairs.Count; p += 2)
				Link(pairs[p], pairs[p + 1]);

			// Keep an open halfedge as the outgoing halfedge of boundary vertices.
			for (int i = 0; i < n; i++)
			{
				foreach (Halfedge outgoing in v[i].Halfedges)
				{
					if (outgoing.OnBoundary)
					{
						v[i].Halfedge = outgoing;
						break;
					}
				}
			}

			return face;
		}

		private static void Link(Halfedge previous, Halfedge next)
		{
			previous.Next = next;
			next.Previous = previous;
		}

		#endregion
	}
}
