/*
 * Base for rendering styles. A caller passes reference images to Draw, which stores them and their
 * size, then runs the subclass's DrawStyle. Subclasses use the Needs* properties to declare which
 * image data they read, and may supply a settings control. They draw with the OpenGL helpers here,
 * pairing EnableOrthographicProjection with DisableOrthographicProjection, and can average colors
 * per segment or take a fixed palette. Instances must be disposed explicitly, or the finalizer
 * throws.
 */
using System;
using System.Windows.Forms;

using Fenlefen.Meshes.Generic;
using Fenlefen.Utilities;
using Fenlefen.Utilities.Colors;
using Tao.OpenGl;

namespace Fenlefen.Applications.Studio.Styles
{
    abstract class ArtisticStyle : IDisposable
    {
        /// <summary>
        /// Set by Draw or StoreReferenceImages, with width and height copying its size; the helpers
        /// that read these fields need one of those calls first.
        /// </summary>
        protected ReferenceImages refImg;
        protected int width, height;

        protected abstract void DrawStyle();

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization is what keeps the throwing finalizer from running on a
            // disposed instance.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Subclasses override this to release their own resources; the base holds none.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        ~ArtisticStyle()
        {
            // The check is skipped once the process is shutting down, so undisposed styles don't
            // throw then.
            if (!Environment.HasShutdownStarted)
            {
                throw new Exception("Artistic style must be explicitly disposed to clean up unmanaged resources.");
            }
        }

        public void Draw(ReferenceImages referenceImages)
        {
            refImg = referenceImages;
            width = refImg.Width;
            height = refImg.Height;

            // DrawStyle runs only after the fields are set, so overrides can read refImg, width
            // and height.
            DrawStyle();
        }

        public virtual Control ConfigControl
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// All these flags default to false; a subclass overrides one to return true when it needs
        /// that data, as NormalsStyle does for normals.
        /// </summary>
        public virtual bool NeedsColor
        {
            get
            {
                return false;
            }
        }
        public virtual bool NeedsDepth
        {
            get
            {
                return false;
            }
        }
        public virtual bool NeedsElementIDs
        {
            get
            {
                return false;
            }
        }
        public virtual bool NeedsNormals
        {
            get
            {
                return false;
            }
        }
        public virtual bool NeedsSegmentation
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Sums each channel over every pixel of each segment, then divides by pixel count times
        /// 255; e.g. a segment with two pixels of red 255 and 0 gets Red = 255 / (2 × 255) = 0.5.
        /// Every value GetSegment returns must lie in 0..SegmentCount-1, since it indexes the
        /// arrays.
        /// </summary>
        protected ColorRgb[] ComputeAverageColors()
        {
            int[] total = new int[refImg.SegmentCount];
            int[] red = new int[refImg.SegmentCount];
            int[] green = new int[refImg.SegmentCount];
            int[] blue = new int[refImg.SegmentCount];
            ColorRgb[] colors = new ColorRgb[refImg.SegmentCount];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int seg = refImg.GetSegment(x, y);

                    total[seg]++;
                    red[seg] += refImg.GetColorRed(x, y);
                    green[seg] += refImg.GetColorGreen(x, y);
                    blue[seg] += refImg.GetColorBlue(x, y);
                }
            }

            for (int i = 0; i < refImg.SegmentCount; i++)
            {
                colors[i].Red = red[i] / (total[i] * 255.0f);
                colors[i].Green = green[i] / (total[i] * 255.0f);
                colors[i].Blue = blue[i] / (total[i] * 255.0f);
            }

