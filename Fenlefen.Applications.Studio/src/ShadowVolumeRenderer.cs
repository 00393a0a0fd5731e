/*
 * Renders a scene with stencil shadow volumes in several passes. First comes an ambient-only pass.
 * Then, for each light, a stencil pass draws every element's extrusion geometry through a Cg
 * vertex program, followed by an additive lit pass limited to unshadowed pixels. The constructor
 * builds the Cg context and program and compiles one extrusion display list per mesh; the instance
 * owns both until Dispose, and the finalizer requires that Dispose was called. Extrusion lists are
 * found as the list base plus an element's mesh index, so their order follows scene.Meshes.
 */
using Fenlefen.Meshes.Custom.TriangleMeshes;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using Sharp3D.Math.Core;

using Tao.Cg;
using Tao.OpenGl;

using System;
using System.Reflection;
using System.IO;


namespace Fenlefen.Applications.Studio
{
	internal class ShadowVolumeRenderer : Renderer
	{
		/// <summary>
		/// First id of a contiguous block of display lists with one extrusion list per mesh; the
		/// list for mesh k is this base plus k.
		/// </summary>
		private int extrusionDisplayListsBase;
		/// <summary>
		/// Block size, kept so Dispose deletes exactly the block that was generated.
		/// </summary>
		private int extrusionDisplayListsCount;

		private IntPtr cgContext;
		private IntPtr vertexProgram;

		/// <summary>
		/// Handles of the vertex program's parameters, resolved once in InitializeCg and set before
		/// each draw that uses the program.
		/// </summary>
		private IntPtr modelViewCgName;
		private IntPtr modelViewITCgName;
		private IntPtr lightPosCgName;
		private IntPtr lightModelViewCgName;
		private IntPtr projectionCgName;

		/// <summary>
		/// Latest vertex profile the driver reports; it has to be enabled around any draw that runs
		/// vertexProgram.
		/// </summary>
		private int vertexProfile;

		// ----- construction
		public ShadowVolumeRenderer(Scene scene) : base(scene)
		{
			try
			{
				// Cg is set up before the display lists, so if it throws no lists are generated.
				InitializeCg();
				InitializeDisplayLists();
			}
			catch
			{
				// Nobody else can dispose a renderer that failed here, and its finalizer would
				// end the process.
				Dispose();
				throw;
			}
		}

		// ----- destruction
		protected override void Dispose(bool disposing)
		{
			// ----- Dispose of unmanaged resources.
			Gl.glDeleteLists(extrusionDisplayListsBase, extrusionDisplayListsCount);
			Cg.cgDestroyContext(cgContext);

			base.Dispose(disposing);
		}
		~ShadowVolumeRenderer()
		{
			// Skipped during runtime shutdown, so only a renderer finalized while the application
			// is still running raises.
			if (!System.Environment.HasShutdownStarted)
			{
				throw new Exception("Shadow volumes must be explicitly disposed to clean up OpenGL resources.");
			}
		}

