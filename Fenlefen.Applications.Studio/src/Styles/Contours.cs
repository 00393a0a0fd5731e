/*
 * Stores a contour as a double-ended sequence of 3D points, each paired with a cusp value, plus a
 * flag for whether it is closed. Projecting it sends each position, in sequence order, through the
 * ray caster and collects the image-plane points into a polyline.
 */
using Fenlefen.Meshes.Custom.TriangleMeshes;
using Sharp3D.Math.Core;
using Sharp3D.Math;
using Tao.OpenGl;
using Fenlefen.OpenGLControls;
using Fenlefen.Utilities;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;

namespace Fenlefen.Applications.Studio.Styles
{
    struct ContourVertex
    {
        public Vector3F Position;
        public float CuspValue;
        public ContourVertex(Vector3F position, float cuspValue)
        {
            this.Position = position;
            this.CuspValue = cuspValue;
        }
    }
    class Contour: Deque<ContourVertex>
    {
        bool closed = false;
        public bool IsClosed
        {
            get { return closed; }
            set { closed = value; }
        }

        /// <summary>
        /// Only positions are projected; cusp values and the closed flag are not carried into the
        /// returned polyline.
        /// </summary>
        public PolyLine ProjectToImagePlane(RayCaster rayCaster, Matrix4F worldToCamera)
        {
            PolyLine result = new PolyLine();
            result.MinSampleDistance = 2.0f;
            foreach (ContourVertex v in this)
            {
                result.Add(rayCaster.ProjectToImagePlane(v.Position, worldToCamera));
            }
            return result;
        }
    }
}
