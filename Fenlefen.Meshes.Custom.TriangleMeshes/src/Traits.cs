using System;

using Sharp3D.Math.Core;
using Sharp3D.Math.Geometry3D;

namespace Fenlefen.Meshes.Custom.TriangleMeshes
{
    /// <summary>
    /// Per-vertex data of a <see cref="TriMesh"/>.
    /// </summary>
    [Serializable]
    public struct VertexTraits
    {
        /// <summary>
        /// Model-space position.
        /// </summary>
        public Vector3F Position;

        /// <summary>
        /// Unit outward normal; zero for an isolated vertex.
        /// </summary>
        public Vector3F Normal;

        /// <summary>
        /// Unit direction of <see cref="MaxCurvature"/>, tangent to the surface.
        /// </summary>
        public Vector3F MaxCurvatureDirection;

        /// <summary>
        /// Unit direction of <see cref="MinCurvature"/>, Normal × MaxCurvatureDirection.
        /// </summary>
        public Vector3F MinCurvatureDirection;

        /// <summary>
        /// The principal curvature with the larger absolute value; positive where the surface is
        /// convex.
        /// </summary>
        public float MaxCurvature;

        /// <summary>
        /// The principal curvature with the smaller absolute value.
        /// </summary>
        public float MinCurvature;

        /// <summary>
        /// Creates the traits of a vertex at the given position.
        /// </summary>
        public VertexTraits(Vector3F position) : this()
        {
            Position = position;
        }
    }

    /// <summary>
    /// Per-corner data of a <see cref="TriMesh"/>: the corner of the halfedge's face at its
    /// ToVertex.
    /// </summary>
    [Serializable]
    public struct HalfedgeTraits
    {
        /// <summary>
        /// The corner normal, from the OBJ file or else the vertex normal.
        /// </summary>
        public Vector3F Normal;

        /// <summary>
        /// The corner texture coordinate from the OBJ file, else (0,0).
        /// </summary>
        public Vector2F TextureCoordinate;
    }

    /// <summary>
    /// Per-face data of a <see cref="TriMesh"/>.
    /// </summary>
    [Serializable]
    public struct FaceTraits
    {
        /// <summary>
        /// Unit outward face normal.
        /// </summary>
        public Vector3F Normal;
    }

    /// <summary>
    /// Whole-mesh data of a <see cref="TriMesh"/>.
    /// </summary>
    [Serializable]
    public struct MeshTraits
    {
        /// <summary>
        /// Sphere around all vertices, centred on the middle of <see cref="BoundingBox"/>.
        /// </summary>
        public Sphere BoundingSphere;

        /// <summary>
        /// Axis-aligned box around all vertices.
        /// </summary>
        public AxisAlignedBox BoundingBox;

        /// <summary>
        /// True if every face corner of the OBJ file gave a normal.
        /// </summary>
        public bool HasFaceVertexNormals;
    }
}
