using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Sharp3D.Math.Core;
using Sharp3D.Math.Geometry3D;

using Fenlefen.Meshes.Generic;

namespace Fenlefen.Meshes.Custom.TriangleMeshes
{
    /// <summary>
    /// Triangle mesh with positions, normals, principal curvatures and per-corner normals and
    /// texture coordinates, read from Wavefront OBJ files.
    /// </summary>
    [Serializable]
    public partial class TriMesh : Mesh<NullTraits, FaceTraits, HalfedgeTraits, VertexTraits>
    {
        /// <summary>
        /// Whole-mesh data: bounds and what the file gave.
        /// </summary>
        public MeshTraits Traits;

        /// <summary>
        /// Creates an empty mesh.
        /// </summary>
        public TriMesh()
        {
            FileName = "";
        }

        /// <summary>
        /// The path the mesh was read from, as given to <see cref="FromObjFile"/>.
        /// </summary>
        public string FileName { get; internal set; }

        #region Public methods

        /// <summary>
        /// Reads a mesh from a Wavefront OBJ file. Polygons are split into triangle fans and keep
        /// the file's winding (counter-clockwise is the front). No derived traits are computed;
        /// call <see cref="ComputeAllTraits"/> for them.
        /// </summary>
        /// <exception cref="FileNotFoundException">The file does not exist.</exception>
        /// <exception cref="FormatException">A line cannot be read.</exception>
        /// <exception cref="BadTopologyException">A face would make the mesh non-manifold.</exception>
        public static TriMesh FromObjFile(string fileName)
        {
            TriMesh mesh = new TriMesh();
            using (StreamReader reader = File.OpenText(fileName))
            {
                mesh.ReadObj(reader);
            }
            mesh.FileName = fileName;
            return mesh;
        }

        /// <summary>
        /// Returns a deep copy with the same elements at the same indices, the same traits and the
        /// same file name.
        /// </summary>
        public TriMesh Copy()
        {
            TriMesh copy = new TriMesh();
            CopyTo(copy);
            copy.Traits = Traits;
            copy.FileName = FileName;
            return copy;
        }

        /// <summary>
        /// Computes the bounds, the face and vertex normals and the principal curvatures, and
        /// gives the corners the vertex normals unless the file gave corner normals.
        /// </summary>
        public void ComputeAllTraits()
        {
            ComputeBoundingSphereAndBox();
            ComputeNormals();
            ComputePrincipleCurvatures();
            if (!Traits.HasFaceVertexNormals)
            {
                foreach (Halfedge h in Halfedges)
                    h.Traits.Normal = h.ToVertex.Traits.Normal;
            }
        }

