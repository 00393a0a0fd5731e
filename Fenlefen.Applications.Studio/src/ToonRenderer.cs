/*
 * Draws every scene element through a Cg vertex and fragment program pair read from embedded
 * resources, lit by the first scene light only and textured per element. The constructor compiles
 * and loads both programs and resolves their parameters. RenderScene then binds them, sets each
 * element's matrices and texture, and calls its mesh display list. The instance owns the Cg
 * context, which only Dispose releases, and the finalizer insists on that.
 */
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using Fenlefen.Utilities.Colors;

using Tao.Cg;
using Tao.OpenGl;

using System;
using System.Reflection;
using System.IO;


namespace Fenlefen.Applications.Studio
{
	internal class ToonRenderer : Renderer
	{
		/// <summary>
		/// Holds both programs; destroying it in Dispose releases them too.
		/// </summary>
		private IntPtr cgContext;
		private IntPtr vertexProgram;
		private IntPtr fragmentProgram;

		/// <summary>
		/// Parameter handles of the two programs, resolved once after loading.
		/// </summary>
		private IntPtr modelViewCgName;
		private IntPtr modelViewProjCgName;
		private IntPtr modelViewITCgName;
		private IntPtr lightPosCgName;
		private IntPtr lightModelViewCgName;
		private IntPtr map0CgName;

		private int vertexProfile;
		private int fragmentProfile;

		// ----- construction
		public ToonRenderer(Scene scene) : base(scene)
		{
			try
			{
				InitializeCg();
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
			Cg.cgDestroyContext(cgContext);

			base.Dispose(disposing);
		}
		~ToonRenderer()
		{
			// Skipped during runtime shutdown; otherwise an undisposed renderer raises here.
			if (!System.Environment.HasShutdownStarted)
			{
				throw new Exception("Toon renderer must be explicitly disposed to clean up OpenGL resources.");
			}
		}

		// ----- private methods
		private void CheckCgErrors()
		{
			int err = Cg.cgGetError();
			if (err != Cg.CG_NO_ERROR)
			{
				if (err == Cg.CG_COMPILER_ERROR)
				{
					// Compiler errors append the context's last listing to the message.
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
			// ----- Create the context.
			cgContext = Cg.cgCreateContext();

			// ----- Get profiles.
			vertexProfile = CgGl.cgGLGetLatestProfile(CgGl.CG_GL_VERTEX);
			CgGl.cgGLSetOptimalOptions(vertexProfile);
			// Vertex and fragment profiles are chosen separately, and each gets the driver's
			// optimal options.
			fragmentProfile = CgGl.cgGLGetLatestProfile(CgGl.CG_GL_FRAGMENT);
			CgGl.cgGLSetOptimalOptions(fragmentProfile);

			// ----- Load the shaders from resources.
			Assembly assembly = Assembly.GetExecutingAssembly();
			string vertexShader;
			// A resource name that is not embedded yields a null stream, and the StreamReader
			// constructor then throws.
			using (Stream cgStream = assembly.GetManifestResourceStream("Fenlefen.Applications.Studio.Shaders.ToonVp.cg"))
			{
				using (StreamReader cgReader = new StreamReader(cgStream))
				{
					vertexShader = cgReader.ReadToEnd();
				}
			}

			string fragmentShader;
			using (Stream cgStream = assembly.GetManifestResourceStream("Fenlefen.Applications.Studio.Shaders.ToonFp.cg"))
			{
				using (StreamReader cgReader = new StreamReader(cgStream))
				{
					fragmentShader = cgReader.ReadToEnd();
				}
			}

			// ----- Create the vertex and fragment programs in the Cg context.
			vertexProgram = Cg.cgCreateProgram(cgContext, Cg.CG_SOURCE, vertexShader, vertexProfile, "main", null);
			CheckCgErrors();
			fragmentProgram = Cg.cgCreateProgram(cgContext, Cg.CG_SOURCE, fragmentShader, fragmentProfile, "main", null);
			CheckCgErrors();

			CgGl.cgGLLoadProgram(vertexProgram);

			CgGl.cgGLLoadProgram(fragmentProgram);

			CheckCgErrors();

			// ----- Get named program parameters.
			modelViewCgName = Cg.cgGetNamedParameter(vertexProgram, "ModelView");
			modelViewProjCgName = Cg.cgGetNamedParameter(vertexProgram, "ModelViewProj");
			modelViewITCgName = Cg.cgGetNamedParameter(vertexProgram, "ModelViewIT");
			lightPosCgName = Cg.cgGetNamedParameter(vertexProgram, "LightPos");
			lightModelViewCgName = Cg.cgGetNamedParameter(vertexProgram, "LightModelView");

			// Map0 is the fragment program's texture parameter, set per element in RenderScene.
			map0CgName = Cg.cgGetNamedParameter(fragmentProgram, "Map0");

			CheckCgErrors();
		}

		// ----- renderer methods
		public override void RenderScene()
		{
			Gl.glClearColor(scene.BackgroundColor.Red, scene.BackgroundColor.Green, scene.BackgroundColor.Blue, 0x00);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

			// ----- Enable Cg profile.
			CgGl.cgGLEnableProfile(vertexProfile);
			CgGl.cgGLEnableProfile(fragmentProfile);

			// ----- Bind the shaders.
			CgGl.cgGLBindProgram(vertexProgram);
			CgGl.cgGLBindProgram(fragmentProgram);

			// Only the first light is used; with no lights, LightPos and LightModelView keep
			// whatever values they last held.
			if (scene.Lights.Count > 0)
			{
				// ----- Setup shader-specific state.
				CgGl.cgGLSetParameter4f(lightPosCgName, scene.Lights[0].Position.X, scene.Lights[0].Position.Y, scene.Lights[0].Position.Z, 0x01);
				// Captured before any element transform.
				CgGl.cgGLSetStateMatrixParameter(lightModelViewCgName, CgGl.CG_GL_MODELVIEW_MATRIX, CgGl.CG_GL_MATRIX_IDENTITY);
			}

			foreach (Element e in scene.Elements)
			{
				Gl.glPushMatrix();
					TransformGL(e.Transform);

					// ----- Shader-specific state.
					CgGl.cgGLSetStateMatrixParameter(modelViewCgName, CgGl.CG_GL_MODELVIEW_MATRIX, CgGl.CG_GL_MATRIX_IDENTITY);
					CgGl.cgGLSetStateMatrixParameter(modelViewProjCgName, CgGl.CG_GL_MODELVIEW_PROJECTION_MATRIX, CgGl.CG_GL_MATRIX_IDENTITY);
					CgGl.cgGLSetStateMatrixParameter(modelViewITCgName, CgGl.CG_GL_MODELVIEW_MATRIX, CgGl.CG_GL_MATRIX_INVERSE_TRANSPOSE);

					// ----- Bind texture.
					CgGl.cgGLSetTextureParameter(map0CgName, textureNames[e.TextureIndex]);
					CgGl.cgGLEnableTextureParameter(map0CgName);

					// Draws the ordinary mesh list at base plus MeshIndex.
					Gl.glCallList(meshDisplayListsBase + e.MeshIndex);

					// ----- Disable texture.
					CgGl.cgGLDisableTextureParameter(map0CgName);
				Gl.glPopMatrix();
			}

			// ----- Disable Cg profiles.
			CgGl.cgGLDisableProfile(fragmentProfile);
			CgGl.cgGLDisableProfile(vertexProfile);
			
			// Reports any Cg error raised during the frame.
			CheckCgErrors();
		}
	}
}
