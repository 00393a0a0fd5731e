/*
 * Draws a scene with stencil shadow volumes: one ambient pass, then for each light a stencil-only
 * pass and an additive lit pass limited to pixels the stencil marks as unshadowed. The constructor
 * loads a Cg vertex program from an embedded resource and compiles one display list per mesh,
 * holding the mesh's triangles plus one quad per edge. RenderScene drives everything: it calls
 * RenderShadowVolume, which binds the program and draws those lists through RenderExtrusionMeshes.
 * The lists are OpenGL objects freed only by Dispose, and the finalizer throws unless the runtime
 * is shutting down.
 */
namespace Fenlefen.Applications.Studio.Renderers
{
    using System;
    using System.IO;
    using System.Reflection;
    using Fenlefen.Meshes.Custom.TriangleMeshes;   
    using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
    using Sharp3D.Math.Core;
    using Tao.OpenGl;
    using Tao.Cg;

    class ShadowVolumeRenderer : CgRenderer
    {
        /// <summary>
        /// First name of a contiguous block from glGenLists; the list for mesh i is this value plus
        /// i, which RenderExtrusionMeshes relies on through each element's MeshIndex.
        /// </summary>
        int extrusionDisplayListsBase;
        /// <summary>
        /// Kept so Dispose deletes exactly the range that was allocated.
        /// </summary>
        int extrusionDisplayListsCount;

        // Shader handles
        IntPtr vertexProgram;
        /// <summary>
        /// Parameter handles of the vertex program, valid only after InitializeShaders and fed
        /// before each draw.
        /// </summary>
        IntPtr modelViewCgName;
        IntPtr modelViewITCgName;
        IntPtr lightPosCgName;
        IntPtr lightModelViewCgName;
        IntPtr projectionCgName;

        /// <summary>
        ///   Initializes the renderer.
        /// </summary>
        /// <param name="scene">A scene representing the geometry to render.</param>
        public ShadowVolumeRenderer(Scene scene) : base(scene)
        {
            try
            {
                // Shaders come first, so a missing resource or a Cg compile error fails before any
                // display list is allocated.
                InitializeShaders();
                InitializeDisplayLists();
            }
            catch
            {
                // Nobody else can dispose a renderer that failed here, and its finalizer would
                // end the process.
                Dispose();
                // Rethrows the original exception once the partial OpenGL state has been released.
                throw;
            }
        }

        /// <summary>
        ///   Disposes of the renderer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // dispose unmanaged resources
            Gl.glDeleteLists(extrusionDisplayListsBase, extrusionDisplayListsCount);

            // cleanup
            base.Dispose(disposing);
        }


        /// <summary>
        ///   Finalizes the renderer.
        /// </summary>
        ~ShadowVolumeRenderer()
        {
            // keep from seeing too much incorrect operation during debugging
            if (!Environment.HasShutdownStarted)
            {
                // During process shutdown finalizers may run on objects still in use, so the check
                // lets them pass silently and throws only for a renderer dropped earlier.
                throw new Exception("Shadow volumes must be explicitly disposed to clean up OpenGL resources.");
            }
        }

        /// <summary>
        ///   Initializes the shaders.
        /// </summary>
        void InitializeShaders()
        {
            // Load shader source code
            Assembly assembly = Assembly.GetExecutingAssembly();
            string vertexProgramSource;
            // If the resource name is not embedded, this stream is null and the StreamReader
            // constructor throws, which the constructor's catch turns into a disposed, failed
            // renderer.
            using (Stream vertexProgramSourceStream = assembly.GetManifestResourceStream
                ("Fenlefen.Applications.Studio.Shaders.ShadowVolumes.cg"))
            {
                using (StreamReader reader = new StreamReader(vertexProgramSourceStream))
                {
                    vertexProgramSource = reader.ReadToEnd();
                }
            }

            // Create program
            vertexProgram = Cg.cgCreateProgram(cgContext, Cg.CG_SOURCE, vertexProgramSource,
                vertexProfile, "ShadowVolumeExtrude", null);
            // Errors are checked after each Cg step so a failure is reported at the call that
            // caused it.
            CheckCgErrors();
            // Loading uploads the compiled program; it must follow creation and precede
            // cgGLBindProgram in RenderShadowVolume.
            CgGl.cgGLLoadProgram(vertexProgram);
            CheckCgErrors();

            // Get parameter handles
            modelViewCgName = Cg.cgGetNamedParameter(vertexProgram, "modelView");
            modelViewITCgName = Cg.cgGetNamedParameter(vertexProgram, "modelViewIT");
            lightModelViewCgName = Cg.cgGetNamedParameter(vertexProgram, "lightModelView");
            projectionCgName = Cg.cgGetNamedParameter(vertexProgram, "projection");
            lightPosCgName = Cg.cgGetNamedParameter(vertexProgram, "lightPositionIn");
            CheckCgErrors();
        }

