/*
 * Casts rays from a pinhole camera into a scene of mesh elements and maps points between image,
 * camera, model and world space. The constructor fixes the near-plane rectangle from the vertical
 * field of view, and ray generation, projection and outcode clipping all derive from that
 * rectangle and the near and far distances. Update or UpdateAll must run before FirstIntersection.
 * They lazily build per-mesh face groups with bounding spheres and per-element mesh copies, and
 * they refresh the entries whose transform changed. A ray query then culls by element sphere, then
 * by face-group sphere, then tests triangles, keeping the nearest hit.
 */
using System;
using System.Collections.Generic;

using Sharp3D.Math.Core;
using Sharp3D.Math.Geometry3D;

using Fenlefen.Meshes.Custom.TriangleMeshes;
using Fenlefen.Meshes.Generic;
using Fenlefen.Utilities;

namespace Fenlefen.Meshes.Custom.TriangleMeshes.Scenes {
    public class RayCaster {
        private Scene scene;
        private int width;
        private int height;
        /// <summary>
        /// Full width and height of the image rectangle on the near plane, in camera-space units.
        /// </summary>
        private float xBorderLength;
        private float yBorderLength;
        private float near;
        private float far;
        /// <summary>
        /// One entry per scene element, created on the first Update or UpdateAll: a private copy of
        /// the element's mesh holding world-space positions, and the transform last applied to it.
        /// The transforms array starts with null entries.
        /// </summary>
        private TriMesh[] transformedMeshes;
        private Transform[] transforms;
        /// <summary>
        /// faceGroups is indexed by mesh and holds model-space groups. transformedFaceGroups is
        /// indexed by element and mirrors its mesh's groups in the same order with world-space
        /// spheres, so index k names the same group in both.
        /// </summary>
        private List<FaceGroup>[] faceGroups;
        private List<TransformedFaceGroup>[] transformedFaceGroups;
        
        public RayCaster(Scene scene, int width, int height,
                float fieldOfView, float nearDistance, float farDistance) {
            if (width <= 0) {
                throw new ArgumentOutOfRangeException(
                        "width", "Width must be positive.");
            }
            if (height <= 0) {
                throw new ArgumentOutOfRangeException(
                        "height", "Height must be positive.");
            }
            if (nearDistance <= 0) {
                throw new ArgumentOutOfRangeException(
                        "nearDistance", "Near distance must be positive.");
            }
            if (farDistance <= 0) {
                throw new ArgumentOutOfRangeException(
                        "farDistance", "Far distance must be positive.");
            }
            
            this.scene = scene;
            this.width = width;
            this.height = height;
            this.near = nearDistance;
            this.far = farDistance;
            // fieldOfView is the vertical angle in degrees; multiplying by pi / 360 gives half the
            // angle in radians, so this is 2 * near * tan(fov / 2). For fov 90 and near 1 the
            // height is 2, and at 640 by 480 the width is then 2 * 640 / 480, about 2.667.
            this.yBorderLength = nearDistance * MathFunctions.Tan(fieldOfView *
                    (float)Math.PI / 360) * 2;
            this.xBorderLength = yBorderLength * width / height;
        }
        
        /// <summary>
        /// The four bounds are half the near-plane extents with opposite signs, so the rectangle is
        /// centred on the view axis and Left + Right and Top + Bottom are zero.
        /// </summary>
        public float Bottom {
            get { return -yBorderLength * 0.5f; }
        }
        
        public float Far {
            get { return far; }
        }
        
        public float Left {
            get { return -xBorderLength * 0.5f; }
        }
        
        public float Near {
            get { return near; }
        }
        
        public float Right {
            get { return xBorderLength * 0.5f; }
        }
        
        public float Top {
            get { return yBorderLength * 0.5f; }
        }
        
        /// <summary>
        /// Null until Update or UpdateAll has run.
        /// </summary>
        public TriMesh[] TransformedMeshes {
            get { return transformedMeshes; }
        }
        
        public Ray CameraToImagePlaneRay(float x, float y) {
            return CameraToImagePlaneRay(x, y, scene.Camera.Rotation.ToMatrix());
        }

