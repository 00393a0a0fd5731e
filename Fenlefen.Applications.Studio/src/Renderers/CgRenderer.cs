using System;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using Tao.Cg;

namespace Fenlefen.Applications.Studio.Renderers
{
	/// <summary>
	/// Defines the base functionality of a renderer performing pixel or vertex shading.
	/// </summary>
	internal class CgRenderer : Renderer
	{
		protected IntPtr cgContext;
		protected int vertexProfile;
		protected int fragmentProfile;

		/// <summary>
		/// Initializes a new instance of the CgRenderer Renderer.
		/// </summary>
		/// <param name="scene">The scene to be rendered.</param>
		protected CgRenderer(Scene scene) : base(scene)
		{
			// Runs after the base constructor, so a Cg failure here must free the base's lists and
			// textures too.
			try
			{
				InitializeCg();
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// Frees OpenGL resources.
		/// </summary>
		/// <param name="disposing">Whether to dispose of managed resources.</param>
		protected override void Dispose(bool disposing)
		{
			// The Cg context is destroyed before the base frees the OpenGL lists and textures.
			Cg.cgDestroyContext(cgContext);
			base.Dispose(disposing);
		}

		/// <summary>
		/// Ensures that the Dispose method was called before
		/// destruction.
		/// </summary>
		~CgRenderer()
		{
			if (!Environment.HasShutdownStarted)
				throw new Exception("Cg renderer must be explicitly disposed to " +
				                    "clean up Cg resources.");
		}

		/// <summary>Checks to see if any Cg erros occurred.</summary>
		protected void CheckCgErrors()
		{
			int cgError = Cg.cgGetError();
			if (cgError != Cg.CG_NO_ERROR)
			{
				// Compiler errors append the last listing, which holds the compiler's messages.
				if (cgError == Cg.CG_COMPILER_ERROR)
					throw new Exception(Cg.cgGetErrorString(cgError) + "\n" +
					                    Cg.cgGetLastListing(cgContext));
				else
					throw new Exception(Cg.cgGetErrorString(cgError));
			}
		}

		/// <summary>Initializes Cg to get ready for rendering.</summary>
		protected void InitializeCg()
		{
			cgContext = Cg.cgCreateContext();
			CheckCgErrors();

			// Get the latest profiles
			vertexProfile = CgGl.cgGLGetLatestProfile(CgGl.CG_GL_VERTEX);
			CgGl.cgGLSetOptimalOptions(vertexProfile);
			CheckCgErrors();

			fragmentProfile = CgGl.cgGLGetLatestProfile(CgGl.CG_GL_FRAGMENT);
			CgGl.cgGLSetOptimalOptions(fragmentProfile);
			CheckCgErrors();
		}
	}
}