        /// <summary>
        ///   Initializes the display lists.
        /// </summary>
        void InitializeDisplayLists()
        {
            // Allocate display lists
            extrusionDisplayListsBase = Gl.glGenLists(scene.Meshes.Count);
            // The count comes from the same collection that is iterated below, so the lists are
            // filled one per mesh in that order.
            extrusionDisplayListsCount = scene.Meshes.Count;
            int currentList = extrusionDisplayListsBase;

            foreach (TriMesh tmesh in scene.Meshes)
            {
                // Generate shadow volume display list
                TriMesh.FaceDynamicTrait<Vector3F> unitNormal = 
                    new TriMesh.FaceDynamicTrait<Vector3F>(tmesh);
                // Face normals are computed for the whole mesh first because the edge quads below
                // need the normals of faces on both sides of each edge.
                foreach (TriMesh.Face f in tmesh.Faces)
                {
                    // Faces must have exactly three vertices; a fourth would overrun this array.
                    TriMesh.Vertex[] vertices = new TriMesh.Vertex[3];
                    int j = 0;
                    foreach (TriMesh.Vertex v in f.Vertices)
                    {
                        vertices[j] = v;
                        j++;
                    }
                    // The cross product of (v2 - v1) and (v0 - v2) follows the face's vertex
                    // order, so its sign reflects winding; GetUnit then scales it to length 1.
                    unitNormal[f] = Vector3F.CrossProduct(vertices[2].Traits.Position - vertices[1].Traits.Position,
                        vertices[0].Traits.Position - vertices[2].Traits.Position);
                    unitNormal[f] = unitNormal[f].GetUnit();
                }

                Gl.glNewList(currentList, Gl.GL_COMPILE);
                    Gl.glBegin(Gl.GL_TRIANGLES);
                        foreach (TriMesh.Face f in tmesh.Faces)
                        {
                            foreach (TriMesh.Halfedge he in f.Halfedges)
                            {
                                TriMesh.Vertex toVertex = he.ToVertex;
                                // All three corners get the face normal, so the triangles are
                                // flat-shaded.
                                Gl.glNormal3f(unitNormal[f].X, unitNormal[f].Y, unitNormal[f].Z);
                                Gl.glVertex3f(toVertex.Traits.Position.X, toVertex.Traits.Position.Y,
                                    toVertex.Traits.Position.Z);
                            }
                        }
                    Gl.glEnd();

                    // Each edge gives four vertices: halfedge 0 to and from, then halfedge 1 to
                    // and from. Since halfedge 1 runs the opposite way, the quad is Q, P, P, Q for
                    // an edge from P to Q, zero area as sent, with each pair carrying the normal
                    // of one adjacent face for the vertex program to use.
                    Gl.glBegin(Gl.GL_QUADS);
                        try
                        {
                            foreach (TriMesh.Edge edge in tmesh.Edges)
                            {
                                TriMesh.Halfedge he = edge.Halfedge0;
                                Gl.glNormal3f(unitNormal[he.Face].X, unitNormal[he.Face].Y,
                                    unitNormal[he.Face].Z);
                                Gl.glVertex3f(he.ToVertex.Traits.Position.X, he.ToVertex.Traits.Position.Y,
                                        he.ToVertex.Traits.Position.Z);
                                Gl.glVertex3f(he.FromVertex.Traits.Position.X, he.FromVertex.Traits.Position.Y,
                                        he.FromVertex.Traits.Position.Z);
                                he = edge.Halfedge1;
                                Gl.glNormal3f(unitNormal[he.Face].X, unitNormal[he.Face].Y,
                                    unitNormal[he.Face].Z);
                                Gl.glVertex3f(he.ToVertex.Traits.Position.X, he.ToVertex.Traits.Position.Y,
                                    he.ToVertex.Traits.Position.Z);
                                Gl.glVertex3f(he.FromVertex.Traits.Position.X, he.FromVertex.Traits.Position.Y,
                                    he.FromVertex.Traits.Position.Z);
                            }
                        }
                        catch (NullReferenceException exc)
                        {
                            // The primitive and the list being compiled are closed before
                            // rethrowing, so OpenGL is not left mid-compile; the message ties the
                            // failure to an open mesh, where an edge lacks a second face.
                            Gl.glEnd();
                            Gl.glEndList();
                            throw new NullReferenceException("Mesh must be closed for shadow rendering.", exc);
                        }
                    Gl.glEnd();
                Gl.glEndList();
                currentList++;
            }
        }
        