        /// <summary>
        /// Aims from the camera position through the near-plane point of pixel (x, y), rotated into
        /// world space. Accepting the rotation matrix lets a caller build it once for many rays.
        /// Because the direction is normalized, intersection distances come out in world units.
        /// </summary>
        public Ray CameraToImagePlaneRay(float x, float y,
                Matrix3F cameraRotationMatrix) {
            Vector3F direction = ImagePlaneToCameraSpace(x, y);
            direction = cameraRotationMatrix * direction;
            direction.Normalize();
            
            return new Ray(scene.Camera.Position, direction);

        }

        public Outcode ClipOutcode(Vector3F p) {
            // Camera space looks down -Z, so visible points have negative Z and depthScale is negative.
            // Each side test scales the near-plane border to the point's depth.
            float depthScale = p.Z / Near;
            Outcode outcode = Outcode.Inside;

            // Example with Near 1 and Top 0.5: the point (0, 3, -4) gives depthScale -4 and -3 + 2
            // = -1, so it is flagged as above the top plane.
            if (-p.Y - Top * depthScale < 0) {
                outcode |= Outcode.Top;
            }
            if (p.Y + Bottom * depthScale < 0) {
                outcode |= Outcode.Bottom;
            }
            if (-p.X - Right * depthScale < 0) {
                outcode |= Outcode.Right;
            }
            if (p.X + Left * depthScale < 0) {
                outcode |= Outcode.Left;
            }
            // Near is set for points with Z above -Near, between the camera and the near plane;
            // Far is set for points with Z below -Far.
            if (-p.Z - Near < 0) {
                outcode |= Outcode.Near;
            }
            if (p.Z + Far < 0) {
                outcode |= Outcode.Far;
            }
            
            return outcode;
        }

        /// <summary>
        /// Returns the element whose transformed mesh the ray hits first, with its distance, or
        /// null with distance left at positive infinity. It reads transformedMeshes and the face
        /// groups built by Update, indexed in step with scene.Elements.
        /// </summary>
        public Element FirstIntersection(Ray ray, out float distance) {
            distance = float.PositiveInfinity;
            Element e = null;
            float d;

            for (int i = 0; i < scene.Elements.Count; i++) {
                // An element is skipped only when the ray misses its bounding sphere and the ray
                // origin is not inside it; the sphere entry distance is not used for culling at
                // this level.
                if (!IntersectSphere(ray,
                        transformedMeshes[i].Traits.BoundingSphere, out d) &&
                        (!((ray.Origin -
                        transformedMeshes[i].Traits.BoundingSphere.Center).
                        GetLengthSquared() < transformedMeshes[i].Traits.
                        BoundingSphere.Radius *
                        transformedMeshes[i].Traits.BoundingSphere.Radius))) {
                    
                    continue;
                }
        
                // Each element is searched with its own unbounded start, so the comparison below
                // picks the nearest hit over all elements.
                if (IntersectTransformedMesh(ray, i, out d)) {
                    if (d < distance) {
                        e = scene.Elements[i];
                        distance = d;
                    }
                }
            }
            return e;
        }
        
        /// <summary>
        /// Maps pixel coordinates 0 to width - 1 and 0 to height - 1 linearly across the near-plane
        /// rectangle at Z = -near. With width 640 and xBorderLength 2.667, x = 0 gives -1.333 and x
        /// = 639 gives 1.333.
        /// </summary>
        public Vector3F ImagePlaneToCameraSpace(float x, float y) {
            return new Vector3F(
                    xBorderLength * (x / (width - 1)) - xBorderLength * 0.5f,
                    yBorderLength * (y / (height - 1)) - yBorderLength * 0.5f,
                    -near);
        }
        

        /// <summary>
        /// Uses the element's current transform, not the copy stored by Update.
        /// </summary>
        public Vector3F ModelSpaceToWorldSpace(Element e, Vector3F point) {
            return Functions.TransformPoint(e.Transform.ToMatrix(), point);
        }
        
