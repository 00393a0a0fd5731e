/*
 * Places one mesh of a Scene in that scene under a Transform, keeping indices into the scene's
 * mesh and texture lists instead of the objects themselves. Mesh and Texture look up those indices
 * through the scene, so Scene must be set (only from inside the assembly) before either is read.
 * ComputeTransformedMesh reads the source mesh and writes into a mesh of matching size:
 * transformed positions, bounding box and bounding sphere, and, when the transform rotates or
 * scales, normals and curvature directions. The smaller public methods produce positions, box or
 * sphere alone, and an Outcode flag enum sits beside the class.
 */
using System;

using Sharp3D.Math.Core;
using Sharp3D.Math.Geometry3D;

using Fenlefen.Meshes.Generic;
using Fenlefen.Utilities;

namespace Fenlefen.Meshes.Custom.TriangleMeshes.Scenes
{
    [Serializable]
    public class Element
    {
        #region Instance Variables
        
        /// <summary>
        /// Stays null until the internal Scene setter runs; Mesh, the Mesh setter and Texture all
        /// dereference it.
        /// </summary>
        private Scene scene = null;
        private Transform transform = null;
        /// <summary>
        /// Position in scene.Meshes; nothing checks it against the list's size, so a bad value only
        /// fails when Mesh is read.
        /// </summary>
        private int meshIndex = 0;
        private int textureIndex = 0;
        #endregion
        #region Constructors
        
        public Element() : this(0, 0, new Transform())
        {
        }
        public Element(int meshIndex) : this(meshIndex, 0, new Transform())
        {
        }
        public Element(int meshIndex, int textureIndex) :
            this(meshIndex, textureIndex, new Transform())
        {
        }
        public Element(int meshIndex, Transform transform) :
            this(meshIndex, 0, transform)
        {
        }
        /// <summary>
        /// Every other constructor chains here; none of them sets the scene.
        /// </summary>
        public Element(int meshIndex, int textureIndex, Transform transform)
        {
            this.meshIndex = meshIndex;
            this.textureIndex = textureIndex;
            this.transform = transform;
        }
        #endregion
        #region Properties
        
        public TriMesh Mesh
        {
            get
            {
                return scene.Meshes[meshIndex];
            }
            // Compares each scene mesh with == and reuses the first match's position; otherwise
            // appends. With three meshes and no match, index ends at 3, which is exactly where Add
            // places the new mesh.
            set
            {
                // find the mesh or add it to the scene
                int index = 0;
                foreach (TriMesh m in scene.Meshes)
                {
                    if (m == value)
                    {
                        meshIndex = index;
                        return;
                    }
                    index++;
                }
                scene.Meshes.Add(value);
                meshIndex = index;
            }
        }
        /// <summary>
        /// Unlike the Mesh setter, this neither validates nor adds anything to the scene.
        /// </summary>
        public int MeshIndex
        {
            get
            {
                return meshIndex;
            }
            set
            {
                meshIndex = value;
            }
        }
        public Transform Transform
        {
            get
            {
                return transform;
            }
            set
            {
                transform = value;
            }
        }
        public Scene Scene
        {
            get
            {
                return scene;
            }
            internal set
            {
                scene = value;
            }
        }
        /// <summary>
        /// Read-only string from scene.Textures; the texture is switched by setting TextureIndex.
        /// </summary>
        public string Texture
        {
            get
            {
                return scene.Textures[textureIndex];
            }
        }
        public int TextureIndex
        {
            get
            {
                return textureIndex;
            }
            set
            {
                textureIndex = value;
            }
        }
        #endregion
        #region Public methods
        