        /// <summary>
        /// Computes the axis-aligned box of the vertices and the sphere around them centred on
        /// the middle of the box.
        /// </summary>
        public void ComputeBoundingSphereAndBox()
        {
            if (Vertices.Count == 0)
            {
                Traits.BoundingBox = new AxisAlignedBox();
                Traits.BoundingSphere = new Sphere(Vector3F.Zero, 0);
                return;
            }

            Vector3F min = new Vector3F(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            Vector3F max = new Vector3F(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
            foreach (Vertex v in Vertices)
            {
                for (int j = 0; j < 3; j++)
                {
                    min[j] = Math.Min(min[j], v.Traits.Position[j]);
                    max[j] = Math.Max(max[j], v.Traits.Position[j]);
                }
            }
            Vector3F center = (min + max) * 0.5f;
            float radiusSquared = 0;
            foreach (Vertex v in Vertices)
                radiusSquared = Math.Max(radiusSquared, (v.Traits.Position - center).GetLengthSquared());

            Traits.BoundingBox = new AxisAlignedBox(min, max);
            // The padding absorbs rounding when the sphere is tested against the vertices.
            Traits.BoundingSphere = new Sphere(center, (float)Math.Sqrt(radiusSquared) + 1e-5f);
        }

        #endregion

        #region OBJ reading

        private void ReadObj(TextReader reader)
        {
            List<Vector2F> textureCoordinates = new List<Vector2F>();
            List<Vector3F> normals = new List<Vector3F>();
            char[] separators = { ' ', '\t' };
            bool allNormals = true;
            int lineNumber = 0;
            string line;

            while ((line = reader.ReadLine()) != null)
            {
                lineNumber++;
                int comment = line.IndexOf('#');
                if (comment >= 0)
                    line = line.Substring(0, comment);
                string[] tokens = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0)
                    continue;

                switch (tokens[0])
                {
                    case "v":
                        Vertices.Add(new VertexTraits(ParseVector3(tokens, lineNumber)));
                        break;
                    case "vt":
                        if (tokens.Length < 3)
                            throw new FormatException("Line " + lineNumber + ": a texture coordinate needs two values.");
                        textureCoordinates.Add(new Vector2F(ParseFloat(tokens[1], lineNumber), ParseFloat(tokens[2], lineNumber)));
                        break;
                    case "vn":
                        Vector3F n = ParseVector3(tokens, lineNumber);
                        if (n.GetLengthSquared() > 0)
                            n.Normalize();
                        normals.Add(n);
                        break;
                    case "f":
                        if (!ReadFace(tokens, textureCoordinates, normals, lineNumber))
                            allNormals = false;
                        break;
                }
            }
            Traits.HasFaceVertexNormals = allNormals;
        }

        /// <summary>
        /// Adds the triangles of one face line; returns whether every corner gave a normal.
        /// </summary>
        private bool ReadFace(string[] tokens, List<Vector2F> textureCoordinates, List<Vector3F> normals, int lineNumber)
        {
            int n = tokens.Length - 1;
            if (n < 3)
                throw new FormatException("Line " + lineNumber + ": a face needs at least three corners.");

            Vertex[] corners = new Vertex[n];
            int[] texture = new int[n], normal = new int[n];
            bool allNormals = true;
            for (int i = 0; i < n; i++)
            {
                string[] parts = tokens[i + 1].Split('/');
                corners[i] = Vertices[ParseIndex(parts[0], Vertices.Count, lineNumber)];
                texture[i] = parts.Length > 1 && parts[1].Length > 0 ? ParseIndex(parts[1], textureCoordinates.Count, lineNumber) : -1;
                normal[i] = parts.Length > 2 && parts[2].Length > 0 ? ParseIndex(parts[2], normals.Count, lineNumber) : -1;
                if (normal[i] < 0)
                    allNormals = false;
            }

            for (int i = 1; i + 1 < n; i++)
            {
                int[] fan = { 0, i, i + 1 };
                Vertex a = corners[fan[0]], b = corners[fan[1]], c = corners[fan[2]];
                // A triangle with a repeated vertex has no area; it is left out.
                if (a == b || b == c || c == a)
                    continue;

                Face face;
                try
                {
                    face = Faces.Add(a, b, c);
                }
                catch (BadTopologyException e)
                {
                    throw new BadTopologyException("Line " + lineNumber + ": " + e.Message, e);
                }

                foreach (Halfedge h in face.Halfedges)
                {
                    foreach (int k in fan)
                    {
                        if (corners[k] != h.ToVertex)
                            continue;
                        if (texture[k] >= 0)
                            h.Traits.TextureCoordinate = textureCoordinates[texture[k]];
                        if (normal[k] >= 0)
                            h.Traits.Normal = normals[normal[k]];
                    }
                }
            }
            return allNormals;
        }

        /// <summary>
        /// Turns a 1-based (or negative, counted from the end) OBJ index into a 0-based one.
        /// </summary>
        private static int ParseIndex(string s, int count, int lineNumber)
        {
            int index = int.Parse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
            index = index < 0 ? count + index : index - 1;
            if (index < 0 || index >= count)
                throw new FormatException("Line " + lineNumber + ": index " + s + " is out of range.");
            return index;
        }

        private static Vector3F ParseVector3(string[] tokens, int lineNumber)
        {
            if (tokens.Length < 4)
                throw new FormatException("Line " + lineNumber + ": three values expected.");
            return new Vector3F(ParseFloat(tokens[1], lineNumber), ParseFloat(tokens[2], lineNumber),
                ParseFloat(tokens[3], lineNumber));
        }

        private static float ParseFloat(string s, int lineNumber)
        {
            float value;
            if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw new FormatException("Line " + lineNumber + ": '" + s + "' is not a number.");
            return value;
        }

        #endregion
    }
}