        /// <summary>
        /// Builds a perspective projection matrix in the layout of the OpenGL frustum matrix. It
        /// scales x and y by 2 * near over the extent, and after the divide by w = -Z it maps Z =
        /// -Near to -1 and Z = -Far to 1. The third-column x and y terms are zero here because the
        /// bounds are symmetric.
        /// </summary>
        public Matrix4F ProjectionMatrix() {
            float xScaleInv = 1f / (Right - Left);
            float yScaleInv = 1f / (Top - Bottom);
            float zScaleInv = 1f / (Far - Near);

            return new Matrix4F(
                    2f * near * xScaleInv, 0, (Right + Left) * xScaleInv, 0,
                    0, 2f * near * yScaleInv, (Top + Bottom) * yScaleInv, 0,
                    0, 0, -(Far + near) * zScaleInv,
                        -(2f * Far * near) * zScaleInv,
                    0, 0, -1.0f, 0);
        }

        /// <summary>
        /// Uses the camera's current world-to-camera matrix; the overload accepts a precomputed
        /// one.
        /// </summary>
        public Vector2F ProjectToImagePlane(Vector3F point) {
            return ProjectToImagePlane(point, scene.Camera.WorldToCameraMatrix());
        }

        /// <summary>
        /// Inverse of ImagePlaneToCameraSpace: the camera-space point is scaled onto the near plane
        /// by -near / Z and mapped back to pixels. With near 1, width 640 and xBorderLength 2.667,
        /// camera X 0.5 at Z -2 lands at 0.25 on the near plane, which gives x = 0.25 * 639 / 2.667
        /// + 319.5, about 379.4.
        /// </summary>
        public Vector2F ProjectToImagePlane(Vector3F point,
                Matrix4F worldToCameraMatrix) {
            Vector4F cameraPoint = worldToCameraMatrix *
                    new Vector4F(point.X, point.Y, point.Z, 1);

            // This divides by the camera-space Z, so points with Z = 0 give infinities. The
            // negation flips the sign because visible Z is negative. The offset is (width - 1) * 0.5,
            // as in ImagePlaneToCameraSpace.
            float x = -cameraPoint.X * near * (width - 1) /
                    (cameraPoint.Z * xBorderLength) + (width - 1) * 0.5f;
            float y = -cameraPoint.Y * near * (height - 1) /
                    (cameraPoint.Z * yBorderLength) + (height - 1) * 0.5f;

            return new Vector2F(x, y);
        }

        /// <summary>
        /// Lazily creates the face groups and mesh copies. For each element whose transform differs
        /// from the one last applied, it recomputes the copy's positions and bounding sphere,
        /// stores a copy of the transform, and refreshes group spheres. The arrays are sized on the
        /// first call, so the number of elements and meshes must stay fixed afterwards.
        /// </summary>
        public void Update() {
            // Compute transformed meshes that have changed
            if (faceGroups == null) {
                InitializeFaceGroups();
            }
            if (transformedMeshes == null) {
                InitializeTransformedMeshes();
            }
            
            for (int i = 0; i < scene.Elements.Count; i++) {
                if (transforms[i] != scene.Elements[i].Transform) {
                    scene.Elements[i].
                            ComputeTransformedMeshPosition(transformedMeshes[i]);

                    transformedMeshes[i].Traits.BoundingSphere =
                            scene.Elements[i].
                            ComputeTransformedBoundingSphere();

                    // This stored copy is what the next call compares against, so unchanged
                    // elements are skipped.
                    transforms[i] = scene.Elements[i].Transform.Copy();
                    // TransformFaceGroup recomputes the group spheres of every element from each
                    // element's current transform, not only those of element i.
                    TransformFaceGroup(i);
                }
            }
        }

        /// <summary>
        /// Same flow as Update, but it calls ComputeTransformedMesh instead of
        /// ComputeTransformedMeshPosition and leaves the copy's bounding sphere unchanged.
        /// </summary>
        public void UpdateAll() {
            if (faceGroups == null) {
                InitializeFaceGroups();
            }
            if (transformedMeshes == null) {
                InitializeTransformedMeshes();
            }
            
            for (int i = 0; i < transformedMeshes.Length; i++) {
                if (transforms[i] != scene.Elements[i].Transform) {
                    scene.Elements[i].
                            ComputeTransformedMesh(transformedMeshes[i]);
                    transforms[i] = scene.Elements[i].Transform.Copy();
                    TransformFaceGroup(i);
                }
            }
        }
        
        
        /// <summary>
        /// Turns the parameters from ViewFrustumIntersections into world-space points by
        /// interpolating between the endpoints; the result holds zero, one or two points.
        /// </summary>
        public Vector3F[] ViewFrustumIntersectionPositions(Vector3F pointA,
                Vector3F pointB) {
            float[] fs = ViewFrustumIntersections(pointA, pointB);
            Vector3F[] ps = new Vector3F[fs.Length];
            for (int i = 0; i < fs.Length; i++) {
                ps[i] = InterpolationFunctions.Linear(pointA, pointB, fs[i]);
            }
            return ps;
        }
        
