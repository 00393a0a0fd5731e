/*
 * Paints a frame in a brush-stroke style over the reference image refImg. DrawStyle prepares
 * direction and boundary-distance data, then FindSeeds paints strokes at low alpha with additive
 * blending. The frame buffer's alpha channel serves as a coverage map, and new seeds go wherever
 * that map shows holes. Usable seeds are kept with the 3D point under them, so later frames can
 * reproject and reuse them when stroke tracking is on. The buffer is then reset to the chosen
 * backdrop, and PaintStrokes redraws every stored stroke, sorted far to near, with ordinary alpha
 * blending. Settings are read from the config control on each frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using Fenlefen.Utilities;
using Fenlefen.Meshes.Custom.TriangleMeshes;
using Fenlefen.Utilities.Colors;
using Tao.OpenGl;
using Sharp3D.Math.Geometry3D;
using Sharp3D.Math.Core;

namespace Fenlefen.Applications.Studio.Styles
{
    internal class AcrylicStyle : ArtisticStyle
    {
        /// <summary>
        /// GL texture names created in the constructor and deleted in Dispose; PaintStroke binds
        /// textureName for strokes with more than 20 segments and shortTextureName for the rest.
        /// </summary>
        protected int textureName;
        protected int shortTextureName;
        protected int detailTextureName;
        /// <summary>
        /// Seeds kept across frames; null makes FindSeeds start over without reusing any stroke.
        /// </summary>
        protected List<StrokeSeed> strokeSeeds;
        Scene scene;
        RayCaster rayCaster;
        /// <summary>
        /// Recreated with seed 0 on each frame, so seed placement repeats when the input is
        /// unchanged.
        /// </summary>
        Random random;
        /// <summary>
        /// Indexed by refImg segment id in PaintStroke.
        /// </summary>
        ColorRgb[] averageColor;
        /// <summary>
        /// RGB copy of the last finished frame at 3 bytes per pixel, allocated only when
        /// PreviousFrame backfill is used.
        /// </summary>
        byte[] previousFrame = null;
        /// <summary>
        /// One alpha byte per pixel, filled by glReadPixels and indexed as x + y * width.
        /// </summary>
        byte[] coverageMap = null;

        /// <summary>
        /// Limit on the Euclidean RGB distance, in 0..1 units, between a stroke point and the seed
        /// colour.
        /// </summary>
        float maxColorChange;
        /// <summary>
        /// Cosine of the angle tolerance; for example, 30 degrees gives about 0.866.
        /// </summary>
        float minDirectionChangeDotProduct;
        AcrylicConfigControl configControl;

        /// <summary>
        /// Creates the config control and uploads the three embedded stroke PNGs as GL textures.
        /// </summary>
        public AcrylicStyle(Scene scene, RayCaster rayCaster)
        {
            this.scene = scene;
            this.rayCaster = rayCaster;

            configControl = new AcrylicConfigControl();

            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            using (System.IO.Stream strokeTextureStream = currentAssembly.GetManifestResourceStream("Fenlefen.Applications.Studio.Textures.Stroke.png"))
            {
                using (Bitmap bitmap = new Bitmap(strokeTextureStream))
                    textureName = OpenGL.OpenGLFunctions.CreateTexture(bitmap, true, false, false);
            }
            using (System.IO.Stream strokeTextureStream = currentAssembly.GetManifestResourceStream("Fenlefen.Applications.Studio.Textures.StrokeShort.png"))
            {
                using (Bitmap bitmap = new Bitmap(strokeTextureStream))
                    shortTextureName = OpenGL.OpenGLFunctions.CreateTexture(bitmap, true, false, false);
            }
            using (System.IO.Stream strokeTextureStream = currentAssembly.GetManifestResourceStream("Fenlefen.Applications.Studio.Textures.StrokeDetail.png"))
            {
                using (Bitmap bitmap = new Bitmap(strokeTextureStream))
                    detailTextureName = OpenGL.OpenGLFunctions.CreateTexture(bitmap, true, false, false);
            }
        }

        /// <summary>
        /// Deletes the three textures made in the constructor before base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Gl.glDeleteTextures(1, ref detailTextureName);
            Gl.glDeleteTextures(1, ref shortTextureName);
            Gl.glDeleteTextures(1, ref textureName);

            base.Dispose(disposing);
        }

        public override Control ConfigControl
        {
            get
            {
                return configControl;
            }
        }

        /// <summary>
        /// Each Needs* property returns true; the code below reads colours, element ids, normals
        /// and segments from refImg.
        /// </summary>
        public override bool NeedsColor
        {
            get
            {
                return true;
            }
        }

        public override bool NeedsElementIDs
        {
            get
            {
                return true;
            }
        }

        public override bool NeedsNormals
        {
            get
            {
                return true;
            }
        }

        public override bool NeedsSegmentation
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Order matters here: the direction and distance data must be ready before FindSeeds, and
        /// the coverage pass must finish before the backdrop is drawn over it.
        /// </summary>
        protected override void DrawStyle()
        {
            if (coverageMap == null)
            {
                // Allocated on the first call at width * height bytes.
                coverageMap = new byte[width * height];
            }

            // Restores the blend, depth-test, cull and clear-colour state changed below.
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_CURRENT_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_ENABLE_BIT);

            // Clear the buffers and setup orthographic projection view.
            EnableOrthographicProjection();

            // A fresh Random(0) gives the same jitter sequence on every frame.
            random = new Random(0);

            // Updated before FindSeeds, which ray-casts and reprojects stored seeds.
            rayCaster.Update();

            // TransformDirectionField overwrites the interior directions that
            // ComputeDirectionField produced, so it has to run after it; PaintStroke reads both
            // fields.
            refImg.ComputeSquaredBoundaryDistance();
            refImg.ComputeDirectionField();
            TransformDirectionField();
            averageColor = ComputeAverageColors();

            maxColorChange = configControl.ColorTolerance;
            // AngleTolerance is in degrees; Math.Cos expects radians.
            minDirectionChangeDotProduct = (float)Math.Cos(configControl.AngleTolerance * Math.PI / 180);

            // Clear to a transparent black background
            Gl.glClearColor(0, 0, 0, 0);
            // Alpha 0 everywhere means every pixel starts as an uncovered hole.
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);

            // Disable Depth Test and Backface Culling
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_CULL_FACE);

            // With (SRC_ALPHA, ONE), destination alpha grows by a * a per fragment. A fragment of
            // alpha 0.4 adds 0.16, about 41/255, so a pixel needs four such overlaps to pass the
            // 0x80 hole threshold.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
            Gl.glEnable(Gl.GL_BLEND);

            // The strokes painted here only measure coverage; the backdrop below paints over them,
            // except in ShowCoverageMap mode.
            FindSeeds();

            Gl.glDisable(Gl.GL_BLEND);

            //debugging stuff
            if (configControl.ShowCoverageMap)
            {
                // Debug view: copies the alpha channel back as a greyscale image.
                Gl.glReadPixels(0, 0, width, height, Gl.GL_ALPHA, Gl.GL_UNSIGNED_BYTE, coverageMap);
                Gl.glDrawPixels(width, height, Gl.GL_LUMINANCE, Gl.GL_UNSIGNED_BYTE, coverageMap);
            }
            else
            {
                switch (configControl.BackFillMode)
                {

                    case BackFill.BackgroundColor:
                        // Every backdrop clears alpha to 0; only the colour channels differ
                        // between modes.
                        Gl.glClearColor(scene.BackgroundColor.Red, scene.BackgroundColor.Green, scene.BackgroundColor.Blue, 0);
                        Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
                        break;
                    case BackFill.Black:
                        Gl.glClearColor(0, 0, 0, 0);
                        Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
                        break;
                    case BackFill.White:
                        Gl.glClearColor(1, 1, 1, 0);
                        Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
                        break;
                    case BackFill.ColorImage:
                        // Uses the reference image's raw RGB bytes as the backdrop.
                        Gl.glDrawPixels(width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, refImg.GetRawColors());
                        break;
                    case BackFill.PreviousFrame:
                        // On the first frame previousFrame is still null, so the colours from the
                        // coverage pass stay as the backdrop.
                        if (previousFrame != null)
                        {
                            Gl.glDrawPixels(width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, previousFrame);
                        }
                        break;
                }

                //blend for strokes
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                // Ordinary over-blending for the visible strokes, drawn in the order SortStrokes
                // leaves them.
                Gl.glEnable(Gl.GL_BLEND);

                // Redraws every stored stroke at alpha 1.
                PaintStrokes();
            }

            if (configControl.BackFillMode == BackFill.PreviousFrame)
            {
                if (previousFrame == null)
                {
                    previousFrame = new byte[width * height * 3];
                }
                // Read after the strokes are painted, so the next frame can use this finished
                // frame as its backdrop.
                Gl.glReadPixels(0, 0, width, height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, previousFrame);
            }

            // Restore projection matrices
            DisableOrthographicProjection();
            Gl.glPopAttrib();
        }

        private List<Point> FindCoverageHoles(int scanSkip)
        {
            // Random.Next(n) returns 0..n-1, so each offset lies in 0..scanSkip-2, for example
            // 0..22 for scanSkip 24.
            return FindCoverageHoles(scanSkip, random.Next(scanSkip - 1), random.Next(scanSkip - 1));
        }

        private List<Point> FindCoverageHoles(int scanSkip, int startX, int startY)
        {
            List<Point> seedPoints = new List<Point>();
            // Coverage is read once before scanning, so strokes painted from the returned list do
            // not change the list itself.
            Gl.glReadPixels(0, 0, width, height, Gl.GL_ALPHA, Gl.GL_UNSIGNED_BYTE, coverageMap);

            for (int y = startY; y < height; y += scanSkip)
            {
                for (int x = startX; x < width; x += scanSkip)
                {
                    // Below 0x80 means less than half coverage.
                    if (GetCoverage(x, y) < 0x80)
                    {
                        seedPoints.Add(new Point(x, y));
                    }
                }
            }

            return seedPoints;
        }

        private List<Point> FindCoverageHoles(IEnumerable<Point> candidateSeeds)
        {
            List<Point> seedPoints = new List<Point>();
            // Same hole test as above, applied to given candidate points instead of a grid.
            Gl.glReadPixels(0, 0, width, height, Gl.GL_ALPHA, Gl.GL_UNSIGNED_BYTE, coverageMap);

            foreach (var seed in candidateSeeds)
            {
                if (GetCoverage(seed.X, seed.Y) < 0x80)
                {
                    seedPoints.Add(seed);
                }
            }

            return seedPoints;
        }

        /// <summary>
        /// Every PaintStroke call here paints at alpha 0.4 into the coverage buffer, so each hole
        /// search sees the strokes painted by the passes before it. Newly accepted seeds collect in
        /// finalSeeds, and only those are saved at the end.
        /// </summary>
        private void FindSeeds()
        {
            var finalSeeds = new List<StrokeSeed>();

            //frame coherence off
            if (!configControl.TrackStrokes)
            {
                // Clearing the list forces the fresh-start branch below on every frame.
                strokeSeeds = null;
            }

            if (strokeSeeds == null)
            {
                strokeSeeds = new List<StrokeSeed>();

                //no frame coherence, generate some random strokes over the entire screen
                //scan for holes this time since we have no strokes.
                var candidateSeeds = GenerateSeedPoints(20, 20, 1);

                foreach (var seedPoint in candidateSeeds)
                {
                    // 24 px is the normal stroke width; detail strokes use 12.
                    var seed = new StrokeSeed(seedPoint.X, seedPoint.Y, 24);
                    PaintStroke(seed, 0.4f);

                    // PaintStroke sets Type, and only usable seeds are kept.
                    if (seed.Type != StrokeType.Unusable)
                    {
                        finalSeeds.Add(seed);
                    }
                }

                //coverage holes
                var seedPoints = FindCoverageHoles(24);

                foreach (var seedPoint in seedPoints)
                {

                    var seed = new StrokeSeed(seedPoint.X, seedPoint.Y, 24);
                    PaintStroke(seed, 0.4f);

                    if (seed.Type != StrokeType.Unusable)
                    {
                        finalSeeds.Add(seed);
                    }
                }
            }
            else
            {
                // Computed once per frame for reprojecting every tracked seed.
                Matrix4F viewMatrix = scene.Camera.WorldToCameraMatrix();
                Matrix3F cameraRotationMatrix = scene.Camera.Rotation.ToMatrix();

                //remove old unusable strokes
                for (int i = strokeSeeds.Count - 1; i >= 0; i--)
                {
                    // The loop runs backwards so RemoveAt(i) shifts only entries already visited.
                    // Coverage is re-read whenever Count-1-i is a multiple of 100, including the
                    // first seed visited, so strokes repainted here affect the removal test in
                    // batches.
                    if (((strokeSeeds.Count - 1) - i) % 100 == 0)
                    {
                        Gl.glReadPixels(0, 0, width, height, Gl.GL_ALPHA, Gl.GL_UNSIGNED_BYTE, coverageMap);
                    }

                    bool remove = false;

                    //aging stroke
                    strokeSeeds[i].Age++;

                    //transform the stroke
                    if (strokeSeeds[i].Element != null)
                    {
                        // Follows the element's current transform; seeds that hit nothing keep a
                        // fixed world point in ModelPosition.
                        strokeSeeds[i].WorldPosition = rayCaster.ModelSpaceToWorldSpace(strokeSeeds[i].Element, strokeSeeds[i].ModelPosition);
                    }
                    else
                    {
                        strokeSeeds[i].WorldPosition = strokeSeeds[i].ModelPosition;
                    }
                    strokeSeeds[i].Position = rayCaster.ProjectToImagePlane(strokeSeeds[i].WorldPosition, viewMatrix);

                    // Adding 0.5 and then truncating rounds non-negative positions; because
                    // truncation goes toward zero, positions just above -1.5 also map to 0.
                    int x = (int)(strokeSeeds[i].Position.X + 0.5f);
                    int y = (int)(strokeSeeds[i].Position.Y + 0.5f);

                    //if stroke is offscreen or coverage conditions change, mark stroke for death
                    if (x < 0 || x >= width || y < 0 || y >= height || strokeSeeds[i].Type == StrokeType.Unusable)
                    {
                        remove = true;
                    }
                    else
                    {
                        //see if view ray hits the same segment as the previous frame

                        Ray viewRay = rayCaster.CameraToImagePlaneRay(strokeSeeds[i].Position.X, strokeSeeds[i].Position.Y, cameraRotationMatrix);

                        float viewRayIntersectionDistance = 0;
                        // Casts a fresh view ray through the projected position to see what is
                        // visible there now.
                        Element viewRayIntersection = rayCaster.FirstIntersection(viewRay, out viewRayIntersectionDistance);

                        int id = refImg.GetElementID(x, y);
                        // An id of -1 is background; the seed dies if the pixel is background
                        // while the ray hits an element, or if the pixel belongs to a different
                        // element.
                        if (id == -1)
                        {
                            if (viewRayIntersection != null)
                            {
                                remove = true;
                            }
                        }
                        else if (scene.Elements[id] != strokeSeeds[i].Element)
                        {
                            remove = true;
                        }

                        if (strokeSeeds[i].Element != viewRayIntersection)
                        {
                            remove = true;
                        }
                        else if (viewRayIntersection != null)
                        {
                            // A hit on the same element still kills the seed unless ApproxEquals,
                            // with tolerance 0.5, accepts the hit distance as the camera-to-stroke
                            // distance, which catches occlusion and surface movement.
                            if (!MathFunctions.ApproxEquals(viewRayIntersectionDistance, (strokeSeeds[i].WorldPosition - scene.Camera.Position).GetLength(), 0.5f))
                            {
                                remove = true;
                            }
                        }

                        // Drops seeds where coverage is already above 220, so strokes do not pile
                        // up.
                        if (GetCoverage(x, y) > 220)
                        {
                            remove = true;
                        }

                        //stroke was inside and still is inside, so we can paint it
                        if (!remove)
                        {
                            // Resets to a normal stroke, since an earlier detail attempt or
                            // boundary narrowing may have changed Detail and Width.
                            strokeSeeds[i].Detail = false;
                            strokeSeeds[i].Width = 24;
                            PaintStroke(strokeSeeds[i], 0.4f);

                            //if it couldn't be painted, see if it could be painted as a detail stroke
                            if (strokeSeeds[i].Type == StrokeType.Unusable)
                            {
                                if (configControl.UseDetailStrokes)
                                {
                                    strokeSeeds[i].Detail = true;
                                    // Retried as a 12 px detail stroke before the seed is given
                                    // up.
                                    strokeSeeds[i].Width = 12;
                                    PaintStroke(strokeSeeds[i], 0.4f);
                                }

                                if (strokeSeeds[i].Type == StrokeType.Unusable)
                                {
                                    remove = true;
                                }
                            }

                        }
                    }

                    //remove finished strokes
                    if (remove)
                    {
                        strokeSeeds.RemoveAt(i);
                    }
                }


                //coverage holes
                var candidateSeeds = GenerateSeedPoints(20, 20, 1);
                // In tracking mode the cell candidates are filtered against coverage first, so
                // only points in holes get new strokes.
                var seedPoints = FindCoverageHoles(candidateSeeds);

                foreach (var seedPoint in seedPoints)
                {
                    var seed = new StrokeSeed(seedPoint.X, seedPoint.Y, 24);
                    PaintStroke(seed, 0.4f);

                    if (seed.Type != StrokeType.Unusable)
                    {
                        finalSeeds.Add(seed);
                    }
                }
            }

            //check for less than a full stroke of coverage, and add stroke points so there will
            //be a full stroke of coverage
            {
                // A finer 16 px scan fills the gaps left by the earlier passes.
                var seedPoints = FindCoverageHoles(16);

                foreach (var seedPoint in seedPoints)
                {
                    var seed = new StrokeSeed(seedPoint.X, seedPoint.Y, 24);
                    PaintStroke(seed, 0.4f);

                    if (seed.Type != StrokeType.Unusable)
                    {
                        finalSeeds.Add(seed);
                    }
                }
            }


            if (configControl.UseDetailStrokes)
            {
                {
                    // Detail passes use the same two hole searches with 12 px strokes.
                    var candidateSeeds = GenerateSeedPoints(20, 20, 1);
                    var seedPoints = FindCoverageHoles(candidateSeeds);

                    foreach (var seedPoint in seedPoints)
                    {
                        var seed = new StrokeSeed(seedPoint.X, seedPoint.Y, 12);
                        seed.Detail = true;
                        PaintStroke(seed, 0.4f);

                        if (seed.Type != StrokeType.Unusable)
                        {
                            finalSeeds.Add(seed);
                        }
                    }
                }

                //less than a full stroke of coverage
                {
                    var seedPoints = FindCoverageHoles(12);

                    foreach (var seedPoint in seedPoints)
                    {
                        var seed = new StrokeSeed(seedPoint.X, seedPoint.Y, 12);
                        seed.Detail = true;
                        PaintStroke(seed, 0.4f);

                        if (seed.Type != StrokeType.Unusable)
                        {
                            finalSeeds.Add(seed);
                        }
                    }
                }

                //this can take a while
                if (configControl.FullCoverage)
                {
                    // Scans all 24 * 24 = 576 grid offsets, so together the scans test every
                    // pixel; each call reads back the whole alpha buffer.
                    for (int i = 0; i < 24; i++)
                    {
                        for (int j = 0; j < 24; j++)
                        {
                            {
                                var seedPoints = FindCoverageHoles(24, i, j);

                                foreach (var seedPoint in seedPoints)
                                {
                                    var seed = new StrokeSeed(seedPoint.X, seedPoint.Y, 12);
                                    seed.Detail = true;
                                    PaintStroke(seed, 0.4f);

                                    if (seed.Type != StrokeType.Unusable)
                                    {
                                        finalSeeds.Add(seed);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Tracked seeds that survived are already in strokeSeeds; only this frame's new seeds
            // are ray-cast and appended.
            SaveStrokes(finalSeeds);
            SortStrokes();
        }

        private Point[] GenerateSeedPoints(int gridSizeX, int gridSizeY, int strokesPerCell)
        {
            // Debug.Assert checks only in debug builds; in release, pixels past the last whole
            // cell get no candidate, for example the last 10 columns when the width is 650.
            Debug.Assert(width % gridSizeX == 0, "gridSizeX does not divide width evenly.");
            Debug.Assert(height % gridSizeY == 0, "gridSizeY does not divide height evenly.");

            int gridColumns = width / gridSizeX, gridRows = height / gridSizeY;
            int strokeCount = gridColumns * gridRows * strokesPerCell;

            Point[] seedPoints = new Point[strokeCount];

            int i = 0;
            for (int x = 0; x < gridColumns; ++x)
            {
                for (int y = 0; y < gridRows; ++y)
                {
                    for (int n = 0; n < strokesPerCell; ++n)
                    {
                        // Jitter is random.Next(size-1), so 0..18 within a 20 px cell.
                        seedPoints[i] = new Point(x * gridSizeX + random.Next(gridSizeX - 1), y * gridSizeY + random.Next(gridSizeY - 1));
                        i++;
                    }
                }
            }

            Functions.Shuffle(seedPoints, 0);

            return seedPoints;
        }

        private Point[] GenerateSeedPoints(int numStrokes)
        {
            Point[] seedPoints = new Point[numStrokes];

            for (int i = 0; i < numStrokes; ++i)
            {
                seedPoints[i] = new Point(random.Next(width), random.Next(height));
            }

            return seedPoints;
        }

        private byte GetCoverage(int x, int y)
        {
            // No bounds check; callers must keep 0 <= x < width and 0 <= y < height.
            return coverageMap[x + y * width];
        }


        // Paints the stroke fully opaque
        private void PaintStroke(StrokeSeed seed)
        {
            // Used by PaintStrokes for the visible pass.
            PaintStroke(seed, 1);
        }

        private void PaintStroke(StrokeSeed seed, float alpha)
        {
            PaintStroke(seed, alpha, true);
        }

        // Paints one stroke starting at the seed.
        // The stroke is grown at the head and the tail until the colors change too
        // much (> maxColorChange), the direction changes too much, or the segment or
        // boundary is reached. Strokes that end up too short are marked unusable.
        // The head follows the local direction and the tail its negative.
        protected void PaintStroke(StrokeSeed seed, float alpha, bool setColor)
        {

            // Rounded pixel position of the seed; x and y are reused later as the head's pixel.
            int x = (int)(seed.Position.X + 0.5f);
            int y = (int)(seed.Position.Y + 0.5f);

            float headX = seed.Position.X, headY = seed.Position.Y;

            //4x4 boundary contitions
            if (seed.Detail)
            {
                // Detail strokes need 8 px more clearance than BoundaryDeadZone. For example, a
                // dead zone of 4 on a 640-wide image allows x from 12 to 627.
                if (x < configControl.BoundaryDeadZone + 8 || x > width - 1 - configControl.BoundaryDeadZone - 8 ||
                     y < configControl.BoundaryDeadZone + 8 || y > height - 1 - configControl.BoundaryDeadZone - 8)
                {
                    seed.Type = StrokeType.Unusable; //this counts as unusable as well
                    return;
                }
            }
            else
            {
                if (x < configControl.BoundaryDeadZone || x > width - 1 - configControl.BoundaryDeadZone ||
                     y < configControl.BoundaryDeadZone || y > height - 1 - configControl.BoundaryDeadZone)
                {
                    seed.Type = StrokeType.Unusable; //this counts as unusable as well
                    return;
                }
            }

            // Determine basic segmentation stroke width
            if (seed.Detail)
            {
                // Detail strokes are narrowed near a segment boundary. The raw width 2 * sqrt(d) +
                // 2, for example 10 at a squared distance of 16, goes to ClampRange with 8 and the
                // current width. The narrowed width stays in seed.Width.
                float squaredBoundaryDistance = refImg.GetSquaredBoundaryDistance(x, y);

                float halfWidth = seed.Width * 0.5f;

                if (squaredBoundaryDistance < halfWidth * halfWidth)
                {
                    seed.Width = Functions.ClampRange((float)Math.Sqrt(squaredBoundaryDistance) * 2 + 2, 8, seed.Width);
                }
            }
            else
            {
                // Normal strokes refuse any seed closer than BoundaryDeadZone to a boundary.
                if (refImg.GetSquaredBoundaryDistance(x, y) < configControl.BoundaryDeadZone * configControl.BoundaryDeadZone)
                {
                    seed.Type = StrokeType.Unusable;
                    return;
                }
            }

            float tailX = headX;
            float tailY = headY;

            float interiorSquaredDistance = configControl.BoundaryDistance * configControl.BoundaryDistance;

            // Interior versus Boundary decides the layering in SortStrokes when
            // BoundaryStrokesOnTop is set.
            if (refImg.GetSquaredBoundaryDistance(x, y) > interiorSquaredDistance)
            {
                seed.Type = StrokeType.Interior;
            }
            else
            {
                seed.Type = StrokeType.Boundary;
            }

            LinkedList<Vector2F> strokeVertices = new LinkedList<Vector2F>();
            TextureStrip textureStrip = new TextureStrip();

            // The segment and direction at the seed pixel bound and steer both growth passes.
            int strokeSegment = refImg.GetSegment(x, y);
            Vector2F localDirection = refImg.GetDirection(x, y);
            Vector2F prevDirection;
            bool usingPerpendicular = false;
            int perpendicularCount = 0;

            // Save new head
            strokeVertices.AddLast(new Vector2F(headX, headY));

            // Start with local direction
            prevDirection = localDirection;

            // At most 20 steps of 3 px in each direction, so up to 41 vertices and about 60 px on
            // each side of the seed.
            int maxIterations = 20;

            float accumColorR = 0;
            float accumColorG = 0;
            float accumColorB = 0;
            int numColorSamples = 0;

            // Averages the 3x3 neighbours that share the seed's segment; the seed pixel always
            // matches itself, so numColorSamples is at least 1.
            for (int x2 = x - 1; x2 <= x + 1; ++x2)
            {
                for (int y2 = y - 1; y2 <= y + 1; ++y2)
                {
                    if (refImg.GetSegment(x2, y2) == refImg.GetSegment(x, y))
                    {
                        var c = refImg.GetColorRgb(x2, y2);
                        accumColorR += c.Red;
                        accumColorG += c.Green;
                        accumColorB += c.Blue;

                        numColorSamples++;
                    }
                }
            }

            var segmentColor = new ColorRgb(accumColorR / numColorSamples, accumColorG / numColorSamples, accumColorB / numColorSamples);

            // performs two iterations, first one iterates along the local direction; 
            // second one iterated against the first direction from the original stroke
            // position.
            for (int n = 0; n < 2; ++n)
            {
                bool isOK = true;
                for (int t = 0; t < maxIterations && isOK; ++t)
                {
                    // Calculate new direction, local direction or previous direction. 
                    // Order doesn't matter since t == 0 is when direction is PC and
                    // t > 0 is local direction.
                    Vector2F direction;

                    // After a sharp turn the head keeps going straight. perpendicularCount starts
                    // at 1 at the switch, so it makes 4 straight steps in total before growth
                    // stops.
                    if (usingPerpendicular)
                    {
                        direction = prevDirection;

                        perpendicularCount++;
                        if (perpendicularCount > 4)
                        {
                            break; // stop growing, took too many steps without local direction change
                        }
                    }
                    else
                    {
                        // The direction field has no sign, so it is flipped when needed to keep
                        // the head moving forward.
                        direction = refImg.GetDirection(headX, headY); // get local direction

                        if (Vector2F.DotProduct(direction, prevDirection) < 0)
                        {
                            direction = -direction;
                        }

                        // After the flip the dot product is non-negative; a turn wider than
                        // AngleTolerance is refused and the previous direction is held instead.
                        if (Math.Abs(Vector2F.DotProduct(direction, prevDirection)) < minDirectionChangeDotProduct)
                        {
                            direction = prevDirection; // try perpendicular direction
                            usingPerpendicular = true;
                            perpendicularCount = 1;
                        }
                    }

                    // Move one steps along the direction
                    headX = direction.X * 3.0f + headX;
                    // Each step advances the head by 3 px.
                    headY = direction.Y * 3.0f + headY;

                    x = (int)(headX + 0.5f);
                    y = (int)(headY + 0.5f);

                    prevDirection = direction;

                    // Leaving the image ends this pass without adding the point.
                    if (x < 0 || x >= width || y < 0 || y >= height)
                    {
                        isOK = false;
                        break;
                    }

                    if (refImg.GetSegment(x, y) != strokeSegment)
                    {
                        isOK = false;
                    }

                    if (seed.Detail)
                    {
                        if (refImg.GetSquaredBoundaryDistance(x, y) < 1)
                        {
                            isOK = false;
                        }
                    }
                    else
                    {
                        if (refImg.GetSquaredBoundaryDistance(x, y) < configControl.BoundaryDeadZone * configControl.BoundaryDeadZone)
                        {
                            isOK = false;
                        }
                    }

                    float rDiff = refImg.GetColorRed(x, y) / 255f - segmentColor.Red;
                    float gDiff = refImg.GetColorGreen(x, y) / 255f - segmentColor.Green;
                    float bDiff = refImg.GetColorBlue(x, y) / 255f - segmentColor.Blue;

                    // Compares squared distances. With a tolerance of 0.1, a shift of 0.06 in
                    // every channel fails: 3 * 0.0036 = 0.0108 > 0.01.
                    if (rDiff * rDiff + gDiff * gDiff + bDiff * bDiff > maxColorChange * maxColorChange)
                    {
                        isOK = false;
                    }

                    // A short detail stroke on its second pass still keeps the one point that
                    // failed; the loop stops after it because isOK is false.
                    if (isOK || (seed.Detail && n == 1 && strokeVertices.Count < 6))
                    {
                        // Appending on the first pass and prepending on the second keeps the list
                        // ordered from tail to head.
                        if (n == 0)
                        {
                            strokeVertices.AddLast(new Vector2F(headX, headY));
                        }
                        else
                        {
                            strokeVertices.AddFirst(new Vector2F(headX, headY));
                        }
                    }
                }

                // From the second iteration, add the starting point into the list
                if (n == 0)
                {
                    // Second iteration

                    x = (int)(tailX + 0.5f);
                    // Restarts from the seed in the reverse direction; the seed vertex was added
                    // once before the loop.
                    y = (int)(tailY + 0.5f);
                    headX = tailX;
                    headY = tailY;
                    prevDirection = -localDirection;

                    usingPerpendicular = false;
                }
            }


            // && binds before ||: a detail stroke needs at least 2 vertices, and any stroke with 7
            // or more is accepted. A normal stroke with 6 vertices is therefore unusable.
            if (seed.Detail && strokeVertices.Count > 1 || strokeVertices.Count - 1 >= 6)
            {
                float strokeWidth = seed.Width;
                if (seed.Detail)
                {
                    // Caps detail width at vertex count + 2, for example 5 px for 3 vertices.
                    strokeWidth = Math.Min(seed.Width, strokeVertices.Count + 2);
                }

                // the texture depends on the number of nodes.
                if (strokeVertices.Count - 1 > 20)
                {
                    // More than 20 segments, that is 21 or more vertices, selects the long
                    // texture.
                    Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureName);
                }
                else
                {
                    Gl.glBindTexture(Gl.GL_TEXTURE_2D, shortTextureName);
                }

                try
                {
                    // If building the strip throws DivideByZeroException, the stroke is marked
                    // unusable instead of drawn.
                    textureStrip.ComputeStrip(strokeVertices, strokeWidth);
                    textureStrip.SmoothPerpendiculars(new float[] { 0.2f, 0.2f, 0.2f, 0.2f, 0.2f });
                    textureStrip.RemoveOverlaps();
                    // Calculate Color and Draw
                    if (setColor)
                    {
                        // Each channel is segment average * SegmentColorWeight + seed colour *
                        // SeedColorWeight + ColorShift. For example, weights 0.5/0.5, averages 0.8
                        // and 0.6, and shift 0 give 0.7. With setColor false the current GL colour
                        // is used.
                        Gl.glColor4f(averageColor[strokeSegment].Red * configControl.SegmentColorWeight + segmentColor.Red * configControl.SeedColorWeight + configControl.ColorShift,
                                           averageColor[strokeSegment].Green * configControl.SegmentColorWeight + segmentColor.Green * configControl.SeedColorWeight + configControl.ColorShift,
                                           averageColor[strokeSegment].Blue * configControl.SegmentColorWeight + segmentColor.Blue * configControl.SeedColorWeight + configControl.ColorShift,
                                           alpha);
                    }

                    DrawStrip(textureStrip, true, configControl.TraceStrokes);
                }
                catch (DivideByZeroException)
                {
                    seed.Type = StrokeType.Unusable;
                }
            }
            else
            {
                seed.Type = StrokeType.Unusable;
            }
        }

        private void PaintStrokes()
        {
            // Repainting recomputes each stroke from the current refImg, so it may change a seed's
            // Type and Width again.
            foreach (var seed in strokeSeeds)
            {
                PaintStroke(seed);
            }

            //show seeds
            if (configControl.ShowSeeds)
            {
                Gl.glPushAttrib(Gl.GL_CURRENT_BIT | Gl.GL_POINT_BIT);
                Gl.glPointSize(3);
                Gl.glBegin(Gl.GL_POINTS);

                foreach (var seed in strokeSeeds)
                {
                    // Only tracked seeds get their Age incremented, so this separates seeds saved
                    // this frame from reused ones.
                    if (seed.Age < 1)
                    {
                        if (seed.Detail)
                        {
                            Gl.glColor3f(0.4f, 1, 0);
                        }
                        else
                        {
                            Gl.glColor3f(0.2f, 0.5f, 0);
                        }

                    }
                    else
                    {
                        if (seed.Detail)
                        {
                            Gl.glColor3f(0.9f, 0.8f, 0);
                        }
                        else
                        {
                            Gl.glColor3f(0.45f, 0.4f, 0);
                        }
                    }

                    Gl.glVertex2f(seed.Position.X, seed.Position.Y);
                }
                Gl.glEnd();
                Gl.glPopAttrib();
            }
        }

        private void SaveStrokes(IEnumerable<StrokeSeed> seeds)
        {
            Matrix3F cameraRotationMatrix = scene.Camera.Rotation.ToMatrix();
            float intersectionDistance = 0;

            foreach (var seed in seeds)
            {
                // Casts a ray through the seed's pixel to find what surface it lies on.
                Ray viewRay = rayCaster.CameraToImagePlaneRay(seed.Position.X, seed.Position.Y, cameraRotationMatrix);

                seed.Element = rayCaster.FirstIntersection(viewRay, out intersectionDistance);
                seed.WorldPosition = viewRay.GetPointOnRay(intersectionDistance);

                if (seed.Element != null)
                {
                    seed.ModelPosition = rayCaster.WorldSpaceToModelSpace(seed.Element, seed.WorldPosition);
                }
                else //make it out from the camera all willy nilly
                {
                    // With no hit, a point 100 units along the ray is stored; tracking later
                    // treats it directly as a world position.
                    seed.ModelPosition = viewRay.GetPointOnRay(100);
                }

                strokeSeeds.Add(seed);
            }
        }

        private void SortStrokes()
        {
            //sort strokes by depth, yarr!

            strokeSeeds.Sort(new Comparison<StrokeSeed>(
                delegate(StrokeSeed s1, StrokeSeed s2)
                {
                    // With BoundaryStrokesOnTop, Interior strokes sort first so that Boundary
                    // strokes are drawn over them; strokes of the same type fall through to depth.
                    if (configControl.BoundaryStrokesOnTop && s1.Type != s2.Type)
                    {
                        if (s1.Type == StrokeType.Interior)
                        {
                            return -1;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        // Squared distances sort the same way as distances and skip the square
                        // root.
                        float d1 = (s1.WorldPosition - scene.Camera.Position).GetLengthSquared();
                        float d2 = (s2.WorldPosition - scene.Camera.Position).GetLengthSquared();

                        // Sort in decreasing order so we dont have to use the depth test.
                        if (d1 > d2)
                        {
                            return -1;
                        }
                        else if (d1 < d2)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                }
                    ));
        }

        private void TransformDirectionField()
        {
            // Only pixels farther than BoundaryDistance from a boundary are rewritten; the rest
            // keep ComputeDirectionField's directions.
            float boundaryDistanceSquared = configControl.BoundaryDistance * configControl.BoundaryDistance;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // only calculate PC if we are 'inside' the boundary.
                    if (refImg.GetSquaredBoundaryDistance(x, y) > boundaryDistanceSquared)
                    {
                        Vector3F normal = refImg.GetNormal(x, y);

                        // A normal of (-1,-1,-1) is treated as no normal and gets the horizontal
                        // direction (1, 0).
                        if (normal.X != -1 || normal.Y != -1 || normal.Z != -1)
                        {
                            // Direction is (max(|ny|, |nz|/2), nx), normalised. A normal of
                            // (0,0,1) gives (0.5,0), which becomes (1,0); a normal of (1,0,0)
                            // gives (0,1).
                            Vector2F pc = new Vector2F(Math.Max(Math.Abs(normal.Y), Math.Abs(normal.Z) * 0.5f), normal.X);
                            pc.Normalize();

                            refImg.SetDirection(x, y, pc);
                        }
                        else
                        {
                            refImg.SetDirection(x, y, new Vector2F(1, 0));
                        }
                    }
                }
            }
        }
    }
}