        /// <summary>
        ///   Renders all extrusion display lists.
        /// </summary>
        void RenderExtrusionMeshes()
        {
            foreach (Element e in scene.Elements)
            {
                Gl.glPushMatrix();
                TransformGL(e.Transform);
                // Bound after TransformGL so the program sees the element's own model-view, with
                // the inverse transpose for transforming normals.
                CgGl.cgGLSetStateMatrixParameter(modelViewCgName, CgGl.CG_GL_MODELVIEW_MATRIX,
                    CgGl.CG_GL_MATRIX_IDENTITY);
                CgGl.cgGLSetStateMatrixParameter(modelViewITCgName, CgGl.CG_GL_MODELVIEW_MATRIX,
                    CgGl.CG_GL_MATRIX_INVERSE_TRANSPOSE);
                // Offsetting by MeshIndex selects the list compiled for that element's mesh, so
                // several elements can share one mesh.
                Gl.glCallList(extrusionDisplayListsBase + e.MeshIndex);
                Gl.glPopMatrix();
            }
        }

        /// <summary>
        ///   Renders the scene.
        /// </summary>
        public override void RenderScene()
        {

            // Save states
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_LIGHTING_BIT | Gl.GL_CURRENT_BIT);

            // Clear buffers
            Gl.glClearColor(scene.BackgroundColor.Red, scene.BackgroundColor.Green,
                scene.BackgroundColor.Blue, 0f);
            // The stencil buffer is not cleared here; each light clears it just before its own
            // volume pass.
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glColor3f(1.0f, 1.0f, 1.0f);

            // Render meshes
            if (Gl.glIsList(meshDisplayListsBase) != Gl.GL_FALSE)
            {
                // Disable all lights
                for (int i = 0; i < scene.Lights.Count; i++)
                {
                    // Positions have w = 1, so every light is a point light, set under the
                    // model-view current at this call.
                    Gl.glLightfv(Gl.GL_LIGHT0 + i, Gl.GL_POSITION,
                        new float[] { scene.Lights[i].X, scene.Lights[i].Y, scene.Lights[i].Z, 1.0f });
                    Gl.glLightfv(Gl.GL_LIGHT0 + i, Gl.GL_DIFFUSE, 
                        new float[] { scene.Lights[i].Color.Red, scene.Lights[i].Color.Green, 
                            scene.Lights[i].Color.Blue, 1.0f });
                    Gl.glDisable(Gl.GL_LIGHT0 + i);
                }

                // Set ambient
                Gl.glLightModelfv(Gl.GL_LIGHT_MODEL_AMBIENT, new float[]
                { scene.AmbientColor.Red, scene.AmbientColor.Green, scene.AmbientColor.Blue, 1.0f });
                
                // First, render ambient
                RenderMeshes();
                
                // Disable ambient
                Gl.glLightModelfv(Gl.GL_LIGHT_MODEL_AMBIENT, new float[]
                { 0.0f, 0.0f, 0.0f, 1.0f });

                // Each light adds its own contribution on top of the ambient image, so per-pixel
                // cost grows with the number of lights.
                for (int i = 0; i < scene.Lights.Count; i++)
                {
                    // Clear stencil and render shadow volume
                    Gl.glClear(Gl.GL_STENCIL_BUFFER_BIT);                    
                    RenderShadowVolume(i);

                    // Enable light
                    Gl.glEnable(Gl.GL_LIGHT0 + i);

                    // Render additive pass in shadow volume
                    Gl.glEnable(Gl.GL_BLEND);
                    // ONE, ONE blending adds this light's colour to what is already in the
                    // framebuffer.
                    Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE);
					// The ambient pass already filled the depth buffer, and the volume pass wrote
					// no depth, so EQUAL lights only the nearest surfaces drawn before.
					Gl.glDepthFunc(Gl.GL_EQUAL);
                    Gl.glEnable(Gl.GL_STENCIL_TEST);
					// Stencil zero means no net crossing of a volume for this light, so only those
					// pixels receive its light.
					Gl.glStencilFunc(Gl.GL_EQUAL, 0, ~0);
					Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_KEEP);                    
                    RenderMeshes();

