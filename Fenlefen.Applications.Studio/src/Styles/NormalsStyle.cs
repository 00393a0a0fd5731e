/*
 * Renders the normal data as an RGB picture and declares through NeedsNormals that normals must be
 * supplied.
 */
using Fenlefen.Meshes.Generic;
using Fenlefen.Utilities.Colors;

using Tao.OpenGl;

namespace Fenlefen.Applications.Studio.Styles
{
    class NormalsStyle : ArtisticStyle
    {
        public NormalsStyle()
        {
        }

        public override bool NeedsNormals
        {
            get
            {
                return true;
            }
        }

        protected override void DrawStyle()
        {
            // Copies width × height RGB bytes at the current raster position.
            Gl.glDrawPixels(width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, refImg.GetRawNormals());
        }
    }
}
