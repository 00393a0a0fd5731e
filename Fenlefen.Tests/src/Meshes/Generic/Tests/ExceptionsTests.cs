using System;
using NUnit.Framework;

namespace Fenlefen.Meshes.Generic.Tests
{
	[TestFixture]
	public class ExceptionsTests
	{
		[Test()]
		[ExpectedException(typeof(MismatchedMeshException))]
		public void DynamicTraitMeshMismatch()
		{
			// Only the vertex trait is IDTrait; the other slots use NullTraits because only
			// vertices are involved.
			Mesh<NullTraits, NullTraits, NullTraits, IDTrait> m1 = 
				new Mesh<NullTraits, NullTraits, NullTraits, IDTrait>();

			// Add a v0 to m1.
			Mesh<NullTraits, NullTraits, NullTraits, IDTrait>.Vertex v0 = 
				m1.Vertices.Add(new IDTrait(0));

			// The dynamic trait is bound to m1 when it is created, and it accepts only vertices of
			// that mesh.
			Mesh<NullTraits, NullTraits, NullTraits, IDTrait>.VertexDynamicTrait<float> vt =
				new Mesh<NullTraits, NullTraits, NullTraits, IDTrait>.VertexDynamicTrait<float>(m1);
			// Assigning v0 should be ok.
			vt[v0] = 1.0f;

			// Create another mesh and add a vertex to it.
			Mesh<NullTraits, NullTraits, NullTraits, IDTrait> m2 = 
				new Mesh<NullTraits, NullTraits, NullTraits, IDTrait>();
			Mesh<NullTraits, NullTraits, NullTraits, IDTrait>.Vertex v1 = 
				m2.Vertices.Add(new IDTrait(0));

			// These checks make sure that the exception below comes from the mesh mismatch and not
			// from a null mesh.
			Assert.IsNotNull(v0.Mesh, "Mesh is null for a vertex.");
			Assert.IsNotNull(v1.Mesh, "Mesh is null for a vertex.");
			Assert.IsNotNull(vt.Mesh, "Mesh is null for dynamic trait.");
			// v0 and v1 belong to different meshes, so these references must differ for the final
			// assignment to be a real mismatch.
			Assert.IsTrue((!Object.ReferenceEquals(v0.Mesh,v1.Mesh)), "Vertices belong to different meshes, but not equal is false.");
			Assert.IsTrue((!Object.ReferenceEquals(vt.Mesh,v1.Mesh)), "Vertex belongs to different mesh of dynamic trait, but not equal is false.");

			// Try assigning a vertex from from a different mesh.
			vt[v1] = 2.0f;
		}

		[Test()]
		[ExpectedException(typeof(MismatchedMeshException))]
		public void DynamicTraitMeshMismatch2()
		{
			// Create a mesh and add a vertex.
			Mesh<NullTraits, NullTraits, NullTraits, IDTrait> m = 
				new Mesh<NullTraits, NullTraits, NullTraits, IDTrait>();
			// Same case as above, but the variable m is reused for the second mesh.
			Mesh<NullTraits, NullTraits, NullTraits, IDTrait>.Vertex v0 = 
				m.Vertices.Add(new IDTrait(0));

			// Create a dynamic trait.
			Mesh<NullTraits, NullTraits, NullTraits, IDTrait>.VertexDynamicTrait<float> vt =
				new Mesh<NullTraits, NullTraits, NullTraits, IDTrait>.VertexDynamicTrait<float>(m);
			// Assigning v0 should be ok.
			vt[v0] = 1.0f;


			// Create a new mesh with a vertex.
			m = new Mesh<NullTraits, NullTraits, NullTraits, IDTrait>();
			// v1 belongs to the new mesh, while vt still refers to the first mesh instance it was
			// given.
			Mesh<NullTraits, NullTraits, NullTraits, IDTrait>.Vertex v1 = 
				m.Vertices.Add(new IDTrait(0));

			// Must throw, which shows that vt kept its own reference to the original mesh instead
			// of following the variable m.
			vt[v1] = 2.0f;
		}
	}
}