                    // Restore states
					Gl.glDepthFunc(Gl.GL_LESS);
                    Gl.glDisable(Gl.GL_STENCIL_TEST);
                    Gl.glDisable(Gl.GL_BLEND);
                    Gl.glDisable(Gl.GL_LIGHT0 + i);
                }
            }

            // Check for Cg errors
            CheckCgErrors();

            // Restore states
            Gl.glPopAttrib();
        }

        /// <summary>
        ///   Renders shadow volumes for a scene.
        /// </summary>
        /// <param name="lightNum">Index of the light casting the shadow.</param>
        void RenderShadowVolume(int lightNum)
        {

            // Enable shader profile
            CgGl.cgGLEnableProfile(vertexProfile);
            // lightModelView is taken from the model-view before any element transform, the same
            // space the light position is given in.
            CgGl.cgGLBindProgram(vertexProgram);
            CgGl.cgGLSetStateMatrixParameter(lightModelViewCgName, CgGl.CG_GL_MODELVIEW_MATRIX,
                CgGl.CG_GL_MATRIX_IDENTITY);
            CgGl.cgGLSetStateMatrixParameter(projectionCgName, CgGl.CG_GL_PROJECTION_MATRIX,
                CgGl.CG_GL_MATRIX_IDENTITY);
            float[] lightpos = { scene.Lights[lightNum].Position.X, scene.Lights[lightNum].Position.Y,
                scene.Lights[lightNum].Position.Z, 1.0f };      
            CgGl.cgGLSetParameter4fv(lightPosCgName, lightpos);

            // Save states
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_COLOR_BUFFER_BIT |
                Gl.GL_STENCIL_BUFFER_BIT | Gl.GL_POLYGON_BIT);

            // Prepare to render to stencil only
            Gl.glDepthMask(Gl.GL_FALSE);
            // Only the stencil is written; color and depth stay as the ambient pass left them,
            // which the later EQUAL depth test needs.
            Gl.glColorMask(Gl.GL_FALSE, Gl.GL_FALSE, Gl.GL_FALSE, Gl.GL_FALSE);
            // A units offset of 20 moves volume fragments farther away, so triangles lying exactly
            // on the mesh do not fight with its stored depth.
            Gl.glPolygonOffset(0f, 20f);

            // Set up two-sided stencil buffer
            Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
            // Culling is off so front and back faces of the volume are rasterized in one pass,
            // each using its own stencil settings.
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_STENCIL_TEST);
            Gl.glEnable(Gl.GL_STENCIL_TEST_TWO_SIDE_EXT);
            Gl.glActiveStencilFaceEXT(Gl.GL_BACK);
            // Back faces increment and front faces decrement only when the depth test fails, the
            // z-fail scheme; a pixel whose surface lies inside a volume ends nonzero. The count is
            // right only for a closed volume, which the closed-mesh requirement supports.
            Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_INCR_WRAP_EXT, Gl.GL_KEEP);
            Gl.glStencilMask(~0);
            // ALWAYS lets every fragment reach the stencil operation; the wrapping increments keep
            // counts exact when they pass below zero or above the maximum.
            Gl.glStencilFunc(Gl.GL_ALWAYS, 0, ~0);
            Gl.glActiveStencilFaceEXT(Gl.GL_FRONT);
            Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_DECR_WRAP_EXT, Gl.GL_KEEP);
            Gl.glStencilMask(~0);
            Gl.glStencilFunc(Gl.GL_ALWAYS, 0, ~0);

            // Render extruded volume
            RenderExtrusionMeshes();

            // Restore states
            Gl.glPopAttrib();
            // The profile is switched off so the lit passes that follow use fixed-function vertex
            // processing.
            CgGl.cgGLDisableProfile(vertexProfile);
            CheckCgErrors();
        }
    }
}