        /// <summary>
        /// Clips the world-space segment from pointA to pointB against the frustum in camera space,
        /// in Cohen-Sutherland style, and returns the crossing parameters, where 0 is A and 1 is B.
        /// </summary>
        public float[] ViewFrustumIntersections(Vector3F pointA,
                Vector3F pointB) {
            Matrix4F cameraTransform = scene.Camera.WorldToCameraMatrix();
            Vector3F a = Functions.TransformPoint(cameraTransform, pointA);
            Vector3F b = Functions.TransformPoint(cameraTransform, pointB);
            Outcode outcodeA = ClipOutcode(a), outcodeB = ClipOutcode(b);

            // A shared outcode bit means both ends lie beyond the same plane.
            if ((outcodeA | outcodeB) == Outcode.Inside || ((outcodeA & outcodeB) != 0)) {
                // No clipping necessary or line is entirely clipped
                return new float[] { };
            }

            // Compute inner intersection
            float t1 = 0, t2 = 1;
            
            // Top
            if ((outcodeA & Outcode.Top) != 0 &&
                    ((outcodeB & Outcode.Top) == 0)) {
                // Each plane is n . p + d = 0 and matches its ClipOutcode boundary; here -y - (Top
                // / Near) z = 0. If A is outside a plane and B is inside, the crossing is an entry
                // and raises t1. If A is inside and B is outside, it is an exit and lowers t2.
                t1 = Math.Max(t1, LinePlaneIntersection(a, b,
                        new Vector3F(0, -1, -Top / Near), 0));
            }
            else if ((outcodeA & Outcode.Top) == 0 &&
                    ((outcodeB & Outcode.Top) != 0)) {
                t2 = Math.Min(t2, LinePlaneIntersection(a, b,
                        new Vector3F(0, -1, -Top / Near), 0));
            }
            
            // Bottom
            if ((outcodeA & Outcode.Bottom) != 0 &&
                    ((outcodeB & Outcode.Bottom) == 0)) {
                t1 = Math.Max(t1, LinePlaneIntersection(a, b,
                        new Vector3F(0, 1, Bottom / Near), 0));
            }
            else if ((outcodeA & Outcode.Bottom) == 0 &&
                    ((outcodeB & Outcode.Bottom) != 0)) {
                t2 = Math.Min(t2, LinePlaneIntersection(a, b,
                        new Vector3F(0, 1, Bottom / Near), 0));
            }
            
            // Right
            if ((outcodeA & Outcode.Right) != 0 &&
                    ((outcodeB & Outcode.Right) == 0)) {
                t1 = Math.Max(t1, LinePlaneIntersection(a, b,
                        new Vector3F(-1, 0, -Right / Near), 0));
            }
            else if ((outcodeA & Outcode.Right) == 0 &&
                    ((outcodeB & Outcode.Right) != 0)) {
                t2 = Math.Min(t2, LinePlaneIntersection(a, b,
                        new Vector3F(-1, 0, -Right / Near), 0));
            }
            
            // Left
            if ((outcodeA & Outcode.Left) != 0 &&
                    ((outcodeB & Outcode.Left) == 0)) {
                t1 = Math.Max(t1, LinePlaneIntersection(a, b,
                        new Vector3F(1, 0, Left / Near), 0));
            }
            else if ((outcodeA & Outcode.Left) == 0 &&
                    ((outcodeB & Outcode.Left) != 0)) {
                t2 = Math.Min(t2, LinePlaneIntersection(a, b,
                        new Vector3F(1, 0, Left / Near), 0));
            }

            // Near
            if ((outcodeA & Outcode.Near) != 0 &&
                    ((outcodeB & Outcode.Near) == 0)) {
                // The near plane is z = -Near, written as normal (0, 0, -1) with offset -Near.
                t1 = Math.Max(t1, LinePlaneIntersection(a, b,
                        new Vector3F(0, 0, -1), -Near));
            }
            else if ((outcodeA & Outcode.Near) == 0 &&
                    ((outcodeB & Outcode.Near) != 0)) {
                t2 = Math.Min(t2, LinePlaneIntersection(a, b,
                        new Vector3F(0, 0, -1), -Near));
            }

            // Far
            if ((outcodeA & Outcode.Far) != 0 &&
                    ((outcodeB & Outcode.Far) == 0)) {
                // The far plane is z + Far = 0.
                t1 = Math.Max(t1, LinePlaneIntersection(a, b,
                        new Vector3F(0, 0, 1), Far));
            }
            else if ((outcodeA & Outcode.Far) == 0 &&
                    ((outcodeB & Outcode.Far) != 0)) {
                t2 = Math.Min(t2, LinePlaneIntersection(a, b,
                        new Vector3F(0, 0, 1), Far));
            }
            
            // With one endpoint inside there is a single crossing: t1 when A is the outside end,
            // otherwise t2. Example: if A is inside and B is beyond the far plane, with the plane
            // crossed halfway along, then t2 = 0.5 and the result is { 0.5 }.
            if (outcodeA == Outcode.Inside || outcodeB == Outcode.Inside) {
                // One point is inside
                if (t1 > 0) {
                    return new float[] { t1 };
                }
                else {
                    return new float[] { t2 };
                }
            }
            else {
                // Both points are outside
                if (t1 + 1e-06f > t2) {
                    // Both ends are outside, so the segment is visible only if it enters at t1
                    // before leaving at t2 by more than 1e-6. Otherwise it passes outside the
                    // frustum, for example around a corner.
                    return new float[] { };
                }
                else {
                    return new float[] { t1, t2 };
                }
            }
        }
        