		// ----- private methods
		private void CheckCgErrors()
		{
			// cgGetError returns the current Cg error and resets it, so one check covers every Cg
			// call since the previous check.
			int err = Cg.cgGetError();
			if (err != Cg.CG_NO_ERROR)
			{
				if (err == Cg.CG_COMPILER_ERROR)
				{
					// Compiler errors carry the context's last compiler listing, so the shader
					// diagnostics reach the exception message.
					throw new Exception(Cg.cgGetErrorString(err) + "\n" + Cg.cgGetLastListing(cgContext));
				}
				else 
				{
					throw new Exception(Cg.cgGetErrorString(err));
				}
			}
		}
		private void InitializeCg()
		{
			// ----- Cg specific initialization create the context.
			cgContext = Cg.cgCreateContext();

			// ----- Get profiles.
			vertexProfile = CgGl.cgGLGetLatestProfile(CgGl.CG_GL_VERTEX);
			CgGl.cgGLSetOptimalOptions(vertexProfile);

			// ----- Load the vertex shader from a resource.
			Assembly assembly = Assembly.GetExecutingAssembly();
			string vertexShader;
			// A resource name that is not embedded yields a null stream, and the StreamReader
			// constructor then throws.
			using (Stream cgStream = assembly.GetManifestResourceStream("Fenlefen.Applications.Studio.Shaders.ShadowVolumes.cg"))
			{
				using (StreamReader cgReader = new StreamReader(cgStream))
				{
					vertexShader = cgReader.ReadToEnd();
				}
			}

			// ----- Create the vertex program in the Cg context.
			vertexProgram = Cg.cgCreateProgram(cgContext, Cg.CG_SOURCE, vertexShader, vertexProfile, "ShadowVolumeExtrude", null);
			// ShadowVolumeExtrude is the entry function; a compile failure surfaces here together
			// with its listing.
			CheckCgErrors();

			CgGl.cgGLLoadProgram(vertexProgram);

			// ----- Get named program parameters.
			modelViewCgName = Cg.cgGetNamedParameter(vertexProgram, "modelView");
			modelViewITCgName = Cg.cgGetNamedParameter(vertexProgram, "modelViewIT");
			lightModelViewCgName = Cg.cgGetNamedParameter(vertexProgram, "lightModelView");
			projectionCgName = Cg.cgGetNamedParameter(vertexProgram, "projection");
			lightPosCgName = Cg.cgGetNamedParameter(vertexProgram, "lightPositionIn");

			// One check covers the program load and all five parameter lookups.
			CheckCgErrors();
		}
		private void InitializeDisplayLists()
		{
			// ~~~~~ Create base list.
			extrusionDisplayListsBase = Gl.glGenLists(scene.Meshes.Count);
			extrusionDisplayListsCount = scene.Meshes.Count;

			// ~~~~~ Create extrusion display list.
			int currentList = extrusionDisplayListsBase;
			foreach (TriMesh m in scene.Meshes)
			{
				// ----- Initialize normals.
				TriMesh.FaceDynamicTrait<Vector3F> normals = new TriMesh.FaceDynamicTrait<Vector3F>(m);
				foreach (TriMesh.Face f in m.Faces)
				{
					TriMesh.Vertex[] verts = new TriMesh.Vertex[3];
					int i = 0;
					foreach (TriMesh.Vertex v in f.Vertices)
					{
						verts[i++] = v;
					}
					// Example: positions v0=(0,0,0), v1=(1,0,0) and v2=(0,1,0) give
					// (v2−v1)×(v0−v2) = (−1,1,0)×(0,−1,0) = (0,0,1), so a counterclockwise
					// triangle in the xy-plane points along +z before GetUnit scales it to length
					// one.
					normals[f] = Vector3F.CrossProduct(verts[2].Traits.Position - verts[1].Traits.Position, verts[0].Traits.Position - verts[2].Traits.Position);
					normals[f] = normals[f].GetUnit();
				}
				
				Gl.glNewList(currentList, Gl.GL_COMPILE);

				// ----- Cap front.
				Gl.glBegin(Gl.GL_TRIANGLES);
				foreach (TriMesh.Face f in m.Faces)
				{
					foreach (TriMesh.Halfedge h in f.Halfedges)
					{
						TriMesh.Vertex v = h.ToVertex;
						Gl.glNormal3f(normals[f].X, normals[f].Y, normals[f].Z);
						Gl.glVertex3f(v.Traits.Position.X, v.Traits.Position.Y, v.Traits.Position.Z);
					}
				}
				Gl.glEnd();

				// ----- Edges.
				Gl.glBegin(Gl.GL_QUADS);
				try
				{
					foreach (TriMesh.Edge e in m.Edges)
					{
						TriMesh.Halfedge h = e.Halfedge0;

						Gl.glNormal3f(normals[h.Face].X, normals[h.Face].Y, normals[h.Face].Z);
						Gl.glVertex3f(h.ToVertex.Traits.Position.X, h.ToVertex.Traits.Position.Y, h.ToVertex.Traits.Position.Z);
						Gl.glVertex3f(h.FromVertex.Traits.Position.X, h.FromVertex.Traits.Position.Y, h.FromVertex.Traits.Position.Z);

						h = e.Halfedge1;

						Gl.glNormal3f(normals[h.Face].X, normals[h.Face].Y, normals[h.Face].Z);
						Gl.glVertex3f(h.ToVertex.Traits.Position.X, h.ToVertex.Traits.Position.Y, h.ToVertex.Traits.Position.Z);
						Gl.glVertex3f(h.FromVertex.Traits.Position.X, h.FromVertex.Traits.Position.Y, h.FromVertex.Traits.Position.Z);
					}
				}
				catch (NullReferenceException e)
				{
					throw new NullReferenceException("Mesh must be closed for shadow rendering.", e);
				}
				Gl.glEnd();

				Gl.glEndList();

				// Advances in step with the foreach, so list k holds scene.Meshes[k].
				currentList++;
			}
		}
		private void RenderExtrusionMeshes()
		{
			foreach (Element e in scene.Elements)
			{
				// The push and pop keep each element's transform from leaking into the next
				// element.
				Gl.glPushMatrix();
					TransformGL(e.Transform);

					// ----- Set Cg state.
					CgGl.cgGLSetStateMatrixParameter(modelViewCgName, CgGl.CG_GL_MODELVIEW_MATRIX, CgGl.CG_GL_MATRIX_IDENTITY); 
					CgGl.cgGLSetStateMatrixParameter(modelViewITCgName, CgGl.CG_GL_MODELVIEW_MATRIX, CgGl.CG_GL_MATRIX_INVERSE_TRANSPOSE);

					// Calls the extrusion list rather than the regular mesh list, so only volume
					// geometry is drawn here.
					Gl.glCallList(extrusionDisplayListsBase + e.MeshIndex);
				Gl.glPopMatrix();
			}
		}

