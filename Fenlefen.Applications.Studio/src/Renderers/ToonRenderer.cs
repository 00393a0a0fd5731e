/*
 * Draws a scene through a vertex and a fragment Cg program whose sources are embedded in the
 * assembly. The constructor compiles and loads both programs once and caches their parameter
 * handles. RenderScene then clears to the scene background, binds both programs and sets the first
 * light's position. For each element it applies the element transform, passes the resulting GL
 * matrices and a texture to the programs, and calls that mesh's display list. cgContext, the two
 * profiles, textureNames, meshDisplayListsBase, TransformGL and CheckCgErrors are inherited.
 */
using System;
using System.Reflection;
using System.IO;
using Tao.OpenGl;
using Tao.Cg;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using Fenlefen.OpenGL;

namespace Fenlefen.Applications.Studio.Renderers
{
    internal class ToonRenderer : CgRenderer
    {
        /// <summary>
        /// Program handles created in InitializeShaders and bound again on every RenderScene call.
        /// </summary>
        private IntPtr vertexProgram, fragmentProgram;
        /// <summary>
        /// Parameter handles looked up once by name; their values are set on every frame.
        /// </summary>
        private IntPtr modelViewCgName, modelViewProjCgName, modelViewITCgName;
        private IntPtr lightPosCgName, lightModelViewCgName, map0CgName;

        public ToonRenderer(Scene scene)
            : base(scene)
        {
            try
            {
                InitializeShaders();
            }
            catch
            {
                // Nobody else can dispose a renderer that failed here, and its finalizer would
                // end the process.
                Dispose();
                // The bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }

        /// <summary>
        /// Reads both sources as text, compiles each with entry point "main" against the inherited
        /// profiles, loads them into GL and then fetches the parameter handles, calling
        /// CheckCgErrors after each stage.
        /// </summary>
        private void InitializeShaders()
        {
            string vertexSource, fragmentSource;
            Assembly executingAssembly = Assembly.GetExecutingAssembly();

            // The resource name must match the embedded name exactly; GetManifestResourceStream
            // returns null otherwise, and the StreamReader constructor then throws
            // ArgumentNullException.
            using (Stream vpFromEmbedded = executingAssembly.GetManifestResourceStream("Fenlefen.Applications.Studio.Shaders.ToonVp.cg"))
            using (StreamReader vpReader = new StreamReader(vpFromEmbedded))
            {
                vertexSource = vpReader.ReadToEnd();
            }

            using (Stream fpFromEmbedded = executingAssembly.GetManifestResourceStream("Fenlefen.Applications.Studio.Shaders.ToonFp.cg"))
            using (StreamReader fpReader = new StreamReader(fpFromEmbedded))
            {
                fragmentSource = fpReader.ReadToEnd();
            }

            vertexProgram = Cg.cgCreateProgram(cgContext, Cg.CG_SOURCE, vertexSource, vertexProfile, "main", null);
            CheckCgErrors();
            fragmentProgram = Cg.cgCreateProgram(cgContext, Cg.CG_SOURCE, fragmentSource, fragmentProfile, "main", null);
            CheckCgErrors();

            CgGl.cgGLLoadProgram(vertexProgram);
            CgGl.cgGLLoadProgram(fragmentProgram);
            CheckCgErrors();

            // Get named parameters for these programs
            modelViewCgName = Cg.cgGetNamedParameter(vertexProgram, "ModelView");
            // These strings must match the uniform names declared in the shader sources.
            modelViewProjCgName = Cg.cgGetNamedParameter(vertexProgram, "ModelViewProj");
            modelViewITCgName = Cg.cgGetNamedParameter(vertexProgram, "ModelViewIT");
            lightPosCgName = Cg.cgGetNamedParameter(vertexProgram, "LightPos");
            lightModelViewCgName = Cg.cgGetNamedParameter(vertexProgram, "LightModelView");
            map0CgName = Cg.cgGetNamedParameter(fragmentProgram, "Map0");
            CheckCgErrors();
        }

        public override void RenderScene()
        {
            // Saves the clear colour so that glPopAttrib at the end restores the caller's value.
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT);
            Gl.glClearColor(scene.BackgroundColor.Red, scene.BackgroundColor.Green, scene.BackgroundColor.Blue, 1);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

            CgGl.cgGLEnableProfile(vertexProfile);
            CgGl.cgGLEnableProfile(fragmentProfile);
            CgGl.cgGLBindProgram(vertexProgram);
            CgGl.cgGLBindProgram(fragmentProgram);

            // Set light position
            if (scene.Lights.Count > 0)
            {
                // Only the first light is used, and w = 1 makes it a position rather than a
                // direction; with no lights, LightPos keeps its earlier value.
                CgGl.cgGLSetParameter4f(lightPosCgName, scene.Lights[0].Position.X, scene.Lights[0].Position.Y, scene.Lights[0].Position.Z, 1);
                // Captured before any element transform, so LightModelView holds the camera
                // modelview that is current when the frame starts.
                CgGl.cgGLSetStateMatrixParameter(lightModelViewCgName, CgGl.CG_GL_MODELVIEW_MATRIX, CgGl.CG_GL_MATRIX_IDENTITY);
            }

            //render all meshes
            foreach (Element e in scene.Elements)
            {
                // The push/pop pair keeps each element's transform from adding onto the next one.
                Gl.glPushMatrix();

                TransformGL(e.Transform);
                // Read after TransformGL, so all three matrices include this element's transform.
                CgGl.cgGLSetStateMatrixParameter(modelViewCgName, CgGl.CG_GL_MODELVIEW_MATRIX, CgGl.CG_GL_MATRIX_IDENTITY);
                CgGl.cgGLSetStateMatrixParameter(modelViewProjCgName, CgGl.CG_GL_MODELVIEW_PROJECTION_MATRIX, CgGl.CG_GL_MATRIX_IDENTITY);
                CgGl.cgGLSetStateMatrixParameter(modelViewITCgName, CgGl.CG_GL_MODELVIEW_MATRIX, CgGl.CG_GL_MATRIX_INVERSE_TRANSPOSE);
                // Binds texture 0 when there are no textures; otherwise e.TextureIndex must be a
                // valid index into textureNames.
                CgGl.cgGLSetTextureParameter(map0CgName, textureNames != null ? textureNames[e.TextureIndex] : 0);
                CgGl.cgGLEnableTextureParameter(map0CgName);

                // Display lists are addressed as base + mesh index, so each mesh's list sits at a
                // consecutive name.
                Gl.glCallList(meshDisplayListsBase + e.MeshIndex);

                CgGl.cgGLDisableTextureParameter(map0CgName);

                Gl.glPopMatrix();
            }

            // Profiles are disabled in reverse order of enabling.
            CgGl.cgGLDisableProfile(fragmentProfile);
            CgGl.cgGLDisableProfile(vertexProfile);
            CheckCgErrors();
            Gl.glPopAttrib();
        }
    }
}