        public Vector3F WorldSpaceToModelSpace(Element e, Vector3F point) {
            return Functions.TransformPoint(
                    e.Transform.ToInverseMatrix(), point);
        }
        
        
        
        
        
        
        /// <summary>
        /// Partitions each mesh's faces into groups of up to 64 adjacent faces by breadth-first
        /// search from each unassigned face, recording each face's group in a per-face trait. The
        /// search stops once a group is full. The queue is then cleared, so the faces left over
        /// start new groups when the outer loop reaches them.
        /// </summary>
        private void InitializeFaceGroups() {
            faceGroups = new List<FaceGroup>[scene.Meshes.Count];
            transformedFaceGroups =
                    new List<TransformedFaceGroup>[scene.Elements.Count];
            
            for (int i = 0; i < scene.Meshes.Count; i++) {
                faceGroups[i] = new List<FaceGroup>();
            
                TriMesh.FaceDynamicTrait<FaceGroup> marked =
                        new TriMesh.FaceDynamicTrait<FaceGroup>(scene.Meshes[i]);
                Queue<TriMesh.Face> faceQueue =
                        new Queue<TriMesh.Face>();
                
                foreach (TriMesh.Face f in scene.Meshes[i].Faces) {
                    if (marked[f] != null) {
                        continue;
                    }
                    
                    FaceGroup fg = new FaceGroup();
                    faceQueue.Enqueue(f);
                    // A face may be queued more than once; the marked check on dequeue adds it
                    // only once.
                    while (faceQueue.Count > 0 && fg.Faces.Count < 64) {
                        TriMesh.Face f2 = faceQueue.Dequeue();
                        if (marked[f2] == null) {
                            fg.Faces.Add(f2);
                            marked[f2] = fg;
                        }
                        foreach (TriMesh.Face f3 in f2.Faces) {
                            if (f3 != null && marked[f3] == null) {
                                faceQueue.Enqueue(f3);
                            }
                        }
                    }
                    faceQueue.Clear();
                    
                    // Merge single-face groups with neighboring groups
                    bool removed = false;
                    // A group of one means every non-null neighbour was already assigned, since an
                    // unassigned neighbour would have been queued and added. The face joins the
                    // group of its first non-null neighbour, and a face with no neighbours keeps
                    // its own group.
                    if (fg.Faces.Count == 1) {
                        TriMesh.Face f2 = fg.Faces[0], f3 = f2.GetFace(0);
                        for (int j = 1; j < f2.FaceCount && f3 == null; j++) {
                            f3 = f2.GetFace(j);
                        }
                        if (f3 != null) {
                            marked[f3].Faces.Add(f2);
                            removed = true;
                        }
                    }
                    
                    if (!removed) {
                        faceGroups[i].Add(fg);
                    }
                }
                
                // Compute bounding spheres based on longest radius
                foreach (FaceGroup fg in faceGroups[i]) {
                    // The center is the midpoint of the axis-aligned box around the group's
                    // model-space vertices. The radius is the distance to the farthest vertex plus
                    // 1e-5. Example: vertices spanning 0 to 2 in x and y at z = 0 give center (1,
                    // 1, 0) and radius about 1.414.
                    Vector3F max = new Vector3F(
                            float.NegativeInfinity,
                            float.NegativeInfinity,
                            float.NegativeInfinity),
                    min = new Vector3F(
                            float.PositiveInfinity,
                            float.PositiveInfinity,
                            float.PositiveInfinity);
                    
                    foreach (TriMesh.Face f in fg.Faces) {
                        foreach (TriMesh.Vertex v in f.Vertices) {
                            for (int j = 0; j < 3; j++) {
                                if (v.Traits.Position[j] > max[j]) {
                                    max[j] = v.Traits.Position[j];
                                }
                                if (v.Traits.Position[j] < min[j]) {
                                    min[j] = v.Traits.Position[j];
                                }
                            }
                        }
                    }
                    
                    Vector3F center = (min + max) * 0.5f;
                    fg.BoundingSphere.Center = center;
                    float radiusSquared = 0;
                    
                    foreach (TriMesh.Face f in fg.Faces) {
                        foreach (TriMesh.Vertex v in f.Vertices) {
                            float distanceSquared = (v.Traits.Position - center).
                                    GetLengthSquared();
                            if (distanceSquared > radiusSquared) {
                                radiusSquared = distanceSquared;
                            }
                        }
                    }
                    
                    fg.BoundingSphere.Radius =
                            (float)Math.Sqrt(radiusSquared) + 1e-05f;
                }
            }
            
            // Each element gets face-index lists for its mesh's groups in the same order;
            // TransformFaceGroup fills in their spheres later.
            for (int i = 0; i < scene.Elements.Count; i++) {
                List<FaceGroup> fgs = faceGroups[scene.Elements[i].MeshIndex];
                
                transformedFaceGroups[i] = new List<TransformedFaceGroup>();
                for (int j = 0; j < fgs.Count; j++) {
                    transformedFaceGroups[i].Add(new TransformedFaceGroup());
                    for (int k = 0; k < fgs[j].Faces.Count; k++) {
                        transformedFaceGroups[i][j].FaceIndices.Add(
                                fgs[j].Faces[k].Index);
                    }
                }
            }
        }
        
