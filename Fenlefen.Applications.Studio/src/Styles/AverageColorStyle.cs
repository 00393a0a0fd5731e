/*
 * Fills every pixel with the color that ComputeAverageColors gives for that pixel's segment in the
 * reference image. The result is sent to OpenGL as one RGB byte image through glDrawPixels.
 */
using Tao.OpenGl;
using Fenlefen.Utilities.Colors;

namespace Fenlefen.Applications.Studio.Styles {
    internal class AverageColorStyle : ArtisticStyle {

        private byte[,,] color;
        
        public AverageColorStyle() {
        }

        public override bool NeedsColor {
            get {
                return true;
            }
        }

        public override bool NeedsSegmentation {
            get {
                return true;
            }
        }

        protected override void DrawStyle() {
            ColorRgb[] avgs = ComputeAverageColors();

            // The buffer is created on the first draw and reused on later draws.
            if (color == null) {
                color = new byte[height, width, 3];
            }
            for (int i = 0; i < height; i++) {
                for (int j = 0; j < width; j++) {
                    // GetSegment takes column then row. The buffer is indexed row first, so it
                    // matches the height rows of width RGB triplets that glDrawPixels reads.
                    int segment = refImg.GetSegment(j, i);
                    color[i, j, 0] = avgs[segment].RedAsByte;
                    color[i, j, 1] = avgs[segment].GreenAsByte;
                    color[i, j, 2] = avgs[segment].BlueAsByte;
                }
            }
            Gl.glDrawPixels(width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, color);
        }
    }
}
