/*
 * Loads small closed triangle meshes from OBJ files and checks their bounding sphere, copying,
 * topology and element counts. Each test stores its mesh in the shared field, and both helper
 * routines read that field, so a test must assign it before calling them. CheckElementCounts runs
 * VerifyTopology before it compares the four collection counts.
 */
using System;
using NUnit.Framework;
using System.IO;
using Fenlefen.Meshes.Generic;
using Sharp3D.Math.Core;

namespace Fenlefen.Meshes.Custom.TriangleMeshes.Tests
{

	[TestFixture]
	public class MeshTests
	{
		/// <summary>
		/// Relative path, so it resolves against the test run's working directory.
		/// </summary>
		string basePath = "Files" + Path.DirectorySeparatorChar;

		TriMesh mesh = null;

		[Test()]
		public void CopyMesh()
		{
			mesh = TriMesh.FromObjFile(basePath + "Cube.obj");

			mesh.ComputeBoundingSphereAndBox();

			TriMesh mesh2 = mesh.Copy();

			Assert.AreEqual(Vector3F.Zero, 
				mesh2.Traits.BoundingSphere.Center, 
				"Bounding sphere center.");

			// Only the original had its sphere computed, so this checks that Copy carries the
			// traits over; 1.73205 is the square root of 3, to within 1e-4.
			Assert.IsTrue( Math.Abs(1.73205f - mesh2.Traits.BoundingSphere.Radius) < 1e-4f, 
				"Bounding sphere radius.");

			// "Renaming" here is ok.
			mesh = mesh2;

			// The helpers read the field, which is why mesh was reassigned to the copy first.
			CheckBoundaries(0, 0, 0, 0);
			// Closed triangle mesh: 12 faces times 3 gives 36 halfedges, each edge pairs two,
			// giving 18; no element lies on a boundary.
			CheckElementCounts(18, 12, 36, 8);
		}

		[Test()]
		public void CubeBoundingSphere()
		{
			mesh = TriMesh.FromObjFile(basePath + "Cube.obj");

			mesh.ComputeBoundingSphereAndBox();

			Assert.AreEqual(Vector3F.Zero, 
				mesh.Traits.BoundingSphere.Center, 
				"Bounding sphere center.");

			Assert.IsTrue( Math.Abs(1.73205f - mesh.Traits.BoundingSphere.Radius) < 1e-4f, 
										        "Bounding sphere radius.");
		}

		[Test()]
		public void ParseCubeObj()
		{
			mesh = TriMesh.FromObjFile(basePath + "Cube.obj");

			mesh.VerifyTopology();

			CheckBoundaries(0, 0, 0, 0);
			CheckElementCounts(18, 12, 36, 8);
		}

		[Test()]
		public void ParseTetrahedronObj()
		{
			mesh = TriMesh.FromObjFile(basePath + "Tetrahedron.obj");

			mesh.VerifyTopology();

			CheckBoundaries(0, 0, 0, 0);
			// Same rule: 4 faces give 12 halfedges and 6 edges.
			CheckElementCounts(6, 4, 12, 4);
		}

		#region Helper routines
		private void CheckBoundaries(int edgeCount, int faceCount, 
			int halfedgeCount, int vertexCount)
		{
			int count = 0;

			// Each element kind is counted separately, resetting count between loops.
			foreach(TriMesh.Edge myEdge in mesh.Edges)
				if(myEdge.OnBoundary) 
					count++;
			Assert.AreEqual(edgeCount, count, "Number of boundary edges.");

			count = 0;
			foreach(TriMesh.Face myFace in mesh.Faces)
				if(myFace.OnBoundary) 
					count++;
			Assert.AreEqual(faceCount, count, "Number of boundary faces.");

			count = 0;
			foreach(TriMesh.Halfedge myHalfedge in mesh.Halfedges)
				if (myHalfedge.OnBoundary) 
					count++;
			Assert.AreEqual(halfedgeCount, count, "Number of boundary halfedges.");

			count = 0;
			foreach(TriMesh.Vertex myVertex in mesh.Vertices)
				if (myVertex.OnBoundary) 
					count++;
			Assert.AreEqual(vertexCount, count, "Number of boundary vertices.");
		}

		private void CheckElementCounts(int edgeCount, int faceCount, 
			int halfedgeCount, int vertexCount)
		{
			mesh.VerifyTopology();

			Assert.AreEqual(edgeCount, mesh.Edges.Count, "Edge count.");
			Assert.AreEqual(faceCount, mesh.Faces.Count, "Face count.");
			Assert.AreEqual(halfedgeCount, mesh.Halfedges.Count, "Halfedge count.");
			Assert.AreEqual(vertexCount, mesh.Vertices.Count, "Vertex count.");
		}
		#endregion
	}
}
