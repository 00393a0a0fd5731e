/*
 * Extracts view-dependent contour polylines from the scene's meshes and keeps only the parts a
 * camera would see. Find runs the whole pipeline. Smooth contours are traced across faces where
 * the vertex view-dot-normal changes sign. Edge contours are mesh edges lying between front-facing
 * and back-facing triangles. Both sets are split where they cross the view frustum and filtered to
 * the frustum, and smooth ones are also split at cusps. Every surviving segment is then registered
 * in a 16 by 16 grid of screen cells, which FindOcclusionIntersections reads to split contours
 * where another segment passes in front. Finally, ray casts from the camera drop pieces that are
 * mostly hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenlefen.Meshes.Custom.TriangleMeshes;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using Fenlefen.Utilities;
using Sharp3D.Math.Core;
using Sharp3D.Math.Geometry3D;

namespace Fenlefen.Applications.Studio.Styles
{
    /// <summary>
    /// Holds the scene, its per-element contour modes and the ray caster, plus the cell grid and
    /// reverse map that each Find call clears and refills, so calls on one instance share that
    /// state.
    /// </summary>
    class ContourFinder
    {
        #region Fields

        /// <summary>
        /// Column and row counts of the screen-space grid that limits occlusion tests to segments
        /// sharing a cell.
        /// </summary>
        const int binCols = 16;
        const int binRows = 16;
        
        Scene scene;
        SceneTraits sceneTraits;
        RayCaster rayCaster;
        
        /// <summary>
        /// For each cell, the segments whose rectangle of endpoint cells covers it; a segment
        /// appears in every such cell.
        /// </summary>
        List<ContourSegment>[,] occlusionBins;
        /// <summary>
        /// Reverse of occlusionBins: for each registered segment, the cells it was added to, so
        /// FindOcclusionIntersections finds its candidates without projecting again.
        /// </summary>
        Dictionary<ContourSegment, BinIndex[]> binAssignments;
        
        /// <summary>
        /// Contract for finders passed to BreakContours: return true when any break point exists,
        /// with breakPoints[j] on the segment starting at vertex indices[j]. Indices must ascend,
        /// and break points on one segment must run in order from its start, because BreakContours
        /// emits them in list order.
        /// </summary>
        delegate bool BreakPointFinder(Contour contour, out List<ContourVertex> breakPoints, out List<int> indices);
        
        #endregion Fields
        #region Constructors

        public ContourFinder(Scene scene, SceneTraits sceneTraits, RayCaster rayCaster)
        {
            this.scene = scene;
            this.sceneTraits = sceneTraits;
            this.rayCaster = rayCaster;
            
            // Each cell gets its list once here; later runs only clear the lists.
            occlusionBins = new List<ContourSegment>[binCols, binRows];
            for (int i = 0; i < binCols; ++i)
            {
                for (int j = 0; j < binRows; ++j)
                {
                    occlusionBins[i, j] = new List<ContourSegment>();
                }
            }
            
            binAssignments = new Dictionary<ContourSegment, BinIndex[]>();
        }
        
        #endregion Constructors
        #region Methods
        
        /// <summary>
        /// Returns the visible smooth pieces followed by the visible edge pieces.
        /// </summary>
        public List<Contour> Find()
        {
            // Called before any of the ray caster's meshes, matrices or tests are used below.
            rayCaster.UpdateAll();
            
            // Without clearing, segments from an earlier call would still be tested as occluders.
            InitializeOcclusionBins();
            
            List<Contour> contours = FindSmooth();
            contours = BreakContours(contours, FindFrustumIntersections);
            contours = ContoursInFrustum(contours);
            // Only smooth contours are split at cusps; edge contours carry NaN cusp values.
            contours = BreakContours(contours, FindCusps);
            AddToOcclusionBins(contours);
            
            List<Contour> edgeContours = FindEdge();
            edgeContours = BreakContours(edgeContours, FindFrustumIntersections);
            edgeContours = ContoursInFrustum(edgeContours);
            AddToOcclusionBins(edgeContours);
            
            // Both sets are registered before either is split here, so each set is tested against
            // the other as well as itself. The contours split here are the same objects that were
            // registered, which the binAssignments lookup in FindOcclusionIntersections requires.
            contours = BreakContours(contours, FindOcclusionIntersections);
            edgeContours = BreakContours(edgeContours, FindOcclusionIntersections);

            // A ray hit may lie up to 0.2 in front of a sampled smooth-contour point, but only
            // 0.01 for edge contours, and still count as visible.
            contours = VisibleContours(contours, 0.2f);
            edgeContours = VisibleContours(edgeContours, 0.01f);

            contours.AddRange(edgeContours);
            return contours;
        }
        
        /// <summary>
        /// Runs Find and pairs each contour with the squared camera distance of its end midpoint,
        /// ordered farthest first.
        /// </summary>
        public List<DistanceContour> FindSortedByDistance()
        {
            return SortByDepth(Find());
        }
        
        void AddToOcclusionBins(List<Contour> contours)
        {
            // Camera transform first, then the ray caster's projection, giving coordinates where
            // -1..1 spans the view.
            Matrix4F worldToProjection = rayCaster.ProjectionMatrix() * scene.Camera.WorldToCameraMatrix();
            foreach (Contour contour in contours)
            {
                BinIndex[] vertexBins = new BinIndex[contour.Count];
                for (int i = 0; i < contour.Count; ++i)
                {
                    Vector3F projected = Functions.TransformPoint(worldToProjection, contour[i].Position);
                    // Maps -1..1 to 0..16 and truncates; a projected x of 0.3 gives
                    // (0.3*0.5+0.5)*16 = 10.4, column 10.
                    vertexBins[i].X = (int)((projected.X * 0.5f + 0.5f) * binCols);
                    vertexBins[i].Y = (int)((projected.Y * 0.5f + 0.5f) * binRows);
                    // Points outside the view are pulled into the edge cells; x = 1.0 gives 16,
                    // clamped to 15.
                    vertexBins[i].X = Functions.ClampRange(vertexBins[i].X, 0, binCols - 1);
                    vertexBins[i].Y = Functions.ClampRange(vertexBins[i].Y, 0, binRows - 1);
                }
                
                // An open contour of n vertices has n-1 segments; a closed one adds the wrap
                // segment from the last vertex back to vertex 0, hence the modulo below.
                int numOfSegments = contour.Count - 1;
                if (contour.IsClosed)
                {
                    numOfSegments += 1;
                }
                
                for (int i = 0; i < numOfSegments; ++i)
                {
                    ContourSegment segment = new ContourSegment(contour, i);
                    
                    int minCol = Math.Min(vertexBins[i].X, vertexBins[(i + 1) % contour.Count].X);
                    int maxCol = Math.Max(vertexBins[i].X, vertexBins[(i + 1) % contour.Count].X);
                    int minRow = Math.Min(vertexBins[i].Y, vertexBins[(i + 1) % contour.Count].Y);
                    int maxRow = Math.Max(vertexBins[i].Y, vertexBins[(i + 1) % contour.Count].Y);
                    
                    // Cells form the rectangle spanned by the two endpoint cells; endpoints in
                    // cells (3,5) and (5,4) give columns 3..5 and rows 4..5, six cells.
                    BinIndex[] segmentBins = new BinIndex[(maxCol - minCol + 1) * (maxRow - minRow + 1)];
                    
                    int index = 0;
                    for (int col = minCol; col <= maxCol; ++col)
                    {
                        for (int row = minRow; row <= maxRow; ++row)
                        {
                            occlusionBins[col, row].Add(segment);
                            segmentBins[index] = new BinIndex(col, row);
                            ++index;
                        }
                    }
                    
                    // Indexer assignment replaces any earlier entry for an equal key rather than
                    // throwing.
                    binAssignments[segment] = segmentBins;
                }
            }
        }
        
        /// <summary>
        /// Splits each contour at the points the finder reports and returns the pieces. A contour
        /// with no break points is passed through as the same object. Each break point ends one
        /// piece and starts the next, so it appears in both.
        /// </summary>
        List<Contour> BreakContours(List<Contour> contours, BreakPointFinder f)
        {
            List<Contour> newContours = new List<Contour>();
            List<ContourVertex> breakPoints;
            List<int> indices;
            foreach (Contour contour in contours)
            {
                if (f(contour, out breakPoints, out indices))
                {
                    Contour newContour = new Contour();
                    Contour startContour = newContour;
                    int i = 0, j = 0;
                    foreach (ContourVertex vertex in contour)
                    {
                        newContour.AddLast(vertex);
                        // A loop because one segment may carry several break points; they are
                        // emitted in list order after the segment's start vertex i has been added.
                        while (j < indices.Count && i == indices[j])
                        {
                            newContour.AddLast(breakPoints[j]);
                            newContours.Add(newContour);
                            newContour = new Contour();
                            newContour.AddLast(breakPoints[j]);
                            ++j;
                        }
                        ++i;
                    }
                    
                    // The first piece is already in the output list, so the trailing piece is
                    // joined onto its front. That piece runs from the last break point to the end
                    // of the vertex list, and the wrap segment makes the two of them one piece.
                    if (contour.IsClosed)
                    {
                        startContour.InsertRange(0, newContour);
                    }
                    else
                    {
                        newContours.Add(newContour);
                    }
                }
                else
                {
                    newContours.Add(contour);
                }
            }
            
            return newContours;
        }

        /// <summary>
        /// Builds one two-vertex contour per silhouette edge of each Edge-mode element; edges are
        /// not chained into longer polylines.
        /// </summary>
        List<Contour> FindEdge()
        {
            List<Contour> contours = new List<Contour>();

            // scene.Elements, sceneTraits.ContourModes and rayCaster.TransformedMeshes are indexed
            // in parallel by element k.
            for (int k = 0; k < scene.Elements.Count; ++k)
            {
                if (sceneTraits.ContourModes[k] != ContourMode.Edge)
                {
                    continue;
                }

                TriMesh mesh = rayCaster.TransformedMeshes[k];
                var frontFacing = ComputeFrontFacing(mesh, scene.Camera);

                foreach (TriMesh.Edge edge in mesh.Edges)
                {
                    // A silhouette edge separates a front-facing and a back-facing face; edges
                    // with both faces alike, and boundary edges with only one face, are skipped.
                    if (edge.Face0 == null || edge.Face1 == null ||
                        frontFacing[edge.Face0] == frontFacing[edge.Face1])
                    {
                        continue;
                    }

                    Contour contour = new Contour();
                    // Cusp values are NaN, since edge contours are never split at cusps.
                    contour.Add(new ContourVertex(edge.Vertex0.Traits.Position, float.NaN));
                    contour.Add(new ContourVertex(edge.Vertex1.Traits.Position, float.NaN));
                    
                    contours.Add(contour);
                }
            }

            return contours;
        }

        /// <summary>
        /// Traces closed loops or open strips along which the view-dot-normal crosses zero, one
        /// face at a time, for each Smooth-mode element. Each contour vertex sits at the zero
        /// crossing on the edge where the contour enters a face, and it carries the cusp value
        /// interpolated at that point.
        /// </summary>
        List<Contour> FindSmooth()
        {
            List<Contour> contours = new List<Contour>();

            for (int k = 0; k < scene.Elements.Count; ++k)
            {
                if (sceneTraits.ContourModes[k] != ContourMode.Smooth)
                {
                    continue;
                }

                TriMesh mesh = rayCaster.TransformedMeshes[k];
                // Faces crossed by a traced contour are marked so the outer loop does not start
                // the same contour again.
                TriMesh.FaceDynamicTrait<bool> visited = new TriMesh.FaceDynamicTrait<bool>(mesh);
                var viewDotNormal = ComputeViewDotNormal(mesh, scene.Camera);
                var cuspValue = ComputeCuspValue(mesh, scene.Camera);

                foreach (TriMesh.Face startFace in mesh.Faces)
                {
                    if (visited[startFace])
                    {
                        continue;
                    }
                    
                    TriMesh.Face currentFace = startFace;
                    TriMesh.Face contourStartFace = startFace;
                    TriMesh.Edge contourEdge;
                    Vector3F currentPoint;

                    // On success currentFace has already moved to the neighbor across contourEdge,
                    // so the walk starts one face past startFace.
                    if (HasContour(viewDotNormal, ref currentFace, out contourEdge, out currentPoint))
                    {
                        Contour contour = new Contour();
                        contour.AddLast(new ContourVertex(currentPoint, 
                            InterpolateCuspValue(contourEdge, viewDotNormal, cuspValue)));
                        // Assumed closed until the walk reaches a mesh boundary.
                        contour.IsClosed = true;
                        
                        // The walk ends when it returns to the start face, giving a closed loop,
                        // or when it leaves the mesh across a boundary edge, where the next face
                        // is null.
                        while (currentFace != null && currentFace != contourStartFace)
                        {
                            visited[currentFace] = true;
                            
                            FollowContour(viewDotNormal, ref currentFace, ref contourEdge, out currentPoint);

                            contour.AddLast(new ContourVertex(currentPoint, 
                                InterpolateCuspValue(contourEdge, viewDotNormal, cuspValue)));
                        }
                        
                        // A boundary was hit, so the contour is open. The rest is traced from the
                        // start face in the other direction and prepended, and that walk ends at
                        // the other boundary.
                        if (currentFace == null)
                        {
                            currentFace = contourStartFace;
                            ReverseContour(viewDotNormal, ref currentFace, out contourEdge, out currentPoint);

                            contour.AddFirst(new ContourVertex(currentPoint, 
                                InterpolateCuspValue(contourEdge, viewDotNormal, cuspValue)));
                            contour.IsClosed = false;
                            
                            while (currentFace != null)
                            {
                                visited[currentFace] = true;

                                FollowContour(viewDotNormal, ref currentFace, ref contourEdge, out currentPoint);
                                
                                contour.AddFirst(new ContourVertex(currentPoint, 
                                    InterpolateCuspValue(contourEdge, viewDotNormal, cuspValue)));
                            }
                        }
                        
                        contours.Add(contour);
                    }
                }
            }
            
            return contours;
        }
        
        /// <summary>
        /// Reports a break point where CuspValue changes sign between consecutive vertices. It is
        /// placed at the parameter ZeroCrossing returns for the two values and gets cusp value 0.
        /// For a closed contour the loop runs one step further, so i % Count reaches vertex 0 and
        /// the wrap segment is tested.
        /// </summary>
        bool FindCusps(Contour contour, out List<ContourVertex> breakPoints, out List<int> indices)
        {
            breakPoints = new List<ContourVertex>();
            indices = new List<int>();
            
            int n = contour.Count;
            if (contour.IsClosed)
            {
                ++n;
            }
            
            for (int i = 1; i < n; ++i)
            {
                // A value of exactly 0 counts as non-positive, as in every sign test here.
                if ((contour[i - 1].CuspValue > 0.0f) == 
                    (contour[i % contour.Count].CuspValue > 0.0f))
                {
                    continue;
                }
                
                float t = Functions.ZeroCrossing(contour[i - 1].CuspValue, 
                    contour[i % contour.Count].CuspValue);
                Vector3F breakPoint = InterpolationFunctions.Linear(
                    contour[i - 1].Position, 
                    contour[i % contour.Count].Position, t);
                breakPoints.Add(new ContourVertex(breakPoint, 0.0f));
                indices.Add(i - 1);
            }
            
            return indices.Count > 0;
        }
        
        /// <summary>
        /// Splits wherever ViewFrustumIntersections returns parameters for a segment. At most the
        /// first two are used, both recorded under the same segment index in the order returned.
        /// The cusp value is interpolated with the same parameter as the position.
        /// </summary>
        bool FindFrustumIntersections(Contour contour, out List<ContourVertex> breakPoints, out List<int> indices)
        {
            breakPoints = new List<ContourVertex>();
            indices = new List<int>();
            
            int n = contour.Count;
            if (contour.IsClosed)
            {
                ++n;
            }
            
            for (int i = 1; i < n; ++i)
            {
                float[] inters = rayCaster.ViewFrustumIntersections(contour[i - 1].Position, 
                    contour[i % contour.Count].Position);
                
                if (inters.Length > 0)
                {
                    Vector3F intersectionPoint = InterpolationFunctions.Linear(contour[i - 1].Position, 
                        contour[i % contour.Count].Position, inters[0]);
                    float cuspValue = InterpolationFunctions.Linear(contour[i - 1].CuspValue, 
                        contour[i % contour.Count].CuspValue, inters[0]);
                    breakPoints.Add(new ContourVertex(intersectionPoint, Functions.AvoidZero(cuspValue)));
                    indices.Add(i - 1);

                    if (inters.Length > 1)
                    {
                        intersectionPoint = InterpolationFunctions.Linear(contour[i - 1].Position, 
                            contour[i % contour.Count].Position, inters[1]);
                        cuspValue = InterpolationFunctions.Linear(contour[i - 1].CuspValue, 
                            contour[i % contour.Count].CuspValue, inters[1]);
                        breakPoints.Add(new ContourVertex(intersectionPoint, Functions.AvoidZero(cuspValue)));
                        indices.Add(i - 1);
                    }
                }
            }
            
            return indices.Count > 0;
        }
        
        /// <summary>
        /// Breaks a contour where, seen from the camera, it passes behind another registered
        /// segment. Candidates come from the cells this segment was registered in, so a segment
        /// sharing several cells is tested several times; AddSortedBreakPoint drops the repeats.
        /// </summary>
        bool FindOcclusionIntersections(Contour contour, out List<ContourVertex> breakPoints, out List<int> indices)
        {
            breakPoints = new List<ContourVertex>();
            indices = new List<int>();
            
            int n = contour.Count;
            if (contour.IsClosed)
            {
                ++n;
            }
            
            for (int i = 1; i < n; ++i)
            {
                // The dictionary indexer throws KeyNotFoundException if AddToOcclusionBins did not
                // register this segment.
                BinIndex[] segmentBins = binAssignments[new ContourSegment(contour, i - 1)];
                foreach (BinIndex index in segmentBins)
                {
                    List<ContourSegment> bin = occlusionBins[index.X, index.Y];
                    foreach (ContourSegment segment in bin)
                    {
                        // don't intersect connected pairs
                        if (ReferenceEquals(contour, segment.Contour) &&
                            ((i-1)==((segment.Segment+1)%segment.Contour.Count) ||
                             (i%contour.Count)==((segment.Segment+1)%segment.Contour.Count) ||
                             (i%contour.Count)==(segment.Segment)))
                        {
                            // On the same contour this skips three segments: the one ending where
                            // this one starts, this segment itself, and the one starting where
                            // this one ends. Each of these shares a vertex with this segment.
                            continue;
                        }
                        
                        float contourParam;
                        float segmentParam;
                        if (FindIntersectionFromView(contour[i - 1].Position, 
                                contour[i % contour.Count].Position, 
                                segment.Contour[segment.Segment].Position, 
                                segment.Contour[(segment.Segment + 1) % segment.Contour.Count].Position, 
                                scene.Camera.Position, out contourParam, out segmentParam))
                        {
                            Vector3F intersectionPoint = InterpolationFunctions.Linear(
                                contour[i - 1].Position, 
                                contour[i % contour.Count].Position, contourParam);
                            Vector3F segmentPoint = InterpolationFunctions.Linear(
                                segment.Contour[segment.Segment].Position, 
                                segment.Contour[(segment.Segment + 1) % segment.Contour.Count].Position, segmentParam);

                            // Only this contour is split here: if its crossing point is at least
                            // as far from the camera as the other segment's point, it is the
                            // hidden one there. Equal distances also split.
                            if ((intersectionPoint - scene.Camera.Position).GetLengthSquared() >=
                                (segmentPoint - scene.Camera.Position).GetLengthSquared())
                            {
                                float cuspValue = InterpolationFunctions.Linear(
                                    contour[i - 1].CuspValue, 
                                    contour[i % contour.Count].CuspValue, contourParam);
                                // Crossings with different occluders arrive in cell order, not in
                                // order of contourParam, so they are inserted sorted along the
                                // segment.
                                AddSortedBreakPoint(new ContourVertex(intersectionPoint, cuspValue), i-1,
                                    breakPoints, indices, contour[i-1].Position);
                            }
                        }
                    }
                }
            }
            
            return indices.Count > 0;
        }
        
        /// <summary>
        /// Empties every cell list and the reverse map, keeping the lists allocated in the
        /// constructor.
        /// </summary>
        void InitializeOcclusionBins()
        {
            for (int i = 0; i < binCols; ++i)
            {
                for (int j = 0; j < binRows; ++j)
                {
                    occlusionBins[i, j].Clear();
                }
            }
            
            binAssignments.Clear();
        }
        
        /// <summary>
        /// The key is the squared distance from the camera to the midpoint of a contour's first and
        /// last vertices, not an average over all vertices.
        /// </summary>
        List<DistanceContour> SortByDepth(List<Contour> contours)
        {
            List<DistanceContour> distances = new List<DistanceContour>(contours.Count);
            
            foreach (Contour contour in contours)
            {
                Vector3F distanceVector = contour[0].Position * 0.5f +
                    contour[contour.Count-1].Position * 0.5f - scene.Camera.Position;
                distances.Add(new DistanceContour(distanceVector.GetLengthSquared(), contour));
            }

            // List.Sort is unstable, so contours with equal keys have no set order.
            distances.Sort((DistanceContour ds1, DistanceContour ds2) =>
                ds1.Distance > ds2.Distance ? -1 : ds1.Distance < ds2.Distance ? 1 : 0); // descending order

            return distances;
        }
        
        /// <summary>
        /// Keeps a contour when the point halfway between vertices Count/2-1 and Count/2 lies
        /// inside the clip volume in camera space; with 5 vertices these are vertices 1 and 2, with
        /// 2 vertices 0 and 1. Find calls this right after splitting at frustum crossings, so one
        /// test point stands for the whole piece.
        /// </summary>
        List<Contour> ContoursInFrustum(List<Contour> contours)
        {
            List<Contour> frustumContours = new List<Contour>();
            Matrix4F worldToCamera = scene.Camera.WorldToCameraMatrix();
            
            foreach (Contour contour in contours)
            {
                Vector3F middlePoint = InterpolationFunctions.Linear(
                    contour[contour.Count / 2 - 1].Position,
                    contour[contour.Count / 2].Position,
                    0.5f);
                bool isInFrustum =
                    rayCaster.ClipOutcode(Functions.TransformPoint(worldToCamera, middlePoint)) ==
                        Outcode.Inside;
                
                if (isInFrustum)
                {
                   frustumContours.Add(contour);
                }
            }
            
            return frustumContours;
        }
        
        /// <summary>
        /// Keeps contours that ray casts from the camera reach without an earlier hit; contours
        /// with fewer than two vertices are dropped.
        /// </summary>
        List<Contour> VisibleContours(List<Contour> contours, float tolerance)
        {
            List<Contour> visibleContours = new List<Contour>();
            float t = 0.0f;
            
            foreach (Contour contour in contours)
            {
                if (contour.Count < 2)
                {
                    continue;
                }

                // A two-vertex contour, such as each silhouette edge, is tested once, at its
                // midpoint.
                if (contour.Count == 2)
                {
                    try
                    {
                        Vector3F direction = contour[0].Position * 0.5f +
                            contour[1].Position * 0.5f - scene.Camera.Position;
                        float length = direction.GetLength();
                        Vector3F norm = new Vector3F(direction.X / length, direction.Y / length, direction.Z / length);

                        // FirstIntersection writes the distance t of the nearest hit along the
                        // unit ray. The contour stays when nothing is hit more than tolerance
                        // before the midpoint, which allows for the ray striking the surface the
                        // contour lies on. A DivideByZeroException anywhere in the block drops the
                        // contour.
                        rayCaster.FirstIntersection(new Ray(scene.Camera.Position, norm), out t);
                        if (t + tolerance >= direction.GetLength())
                        {
                            visibleContours.Add(contour);
                        }
                    }
                    catch (DivideByZeroException)
                    { }
                }
                else
                {
                    int total = 0;
                    int visible = 0;
                
                    // Samples interior vertices about a quarter of the count apart; with 20
                    // vertices, maxStep is 5 and vertices 3, 8, 13 and 18 are tested. With 3
                    // vertices only vertex 1 is tested.
                    int maxStep = Math.Max(contour.Count / 4, 1);
                    for (int i = maxStep / 2 + 1; i < contour.Count - 1; i += maxStep)
                    {
                        try
                        {
                            Vector3F direction = contour[i].Position - scene.Camera.Position;
                            float length = direction.GetLength();
                            Vector3F norm = new Vector3F(direction.X / length, direction.Y / length, 
                                direction.Z / length);
                            rayCaster.FirstIntersection(new Ray(scene.Camera.Position, norm), out t);
                            if (t + tolerance >= length)
                            {
                                ++visible;
                            }
                            ++total;
                        }
                        catch (DivideByZeroException)
                        { }
                    }

                    // At least half the samples must pass. If every sample threw, total is 0, 0/0
                    // is NaN and the comparison fails, so the contour is dropped.
                    if ((float)visible / total >= 0.5f)
                    {
                        visibleContours.Add(contour);
                    }
                }
            }
            
            return visibleContours;
        }

        /// <summary>
        /// Adds a break point for segment index while keeping the break points of one segment
        /// ordered by squared distance from segmentStart.
        /// </summary>
        static void AddSortedBreakPoint(ContourVertex breakPoint, int index,
            List<ContourVertex> breakPoints, List<int> indices, Vector3F segmentStart)
        {
            // Segments are visited in increasing order, so a new index either starts a run at the
            // end of the list or continues the last run.
            if (breakPoints.Count == 0 || index != indices[indices.Count-1])
            {
                breakPoints.Add(breakPoint);
                indices.Add(index);
            }
            else
            {
                float distance = (breakPoint.Position - segmentStart).GetLengthSquared();
                // Scans back through the last run. A point whose squared distance matches an
                // existing one within ApproxEquals is treated as the same crossing found through
                // another cell and dropped.
                for (int i = breakPoints.Count - 1; i >= 0; --i)
                {
                    float otherDistance = (breakPoints[i].Position - segmentStart).GetLengthSquared();
                    if (MathFunctions.ApproxEquals(distance, otherDistance))
                    {
                        return;
                    }
                    // Everything after position i must belong to the current run; otherwise the
                    // lists are inconsistent and an exception is thrown.
                    if (i + 1 < breakPoints.Count && indices[i+1] != index)
                    {
                        throw new Exception();
                    }
                    if (indices[i] != index || distance > otherDistance)
                    {
                        // Inserting right after the first entry that is closer, or that belongs to
                        // an earlier segment, keeps the run ordered; a run at distances 1 and 9
                        // plus a new point at 4 becomes 1, 4, 9. Appending index to indices is
                        // enough because every entry of the run holds the same value.
                        breakPoints.Insert(i+1, breakPoint);
                        indices.Add(index);
                        return;
                    }
                }
                // The run fills the whole list and the new point is closer than all of it, so it
                // goes first.
                breakPoints.Insert(0, breakPoint);
                indices.Add(index);
            }
        }
        
        #region Static Methods
        
        /// <summary>
        /// Per vertex, weights each principal curvature by the squared cosine between its principal
        /// direction and the unit ray from the camera, then sums them. FindCusps splits contours
        /// where the sign of this value changes.
        /// </summary>
        static TriMesh.VertexDynamicTrait<float> ComputeCuspValue(TriMesh mesh, Camera camera)
        {
            TriMesh.VertexDynamicTrait<float> cuspValue = new TriMesh.VertexDynamicTrait<float>(mesh);
            
            foreach (TriMesh.Vertex vertex in mesh.Vertices)
            {
                try
                {
                    Vector3F cameraDirection = vertex.Traits.Position - camera.Position;
                    cameraDirection.Normalize();
                    float viewDotMinDir = Vector3F.DotProduct(vertex.Traits.MinCurvatureDirection, cameraDirection);
                    float viewDotMaxDir = Vector3F.DotProduct(vertex.Traits.MaxCurvatureDirection, cameraDirection);
                    cuspValue[vertex] = Functions.AvoidZero(
                        vertex.Traits.MinCurvature * viewDotMinDir * viewDotMinDir +
                        vertex.Traits.MaxCurvature * viewDotMaxDir * viewDotMaxDir);
                }
                catch (DivideByZeroException)
                {
                    // When normalizing throws, the vertex gets positive infinity, which sign tests
                    // treat as positive.
                    cuspValue[vertex] = float.PositiveInfinity;
                }
            }
            
            return cuspValue;
        }
        
        /// <summary>
        /// Marks a triangle front-facing when its winding normal points toward the camera, that is,
        /// when its dot with the ray from the camera to the first vertex is negative. It reads
        /// exactly three vertices per face.
        /// </summary>
        TriMesh.FaceDynamicTrait<bool> ComputeFrontFacing(TriMesh mesh, Camera camera)
        {
            TriMesh.FaceDynamicTrait<bool> frontFacing = new TriMesh.FaceDynamicTrait<bool>(mesh);
            TriMesh.Vertex[] vertices = new TriMesh.Vertex[3];
            foreach (TriMesh.Face face in mesh.Faces)
            {
                int i = 0;
                foreach (TriMesh.Vertex vertex in face.Vertices)
                {
                    vertices[i] = vertex;
                    ++i;
                }

                // This cross product equals (p1-p0)×(p2-p0), the normal given by the order of the
                // face's vertices.
                var normal = Vector3F.CrossProduct(vertices[2].Traits.Position - vertices[1].Traits.Position,
                                                   vertices[0].Traits.Position - vertices[2].Traits.Position);
                normal.Normalize();

                try
                {
                    var toPoint = vertices[0].Traits.Position - camera.Position;
                    toPoint.Normalize();
                    frontFacing[face] = Vector3F.DotProduct(normal, toPoint) < 0; // ignore tangential
                } 
                catch (DivideByZeroException)
                {
                    // A face whose ray cannot be normalized counts as back-facing.
                    frontFacing[face] = false;
                }
            }
            
            return frontFacing;
        }

        /// <summary>
        /// Per vertex, the dot of the vertex normal with the unit ray from the camera; it is
        /// negative where the normal faces the camera, and its sign change across a face marks a
        /// smooth contour. Failure to normalize gives positive infinity, as in ComputeCuspValue.
        /// </summary>
        static TriMesh.VertexDynamicTrait<float> ComputeViewDotNormal(TriMesh mesh, Camera camera)
        {
            TriMesh.VertexDynamicTrait<float> viewDotNormal = new TriMesh.VertexDynamicTrait<float>(mesh);
            
            foreach (TriMesh.Vertex vertex in mesh.Vertices)
            {
                try
                {
                    Vector3F viewDirection = vertex.Traits.Position - camera.Position;
                    viewDirection.Normalize();
                    viewDotNormal[vertex] = Functions.AvoidZero(
                        Vector3F.DotProduct(vertex.Traits.Normal, viewDirection)); // ignore grazing
                }
                catch (DivideByZeroException)
                {
                    viewDotNormal[vertex] = float.PositiveInfinity;
                }
            }
            
            return viewDotNormal;
        }

        // Given: Segment(a0,a1), Segment(b0,b1), point c on same plane as Segment(a0,a1)
        // Intersect: plane(c,b0,b1) with plane(c,a0,a1) (aka: plane of Seq(a0,a1) and normal (c,b0,b1))
        // Intersect: Segment(a0,a1) with plane(c,b0,b1)
        static bool FindIntersectionFromView(Vector3F a0, Vector3F a1, Vector3F b0, Vector3F b1, Vector3F c,
                                             out float tA, out float tB)
        {
            // Threshold on squared lengths of the plane normals; the same value is then the
            // tolerance for denominators near zero.
            const float zeroThresholdSquared = 4.7683716e-07f;
            
            // normal of plane (c,b0,b1)
            Vector3F n = Vector3F.CrossProduct(c - b0, c - b1);
            
            // are b0, b1, and c are collinear?
            if (n.GetLengthSquared() < zeroThresholdSquared)
            {
                // Both outputs are NaN on every false return.
                tA = float.NaN;
                tB = float.NaN;
                return false;
            }
            
            float denominator = n.X * (a1.X - a0.X) + n.Y * (a1.Y - a0.Y) + n.Z * (a1.Z - a0.Z);
            
            // is Segment(a0,a1) parallel to plane(c,b0,b1) or a0 is very close to a1?
            if (MathFunctions.ApproxEquals(denominator, 0f, zeroThresholdSquared))
            {
                tA = float.NaN;
                tB = float.NaN;
                return false;
            }
            
            float d = -Vector3F.DotProduct(n, c);
            // Plane n·x + d = 0 through c, solved for the point a0 + tA(a1-a0). Example: c at the
            // origin, b0 (0,-1,1) and b1 (0,1,1) give n (-2,0,0), the plane x = 0; a0 (-1,0,2) and
            // a1 (1,0,2) then give denominator -4 and tA = 0.5.
            tA = -(n.X * a0.X + n.Y * a0.Y + n.Z * a0.Z + d) / denominator;
            
            // is intersection point in front of camera or inside segment with params [0,1]?
            if (tA >= 1.0f || tA < 0.0f)
            {
                tA = float.NaN;
                tB = float.NaN;
                return false;
            }

            // normal of plane (c,a0,a1)
            n = Vector3F.CrossProduct(c - a0, c - a1);

            // are a0, a1, and c are collinear?
            if (n.GetLengthSquared() < zeroThresholdSquared)
            {
                tA = float.NaN;
                tB = float.NaN;
                return false;
            }
            
            // The roles are swapped: Segment(b0,b1) is cut by the plane through c, a0 and a1,
            // which gives tB, the matching point on the other segment.
            denominator = n.X * (b1.X - b0.X) + n.Y * (b1.Y - b0.Y) + n.Z * (b1.Z - b0.Z);
            
            // is Segment(b0,b1) parallel to plane(c,a0,a1) or b0 is very close to b1?
            if (MathFunctions.ApproxEquals(denominator, 0f, zeroThresholdSquared))
            {
                tA = float.NaN;
                tB = float.NaN;
                return false;
            }
            
            d = -Vector3F.DotProduct(n, c);
            tB = -(n.X * b0.X + n.Y * b0.Y + n.Z * b0.Z + d) / denominator;
            
            // is intersection point in front of camera or inside segment with params [0,1]?
            if (tB >= 1.0f || tB < 0.0f)
            {
                tA = float.NaN;
                tB = float.NaN;
                return false;
            }
            
            // Both parameters lie in [0, 1), so a crossing exactly at a segment's end vertex is
            // reported for the segment that starts there, not for both.
            return true;
        }
        
        /// <summary>
        /// Given the face just entered and the edge it was entered by, finds the edge where the
        /// contour leaves, steps face across it and returns the zero crossing on it.
        /// </summary>
        static void FollowContour(TriMesh.VertexDynamicTrait<float> viewDotNormal, ref TriMesh.Face face, 
            ref TriMesh.Edge separatingEdge, out Vector3F point)
        {
            TriMesh.Vertex otherVertex = null;
            foreach (TriMesh.Vertex vertex in face.Vertices)
            {
                if (vertex != separatingEdge.Vertex0 && vertex != separatingEdge.Vertex1)
                {
                    otherVertex = vertex;
                    break;
                }
            }
            
            float otherValue = viewDotNormal[otherVertex];
            float value;
            TriMesh.Vertex vertexOfValue;
            // The entry edge's vertices have opposite signs, so exactly one of them differs from
            // otherVertex; the edge joining that pair is the exit.
            if ((otherValue > 0.0f) != (viewDotNormal[separatingEdge.Vertex0] > 0.0f))
            {
                value = viewDotNormal[separatingEdge.Vertex0];
                vertexOfValue = separatingEdge.Vertex0;
            }
            else
            {
                value = viewDotNormal[separatingEdge.Vertex1];
                vertexOfValue = separatingEdge.Vertex1;
            }
            
            separatingEdge = otherVertex.FindEdgeTo(vertexOfValue);
            // Moves to whichever face of the exit edge is not the current one; at a boundary that
            // face is null, which ends the walk in FindSmooth.
            if (separatingEdge.Face0 != face)
            {
                face = separatingEdge.Face0;
            }
            else
            {
                face = separatingEdge.Face1;
            }
            
            otherValue = Math.Abs(otherValue);
            value = Math.Abs(value);
            // Zero crossing of the value interpolated linearly between otherVertex and
            // vertexOfValue.
            point = (otherValue * vertexOfValue.Traits.Position + value * otherVertex.Traits.Position) / (otherValue + value);
        }

        /// <summary>
        /// Tests one triangle for a sign change of viewDotNormal and, if found, takes the first
        /// crossing edge in the order (0,1) then (0,2). It moves face to the neighbor across that
        /// edge and returns the crossing point. When vertex 0 matches both others, all three signs
        /// agree and there is no contour.
        /// </summary>
        static bool HasContour(TriMesh.VertexDynamicTrait<float> viewDotNormal, ref TriMesh.Face face, 
            out TriMesh.Edge separatingEdge, out Vector3F point)
        {
            TriMesh.Vertex[] vertices = new TriMesh.Vertex[3];
            float[] values = new float[3];
            
            int i = 0;
            foreach (TriMesh.Vertex vertex in face.Vertices)
            {
                vertices[i] = vertex;
                values[i] = viewDotNormal[vertex];
                ++i;
            }
            
            int vertexIndex0, vertexIndex1;
            if ((values[0] > 0.0f) != (values[1] > 0.0f))
            {
                vertexIndex0 = 0;
                vertexIndex1 = 1;
            }
            else if ((values[0] > 0.0f) != (values[2] > 0.0f))
            {
                vertexIndex0 = 0;
                vertexIndex1 = 2;
            }
            else
            {
                separatingEdge = null;
                point = new Vector3F();
                return false;
            }
            
            separatingEdge = vertices[vertexIndex0].FindEdgeTo(vertices[vertexIndex1]);
            if (separatingEdge.Face0 != face)
            {
                face = separatingEdge.Face0;
            }
            else
            {
                face = separatingEdge.Face1;
            }
            
            values[vertexIndex0] = Math.Abs(values[vertexIndex0]);
            values[vertexIndex1] = Math.Abs(values[vertexIndex1]);
            // Values 0.2 and -0.6 give point = (0.2*p1 + 0.6*p0)/0.8 = 0.75 p0 + 0.25 p1, a
            // quarter of the way from p0 to p1, where the line through 0.2 and -0.6 reaches zero.
            point = (values[vertexIndex0] * vertices[vertexIndex1].Traits.Position + 
                values[vertexIndex1] * vertices[vertexIndex0].Traits.Position) / 
                (values[vertexIndex0] + values[vertexIndex1]);
            
            return true;
        }
        
        /// <summary>
        /// Applies the parameter at which viewDotNormal crosses zero on edge to the two vertices'
        /// cusp values, so each contour vertex gets the cusp value of its own position.
        /// </summary>
        static float InterpolateCuspValue(TriMesh.Edge edge, TriMesh.VertexDynamicTrait<float> viewDotNormal, 
            TriMesh.VertexDynamicTrait<float> cuspValue)
        {
            float t = Functions.ZeroCrossing(viewDotNormal[edge.Vertex0], viewDotNormal[edge.Vertex1]);
            return InterpolationFunctions.Linear(cuspValue[edge.Vertex0], cuspValue[edge.Vertex1], t);
        }
        
        /// <summary>
        /// Picks the start face's other crossing edge, the one HasContour did not take. When
        /// HasContour took (0,1), this takes (0,2) if vertex 0 differs from both others, else
        /// (1,2); when HasContour took (0,2), this takes (1,2). It then steps across that edge as
        /// HasContour does.
        /// </summary>
        static void ReverseContour(TriMesh.VertexDynamicTrait<float> viewDotNormal, ref TriMesh.Face face, 
            out TriMesh.Edge separatingEdge, out Vector3F point)
        {
            TriMesh.Vertex[] vertices = new TriMesh.Vertex[3];
            float[] values = new float[3];
            
            int i = 0;
            foreach (TriMesh.Vertex vertex in face.Vertices)
            {
                vertices[i] = vertex;
                values[i] = viewDotNormal[vertex];
                ++i;
            }
            
            int vertexIndex0, vertexIndex1;
            if ((values[0] > 0.0f) != (values[1] > 0.0f))
            {
                if ((values[0] > 0.0f) != (values[2] > 0.0f))
                {
                    vertexIndex0 = 0;
                    vertexIndex1 = 2;
                }
                else
                {
                    vertexIndex0 = 1;
                    vertexIndex1 = 2;
                }
            }
            else
            {
                vertexIndex0 = 1;
                vertexIndex1 = 2;
            }
            
            separatingEdge = vertices[vertexIndex0].FindEdgeTo(vertices[vertexIndex1]);
            if (separatingEdge.Face0 != face)
            {
                face = separatingEdge.Face0;
            }
            else
            {
                face = separatingEdge.Face1;
            }
            
            values[vertexIndex0] = Math.Abs(values[vertexIndex0]);
            values[vertexIndex1] = Math.Abs(values[vertexIndex1]);
            point = (values[vertexIndex0] * vertices[vertexIndex1].Traits.Position + 
                values[vertexIndex1] * vertices[vertexIndex0].Traits.Position) / 
                (values[vertexIndex0] + values[vertexIndex1]);
        }
        
        #endregion Static Methods
        
        /// <summary>
        /// Cell coordinates in the occlusion grid: X is the column, Y the row.
        /// </summary>
        struct BinIndex
        {
            #region Fields
            
            public int X;
            public int Y;
            
            #endregion Fields
            #region Constructors
            
            public BinIndex(int x, int y)
            {
                X = x;
                Y = y;
            }
            
            #endregion Constructors
        }
        
        /// <summary>
        /// Names the segment from vertex Segment to vertex (Segment+1) % Count of Contour; it is
        /// the key type of binAssignments and the entry type of the cells.
        /// </summary>
        struct ContourSegment
        {
            public Contour Contour;
            public int Segment;
            
            #region Constructors
            
            public ContourSegment(Contour contour, int segment)
            {
                this.Contour = contour;
                Segment = segment;
            }
            
            #endregion Constructors
            #region Methods
            
            /// <summary>
            /// Combines the contour's hash with the segment number; equality stays the default
            /// field-by-field struct comparison.
            /// </summary>
            public override int GetHashCode()
            {
                return Contour.GetHashCode() ^ Segment.GetHashCode();
            }

            #endregion
        }
        
        #endregion Methods
    }
}
