using System;

using Sharp3D.Math.Core;

namespace Fenlefen.Meshes.Custom.TriangleMeshes
{
    /// <summary>
    /// Normals and principal curvatures of a <see cref="TriMesh"/>. The curvature tensor is
    /// fitted per face to the change of the vertex normals along the edges, then moved into a
    /// tangent frame at each vertex, averaged with Voronoi corner-area weights and diagonalised
    /// (after Rusinkiewicz, "Estimating Curvatures and Their Derivatives on Triangle Meshes",
    /// 2004). With outward normals a convex surface has positive curvature.
    /// </summary>
    public partial class TriMesh
    {
        /// <summary>
        /// Recomputes the principal curvatures and their directions from the current positions
        /// and the current vertex normals, which are not changed.
        /// </summary>
        public void ComputePrincipleCurvatures()
        {
            float[][] cornerArea;
            float[] pointArea;
            ComputeCornerAreas(out cornerArea, out pointArea);

            int count = Vertices.Count;
            Vector3F[] u = new Vector3F[count], v = new Vector3F[count];
            float[] kuu = new float[count], kuv = new float[count], kvv = new float[count];
            bool[] hasFrame = new bool[count];

            // A tangent frame at every vertex with a normal, from one of its edges.
            foreach (Face f in Faces)
            {
                foreach (Halfedge h in f.Halfedges)
                {
                    Vertex vertex = h.FromVertex;
                    if (hasFrame[vertex.Index])
                        continue;
                    Vector3F normal = vertex.Traits.Normal;
                    Vector3F t = Vector3F.CrossProduct(h.ToVertex.Traits.Position - vertex.Traits.Position, normal);
                    if (normal.GetLengthSquared() == 0 || t.GetLengthSquared() == 0)
                        continue;
                    t.Normalize();
                    u[vertex.Index] = t;
                    v[vertex.Index] = Vector3F.CrossProduct(normal, t);
                    hasFrame[vertex.Index] = true;
                }
            }

            Vertex[] corner = new Vertex[3];
            foreach (Face f in Faces)
            {
                int k = 0;
                foreach (Vertex vertex in f.Vertices)
                    corner[k++] = vertex;

                // Edge i is opposite corner i.
                Vector3F[] e = new Vector3F[3];
                for (int i = 0; i < 3; i++)
                    e[i] = corner[(i + 2) % 3].Traits.Position - corner[(i + 1) % 3].Traits.Position;
                Vector3F faceNormal = Vector3F.CrossProduct(e[0], e[1]);
                if (faceNormal.GetLengthSquared() == 0 || e[0].GetLengthSquared() == 0)
                    continue;
                faceNormal.Normalize();
                Vector3F t = e[0].GetUnit();
                Vector3F b = Vector3F.CrossProduct(faceNormal, t);

                // Least squares for the tensor [a c; c d] with (dn.t, dn.b) = II (e.t, e.b).
                double m00 = 0, m01 = 0, m11 = 0, m12 = 0, m22 = 0, r0 = 0, r1 = 0, r2 = 0;
                for (int i = 0; i < 3; i++)
                {
                    Vector3F dn = corner[(i + 2) % 3].Traits.Normal - corner[(i + 1) % 3].Traits.Normal;
                    double eu = Vector3F.DotProduct(e[i], t), ev = Vector3F.DotProduct(e[i], b);
                    double nu = Vector3F.DotProduct(dn, t), nv = Vector3F.DotProduct(dn, b);
                    m00 += eu * eu;
                    m01 += eu * ev;
                    m11 += ev * ev + eu * eu;
                    m12 += eu * ev;
                    m22 += ev * ev;
                    r0 += eu * nu;
                    r1 += ev * nu + eu * nv;
                    r2 += ev * nv;
                }
                double[] s = SolveSymmetric3(m00, m01, 0, m11, m12, m22, r0, r1, r2);
                if (s == null)
                    continue;

                // Move the face tensor into each corner's vertex frame and add it with its weight.
                for (int i = 0; i < 3; i++)
                {
                    int index = corner[i].Index;
                    if (!hasFrame[index] || pointArea[index] == 0)
                        continue;
                    Vector3F ru = RotateToPlane(u[index], corner[i].Traits.Normal, faceNormal);
                    Vector3F rv = RotateToPlane(v[index], corner[i].Traits.Normal, faceNormal);
                    double u1 = Vector3F.DotProduct(ru, t), v1 = Vector3F.DotProduct(ru, b);
                    double u2 = Vector3F.DotProduct(rv, t), v2 = Vector3F.DotProduct(rv, b);
                    double w = cornerArea[f.Index][i] / pointArea[index];
                    kuu[index] += (float)(w * (s[0] * u1 * u1 + 2 * s[1] * u1 * v1 + s[2] * v1 * v1));
                    kuv[index] += (float)(w * (s[0] * u1 * u2 + s[1] * (u1 * v2 + u2 * v1) + s[2] * v1 * v2));
                    kvv[index] += (float)(w * (s[0] * u2 * u2 + 2 * s[1] * u2 * v2 + s[2] * v2 * v2));
                }
            }

            // Diagonalise the tensor of every vertex.
            foreach (Vertex vertex in Vertices)
            {
                int index = vertex.Index;
                if (!hasFrame[index])
                {
                    vertex.Traits.MaxCurvature = 0;
                    vertex.Traits.MinCurvature = 0;
                    vertex.Traits.MaxCurvatureDirection = Vector3F.Zero;
                    vertex.Traits.MinCurvatureDirection = Vector3F.Zero;
                    continue;
                }
                double angle = 0.5 * Math.Atan2(2 * kuv[index], kuu[index] - kvv[index]);
                float c = (float)Math.Cos(angle), sn = (float)Math.Sin(angle);
                float k1 = kuu[index] * c * c + 2 * kuv[index] * c * sn + kvv[index] * sn * sn;
                float k2 = kuu[index] * sn * sn - 2 * kuv[index] * c * sn + kvv[index] * c * c;
                Vector3F d1 = c * u[index] + sn * v[index];
                Vector3F d2 = c * v[index] - sn * u[index];
                if (Math.Abs(k2) > Math.Abs(k1))
                {
                    float k = k1;
                    k1 = k2;
                    k2 = k;
                    d1 = d2;
                }
                vertex.Traits.MaxCurvature = k1;
                vertex.Traits.MinCurvature = k2;
                vertex.Traits.MaxCurvatureDirection = d1;
                vertex.Traits.MinCurvatureDirection = Vector3F.CrossProduct(vertex.Traits.Normal, d1);
            }
        }