        /// <summary>
        /// Works on a copy so the scene's mesh, which serves as the read source, is not
        /// overwritten.
        /// </summary>
        public TriMesh ComputeTransformedMesh()
        {
            TriMesh transformedMesh = Mesh.Copy();
            ComputeTransformedMesh(transformedMesh);
            return transformedMesh;
        }
        /// <summary>
        /// m must match the source mesh one-to-one, because vertices and halfedges are paired by
        /// index; a Copy of Mesh satisfies both count checks.
        /// </summary>
        public void ComputeTransformedMesh(TriMesh m)
        {
            if (Mesh.Vertices.Count != m.Vertices.Count)
            {
                throw new ArgumentException(
                    "The mesh does not have the correct number of vertices.",
                    "m");
            }
            if (Mesh.Halfedges.Count != m.Halfedges.Count)
            {
                throw new ArgumentException(
                    "The mesh does not have the correct number of halfedges.",
                    "m");
            }

            // transform the position of the vertices
            Matrix4F transformMatrix = transform.ToMatrix();
            Matrix3F rotationMatrix = transform.Rotation.ToMatrix();
            Matrix3F scaleMatrix = new Matrix3F(); // will only be used if the
            // transform is rotated or scaled
            scaleMatrix.M11 = 1 / transform.ScaleX;
            scaleMatrix.M22 = 1 / transform.ScaleY;
            scaleMatrix.M33 = 1 / transform.ScaleZ;
            // The normal matrix is the rotation times the reciprocal of each axis scale, with
            // off-diagonal entries left at zero; ScaleX = 2 gives M11 = 0.5, so a normal (1,1,0)
            // turns toward (0.5,1,0) before rotation and normalising.
            scaleMatrix = rotationMatrix * scaleMatrix;
            // The box and sphere below come from the source mesh's stored traits, not from the
            // positions just written into m.
            ComputeTransformedMeshPosition(m, transformMatrix);

            // transform the bounding box and bounding sphere
            m.Traits.BoundingBox = ComputeTransformedBoundingBox(
                transformMatrix);
            m.Traits.BoundingSphere = ComputeTransformedBoundingSphere(
                transformMatrix);

            // With neither rotation nor scale, m keeps whatever normals and curvature directions
            // it already holds.
            if (transform.IsRotated || transform.IsScaled)
            {
                // transform the normals
                if (m.Traits.HasFaceVertexNormals)
                {
                    for (int i = 0; i < m.Halfedges.Count; i++)
                    {
                        // Boundary halfedges are skipped and keep their existing normal.
                        if (!m.Halfedges[i].OnBoundary)
                        {
                            m.Halfedges[i].Traits.Normal =
                                scaleMatrix * Mesh.Halfedges[i].Traits.Normal;
                            m.Halfedges[i].Traits.Normal.Normalize();
                        }
                    }
                }
                for (int i = 0; i < m.Vertices.Count; i++)
                {
                    m.Vertices[i].Traits.Normal =
                        scaleMatrix * Mesh.Vertices[i].Traits.Normal;
                    // A zero-length normal makes Normalize throw; catching it leaves that vertex
                    // with the unnormalised vector.
                    try
                    {
                        m.Vertices[i].Traits.Normal.Normalize();
                    }
                    catch (DivideByZeroException)
                    {
                    }
                }

                // transform the principle curvatures or compute them anew
                if (!transform.IsScaled)
                {
                    // Pure rotation keeps curvature directions valid, so they are just rotated;
                    // both sit in one try, so a throw on the max direction also leaves the min
                    // direction unchanged.
                    for (int i = 0; i < m.Vertices.Count; i++)
                    {
                        try
                        {
                            m.Vertices[i].Traits.MaxCurvatureDirection =
                                rotationMatrix *
                                Mesh.Vertices[i].Traits.MaxCurvatureDirection;
                            m.Vertices[i].Traits.MaxCurvatureDirection.
                                Normalize();
                            m.Vertices[i].Traits.MinCurvatureDirection =
                                rotationMatrix *
                                Mesh.Vertices[i].Traits.MinCurvatureDirection;
                            m.Vertices[i].Traits.MinCurvatureDirection.
                                Normalize();
                        }
                        catch (DivideByZeroException)
                        {
                        }
                    }
                }
                else
                {
                    // Scaling changes curvature, so it is recomputed from m's new positions
                    // instead of being transformed.
                    m.ComputePrincipleCurvatures();
                }
            }
        }
        public AxisAlignedBox ComputeTransformedBoundingBox()
        {
            return ComputeTransformedBoundingBox(transform.ToMatrix());
        }
        public AxisAlignedBox ComputeTransformedBoundingBox(
            Matrix4F transformMatrix)
        {
            // All eight corners are transformed and then bounded again, since a rotated box is no
            // longer axis aligned; a unit box turned 45 degrees about Z spans x from about -0.707
            // to 0.707 and y from 0 to about 1.414.
            Vector3F[] boxPoints = ComputeBoxPoints(Mesh.Traits.BoundingBox);
            // Notes: 0 is close lower left; 1 - close lower right;
            // 2 - close upper right; 3 - close upper left;
            // 4 - far lower left; 5 - far lower right;
            // 6 - far upper right; 7 - far upper left
            Vector3F maxVector = new Vector3F(
                float.NegativeInfinity,
                float.NegativeInfinity,
                float.NegativeInfinity);
            // Starting at the infinities lets the first corner set both limits on every axis.
            Vector3F minVector = new Vector3F(
                float.PositiveInfinity,
                float.PositiveInfinity,
                float.PositiveInfinity);
            foreach (Vector3F v in boxPoints)
            {
                Vector3F transformedVector =
                    Functions.TransformPoint(transformMatrix, v);
                for (int i = 0; i < 3; i++)
                {
                    if (transformedVector[i] > maxVector[i])
                    {
                        maxVector[i] = transformedVector[i];
                    }
                    if (transformedVector[i] < minVector[i])
                    {
                        minVector[i] = transformedVector[i];
                    }
                }
            }
            return new AxisAlignedBox(minVector, maxVector);
        }
        public Sphere ComputeTransformedBoundingSphere()
        {
            return ComputeTransformedBoundingSphere(transform.ToMatrix());
        }
        public Sphere ComputeTransformedBoundingSphere(
            Matrix4F transformMatrix)
        {
            // The centre moves as a point, while the radius grows by the largest absolute scale
            // from this element's transform, even when a different matrix is passed in; radius 2
            // with scales (1, -3, 0.5) gives 6.
            Vector3F newBoundingSphereCenter = Mesh.Traits.BoundingSphere.Center;
            float newBoundingSphereRadius = Mesh.Traits.BoundingSphere.Radius;
            newBoundingSphereCenter = Functions.TransformPoint(transformMatrix,
             newBoundingSphereCenter);
            newBoundingSphereRadius *= Math.Max(Math.Max(
                Math.Abs(transform.ScaleX), Math.Abs(transform.ScaleY)),
                Math.Abs(transform.ScaleZ));
            return new Sphere(newBoundingSphereCenter, newBoundingSphereRadius);
        }
        public TriMesh ComputeTransformedMeshPosition()
        {
            TriMesh transformedMesh = Mesh.Copy();
            ComputeTransformedMeshPosition(transformedMesh);
            return transformedMesh;
        }
        public void ComputeTransformedMeshPosition(TriMesh m)
        {
            ComputeTransformedMeshPosition(m, transform.ToMatrix());
        }
        /// <summary>
        /// Only positions change here and only vertex counts are checked; normals, curvatures and
        /// bounds in m stay as they were.
        /// </summary>
        public void ComputeTransformedMeshPosition(TriMesh m,
            Matrix4F transformMatrix)
        {
            if (Mesh.Vertices.Count != m.Vertices.Count)
            {
                throw new ArgumentException(
                    "The mesh does not have the correct number of vertices.",
                    "m");
            }
            // transform the position of the vertices
            for (int i = 0; i < m.Vertices.Count; i++)
            {
                m.Vertices[i].Traits.Position =
                    Functions.TransformPoint(transformMatrix,
                    Mesh.Vertices[i].Traits.Position);
            }
        }
        #endregion
        #region Private methods and enum
        
