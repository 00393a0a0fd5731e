/*
 * Paints each segment with its average color tinted by the pixel's own color, textured with noise
 * and darkened near segment boundaries. Results go into a byte buffer that is allocated on the
 * first draw and reused, which glDrawPixels then draws.
 */
using System;

using Tao.OpenGl;

using Fenlefen.Utilities;
using Fenlefen.Utilities.Colors;
using Fenlefen.OpenGLControls;

namespace Fenlefen.Applications.Studio.Styles
{
    class SoftStyle : ArtisticStyle
    {
        private byte[,,] color;

        public SoftStyle()
        {
        }

        public override bool NeedsColor { get { return true; } }

        public override bool NeedsSegmentation { get { return true; } }

        protected override void DrawStyle()
        {
            // Scaling noise coordinates by 1/width ties the pattern to the image width: at
            // frequency 64, x spans 0 to 64 noise units across the image whatever its width.
            float epsilon = 1 / (float)width;

            float[] maxFreq = { 64, 128 };

            refImg.ComputeSquaredBoundaryDistance();

            ColorRgb[] colors = ComputeAverageColors();

            if (color == null)
            {
                color = new byte[height, width, 3];
            }

            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    int s = refImg.GetSegment(x, y);

                    float f = 0;
                    foreach (float k in maxFreq)
                    {
                        float s2 = k * epsilon;
                        // Using the segment ID in the third noise coordinate gives each segment
                        // its own pattern; the two terms are averaged below.
                        f += Noise.At(x * s2, y * s2, s * 0.5f) * 0.5f + 0.5f;
                    }

                    float bd2 = refImg.GetSquaredBoundaryDistance(x, y);
                    float m = Functions.ClampRange(
                        (float)Math.Sqrt(bd2) * 0.5f,
                        3, 7);
                    f /= maxFreq.Length;
                    // m is half the boundary distance clamped to 3..7, and (f + m - 1) / m pulls f
                    // toward 1, more strongly far from boundaries. For example, f = 0.2 at
                    // distance 10 gives m = 5 and (0.2 + 4) / 5 = 0.84.
                    f = (f + m - 1) / m;
                    float f3;
                    // Within distance 5 of a boundary (squared 25) brightness falls off: the power
                    // term is about 0.33 at the boundary and reaches 1 at distance 5, and the
                    // noise f4 lifts the result back toward f.
                    if (bd2 > 25)
                    {
                        f3 = f;
                    }
                    else
                    {
                        f3
                            = (float)Math.Pow((bd2 + 0.1f) / (25 + 0.1f), 0.2);
                        float f4
                            = Noise.At(x * 32 * epsilon, y * 32 * epsilon,
                            1981 + s) * 0.5f + 0.5f;
                        f3 = f * (f3 + f4) / (1 + f4);
                    }

                    ColorRgb c
                        = new ColorRgb(
                        colors[s].Red + refImg.GetColorRed(x, y) / 255f * 0.3f,
                        colors[s].Green
                        + refImg.GetColorGreen(x, y) / 255f * 0.3f,
                        colors[s].Blue
                        + refImg.GetColorBlue(x, y) / 255f * 0.3f);
                    ColorHsb hsb = c.ToColorHsb();
                    hsb.Saturation -= 0.1f;
                    hsb.Brightness *= f3 + 0.05f;
                    c = hsb.ToColorRgb();
                    this.color[y, x, 0] = c.RedAsByte;
                    this.color[y, x, 1] = c.GreenAsByte;
                    this.color[y, x, 2] = c.BlueAsByte;
                }
            }
            Gl.glDrawPixels(width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE,
                color);
        }
    }
}
