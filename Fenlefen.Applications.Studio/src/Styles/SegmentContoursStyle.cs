/*
 * Draws a scene's contours as 2D strips, styled by whether each piece runs along a boundary
 * between segments of the reference image. DrawStyle gets distance-tagged contours from the
 * ContourFinder and projects each onto the image plane. BreakAtSegmentBoundaryTransitions then
 * cuts each projection into pieces that are near, or away from, a segment boundary. Boundary
 * pieces use the exterior settings and the rest use the interior settings. Textures are created
 * lazily in DrawStyle, with -1 meaning none, and are released in Dispose.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Fenlefen.Utilities;
using Fenlefen.Utilities.Colors;
using Tao.OpenGl;
using Fenlefen.OpenGL;
using Fenlefen.Meshes.Generic;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using Fenlefen.Matlab;
using Sharp3D.Math.Core;

#endregion

namespace Fenlefen.Applications.Studio.Styles
{
    #region DistanceContour structure

    /// <summary>
    /// Pairs a 3D contour with a distance value. DrawStyle takes the square root of Distance before
    /// comparing it with the ray caster's far distance.
    /// </summary>
    struct DistanceContour
    {
        public DistanceContour(float distance, Contour contour)
        {
            Distance = distance;
            Contour = contour;
        }

        public float Distance;
        public Contour Contour;
    }

    #endregion

    #region SegmentContoursStyle class

    class SegmentContoursStyle : ArtisticStyle
	{
        #region Contour2D class

        /// <summary>
        /// A projected 2D contour piece. IsOnBoundary is set when the piece lies near a segment
        /// boundary in the reference image.
        /// </summary>
        private class Contour2D
        {
            #region Public constructors

            public Contour2D(PolyLine polyLine, bool isClosed, bool isOnBoundary)
            {
                PolyLine = polyLine;
                IsClosed = isClosed;
                IsOnBoundary = isOnBoundary;
            }

            #endregion
            
            #region Public data members
            
            public PolyLine PolyLine;
            public bool IsClosed;
            public bool IsOnBoundary;
            
            #endregion
        }

        #endregion

        #region Public constructors

        public SegmentContoursStyle( Scene scene, SceneTraits sceneTraits, RayCaster rayCaster )
		{
            this.scene = scene;
            this.sceneTraits = sceneTraits;
            this.rayCaster = rayCaster;
            // The finder shares the scene and ray caster that DrawStyle later uses to project the
            // contours it returns.
            contourFinder = new ContourFinder(scene, sceneTraits, rayCaster);

            // -1 means no texture has been created yet. Dispose and DrawStyle only delete a
            // texture name other than -1.
            exteriorTextureName = -1;
            interiorTextureName = -1;

            configControl = new SegmentContoursConfigControl();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Splits a projected contour wherever its nearness to a segment boundary changes, sampling
        /// it every B units of arclength. Pieces come out in order along the contour. Each new
        /// piece starts at the fork point that ended the previous one, so the pieces join without
        /// gaps. A contour shorter than 8 units is not split: it is classified once by its middle
        /// vertex and returned as the same object.
        /// </summary>
        List<Contour2D> BreakAtSegmentBoundaryTransitions( Contour2D contour )
        {
            List<Contour2D> contours = new List<Contour2D>();

            // Compute arclength of the contour.
            float arclength = contour.PolyLine.ComputeArclength();

            if (arclength >= 8.0f)
            {
                // Sampling step. For arclength 20, the start state is sampled at 4 and tests run
                // at 8, 12 and 16. A change found at 12 puts the fork at 10, halfway back to the
                // previous sample.
                const float B = 4.0f;

                int firstInclusiveIndex = -1;
                int lastInclusiveIndex = -1;
                Vector2F firstPoint = new Vector2F(Single.NaN, Single.NaN);

                int currIndex = 0;

                // Find out whether the start of the contour is on a boundary.
                bool currIsOnBoundary = IsNearSegmentBoundary(contour.PolyLine.GetPointAtArclength(0 + B));

                // Break the contour up into multiple contours at the transitions between boundary and non-boundary.
                Contour2D newContour = new Contour2D(new PolyLine(), false, currIsOnBoundary);

                for (float arclengthTest = 0 + 2*B; arclengthTest <= arclength - B; arclengthTest += B)
                {
                    Vector2F testPoint = contour.PolyLine.GetPointAtArclength(arclengthTest, out currIndex);
                    bool testIsOnBoundary = IsNearSegmentBoundary(testPoint);
                    
                    if (testIsOnBoundary != currIsOnBoundary)
                    {
                        currIsOnBoundary = testIsOnBoundary;

                        Vector2F forkPoint = contour.PolyLine.GetPointAtArclength(arclengthTest - B/2, out currIndex);

                        // Vertices up to the fork's index count as already copied, so the new
                        // piece continues from the fork point without repeating them.
                        lastInclusiveIndex = currIndex;
                        if (firstInclusiveIndex == -1)
                        {
                            firstInclusiveIndex = currIndex;
                            firstPoint = forkPoint;
                        }

                        newContour.PolyLine.Add(forkPoint);
                        contours.Add(newContour);

                        newContour = new Contour2D(new PolyLine(), false, currIsOnBoundary);
                        newContour.PolyLine.Add(forkPoint);
                    }

                    // Copies original vertices up to the index reported for the current sample, so
                    // the piece follows the contour's own shape between samples.
                    // lastInclusiveIndex records the last vertex already copied.
                    while (currIndex > lastInclusiveIndex)
                    {
                        lastInclusiveIndex++;
                        newContour.PolyLine.Add(contour.PolyLine[lastInclusiveIndex]);
                    }
                }

                // Sampling stops B short of the end, so the remaining original vertices are
                // appended to the last piece.
                while (contour.PolyLine.Count - 1 > lastInclusiveIndex)
                {
                    lastInclusiveIndex++;
                    newContour.PolyLine.Add(contour.PolyLine[lastInclusiveIndex]);
                }

                // A closed contour's last piece runs back to the start. With no transition, the
                // whole contour stays one closed piece. If the last piece matches the first one's
                // state, it is prepended to the first so the wrap-around forms one piece.
                // Otherwise it is ended with the contour's first vertex.
                if (contour.IsClosed)
                {
                    if (contours.Count == 0)
                    {
                        newContour.IsClosed = true;
                        contours.Add(newContour);
                    }
                    else if (currIsOnBoundary == contours[0].IsOnBoundary)
                        // If this is true, then don't need the last poly line.
                    {
                        newContour.PolyLine.AddRange(contours[0].PolyLine);
                        contours[0] = newContour;
                    }
                    else
                    {
                        newContour.PolyLine.Add(contour.PolyLine[0]);
                        contours.Add(newContour);
                    }
                }
                else
                {
                    contours.Add(newContour);
                }
            }
            else
            {
                // This sets the flag on the caller's own contour object, which is then returned in
                // the list.
                contour.IsOnBoundary = IsNearSegmentBoundary(contour.PolyLine);
                contours.Add(contour);
            }
			
			return contours;
        }

        /// <summary>
        /// Deletes whichever of the two textures exist before the base class is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (exteriorTextureName != -1)
            {
                Gl.glDeleteTextures(1, ref exteriorTextureName);
            }

            if (interiorTextureName != -1)
            {
                Gl.glDeleteTextures(1, ref interiorTextureName);
            }

            base.Dispose (disposing);
        }

        protected override void DrawStyle()
        {
            // Compute the contours.
            List<DistanceContour> contours = contourFinder.FindSortedByDistance();

            // glPopAttrib at the end restores the enable flags, depth mask and current colour that
            // are changed below.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_CURRENT_BIT);
            EnableOrthographicProjection();
            
            // With depth writes and depth testing off, strips are drawn over the image regardless
            // of scene depth and leave the depth buffer unchanged.
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            // Enable alpha blending.
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            // The texture is rebuilt only when the chosen file name differs from the one last
            // loaded, and the old texture is deleted first so its name is released.
            if (configControl.ExteriorUseTexture)
            {
                if (exteriorTextureFileName != configControl.ExteriorTextureFileName)
                {
                    exteriorTextureFileName = configControl.ExteriorTextureFileName;

                    if (exteriorTextureName != -1)
                    {
                        Gl.glDeleteTextures(1, ref exteriorTextureName);
                    }

                    exteriorTextureName = OpenGLFunctions.CreateTexture(exteriorTextureFileName, true, false, false);
                }
            }
            else
            {
                if (exteriorTextureName != -1)
                {
                    // Resetting to -1 keeps Dispose from deleting the texture again; clearing the
                    // file name makes turning the texture on again reload the file.
                    Gl.glDeleteTextures(1, ref exteriorTextureName);
                    exteriorTextureName = -1;
                    exteriorTextureFileName = null;
                }
            }

            if (configControl.InteriorUseTexture)
            {
                if (interiorTextureFileName != configControl.InteriorTextureFileName)
                {
                    interiorTextureFileName = configControl.InteriorTextureFileName;

                    if (interiorTextureName != -1)
                    {
                        Gl.glDeleteTextures(1, ref interiorTextureName);
                    }

                    interiorTextureName = OpenGLFunctions.CreateTexture(interiorTextureFileName, true, false, false);
                }
            }
            else
            {
                if (interiorTextureName != -1)
                {
                    Gl.glDeleteTextures(1, ref interiorTextureName);
                    interiorTextureName = -1;
                    interiorTextureFileName = null;
                }
            }

            // Computed once per frame and shared by every contour's projection.
            Matrix4F worldToCamera = scene.Camera.WorldToCameraMatrix();

            // Draw all contours.
            foreach (DistanceContour distanceContour in contours)
            {
                PolyLine projectedContour = distanceContour.Contour.ProjectToImagePlane(rayCaster, worldToCamera);
                // The 3D contour's closedness is passed through. The boundary flag starts false
                // and is set per piece by the split.
                List<Contour2D> splitContours = BreakAtSegmentBoundaryTransitions(new Contour2D(projectedContour,distanceContour.Contour.IsClosed,false));

                foreach (Contour2D splitContour in splitContours)
                {
                    // Boundary pieces use the exterior settings: the exterior texture on opaque
                    // white, or plain black. Interior pieces are skipped entirely when
                    // HideInteriorContours is set.
                    if (splitContour.IsOnBoundary)
                    {
                        if (configControl.ExteriorUseTexture)
                        {
                            Gl.glBindTexture(Gl.GL_TEXTURE_2D, exteriorTextureName);
                            Gl.glColor4f(1, 1, 1, 1);
                        }
                        else
                        {
                            Gl.glColor3f(0, 0, 0);
                        }

                        float width = configControl.ExteriorContourWidth;

                        // Width shrinks linearly with distance. With width 6, Far 100 and Distance
                        // 2500, d = 50 and 6 * 50 / 100 = 3. At or beyond Far the result is
                        // clamped up to 1, and it never exceeds the configured width.
                        if (configControl.ExteriorReduceWidth)
                        {
                            float distance = MathFunctions.Sqrt(distanceContour.Distance);
                            width = Functions.ClampRange(width * (rayCaster.Far - distance) / rayCaster.Far, 1, width);
                        }

                        TextureStrip strip = new TextureStrip(splitContour.PolyLine, width, splitContour.IsClosed);
                        DrawStrip(strip, configControl.ExteriorUseTexture, false);
                    }
                    else if ( ! configControl.HideInteriorContours)
                    {
                        // Texture the interior differently.
                        if (configControl.InteriorUseTexture)
                        {
                            Gl.glBindTexture(Gl.GL_TEXTURE_2D, interiorTextureName);
                            Gl.glColor4f(1, 1, 1, 1);
                        }
                        else
                        {
                            // Untextured interior pieces are dark grey, which sets them apart from
                            // the black boundary pieces.
                            Gl.glColor3f(.25f,.25f,.25f);
                        }

                        float width = configControl.InteriorContourWidth;

                        if (configControl.InteriorReduceWidth)
                        {
                            float distance = MathFunctions.Sqrt(distanceContour.Distance);
                            width = Functions.ClampRange(width * (rayCaster.Far - distance) / rayCaster.Far, 1, width);
                        }
                        
                        TextureStrip strip = new TextureStrip(splitContour.PolyLine, width, splitContour.IsClosed);
                        DrawStrip(strip, configControl.InteriorUseTexture, false);
                    }
                }
            }
            
            DisableOrthographicProjection();
			Gl.glPopAttrib();
		}

        // Answers true if the specified 2D contour is near a boundary between two segments, in the reference image.
        bool IsNearSegmentBoundary(PolyLine contour2D)
        {
            // Averages the two middle vertices. With 4 vertices these are indices 1 and 2; with 5
            // vertices index 2 is used twice, giving the middle vertex itself.
            Vector2F midPoint = (contour2D[(contour2D.Count-1)/2] + contour2D[contour2D.Count/2])*.5f;
            return IsNearSegmentBoundary(midPoint);
        }

        // Answers true if the specified point is near a boundary between two segments.
        bool IsNearSegmentBoundary(Vector2F point)
        {
            // Adding .5 before the cast rounds to the nearest pixel, and clamping moves points
            // projected outside the image onto its edge.
            Point pixel = new Point(Functions.ClampRange((int)(point.X + .5f), 0, width - 1),
                                       Functions.ClampRange((int)(point.Y + .5f), 0, height - 1));

            int segment = refImg.GetSegment(pixel.X, pixel.Y);

            // Compares the pixel's segment with a 3 by 3 grid of samples two pixels apart, centre
            // included, each clamped into the image. Any differing segment counts as a boundary
            // within two pixels in x and y.
            for (int x = -2; x <= 2; x += 2)
            {
                for (int y = -2; y <= 2; y += 2)
                {
                    if (refImg.GetSegment(Functions.ClampRange(pixel.X + x, 0, width - 1), Functions.ClampRange(pixel.Y + y, 0, height - 1)) != segment)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion

        #region Private data members

        Scene scene;
        SceneTraits sceneTraits;
        RayCaster rayCaster;

        ContourFinder contourFinder;


        string exteriorTextureFileName;
        string interiorTextureFileName;
        
        int exteriorTextureName;
        int interiorTextureName;
        
        SegmentContoursConfigControl configControl;
        
        #endregion
		
        #region ArtisticStyle Implemenation
        
        public override Control ConfigControl
        {
			get
			{
				return configControl;
			}
		}
		
		/// <summary>
		/// Reports that this style reads segment ids from refImg, which IsNearSegmentBoundary
		/// depends on.
		/// </summary>
		public override bool NeedsSegmentation
		{
			get { return true; }
		}
		#endregion
	}

    #endregion
}
