using System;
using Sharp3D.Math.Core;
using Fenlefen.Meshes.Custom.TriangleMeshes;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using Fenlefen.OpenGL;
using Tao.OpenGl;
using Fenlefen.Utilities;

namespace Fenlefen.Applications.Studio
{
	/// <summary>
	/// Defines the base functionality of a Renderer object.
	/// </summary>
	internal class Renderer : IDisposable
	{
		#region Members

		/// <summary>Stores the scene to be rendered.</summary>
		protected Scene scene = null;
		/// <summary>Stores the base id for the mesh display lists.</summary>
		protected int meshDisplayListsBase;
		/// <summary>Stores the number of mesh display lists generated.</summary>
		protected int meshDisplayListsCount;
		/// <summary>Stores the texture names.</summary>
		protected int[] textureNames = null;
		/// <summary>Stores whether to use lights.</summary>
		private bool useLights = false;
		/// <summary>Stores whether to show textures.</summary>
		private bool showTextures = false;

		#endregion Members


		#region Constructors / Destructor / Finalizer

		/// <summary>
		/// Initializes a new instance of the Renderer.
		/// </summary>
		/// <param name="scene">The scene to be rendered.</param>
		public Renderer(Scene scene)
		{
			// All three steps issue OpenGL calls, so a context must be current during
			// construction.
			this.scene = scene;

			try
			{
				InitializeDisplayLists();
				InitializeTextures();
				InitializeLights();
			}
			catch
			{
				// Nobody else can dispose a renderer that failed here, and its finalizer would
				// end the process.
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// Implements Dispose pattern for Renderer. Freed OpenGL resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Frees OpenGL resources.
		/// </summary>
		/// <param name="disposing">Whether to dispose of managed resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Lists and textures are freed only through Dispose(). The finalizer does not free
			// them.
			Gl.glDeleteLists(meshDisplayListsBase, meshDisplayListsCount);
			if (textureNames != null) Gl.glDeleteTextures(textureNames.Length, textureNames);
		}

		/// <summary>
		/// Ensures that the Dispose method was called before
		/// destruction.
		/// </summary>
		~Renderer()
		{
			// Throwing here reports a renderer that was never disposed. An exception escaping a
			// finalizer terminates the process.
			if (!Environment.HasShutdownStarted)
				throw new Exception("Renderer must be explicitly disposed to "
				                    + "clean up OpenGL resources.");
		}

		#endregion Constructors / Destructor / Finalizer


		#region Properties

		/// <summary>
		/// Gets or sets whether to show tetxures.
		/// </summary>
		public bool ShowTextures
		{
			get { return showTextures; }
			set { showTextures = value; }
		}
		/// <summary>
		/// Gets or sets whether to use lights.
		/// </summary>
		public bool UseLights
		{
			get { return useLights; }
			set { useLights = value; }
		}

		#endregion Properties


		#region Methods

		/// <summary>Initializes display lists.</summary>
		private void InitializeDisplayLists()
		{
			// Reserves one contiguous block of list IDs, in scene.Meshes order. An element's
			// MeshIndex is an offset from this base.
			meshDisplayListsBase = Gl.glGenLists(scene.Meshes.Count);
			meshDisplayListsCount = scene.Meshes.Count;
			int nextListId = meshDisplayListsBase;
			foreach(TriMesh mesh in scene.Meshes)
			{
				Gl.glNewList(nextListId, Gl.GL_COMPILE);
				Gl.glBegin(Gl.GL_TRIANGLES);
				foreach(TriMesh.Face face in mesh.Faces)
				{
					foreach(TriMesh.Halfedge halfedge in face.Halfedges)
					{
						// Normals and texture coordinates come from the halfedge, meaning per face
						// corner, so a shared vertex can have different normals on different
						// faces.
						TriMesh.Vertex vertex = halfedge.ToVertex;
						Gl.glNormal3f(halfedge.Traits.Normal.X, halfedge.Traits.Normal.Y,
						              halfedge.Traits.Normal.Z);
						Gl.glTexCoord2f(halfedge.Traits.TextureCoordinate.X,
						                halfedge.Traits.TextureCoordinate.Y);
						Gl.glVertex3f(vertex.Traits.Position.X, vertex.Traits.Position.Y,
						              vertex.Traits.Position.Z);
					}
				}
				Gl.glEnd();
				Gl.glEndList();
				++nextListId;
			}
		}

		/// <summary>Initializes OpenGL lights.</summary>
		private void InitializeLights()
		{
			// Clear old lights.
			int numLights;
			// Every fixed-function light is switched off first. Scene lights beyond GL_MAX_LIGHTS
			// are ignored.
			Gl.glGetIntegerv(Gl.GL_MAX_LIGHTS, out numLights);
			for(int n = 0; n < numLights; n++)
			{
				Gl.glDisable(Gl.GL_LIGHT0 + n);
			}
			// Set up new lights.
			for(int n = 0; n < scene.Lights.Count && n < numLights; n++)
			{
				Gl.glEnable(Gl.GL_LIGHT0 + n);
				// Per-light ambient and specular are zero, so each light contributes only diffuse.
				// Ambient comes from the light model set in RenderScene.
				Gl.glLightfv(Gl.GL_LIGHT0 + n, Gl.GL_AMBIENT, new float[]{0, 0, 0, 1});
				Gl.glLightfv(Gl.GL_LIGHT0 + n, Gl.GL_DIFFUSE, 
				             new float[]{scene.Lights[n].Color.Red,
				                         scene.Lights[n].Color.Green,
				                         scene.Lights[n].Color.Blue, 1});
				Gl.glLightfv(Gl.GL_LIGHT0 + n, Gl.GL_SPECULAR, new float[]{0, 0, 0, 1});
			}
		}

		/// <summary>Initializes textures.</summary>
		private void InitializeTextures()
		{
			// textureNames stays null when the scene has no textures, and RenderMeshes checks for
			// that.
			if (scene.Textures.Count > 0)
			{
				this.textureNames = new int[scene.Textures.Count];
				Gl.glGenTextures(scene.Textures.Count, textureNames);
			}
			int i = 0;
			foreach (string textureFile in scene.Textures)
			{
				Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureNames[i]);
				OpenGLFunctions.LoadTexture(textureFile, false, true, true);
				++i;
			}
		}