            return colors;
        }

        /// <summary>
        /// Must pair with EnableOrthographicProjection and run after it: pops modelview, then
        /// projection, then returns to the modelview matrix mode.
        /// </summary>
        protected void DisableOrthographicProjection()
        {
            Gl.glPopMatrix();

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
        }

        /// <summary>
        /// Maps one unit to one pixel with the origin at bottom-left; pushes matrices that
        /// DisableOrthographicProjection pops in reverse order. The matrix mode is not saved with
        /// GL_TRANSFORM_BIT: callers push attributes around this, and with that push nested inside
        /// theirs, Mesa 22 left depth test, depth writes and culling off after the callers' pops.
        /// </summary>
        protected void EnableOrthographicProjection()
        {
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Gl.glOrtho(0, width, 0, height, 0, 1);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
        }

        /// <summary>
        /// Returns 128 colors: pure red, green and blue, then all 5 × 5 × 5 = 125 combinations of
        /// the level arrays, red varying slowest and blue fastest, which fills the array exactly;
        /// e.g. entry 3 is {120, 0, 240}.
        /// </summary>
        protected byte[][] GetHighlightColors()
        {
            byte[] rgReds = new byte[] { 120, 240, 0, 180, 60 };
            byte[] rgBlues = new byte[] { 240, 0, 120, 180, 60 };
            byte[] rgGreens = new byte[] { 0, 240, 120, 60, 180 };

            byte[][] temp = new byte[128][];
            temp[0] = new byte[] { 255, 0, 0 };
            temp[1] = new byte[] { 0, 255, 0 };
            temp[2] = new byte[] { 0, 0, 255 };
            int i = 3;
            foreach (byte r in rgReds)
                foreach (byte g in rgGreens)
                    foreach (byte b in rgBlues)
                        temp[i++] = new byte[] { r, g, b };
            return temp;
        }
        
        /// <summary>
        /// Sets the same fields as Draw without calling DrawStyle.
        /// </summary>
        protected void StoreReferenceImages(ReferenceImages referenceImages)
        {
            refImg = referenceImages;
            width = refImg.Width;
            height = refImg.Height;
        }

        protected static void DrawStrip(TextureStrip strip)
        {
            DrawStrip(strip, false, false);
        }

        /// <summary>
        /// Each StripPoint adds a bottom and a top vertex, so n points form n - 1 quads; s follows
        /// TextureCoordinate and t runs from 0 on the bottom edge to 1 on the top. No texture is
        /// bound here, so texturing uses whatever texture is current.
        /// </summary>
        protected static void DrawStrip(TextureStrip strip, bool texture, bool trace)
        {
            if (texture)
            {
                Gl.glPushAttrib(Gl.GL_TEXTURE_BIT);
                Gl.glEnable(Gl.GL_TEXTURE_2D);
            }

            Gl.glBegin(Gl.GL_QUAD_STRIP);
            foreach (StripPoint sp in strip)
            {
                Gl.glTexCoord2f(sp.TextureCoordinate, 0);
                Gl.glVertex2f(sp.BottomPoint.X, sp.BottomPoint.Y);

                Gl.glTexCoord2f(sp.TextureCoordinate, 1);
                Gl.glVertex2f(sp.TopPoint.X, sp.TopPoint.Y);
            }
            Gl.glEnd();

            if (texture)
            {
                Gl.glPopAttrib();
            }

            // The overlay reads strip[0], so it needs a nonempty strip; pushing the current and
            // line attributes restores color and line width afterwards.
            if (trace)
            {
                Gl.glPushAttrib(Gl.GL_CURRENT_BIT | Gl.GL_LINE_BIT);
                Gl.glLineWidth(1);
                Gl.glBegin(Gl.GL_LINES);
                {
                    // The first cross line is green; later lines shade from green at coordinate 0
                    // to red at coordinate 1.
                    Gl.glColor3f(0, 1, 0);
                    Gl.glVertex2f(strip[0].BottomPoint.X, strip[0].BottomPoint.Y);
                    Gl.glVertex2f(strip[0].TopPoint.X, strip[0].TopPoint.Y);

                    for (int i = 1; i < strip.Count; i++)
                    {
                        Gl.glColor3f(strip[i - 1].TextureCoordinate, 1 - (strip[i - 1].TextureCoordinate), 0);
                        Gl.glVertex2f(strip[i - 1].BottomPoint.X, strip[i - 1].BottomPoint.Y);
                        Gl.glColor3f(strip[i].TextureCoordinate, 1 - (strip[i].TextureCoordinate), 0);
                        Gl.glVertex2f(strip[i].BottomPoint.X, strip[i].BottomPoint.Y);

                        Gl.glColor3f(strip[i - 1].TextureCoordinate, 1 - (strip[i - 1].TextureCoordinate), 0);
                        Gl.glVertex2f(strip[i - 1].TopPoint.X, strip[i - 1].TopPoint.Y);
                        Gl.glColor3f(strip[i].TextureCoordinate, 1 - (strip[i].TextureCoordinate), 0);
                        Gl.glVertex2f(strip[i].TopPoint.X, strip[i].TopPoint.Y);

                        // This rung takes the color last set, that of point i.
                        Gl.glVertex2f(strip[i].BottomPoint.X, strip[i].BottomPoint.Y);
                        Gl.glVertex2f(strip[i].TopPoint.X, strip[i].TopPoint.Y);
                    }
                }
                Gl.glEnd();
                Gl.glPopAttrib();
            }
        }
    }
}