        /// <summary>
        /// Computes the unit face normals and the vertex normals as the corner-area weighted mean
        /// of the face normals around each vertex; isolated vertices and degenerate faces get
        /// zero normals.
        /// </summary>
        private void ComputeNormals()
        {
            float[][] cornerArea;
            float[] pointArea;
            ComputeCornerAreas(out cornerArea, out pointArea);

            foreach (Vertex vertex in Vertices)
                vertex.Traits.Normal = Vector3F.Zero;

            Vertex[] corner = new Vertex[3];
            foreach (Face f in Faces)
            {
                int k = 0;
                foreach (Vertex vertex in f.Vertices)
                    corner[k++] = vertex;
                Vector3F n = Vector3F.CrossProduct(corner[2].Traits.Position - corner[1].Traits.Position,
                    corner[0].Traits.Position - corner[2].Traits.Position);
                if (n.GetLengthSquared() == 0)
                {
                    f.Traits.Normal = Vector3F.Zero;
                    continue;
                }
                n.Normalize();
                f.Traits.Normal = n;
                for (int i = 0; i < 3; i++)
                    corner[i].Traits.Normal += cornerArea[f.Index][i] * n;
            }

            foreach (Vertex vertex in Vertices)
            {
                if (vertex.Traits.Normal.GetLengthSquared() > 0)
                    vertex.Traits.Normal.Normalize();
            }
        }