		/// <summary>
		/// Renders an image to store in each pixel the unique ID of the element
		/// that occupies it. Element 0 will be stored as white (for easier 
		/// segmentation of the background).
		/// </summary>
		public void RenderElementIDImage()
		{
			// The base is not a list when the scene has no meshes. In that case nothing is drawn,
			// not even the clear.
			if (Gl.glIsList(meshDisplayListsBase) == Gl.GL_FALSE) return;
			// The background clears to white (0xFFFFFF). Element i gets colour i, so element 0 is
			// drawn black.
			Gl.glClearColor(1,1,1,1);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
			for (int i = 0; i < scene.Elements.Count; ++i)
			{
				// The index is packed into 24 bits of RGB. Element 70000 becomes (1, 17, 112).
				Gl.glColor3ub((byte)((i >> 16) & 0xFF), (byte)((i >> 8) & 0xFF), (byte)(i & 0xFF));
				Gl.glPushMatrix();
				TransformGL(scene.Elements[i].Transform);
				Gl.glCallList(meshDisplayListsBase + scene.Elements[i].MeshIndex);
				Gl.glPopMatrix();
			}
		}

		/// <summary>Renders the scene mesh.</summary>
		protected void RenderMeshes()
		{
			RenderMeshes(meshDisplayListsBase);
		}

		/// <summary>Renders the scene mesh.</summary>
		/// <param name="displayListsBase">The base of the display list id's</param>
		protected void RenderMeshes(int displayListsBase)
		{
			if(showTextures) Gl.glEnable(Gl.GL_TEXTURE_2D);
			if(useLights) Gl.glEnable(Gl.GL_LIGHTING);
			foreach(Element e in scene.Elements)
			{
				Gl.glPushMatrix();
				TransformGL(e.Transform);
				#region Scaling Normals
				// Enable automatic normal scaling if the object is scaled.
				if(e.Transform.IsScaled)
				{
					if(e.Transform.IsUniformlyScaled)
					{
						// GL_RESCALE_NORMAL is enough for uniform scaling. Non-uniform scaling
						// needs full GL_NORMALIZE.
						Gl.glEnable(Gl.GL_RESCALE_NORMAL);
					}
					else
					{
						Gl.glEnable(Gl.GL_NORMALIZE);
					}
				}
				#endregion Scaling Normals
				// Each element's TextureIndex must be valid for textureNames.
				if(this.textureNames != null) Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureNames[e.TextureIndex]);
				Gl.glCallList(displayListsBase + e.MeshIndex);
				#region De-Scaling Normals
				// Undone per element so the normal scaling does not carry over to the next
				// element.
				if(e.Transform.IsScaled)
				{
					if(e.Transform.IsUniformlyScaled)
					{
						Gl.glDisable(Gl.GL_RESCALE_NORMAL);
					}
					else
					{
						Gl.glDisable(Gl.GL_NORMALIZE);
					}
				}
				#endregion De-Scaling Normals
				Gl.glPopMatrix();
			}
			if(useLights) Gl.glDisable(Gl.GL_LIGHTING);
			if(showTextures) Gl.glDisable(Gl.GL_TEXTURE_2D);
		}

