/*
 * Renders the segmented reference image's squared boundary distance as a grayscale pixel image,
 * scaling each distance down to a byte.
 */
using Fenlefen.Utilities;
using Sharp3D.Math.Core;

using Fenlefen.Meshes.Custom.TriangleMeshes;
using Fenlefen.OpenGLControls;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using Tao.OpenGl;

namespace Fenlefen.Applications.Studio.Styles
{
    class DistanceTransformStyle : ArtisticStyle
    {
        public DistanceTransformStyle()
            : base()
        {
        }

        public override bool NeedsSegmentation
        {
            get { return true; }
        }

        protected override void DrawStyle()
        {
            // Must run before the loop below reads distances through GetSquaredBoundaryDistance.
            refImg.ComputeSquaredBoundaryDistance();

            // Row-major, so i is the y row and j the x column, matching the (j, i) call below.
            byte[,] imgarr = new byte[height, width];

            float scale = 1.0f / 255.0f;

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    // Scaled by 1/255, so a squared distance of 51000 becomes 200; ClampRange
                    // bounds the result to 0–255 before the byte cast.
                    imgarr[i, j] = (byte)Functions.ClampRange(refImg.GetSquaredBoundaryDistance(j, i) * scale, 0, 255);
                }
            }

            Gl.glDrawPixels(width, height, Gl.GL_LUMINANCE, Gl.GL_UNSIGNED_BYTE, imgarr);
        }
    }
}