		// ----- renderer methods
		// Mesh needs to be closed for renderer to work properly.
		public override void RenderScene()
		{
			// Depth function and stencil test are outside these attribute groups, so each light
			// pass restores them itself.
			Gl.glPushAttrib(Gl.GL_CURRENT_BIT | Gl.GL_LIGHTING_BIT | Gl.GL_COLOR_BUFFER_BIT);

			Gl.glClearColor(scene.BackgroundColor.Red, scene.BackgroundColor.Green, scene.BackgroundColor.Blue, 0);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

			// ----- Setup fixed color.
			Gl.glColor3f(1, 1, 1);

			// Without the base class's mesh lists, nothing is drawn beyond the clear.
			if (Gl.glIsList(meshDisplayListsBase) != Gl.GL_FALSE)
			{
				// ----- Add lights one at a time, though they all exist.
				int i;
				// Each light's position and diffuse colour are set here but the light is left
				// disabled, so the first pass below is lit by ambient alone.
				for (i = 0; i < scene.Lights.Count; i++)
				{
					int lightName = Gl.GL_LIGHT0 + i;

					// w = 1 makes the light positional rather than directional.
					float[] lightPosGL = {scene.Lights[i].X, scene.Lights[i].Y, scene.Lights[i].Z, 1.0f};

					Gl.glLightfv(lightName, Gl.GL_POSITION, lightPosGL);

					float[] lightColorGL = {scene.Lights[i].Color.Red, scene.Lights[i].Color.Green, scene.Lights[i].Color.Blue, 1.0f};
					Gl.glLightfv(lightName, Gl.GL_DIFFUSE, lightColorGL);

					Gl.glDisable(Gl.GL_LIGHT0 + i);
				}

				float[] modelColorGL = {scene.AmbientColor.Red, scene.AmbientColor.Green, scene.AmbientColor.Blue, 1.0f};
				Gl.glLightModelfv(Gl.GL_LIGHT_MODEL_AMBIENT, modelColorGL);

				// Draw non-shadowed scene.
				RenderMeshes();

				// Ambient is zeroed for the per-light passes so the additive blend does not add it
				// again for every light.
				float[] modelColor0 = {0.0f, 0.0f, 0.0f, 1.0f};
				Gl.glLightModelfv(Gl.GL_LIGHT_MODEL_AMBIENT, modelColor0);

				for (i = 0; i < scene.Lights.Count; i++)
				{
					// Each light starts from a zero stencil; after its volume pass a nonzero count
					// marks a pixel inside that light's shadow.
					Gl.glClear(Gl.GL_STENCIL_BUFFER_BIT);
				
					RenderShadowVolume(i);

					Gl.glEnable(Gl.GL_LIGHT0 + i);

					// Enable blending.
					Gl.glEnable(Gl.GL_BLEND);
					// ONE, ONE adds this light's contribution onto the image from the ambient
					// pass.
					Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE);

					// Draw when not touching shadow volume (Z fails).
					Gl.glDepthFunc(Gl.GL_EQUAL);

					// Depth EQUAL redraws only the surfaces left visible by the ambient pass,
					// stencil EQUAL 0 lights only pixels outside every volume, and KEEP leaves the
					// counts untouched.
					Gl.glEnable(Gl.GL_STENCIL_TEST);
					Gl.glStencilFunc(Gl.GL_EQUAL, 0, ~0);
					Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_KEEP);

					// Re-draw scene.
					RenderMeshes();

					// Reset state.
					Gl.glDepthFunc(Gl.GL_LESS);
					// Put back before the next light's stencil pass.
					Gl.glDisable(Gl.GL_STENCIL_TEST);
					Gl.glDisable(Gl.GL_BLEND);
					Gl.glDisable(Gl.GL_LIGHT0 + i);
				}
			}