		/// <summary>
		/// Renders an image to store in each pixel the normal direction
		/// that occupied that pixel.
		/// </summary>
		public void RenderNormalImage()
		{
			if (Gl.glIsList(meshDisplayListsBase) == Gl.GL_FALSE) return;
			Gl.glClearColor(0,0,0,0);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
			Vector3F color;
			foreach(Element e in scene.Elements)
			{
				Matrix3F normalMatrix = e.Transform.ToNormalMatrix();
				// Insert camera rotation into normal mapping.
				normalMatrix = scene.Camera.Rotation.Inverse().ToMatrix() * normalMatrix;
				Gl.glPushMatrix();
				TransformGL(e.Transform);
				Gl.glBegin(Gl.GL_TRIANGLES);
				foreach(TriMesh.Face f in e.Mesh.Faces)
				{
					foreach(TriMesh.Halfedge h in f.Halfedges)
					{
						color = normalMatrix * h.Traits.Normal;
						// Only scaled transforms can leave the normal off unit length.
						if(e.Transform.IsScaled) color.Normalize();
						// Maps each component from [-1, 1] to [0, 1]. The normal (0, 0, 1) becomes
						// (0.5, 0.5, 1).
						Gl.glColor3f(color.X * 0.5f + 0.5f,
						             color.Y * 0.5f + 0.5f,
						             color.Z * 0.5f + 0.5f);
						TriMesh.Vertex v = h.ToVertex;
						Gl.glVertex3f(v.Traits.Position.X,
						              v.Traits.Position.Y,
						              v.Traits.Position.Z);
					}
				}
				Gl.glEnd();
				Gl.glPopMatrix();
			}
		}

		/// <summary>Renders the scene.</summary>
		public virtual void RenderScene()
		{
			// Background alpha is 0.
			Gl.glClearColor(scene.BackgroundColor.Red, scene.BackgroundColor.Green,
			                scene.BackgroundColor.Blue, 0);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
			
			Gl.glLightModelfv(Gl.GL_LIGHT_MODEL_AMBIENT,
			                  new float[] {scene.AmbientColor.Red,
			                               scene.AmbientColor.Green,
			                               scene.AmbientColor.Blue,
			                               1});
			Gl.glColor3f(1, 1, 1);

			if (Gl.glIsList(meshDisplayListsBase) != Gl.GL_FALSE) 
			{
				// Put lights in the scene.
				for(int i = 0; i < scene.Lights.Count; i++)
				{
					// A w of 1 makes the light positional. OpenGL transforms the position by the
					// modelview current at this call, so it is set every frame.
					Gl.glLightfv(Gl.GL_LIGHT0 + i, Gl.GL_POSITION,
					             new float[] {scene.Lights[i].X,
					                          scene.Lights[i].Y,
					                          scene.Lights[i].Z,
					                          1});
					Gl.glLightfv(Gl.GL_LIGHT0 + i, Gl.GL_DIFFUSE,
					             new float[] {scene.Lights[i].Color.Red,
					                          scene.Lights[i].Color.Green,
					                          scene.Lights[i].Color.Blue,
					                          1});
				}

				RenderMeshes();
			}
		}

		/// <summary>
		/// Transforms OpenGL by a 3D Studio element's internal transform information.
		/// </summary>
		/// <param name="transform">
		/// The object's transform information containing it's rotation order.
		/// </param>
		protected void TransformGL(Transform transform)
		{
			Gl.glTranslatef(transform.X, transform.Y, transform.Z);
			// Each glRotatef multiplies onto the matrix, so the last call acts on the vertex
			// first. For XYZ, the X rotation is applied first.
			switch (transform.Rotation.Order)
			{
				case RotateOrder.XYZ:
					Gl.glRotatef(transform.Rotation.Z, 0, 0, 1);
					Gl.glRotatef(transform.Rotation.Y, 0, 1, 0);
					Gl.glRotatef(transform.Rotation.X, 1, 0, 0);
					break;
				case RotateOrder.XZY:
					Gl.glRotatef(transform.Rotation.Y, 0, 1, 0);
					Gl.glRotatef(transform.Rotation.Z, 0, 0, 1);
					Gl.glRotatef(transform.Rotation.X, 1, 0, 0);
					break;
				case RotateOrder.YXZ:
					Gl.glRotatef(transform.Rotation.Z, 0, 0, 1);
					Gl.glRotatef(transform.Rotation.X, 1, 0, 0);
					Gl.glRotatef(transform.Rotation.Y, 0, 1, 0);
					break;
				case RotateOrder.YZX:
					Gl.glRotatef(transform.Rotation.X, 1, 0, 0);
					Gl.glRotatef(transform.Rotation.Z, 0, 0, 1);
					Gl.glRotatef(transform.Rotation.Y, 0, 1, 0);
					break;
				case RotateOrder.ZXY:
					Gl.glRotatef(transform.Rotation.Y, 0, 1, 0);
					Gl.glRotatef(transform.Rotation.X, 1, 0, 0);
					Gl.glRotatef(transform.Rotation.Z, 0, 0, 1);
					break;
				case RotateOrder.ZYX:
					Gl.glRotatef(transform.Rotation.X, 1, 0, 0);
					Gl.glRotatef(transform.Rotation.Y, 0, 1, 0);
					Gl.glRotatef(transform.Rotation.Z, 0, 0, 1);
					break;
			}
			// Called last, so scaling acts on vertices before rotation and translation.
			Gl.glScalef(transform.ScaleX, transform.ScaleY, transform.ScaleZ);
		}

		#endregion Methods
	}
}