        /// <summary>
        /// Each element gets its own copy because the copy is overwritten with that element's
        /// world-space positions.
        /// </summary>
        private void InitializeTransformedMeshes() {
            transforms = new Transform[scene.Elements.Count];
            transformedMeshes = new TriMesh[scene.Elements.Count];
            for (int i = 0; i < scene.Elements.Count; i++) {
                transformedMeshes[i] = scene.Elements[i].Mesh.Copy();
            }
        }
        
        /// <summary>
        /// Tests every face, passing the best distance so far as the bound, so a later face counts
        /// only if it is no farther.
        /// </summary>
        private bool IntersectMesh(Ray ray, TriMesh mesh, out float distance) {
            distance = float.PositiveInfinity;
            TriMesh.Face hitFace = null;
            float d;
            
            foreach (TriMesh.Face f in mesh.Faces) {
                if (IntersectTriangle(ray, f, distance, out d)) {
                    hitFace = f;
                    distance = d;
                }
            }
            
            return hitFace != null;
        }
        
        private bool IntersectSphere(Ray ray, Sphere sphere, out float distance) {
            distance = 0;
            bool intersect = true;
            // Solves |o + t d - center|^2 = r^2 as a quadratic in t. A negative discriminant means
            // the ray's line misses the sphere. Otherwise t1 is the larger root and t2 the
            // smaller. When both roots are ahead, the distance is the nearer one; when both are
            // behind, the sphere lies behind the origin.
            float a = Vector3F.DotProduct(ray.Direction, ray.Direction),
                b = Vector3F.DotProduct(2 * ray.Direction, ray.Origin - sphere.Center),
                c = Vector3F.DotProduct(ray.Origin - sphere.Center, ray.Origin - sphere.Center) - sphere.Radius * sphere.Radius,
                bb4ac = b * b - 4 * a * c;
            
            if (bb4ac < 0) {
                intersect = false;
            }
            else {
                float r = (float)Math.Sqrt(bb4ac);
                float t1 = (-b + r) / (2 * a),
                    t2 = (-b - r) / (2 * a);
                
                if (t1 > 0 && t2 > 0) {
                    distance = Math.Min(t1, t2);
                }
                else if (t1 > 0 && t2 <= 0) {
                    // The origin is inside the sphere, so any triangle in it may be hit at once.
                    distance = 0;
                }
                else if (t1 <= 0 && t2 > 0) {
                    distance = t1;
                }
                else {
                    intersect = false;
                }
            }
            
            return intersect;
        }
        
