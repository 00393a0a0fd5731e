namespace Fenlefen.Applications.Studio
{
    using System;
    using Fenlefen.Utilities;
    using Fenlefen.Utilities.Colors;
    using Sharp3D.Math.Core;
    using Tao.OpenGl;

    /// <summary>
    /// Per-pixel buffers read back from the framebuffer, with derived boundary distance and
    /// direction fields; all are sized width by height at construction.
    /// </summary>
    class ReferenceImages
    {
        int width;
        int height;
        float near;
        float far;

        /// <summary>
        /// Byte images are packed RGB rows from bottom to top as glReadPixels returns them, with
        /// index 3 * (y * width + x).
        /// </summary>
        byte[] colors;
        byte[] elementIDs;
        byte[] normals;
        float[] pseudodepths;

        /// <summary>
        /// Arrays indexed [x, y], unlike the flat buffers indexed row by row.
        /// </summary>
        int[,] segmentation;
        int segmentCount;

        // Squared distance from pixel to nearest segment boundary
        float[,] squaredBoundaryDistance;

        // Line direction field
        Vector2F[,] direction;

        /// <summary>
        ///   Initializes new reference images.
        /// </summary>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="nearDistance">Distance to near plane.</param>
        /// <param name="farDistance">Distance to far plane.</param>
        public ReferenceImages(int width, int height, float nearDistance, float farDistance)
        {
            this.width = width;
            this.height = height;
            this.near = nearDistance;
            this.far = farDistance;
            colors = new byte[width * height * 3];
            normals = new byte[width * height * 3];
            elementIDs = new byte[width * height * 3];
            pseudodepths = new float[width * height];
            segmentation = new int[width, height];
            squaredBoundaryDistance = new float[width, height];
            direction = new Vector2F[width, height];
        }

        /// <summary>
        ///   Image height.
        /// </summary>
        public int Height
        {
            get { return height; }
        }

        /// <summary>
        ///   Number of segments.
        /// </summary>
        public int SegmentCount
        {
            get { return segmentCount; }
            set { segmentCount = value; }
        }

        /// <summary>
        ///   Image width.
        /// </summary>
        public int Width
        {
            get { return width; }
        }

        /// <summary>
        ///   Computes the squared distance transform of line work.
        /// </summary>
        public void ComputeSquaredBoundaryDistance()
        {
            // Temporary vertical distance transform values
            float[] temp = new float[height];

            // 1. Perform initial vertical distance transform into result
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // A pixel is a boundary, with distance zero, when any four-neighbour lies in a
                    // different segment; edges of the image do not count. With no boundary at all,
                    // every value stays at MaxValue.
                    if ((x < width - 1 && segmentation[x, y] != segmentation[x + 1, y]) ||
                        (x > 0 && segmentation[x, y] != segmentation[x - 1, y]) ||
                        (y < height - 1 && segmentation[x, y] != segmentation[x, y + 1]) ||
                        (y > 0 && segmentation[x, y] != segmentation[x, y - 1]))
                    {
                        squaredBoundaryDistance[x, y] = 0;
                    }
                    else
                    {
                        squaredBoundaryDistance[x, y] = float.MaxValue;
                    }
                }
            }
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    temp[y] = squaredBoundaryDistance[x, y];
                }
                // Separable exact transform: columns first, then rows over the column results,
                // gives squared Euclidean distance. A pixel two right and one up from a boundary
                // gets 4 + 1 = 5.
                float[] result = DistanceTransform(temp);
                for (int y = 0; y < height; y++)
                {
                    squaredBoundaryDistance[x, y] = result[y];
                }
            }

            // 2. Perform horizontal distance transform using updated result
            temp = new float[width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    temp[x] = squaredBoundaryDistance[x, y];
                }
                float[] result = DistanceTransform(temp);
                for (int x = 0; x < width; x++)
                {
                    squaredBoundaryDistance[x, y] = result[x];
                }
            }
        }

        /// <summary>
        ///   Computes the direction field of line work.
        /// </summary>
        public void ComputeDirectionField()
        {
            // 1. Initial line direction computations
            for (int x = 1; x < width - 1; x++)
            {
                for (int y = 1; y < height - 1; y++)
                {
                    // Central differences of the distance field; the direction is this gradient
                    // rotated by 90 degrees, so it runs along the boundaries rather than across
                    // them.
                    float dx = squaredBoundaryDistance[x + 1, y] - squaredBoundaryDistance[x - 1, y];
                    float dy = squaredBoundaryDistance[x, y + 1] - squaredBoundaryDistance[x, y - 1];
                    float norm = dx * dx + dy * dy;
                    if (MathFunctions.ApproxEquals(norm, 0f))
                    {
                        // On a flat gradient the rotation is undefined, so horizontal is used as
                        // the default.
                        this.direction[x, y] = new Vector2F(1f, 0f);
                    }
                    else
                    {
                        float invNorm = 1f / (float)Math.Sqrt(norm);
                        this.direction[x, y] = new Vector2F(-dy * invNorm, dx * invNorm);
                    }
                }
            }
            // The loop above fills only the interior; the edges copy their nearest inner
            // neighbour, so images narrower than 3 pixels are not handled.
            for (int y = 0; y < height - 1; y++)
            {
                direction[0, y] = direction[1, y];
                direction[width - 1, y] = direction[width - 2, y];
            }
            for (int x = 0; x < width; x++)
            {
                direction[x, 0] = direction[x, 1];
                direction[x, height - 1] = direction[x, height - 2];
            }

            // 2. Smoothing
            SmoothDirectionField();
        }

        /// <summary>
        ///   Returns the squared distance to a boundary.
        /// </summary>
        /// <param name="x">Horizontal index.</param>
        /// <param name="y">Vertical index.</param>
        /// <returns>Squared distance to a boundary.</returns>
        public float GetSquaredBoundaryDistance(int x, int y)
        {
            return squaredBoundaryDistance[x, y];
        }

        /// <summary>
        ///   Gets the color at the given position.
        /// </summary>
        /// <param name="x">Horizontal index.</param>
        /// <param name="y">Vertical index.</param>
        /// <returns>Color at <paramref name="x"/> and <paramref name="y"/> as a byte triple.</returns>
        public byte[] GetColor(int x, int y)
        {
            int index = 3 * (y * this.width + x);
            return new byte[] { colors[index], colors[index + 1], colors[index + 2] };
        }

        /// <summary>
        ///   Gets the blue channel of the color at the given position.
        /// </summary>
        /// <param name="x">Horizontal index.</param>
        /// <param name="y">Vertical index.</param>
        /// <returns>Blue channel of the color at <paramref name="x"/> and <paramref name="y"/>.</returns>
        public byte GetColorBlue(int x, int y)
        {
            int index = 3 * (y * this.width + x);
            return colors[index + 2];
        }

        /// <summary>
        ///   Gets the green channel of the color at the given position.
        /// </summary>
        /// <param name="x">Horizontal index.</param>
        /// <param name="y">Vertical index.</param>
        /// <returns>Green channel of the color at <paramref name="x"/> and <paramref name="y"/>.</returns>
        public byte GetColorGreen(int x, int y)
        {
            int index = 3 * (y * this.width + x);
            return colors[index + 1];
        }

        /// <summary>
        ///   Gets the red channel of the color at the given position.
        /// </summary>
        /// <param name="x">Horizontal index.</param>
        /// <param name="y">Vertical index.</param>
        /// <returns>Red channel of the color at <paramref name="x"/> and <paramref name="y"/>.</returns>
        public byte GetColorRed(int x, int y)
        {
            int index = 3 * (y * this.width + x);
            return colors[index];
        }

        /// <summary>
        ///   Gets the color at the given position.
        /// </summary>
        /// <param name="x">Horizontal index.</param>
        /// <param name="y">Vertical index.</param>
        /// <returns>Color at <paramref name="x"/> and <paramref name="y"/>.</returns>
        public ColorRgb GetColorRgb(int x, int y)
        {
            int index = 3 * (y * this.width + x);
            return new ColorRgb(colors[index] / 255f, colors[index + 1] / 255f, colors[index + 2] / 255f);
        }

        /// <summary>
        ///   Gets the depth at the given position.
        /// </summary>
        /// <param name="x">Horizontal index.</param>
        /// <param name="y">Vertical index.</param>
        /// <returns>Depth at <paramref name="x"/> and <paramref name="y"/>.</returns>
        public float GetDepth(int x, int y)
        {
            // Turns a [0,1] depth-buffer value back into eye distance: 0 gives near and 1 gives
            // far.
            return -far * near / (GetPseudodepth(x, y) * (far - near) - far);
        }

        /// <summary>
        ///   Gets the line direction at the given position.
        /// </summary>
        /// <param name="x">Horizontal index.</param>
        /// <param name="y">Vertical index.</param>
        /// <returns>Line direction at the given position.</returns>
        public Vector2F GetDirection(int x, int y)
        {
            return direction[x, y];
        }

        /// <summary>
        ///   Gets the line direction at the given position.
        /// </summary>
        /// <param name="x">Horizontal index.</param>
        /// <param name="y">Vertical index.</param>
        /// <returns>Line direction at the given position.</returns>
        public Vector2F GetDirection(float x, float y)
        {
            // Bilinear lookup with clamped corners; whole-number coordinates give x0 == x1 and
            // return the stored sample.
            int x0 = Functions.ClampRange((int)x, 0, width - 1);
            int x1 = Functions.ClampRange((int)Math.Ceiling(x), 0, width - 1);
            int y0 = Functions.ClampRange((int)y, 0, height - 1);
            int y1 = Functions.ClampRange((int)Math.Ceiling(y), 0, height - 1);
            Vector2F t = InterpolationFunctions.Linear(direction[x0, y0], direction[x1, y0], x - x0);
            Vector2F b = InterpolationFunctions.Linear(direction[x0, y1], direction[x1, y1], x - x0);
            Vector2F result = InterpolationFunctions.Linear(t, b, y - y0);
            try
            {
                result.Normalize();
            }
            catch (DivideByZeroException)
            {
                // Opposite directions can cancel to zero; the nearest stored sample is used
                // instead, and the rounding is not clamped to the image bounds.
                result = direction[(int)(x + .5), (int)(y + .5f)];
            }
            return result;
        }

        /// <summary>
        ///   Gets the element ID at the given position.
        /// </summary>
        /// <param name="x">Horizontal index.</param>
        /// <param name="y">Vertical index.</param>
        /// <returns>Element ID at <paramref name="x"/> and <paramref name="y"/>.</returns>
        public int GetElementID(int x, int y)
        {
            int index = 3 * (y * this.width + x);
            // Three RGB bytes make a 24-bit ID; pure white, 0xFFFFFF, is read as no element and
            // returned as -1.
            int elementID = (elementIDs[index] << 16) | (elementIDs[index + 1] << 8) | elementIDs[index + 2];
            if (elementID == 0x00FFFFFF)
            {
                return -1;
            }
            else
            {
                return elementID;
            }
        }

        /// <summary>
        ///   Gets the normal at the given position.
        /// </summary>
        /// <param name="x">Horizontal index.</param>
        /// <param name="y">Vertical index.</param>
        /// <returns>Normal at <paramref name="x"/> and <paramref name="y"/>.</returns>
        public Vector3F GetNormal(int x, int y)
        {
            int index = 3 * (y * this.width + x); 
            // Maps each byte from 0..255 back to -1..1: 0 gives -1 and 255 gives 1. The result is
            // not renormalized.
            return new Vector3F(normals[index] / 127.5f - 1, normals[index + 1] / 127.5f - 1,
                normals[index + 2] / 127.5f - 1);
        }

        /// <summary>
        ///   Gets the pseudodepth at the given position.
        /// </summary>
        /// <param name="x">Horizontal index.</param>
        /// <param name="y">Vertical index.</param>
        /// <returns>Pseudodepth at <paramref name="x"/> and <paramref name="y"/>.</returns>
        public float GetPseudodepth(int x, int y)
        {
            return pseudodepths[y * this.width + x];
        }

        /// <summary>
        ///   Gets the raw colors manipulated by the reference image.
        /// </summary>
        public byte[] GetRawColors()
        {
            // Returns the live buffer with no copy, so changes by the caller alter this image.
            return colors;
        }

        /// <summary>
        ///   Gets the raw element IDs manipulated by the reference images.
        /// </summary>
        public byte[] GetRawElementIDs()
        {
            return elementIDs;
        }

        /// <summary>
        ///   Gets the raw normals manipulated by the reference images.
        /// </summary>
        public byte[] GetRawNormals()
        {
            return normals;
        }

        /// <summary>
        ///   Gets the raw pseudodepths manipulated by the reference images.
        /// </summary>
        public float[] GetRawPseudodepths()
        {
            return pseudodepths;
        }

        /// <summary>
        ///   Gets the segment for the given position.
        /// </summary>
        /// <param name="x">Horizontal index.</param>
        /// <param name="y">Vertical index.</param>
        /// <returns>Segment at <paramref name="x"/> and <paramref name="y"/>.</returns>
        public int GetSegment(int x, int y)
        {
            return segmentation[x, y];
        }

        /// <summary>
        ///   Reads the framebuffer as the <c>colors</c> image.
        /// </summary>
        public void ReadColors()
        {
            // Reads from the lower-left corner; the framebuffer must be at least width by height
            // and the pack alignment must allow 3-byte rows.
            Gl.glReadPixels(0, 0, width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, colors);
        }

        /// <summary>
        ///   Reads the framebuffer as the <c>elementIDs</c> image.
        /// </summary>
        public void ReadElementIDs()
        {
            Gl.glReadPixels(0, 0, width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, elementIDs);
        }

        /// <summary>
        ///   Reads the framebuffer as the <c>normals</c> image.
        /// </summary>
        public void ReadNormals()
        {
            Gl.glReadPixels(0, 0, width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, normals);
        }

        /// <summary>
        ///   Reads the framebuffer as the <c>pseudodepths</c> image.
        /// </summary>
        public void ReadPseudodepths()
        {
            // Depth values in [0,1] to feed GetDepth.
            Gl.glReadPixels(0, 0, width, height, Gl.GL_DEPTH_COMPONENT,
                Gl.GL_FLOAT, pseudodepths);
        }

        /// <summary>
        ///   Sets the line direction at the given position.
        /// </summary>
        /// <param name="x">Horizontal index.</param>
        /// <param name="y">Vertical index.</param>
        /// <param name="direction">Direction.</param>
        public void SetDirection(int x, int y, Vector2F direction)
        {
            this.direction[x, y] = direction;
        }

        /// <summary>
        ///   Sets the segment for the given position.
        /// </summary>
        /// <param name="x">Horizontal index.</param>
        /// <param name="y">Vertical index.</param>
        /// <param name="segmentID">Segment.</param>
        public void SetSegment(int x, int y, int segmentID)
        {
            segmentation[x, y] = segmentID;
        }

        /// <summary>
        ///   Smooths the direction field.
        /// </summary>
        void SmoothDirectionField()
        {
            Vector2F[,] smoothDirection = new Vector2F[width, height];
            // 5 by 5 Gaussian samples with the centre at 1/(2π), about 0.159, so sigma is 1; they
            // add up to about 0.98, which the later normalization makes irrelevant.
            float[,] gaussianWeights = new float[,]
            {
               { .0029150245f,  .013064234f,  .02153928f,  .013064234f,  .0029150245f },
               {  .013064234f, .058549833f,   .09653235f, .058549833f,   .013064234f },
               {   .02153928f,  .09653235f,  .15915494f,   .09653235f,   .02153928f },
               {  .013064234f, .058549833f,   .09653235f, .058549833f,   .013064234f },
               { .0029150245f,  .013064234f,  .02153928f,  .013064234f,  .0029150245f }
            };
            int radius = 2;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    for (int ii = -radius; ii <= radius; ii++)
                    {
                        for (int jj = -radius; jj <= radius; jj++)
                        {
                            int k = Functions.ClampRange(i + ii, 0, width - 1);
                            int m = Functions.ClampRange(j + jj, 0, height - 1);
                            // Samples across a segment boundary are replaced by the centre pixel,
                            // so directions do not blur between segments.
                            if (segmentation[k, m] != segmentation[i, j])
                            {
                                k = i;
                                m = j;
                            }
                            smoothDirection[i, j] += gaussianWeights[radius + ii, radius + jj] * direction[k, m];
                        }
                    }
                    try
                    {
                        smoothDirection[i, j].Normalize();
                    }
                    catch (DivideByZeroException)
                    {
                        smoothDirection[i, j] = direction[i, j];
                    }
                }
            }
            // Written into a new array so every pixel is smoothed from the unsmoothed field and
            // the result does not depend on scan order.
            direction = smoothDirection;
        }

        /// <summary>
        ///   Performs a one-dimensional distance transform.
        /// </summary>
        /// <param name="f">Input array.</param>
        static float[] DistanceTransform(float[] f)
        {
            // Lower envelope of parabolas (q - v)^2 + f(v): v lists the parabola vertices and z
            // the boundaries where one takes over from the next.
            float[] d = new float[f.Length];
            int[] v = new int[f.Length];
            float[] z = new float[f.Length + 1];
            int k = 0;
            z[0] = float.MinValue;
            z[1] = float.MaxValue;
            for (int q = 1; q < f.Length; q++)
            {
                // Intersection of the parabola at q with the one at v[k]; a MaxValue input makes s
                // huge or infinite, so it never drops earlier parabolas.
                float s = (f[q] + q * q - (f[v[k]] + v[k] * v[k])) / (2 * q - 2 * v[k]);
                // The new parabola hides earlier ones whose range it fully covers, so those are
                // removed; z[0] = MinValue ends the loop at k = 0.
                while (s <= z[k])
                {
                    k--;
                    s = (f[q] + q * q - (f[v[k]] + v[k] * v[k])) / (2 * q - 2 * v[k]);
                }
                k++;
                v[k] = q;
                z[k] = s;
                z[k + 1] = float.MaxValue;
            }
            k = 0;
            for (int q = 0; q < f.Length; q++)
            {
                while (z[k + 1] < q)
                {
                    k++;
                }
                // If every input is MaxValue the result stays at or above MaxValue or overflows to
                // infinity, meaning no boundary was found.
                d[q] = (q - v[k]) * (q - v[k]) + f[v[k]];
            }
            return d;
        }
    }
}