        /// <summary>
        /// Fills the corners in the order described by the note in ComputeTransformedBoundingBox;
        /// only the set of corners matters to the min/max scan there.
        /// </summary>
        private static Vector3F[] ComputeBoxPoints(AxisAlignedBox box)
        {
            Vector3F[] boxPoints = new Vector3F[8];
            // Notes: 0 is close lower left; 1 - close lower right;
            // 2 - close upper right; 3 - close upper left;
            // 4 - far lower left; 5 - far lower right;
            // 6 - far upper right; 7 - far upper left
            boxPoints[0] = box.Min;
            boxPoints[1] = new Vector3F(box.Max.X, box.Min.Y, box.Min.Z);
            boxPoints[2] = new Vector3F(box.Max.X, box.Max.Y, box.Min.Z);
            boxPoints[3] = new Vector3F(box.Min.X, box.Max.Y, box.Min.Z);
            boxPoints[4] = new Vector3F(box.Min.X, box.Min.Y, box.Max.Z);
            boxPoints[5] = new Vector3F(box.Max.X, box.Min.Y, box.Max.Z);
            boxPoints[6] = box.Max;
            boxPoints[7] = new Vector3F(box.Min.X, box.Max.Y, box.Max.Z);
            return boxPoints;
        }
        #endregion
    }
    #region Outcode enum
    
    /// <summary>
    /// Each side has its own bit, so sides combine with |, Top | Left being 0x05, and Inside, zero,
    /// means no bit is set.
    /// </summary>
    [Flags]
    public enum Outcode : byte
    {
        Inside = 0x00,
        Top = 0x01,
        Bottom = 0x02,
        Left = 0x04,
        Right = 0x08,
        Near = 0x10,
        Far = 0x20
    }
    #endregion
}