        /// <summary>
        /// Splits every face area among its corners by the Voronoi regions of the corners (an
        /// obtuse corner takes half the face, the other two a quarter each); the point area of a
        /// vertex is the sum of its corner areas. Corner i is the i-th vertex of Face.Vertices.
        /// </summary>
        private void ComputeCornerAreas(out float[][] cornerArea, out float[] pointArea)
        {
            cornerArea = new float[Faces.Count][];
            pointArea = new float[Vertices.Count];
            Vertex[] corner = new Vertex[3];
            foreach (Face f in Faces)
            {
                int k = 0;
                foreach (Vertex vertex in f.Vertices)
                    corner[k++] = vertex;
                float[] area = new float[3];
                cornerArea[f.Index] = area;

                Vector3F[] e = new Vector3F[3];
                float[] l2 = new float[3];
                for (int i = 0; i < 3; i++)
                {
                    e[i] = corner[(i + 2) % 3].Traits.Position - corner[(i + 1) % 3].Traits.Position;
                    l2[i] = e[i].GetLengthSquared();
                }
                float faceArea = 0.5f * Vector3F.CrossProduct(e[0], e[1]).GetLength();
                if (faceArea == 0)
                    continue;

                // Barycentric weights of the circumcentre; one is negative or zero when the corner
                // opposite its edge is obtuse or right.
                float[] w = new float[3];
                for (int i = 0; i < 3; i++)
                    w[i] = l2[i] * (l2[(i + 1) % 3] + l2[(i + 2) % 3] - l2[i]);
                int obtuse = -1;
                for (int i = 0; i < 3; i++)
                {
                    if (w[i] <= 0)
                        obtuse = i;
                }
                if (obtuse >= 0)
                {
                    for (int i = 0; i < 3; i++)
                        area[i] = i == obtuse ? 0.5f * faceArea : 0.25f * faceArea;
                }
                else
                {
                    float sum = w[0] + w[1] + w[2];
                    for (int i = 0; i < 3; i++)
                        area[i] = 0.5f * faceArea * (w[(i + 1) % 3] + w[(i + 2) % 3]) / sum;
                }
                for (int i = 0; i < 3; i++)
                    pointArea[corner[i].Index] += area[i];
            }
        }

        /// <summary>
        /// Rotates x by the smallest rotation that takes the unit vector <paramref name="from"/>
        /// to the unit vector <paramref name="to"/>.
        /// </summary>
        private static Vector3F RotateToPlane(Vector3F x, Vector3F from, Vector3F to)
        {
            float c = Vector3F.DotProduct(from, to);
            if (c <= -1 + 1e-6f)
                return -1 * x;
            Vector3F k = Vector3F.CrossProduct(from, to);
            Vector3F kx = Vector3F.CrossProduct(k, x);
            return x + kx + Vector3F.CrossProduct(k, kx) / (1 + c);
        }

        /// <summary>
        /// Solves the symmetric system [a00 a01 a02; a01 a11 a12; a02 a12 a22] x = r by Cramer's
        /// rule; returns null if it is singular.
        /// </summary>
        private static double[] SolveSymmetric3(double a00, double a01, double a02, double a11, double a12, double a22,
            double r0, double r1, double r2)
        {
            double c00 = a11 * a22 - a12 * a12, c01 = a02 * a12 - a01 * a22, c02 = a01 * a12 - a02 * a11;
            double det = a00 * c00 + a01 * c01 + a02 * c02;
            if (Math.Abs(det) < 1e-30)
                return null;
            double c11 = a00 * a22 - a02 * a02, c12 = a01 * a02 - a00 * a12, c22 = a00 * a11 - a01 * a01;
            return new double[]
            {
                (c00 * r0 + c01 * r1 + c02 * r2) / det,
                (c01 * r0 + c11 * r1 + c12 * r2) / det,
                (c02 * r0 + c12 * r1 + c22 * r2) / det
            };
        }
    }
}
