/*
 * Draws the reference image's depth as a grayscale image, with the mode chosen by ShowDepth on its
 * config control. One mode scales per-pixel depth to bytes. The other passes the raw pseudodepth
 * floats straight to glDrawPixels.
 */
using Tao.OpenGl;
using System.Windows.Forms;

namespace Fenlefen.Applications.Studio.Styles {
    internal class DepthStyle : ArtisticStyle {

        private byte[,] depth;
        private float scale;
        private DepthConfigControl configControl;

        public DepthStyle(float farDistance) {
            // Maps depths from 0 to farDistance onto 0 to 255. For example, farDistance 100 gives
            // scale 2.55, so a depth of 40 becomes 102.
            this.scale = 255f / farDistance;
            this.configControl = new DepthConfigControl();
        }

        public override Control ConfigControl {
            get {
                return configControl;
            }
        }

        public override bool NeedsDepth {
            get {
                return true;
            }
        }

        protected override void DrawStyle() {
            if (configControl.ShowDepth) {
                if (depth == null) {
                    depth = new byte[height, width];
                }
                for (int i = 0; i < height; i++) {
                    for (int j = 0; j < width; j++) {
                        // The cast to byte drops the fraction, so 40.9 * 2.55 = 104.3 becomes 104.
                        depth[i, j] = (byte)(refImg.GetDepth(j, i) * scale);
                    }
                }
                Gl.glDrawPixels(width, height, Gl.GL_LUMINANCE, Gl.GL_UNSIGNED_BYTE, depth);
            }
            else {
                // This path uses the reference image's own size. OpenGL clamps float luminance to
                // the 0 to 1 range, so larger pseudodepths show as white.
                Gl.glDrawPixels(refImg.Width, refImg.Height, Gl.GL_LUMINANCE, Gl.GL_FLOAT, refImg.GetRawPseudodepths());
            }
        }
    };
}