			Gl.glPopAttrib();
		}

		private void RenderShadowVolume(int lightNum)
		{
			// Profile and program stay active only for the volume draw and are disabled at the end
			// of this method.
			CgGl.cgGLEnableProfile(vertexProfile);
			CgGl.cgGLBindProgram(vertexProgram);

			// Captured before any element transform, so it is the modelview as it stands when
			// RenderScene runs.
			CgGl.cgGLSetStateMatrixParameter(lightModelViewCgName, CgGl.CG_GL_MODELVIEW_MATRIX, CgGl.CG_GL_MATRIX_IDENTITY);
			CgGl.cgGLSetStateMatrixParameter(projectionCgName, CgGl.CG_GL_PROJECTION_MATRIX, CgGl.CG_GL_MATRIX_IDENTITY);

			// Set light position.
			float[] lightPos = {
				scene.Lights[lightNum].Position.X,
				scene.Lights[lightNum].Position.Y,
				scene.Lights[lightNum].Position.Z,
				1.0f};
			// Light position from Position, with w = 1.
			CgGl.cgGLSetParameter4fv(lightPosCgName, lightPos);
			// Restores stencil, masks, polygon offset, enables and depth state after the volume
			// pass.
			Gl.glPushAttrib(Gl.GL_STENCIL_BUFFER_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_POLYGON_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT);

			// Disable writes to depth and color buffers.
			Gl.glDepthMask(Gl.GL_FALSE);
			// With depth and colour writes off, only the stencil buffer changes in this pass.
			Gl.glColorMask(Gl.GL_FALSE, Gl.GL_FALSE, Gl.GL_FALSE, Gl.GL_FALSE);

			// Prevent z-fighting.
			Gl.glPolygonOffset(0, 20);

			// Offset units of 20 push the volume's depth back so its faces do not fight with
			// coinciding surfaces.
			Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);

			// Back faces increment stencil on depth fail.
			Gl.glDisable(Gl.GL_CULL_FACE);
			// Culling is off so both facings rasterize in one pass, and two-sided stencil gives
			// each facing its own operation.
			Gl.glEnable(Gl.GL_STENCIL_TEST);
			Gl.glEnable(Gl.GL_STENCIL_TEST_TWO_SIDE_EXT);
			Gl.glActiveStencilFaceEXT(Gl.GL_BACK);
			// Back faces that fail the depth test add one and front faces that fail subtract one;
			// wrapping lets counts pass below zero and come back. Example: a surface inside a
			// volume fails only the back face, ending at 1 (shadowed), while a surface in front of
			// the whole volume fails both faces, ending at 0 (lit).
			Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_INCR_WRAP_EXT, Gl.GL_KEEP);
			Gl.glStencilMask(~0);
			// ALWAYS lets every fragment reach the depth test, so the depth-fail operation applies
			// to all of them.
			Gl.glStencilFunc(Gl.GL_ALWAYS, 0, ~0);

			// Front faces decrement stencil on depth fail.
			Gl.glActiveStencilFaceEXT(Gl.GL_FRONT);
			Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_DECR_WRAP_EXT, Gl.GL_KEEP);
			Gl.glStencilMask(~0);
			Gl.glStencilFunc(Gl.GL_ALWAYS, 0, ~0);

			RenderExtrusionMeshes();
		
			Gl.glPopAttrib();
			// Attributes are popped first and the profile is disabled after, so later passes draw
			// without the vertex program.
			CgGl.cgGLDisableProfile(vertexProfile);
			
			// Reports any Cg error raised while binding or setting parameters in this pass.
			CheckCgErrors();
		}
	}
}
