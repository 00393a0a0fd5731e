/*
 * Tests TriMesh topology and MeshLoader results on meshes built from OBJ text. Each test first
 * writes its OBJ text to a file with WriteObj, then loads it and checks the mesh. The open box
 * checks boundary flags and element counts. A shape with three triangles on one edge must be
 * rejected. A generated sphere is checked against its known normals and curvatures.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using NUnit.Framework;
using Fenlefen.Meshes.Generic;
using Sharp3D.Math.Core;

namespace Fenlefen.Meshes.Custom.TriangleMeshes.Tests
{
	[TestFixture]
	public class TopologyTests
	{
		[Test()]
		public void OpenBoxHasBoundary()
		{
			// The cube without its top quad: the four top edges are open.
			TriMesh mesh = TriMesh.FromObjFile(WriteObj("open.obj",
				"v -1 -1 -1\nv 1 -1 -1\nv 1 1 -1\nv -1 1 -1\nv -1 -1 1\nv 1 -1 1\nv 1 1 1\nv -1 1 1\n" +
				"f 1 2 6 5\nf 4 8 7 3\nf 1 5 8 4\nf 2 3 7 6\nf 1 4 3 2\n"));
			mesh.VerifyTopology();

			int edges = 0, halfedges = 0, vertices = 0, faces = 0;
			foreach (TriMesh.Edge e in mesh.Edges)
				if (e.OnBoundary) edges++;
			foreach (TriMesh.Halfedge h in mesh.Halfedges)
				if (h.OnBoundary) halfedges++;
			foreach (TriMesh.Vertex v in mesh.Vertices)
				if (v.OnBoundary) vertices++;
			foreach (TriMesh.Face f in mesh.Faces)
				if (f.OnBoundary) faces++;
			Assert.AreEqual(new int[] { 4, 4, 4, 4 }, new int[] { edges, halfedges, vertices, faces });
			// For a surface with one hole, V − E + F = 1, so 8 − E + 10 = 1 gives 17 edges.
			Assert.AreEqual(17, mesh.Edges.Count, "Edge count.");
			Assert.AreEqual(10, mesh.Faces.Count, "Face count.");
		}

		[Test()]
		[ExpectedException(typeof(BadTopologyException))]
		public void ThirdFaceOnEdgeThrows()
		{
			// Edge 1–2 is shared by three triangles, so FromObjFile itself is expected to throw.
			TriMesh.FromObjFile(WriteObj("fin.obj",
				"v 0 0 0\nv 1 0 0\nv 0 1 0\nv 0 -1 0\nv 0 0 1\nf 1 2 3\nf 2 1 4\nf 2 1 5\n"));
		}

		[Test()]
		public void MeshLoaderComputesTraits()
		{
			MeshLoader loader = new MeshLoader();
			ManualResetEvent loaded = new ManualResetEvent(false);
			// The handler is attached before Load so the event cannot be raised before anyone
			// listens; the wait below allows up to 30 seconds.
			loader.MeshLoaded += delegate { loaded.Set(); };
			// 2 poles plus 15 inner rings of 32 vertices give 482 vertices.
			loader.Load(WriteObj("sphere.obj", SphereObj(2, 16, 32)));
			Assert.IsTrue(loaded.WaitOne(30000), "MeshLoaded not raised.");

			TriMesh mesh = loader.Mesh;
			foreach (TriMesh.Vertex v in mesh.Vertices)
			{
				Vector3F p = v.Traits.Position;
				// On a sphere of radius 2 centred at the origin, the outward unit normal at p is p
				// / 2.
				Assert.Less((v.Traits.Normal - p / 2).GetLength(), 0.05f, "Vertex normal.");
				// Away from the poles the estimate of a sphere of radius 2 is close to 1/2.
				if (Math.Abs(p.Z) < 1)
				{
					Assert.AreEqual(0.5f, v.Traits.MaxCurvature, 0.05f, "Max curvature.");
					Assert.AreEqual(0.5f, v.Traits.MinCurvature, 0.05f, "Min curvature.");
				}
			}
			// Exact Vector3F equality: each halfedge's normal must match its target vertex's
			// normal bit for bit.
			foreach (TriMesh.Halfedge h in mesh.Halfedges)
				Assert.AreEqual(h.ToVertex.Traits.Normal, h.Traits.Normal, "Corner normal.");
		}

		/// <summary>
		/// OBJ text of a latitude-longitude sphere, wound counter-clockwise seen from outside.
		/// </summary>
		internal static string SphereObj(float r, int rings, int segments)
		{
			StringBuilder s = new StringBuilder();
			// Poles come first as OBJ indices 1 (+r) and 2 (−r); the invariant culture keeps '.'
			// as the decimal separator in any locale.
			s.AppendFormat(CultureInfo.InvariantCulture, "v 0 0 {0}\nv 0 0 {1}\n", r, -r);
			for (int i = 1; i < rings; i++)
			{
				for (int j = 0; j < segments; j++)
				{
					// t runs strictly between 0 and π, so the poles are not repeated in the rings.
					double t = Math.PI * i / rings, p = 2 * Math.PI * j / segments;
					s.AppendFormat(CultureInfo.InvariantCulture, "v {0} {1} {2}\n",
						r * Math.Sin(t) * Math.Cos(p), r * Math.Sin(t) * Math.Sin(p), r * Math.Cos(t));
				}
			}
			// Vertex (i, j) of ring i is OBJ index 3 + (i - 1) * segments + j.
			for (int j = 0; j < segments; j++)
			{
				// k wraps the last segment back to 0; last is the first index of the final ring,
				// e.g. 3 + 14 × 32 = 451 for 16 rings and 32 segments.
				int k = (j + 1) % segments, last = 3 + (rings - 2) * segments;
				s.AppendFormat("f 1 {0} {1}\nf {2} 2 {3}\n", 3 + j, 3 + k, last + j, last + k);
				for (int i = 1; i < rings - 1; i++)
				{
					int a = 3 + (i - 1) * segments;
					// Quad from ring i to ring i + 1, spanning segments j and k.
					s.AppendFormat("f {0} {1} {2} {3}\n", a + j, a + segments + j, a + segments + k, a + k);
				}
			}
			return s.ToString();
		}

		internal static string WriteObj(string name, string text)
		{
			// All tests share one temp folder, and a file of the same name is overwritten each
			// run.
			string dir = Path.Combine(Path.GetTempPath(), "FenlefenMeshTests");
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, name);
			File.WriteAllText(file, text);
			return file;
		}
	}
}
