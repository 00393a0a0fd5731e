using System.Collections.Generic;
using System.Windows.Forms;
using Fenlefen.Utilities;
using Fenlefen.Meshes.Generic;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using Fenlefen.OpenGL;
using Tao.OpenGl;
using Sharp3D.Math.Core;

namespace Fenlefen.Applications.Studio.Styles
{
	/// <summary>
	/// Draws object contours as strips, optionally textured and thinned with distance from the
	/// camera.
	/// </summary>
	class ContoursStyle : ArtisticStyle
	{
		Scene scene;					// Scene.
		SceneTraits sceneTraits;		// Scene traits.
		RayCaster rayCaster;			// RayCaster.
		ContourFinder contourFinder;	// ContourFinder.

		string textureFileName;			// File name of the texture.
		int textureName;				// Texture's OpenGL name.

		ContoursConfigControl configControl;

		//**********************************************************************

		public ContoursStyle(Scene scene, SceneTraits sceneTraits, RayCaster rayCaster)
		{
			// Save the given arguments.
			this.scene = scene;
			this.sceneTraits = sceneTraits;
			this.rayCaster = rayCaster;

			// Create a ContourFinder.
			contourFinder = new ContourFinder(scene, sceneTraits, rayCaster);

			// Initialization.
			textureName = -1;
			configControl = new ContoursConfigControl();
		}

		//**********************************************************************

		public override Control ConfigControl { get { return configControl; } }

		//**********************************************************************

		// Initializations/cleanups that depend on the OpenGL context must be
		// done here.
		protected override void Dispose(bool disposing)
		{
			// Delete texture.
			if (textureName != -1)
				Gl.glDeleteTextures(1, ref textureName);

			base.Dispose(disposing);
		}

		//**********************************************************************

		// Called by Draw() after rendering has finished and frame
		// buffer content has been copied into the reference image.
		protected override void DrawStyle()
		{
			// Find and sort the contours.
			List<DistanceContour> contours = contourFinder.FindSortedByDistance();

			// Enable the texture.
			Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_CURRENT_BIT);
			EnableOrthographicProjection();
			Gl.glDepthMask(false);		// No depth buffer.
			Gl.glDisable(Gl.GL_CULL_FACE);
			Gl.glDisable(Gl.GL_DEPTH_TEST);
			if (configControl.UseTexture)
			{
				// The texture is reloaded only when the file name changes, and the old one is
				// deleted first so it does not leak.
				if (textureFileName != configControl.TextureFileName)
				{
					textureFileName = configControl.TextureFileName;
					// Delete texture.
					if (textureName != -1)
						Gl.glDeleteTextures(1, ref textureName);
					// Create texture.
					textureName = OpenGLFunctions.CreateTexture(textureFileName, true, false, false);
				}
				Gl.glEnable(Gl.GL_BLEND);
				Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
				Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureName);
				Gl.glEnable(Gl.GL_TEXTURE_2D);
				Gl.glColor4f(1, 1, 1, 1);
			}
			else
			{
				// Delete texture.
				if (textureName != -1)
				{
					Gl.glDeleteTextures(1, ref textureName);
					// Reset so that Dispose and later reloads do not delete the name a second
					// time, and so that turning the texture on again reloads the file.
					textureName = -1;
					textureFileName = null;
				}
				Gl.glColor3f(0, 0, 0);
			}
			
			// Draw contour strips.
			Matrix4F transform = scene.Camera.WorldToCameraMatrix();
			foreach (DistanceContour contour in contours)
			{
				// Compute the width.
				float width = configControl.ContourWidth;
				if (configControl.ReduceWidth)
				{
					// contour.Distance is squared, so its root is compared with the far plane.
					float len = MathFunctions.Sqrt(contour.Distance);
					// Width shrinks linearly to zero at the far plane but is clamped to at least 1
					// and at most the configured width.
					width = Functions.ClampRange(width * (rayCaster.Far - len) / rayCaster.Far, 1, width);
				}

				// Make the contour strip and draw it.
				DrawStrip(new TextureStrip(contour.Contour.ProjectToImagePlane(rayCaster, transform), width, contour.Contour.IsClosed));
			}

			DisableOrthographicProjection();
			Gl.glPopAttrib();
		}
	}
}