        /// <summary>
        /// Searches one element's world-space face groups. A group is skipped when the ray misses
        /// its sphere or enters it no nearer than the best hit so far. Its triangles are tested
        /// with that best hit as the bound, so distance only decreases.
        /// </summary>
        private bool IntersectTransformedMesh(Ray ray, int elementIndex, out float distance) {
            distance = float.PositiveInfinity;
            TriMesh.Face hitFace = null;
            float d;

            foreach (TransformedFaceGroup fg in
                    transformedFaceGroups[elementIndex]) {
                if (!IntersectSphere(ray, fg.BoundingSphere, out d) ||
                        d >= distance) {
                    continue;
                }
                
                foreach (int f in fg.FaceIndices) {
                    if (IntersectTriangle(ray,
                            transformedMeshes[elementIndex].Faces[f],
                            distance, out d)) {
                        
                        hitFace = transformedMeshes[elementIndex].Faces[f];
                        distance = d;
                    }
                }
            }
            
            return hitFace != null;
        }
        
        /// <summary>
        /// Returns whether the ray hits the triangle's front side at a distance in (0,
        /// maxDistance], measured in multiples of the ray direction's length.
        /// </summary>
        private bool IntersectTriangle(Ray ray, TriMesh.Face face,
                float maxDistance, out float distance) {
            distance = 0;
            Vector3F a = face.GetVertex(0).Traits.Position,
                    b = face.GetVertex(1).Traits.Position,
                    c = face.GetVertex(2).Traits.Position;
            
            // Quick distance check
            float minDist = (a - ray.Origin).GetLengthSquared();
            minDist = Math.Min(minDist, (b - ray.Origin).GetLengthSquared());
            minDist = Math.Min(minDist, (c - ray.Origin).GetLengthSquared());
            // Every point of the triangle lies within its longest edge of the nearest vertex, so
            // the triangle is rejected only when even that leaves it beyond maxDistance.
            float longestEdge = (float)Math.Sqrt(Math.Max((a - b).GetLengthSquared(),
                    Math.Max((b - c).GetLengthSquared(), (c - a).GetLengthSquared())));
            // Example: nearest vertex 10 away, longest edge 3, maxDistance 6; 10 - 3 = 7 exceeds
            // 6, so the triangle is skipped before any further work.
            if ((float)Math.Sqrt(minDist) - longestEdge > maxDistance) {
                return false;
            }
            
            // Backface culling
            Vector3F normal = Vector3F.CrossProduct(c - b, a - c);
            normal.Normalize();
            if (Vector3F.DotProduct(normal, ray.Direction) > 0) {
                return false;
            }

            // Compute intersection
            float v1x = a.X - b.X, v1y = a.Y - b.Y, v1z = a.Z - b.Z,
                    v2x = a.X - c.X, v2y = a.Y - c.Y, v2z = a.Z - c.Z,
                    dx = ray.Direction.X, dy = ray.Direction.Y, dz = ray.Direction.Z,
                    oax = a.X - ray.Origin.X, oay = a.Y - ray.Origin.Y,
                    oaz = a.Z - ray.Origin.Z;

            // Solves beta (a - b) + gamma (a - c) + t d = a - o by Cramer's rule with determinant
            // det[a - b, a - c, d]; the hit point is a + beta (b - a) + gamma (c - a).
            float determinant = v1x * (v2y * dz - dy * v2z) +
                    v1y * (dx * v2z - v2x * dz) +
                    v1z * (v2x * dy - v2y * dx);
            float gamma =
                    (dz * (v1x * oay - oax * v1y) +
                    dy * (oax * v1z - v1x * oaz) +
                    dx * (v1y * oaz - oay * v1z))
                    / determinant;
            if (gamma < 0 || gamma > 1) {
                return false;
            }
            
            float beta =
                    (oax * (v2y * dz - dy * v2z) +
                    oay * (dx * v2z - v2x * dz) +
                    oaz * (v2x * dy - v2y * dx))
                    / determinant;
            // beta and gamma are the barycentric weights of b and c. The point is inside the
            // triangle when both are non-negative and their sum is at most 1.
            if (beta < 0 || beta > 1 - gamma) {
                return false;
            }

            distance =
                    -(v2z * (v1x * oay - oax * v1y) +
                    v2y * (oax * v1z - v1x * oaz) +
                    v2x * (v1y * oaz - oay * v1z))
                    / determinant;
            // Rejects hits at or behind the ray origin and hits beyond the current bound.
            if (distance > maxDistance || distance <= 0) {
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// For every element, moves each model-space group sphere center by the element's transform
        /// and scales the radius by the largest absolute axis scale. This relies on index k naming
        /// the same group in faceGroups and transformedFaceGroups.
        /// </summary>
        private void TransformFaceGroup(int elementIndex) {
            for (int j = 0; j < scene.Elements.Count; j++) {
                Matrix4F transformMatrix =
                        scene.Elements[j].Transform.ToMatrix();
                for (int k = 0; k < transformedFaceGroups[j].Count; k++) {
                    Vector3F center =
                            faceGroups[scene.Elements[j].MeshIndex][k].BoundingSphere.Center;
                    float radius =
                            faceGroups[scene.Elements[j].MeshIndex][k].BoundingSphere.Radius;
                    
                    // Transform
                    center = Functions.TransformPoint(transformMatrix, center);
                    radius *= Math.Max(
                            Math.Max(
                            Math.Abs(scene.Elements[j].Transform.ScaleX),
                            Math.Abs(scene.Elements[j].Transform.ScaleY)),
                            Math.Abs(scene.Elements[j].Transform.ScaleZ));
                    transformedFaceGroups[j][k].BoundingSphere =
                            new Sphere(center, radius);
                }
            }
        }

        /// <summary>
        /// Returns t where the line p0 + t (p1 - p0) meets the plane n . p + d = 0; values outside
        /// 0 to 1 lie beyond the endpoints.
        /// </summary>
        public static float LinePlaneIntersection(
                Vector3F p0, Vector3F p1, Vector3F n, float d) {
            float c = Vector3F.DotProduct(p0, n);
            return (-d - c) / (Vector3F.DotProduct(p1, n) - c);
        }
        
        /// <summary>
        /// Adjacent faces of one mesh with a model-space bounding sphere, shared by every element
        /// that uses that mesh.
        /// </summary>
        private class FaceGroup {
            public List<TriMesh.Face> Faces;
            public Sphere BoundingSphere;
            
            public FaceGroup() {
                Faces = new List<TriMesh.Face>();
            }
        }
        
        /// <summary>
        /// Per-element counterpart holding face indices into the element's mesh copy and a
        /// world-space sphere.
        /// </summary>
        private class TransformedFaceGroup {
            public List<int> FaceIndices;
            public Sphere BoundingSphere;
            
            public TransformedFaceGroup() {
                FaceIndices = new List<int>();
            }
        }
    }
}
