/*
 * Shows a triangle mesh loaded from an OBJ file in an OpenGL view, with optional overlays: edges,
 * vertex normals, per-corner normals, principal curvature directions, bounding sphere and box,
 * world axes, a texture and three switchable lights. The constructor builds the controls, makes
 * the GL context and sets up lights, polygon state and a generated checker texture. Loading a mesh
 * (directly or through a background MeshLoader) ends in LoadedMesh, which compiles every overlay
 * into display lists once. After that, RenderScene only replays the lists picked by the show
 * flags, so menu clicks and key presses just flip a flag and call Draw.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Fenlefen.Meshes.Generic;
using Fenlefen.Meshes.Custom.TriangleMeshes;
using Tao.OpenGl;
using Fenlefen.OpenGL;
using Fenlefen.Utilities;
using Sharp3D.Math.Core;

namespace Fenlefen.Applications.MeshViewer
{
    public class ViewerForm : Form
    {
        /// <summary>
        /// Holds the names of the eight display lists that InitializeDisplayLists compiles. The
        /// names come from one glGenLists block. A default instance has every name 0, which OpenGL
        /// never hands out as a list name, so glIsList on Mesh reports false until a mesh has been
        /// loaded.
        /// </summary>
        private struct DisplayLists
        {
            public int Axes
            {
                get
                {
                    return axes;
                }
            }

            public int BoundingBox
            {
                get
                {
                    return boundingBox;
                }
            }

            public int BoundingSphere
            {
                get
                {
                    return boundingSphere;
                }
            }

            /// <summary>
            /// Must equal the number of names given out in the constructor below (eight), because
            /// InitializeDisplayLists asks glGenLists for exactly this many.
            /// </summary>
            public int Count
            {
                get
                {
                    return 8;
                }
            }

            public int Edges
            {
                get
                {
                    return edges;
                }
            }

            public int FaceVertexNormals
            {
                get
                {
                    return faceVertexNormals;
                }
            }

            public int Mesh
            {
                get
                {
                    return mesh;
                }
            }

            public int PrincipleCurvatures
            {
                get
                {
                    return principleCurvatures;
                }
            }

            public int VertexNormals
            {
                get
                {
                    return vertexNormals;
                }
            }

            /// <summary>
            /// Hands out consecutive names from baseID. With a base of 1, mesh gets 1, axes 2,
            /// edges 3, vertexNormals 4, faceVertexNormals 5, principleCurvatures 6, boundingSphere
            /// 7 and boundingBox 8.
            /// </summary>
            public DisplayLists(int baseID)
            {
                mesh = baseID++;
                axes = baseID++;
                edges = baseID++;
                vertexNormals = baseID++;
                faceVertexNormals = baseID++;
                principleCurvatures = baseID++;
                boundingSphere = baseID++;
                boundingBox = baseID;
            }

            /// <summary>
            /// Reached only through the read-only properties, so a value is fixed once the
            /// constructor has run.
            /// </summary>
            int mesh, axes, edges, vertexNormals, faceVertexNormals,
                principleCurvatures, boundingSphere, boundingBox;
        }

        /// <summary>
        /// Disposes the designer's component container when disposing is true, then lets the base
        /// form release the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a 640x24 menu, a 640x480 GL control directly under it and a 23-pixel
        /// status strip at y 503, inside a fixed 640x526 client area. The three light items start
        /// checked, which matches useLights starting true and the three lights InitializeOpenGL
        /// enables; the marquee progress bar stays hidden until a background load starts.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openMeshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openTextureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.saveScreenshotToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.axesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.edgesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.vertexNormalsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.faceVertexNormalsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.curvatureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textureCoordinatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.boundingSphereToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.boundingBoxToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.lightsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.light0ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.light1ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.light2ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.openGLControl = new OpenGLCameraControl();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.viewToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(640, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openMeshToolStripMenuItem,
            this.openTextureToolStripMenuItem,
            this.toolStripSeparator1,
            this.saveScreenshotToolStripMenuItem,
            this.toolStripSeparator2,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // openMeshToolStripMenuItem
            // 
            this.openMeshToolStripMenuItem.Name = "openMeshToolStripMenuItem";
            this.openMeshToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.O)));
            this.openMeshToolStripMenuItem.Text = "&Open Mesh...";
            this.openMeshToolStripMenuItem.Click += new System.EventHandler(this.openMeshToolStripMenuItem_Click);
            // 
            // openTextureToolStripMenuItem
            // 
            this.openTextureToolStripMenuItem.Name = "openTextureToolStripMenuItem";
            this.openTextureToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.T)));
            this.openTextureToolStripMenuItem.Text = "Open &Texture...";
            this.openTextureToolStripMenuItem.Click += new System.EventHandler(this.openTextureToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // saveScreenshotToolStripMenuItem
            // 
            this.saveScreenshotToolStripMenuItem.Name = "saveScreenshotToolStripMenuItem";
            this.saveScreenshotToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.S)));
            this.saveScreenshotToolStripMenuItem.Text = "&Save Screenshot...";
            this.saveScreenshotToolStripMenuItem.Click += new System.EventHandler(this.saveScreenShotToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.axesToolStripMenuItem,
            this.edgesToolStripMenuItem,
            this.vertexNormalsToolStripMenuItem,
            this.faceVertexNormalsToolStripMenuItem,
            this.curvatureToolStripMenuItem,
            this.textureCoordinatesToolStripMenuItem,
            this.toolStripSeparator4,
            this.boundingSphereToolStripMenuItem,
            this.boundingBoxToolStripMenuItem,
            this.toolStripSeparator3,
            this.lightsToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Text = "&View";
            // 
            // axesToolStripMenuItem
            // 
            this.axesToolStripMenuItem.CheckOnClick = true;
            this.axesToolStripMenuItem.Name = "axesToolStripMenuItem";
            this.axesToolStripMenuItem.Text = "A&xes";
            this.axesToolStripMenuItem.Click += new System.EventHandler(this.axesToolStripMenuItem_Click);
            // 
            // edgesToolStripMenuItem
            // 
            this.edgesToolStripMenuItem.CheckOnClick = true;
            this.edgesToolStripMenuItem.Name = "edgesToolStripMenuItem";
            this.edgesToolStripMenuItem.Text = "Ed&ges";
            this.edgesToolStripMenuItem.Click += new System.EventHandler(this.edgesToolStripMenuItem_Click);
            // 
            // vertexNormalsToolStripMenuItem
            // 
            this.vertexNormalsToolStripMenuItem.CheckOnClick = true;
            this.vertexNormalsToolStripMenuItem.Name = "vertexNormalsToolStripMenuItem";
            this.vertexNormalsToolStripMenuItem.Text = "&Vertex Normals";
            this.vertexNormalsToolStripMenuItem.Click += new System.EventHandler(this.vertexNormalsToolStripMenuItem_Click);
            // 
            // faceVertexNormalsToolStripMenuItem
            // 
            this.faceVertexNormalsToolStripMenuItem.CheckOnClick = true;
            this.faceVertexNormalsToolStripMenuItem.Name = "faceVertexNormalsToolStripMenuItem";
            this.faceVertexNormalsToolStripMenuItem.Text = "&Face Vertex Normals";
            this.faceVertexNormalsToolStripMenuItem.Click += new System.EventHandler(this.faceVertexNormalsToolStripMenuItem_Click);
            // 
            // curvatureToolStripMenuItem
            // 
            this.curvatureToolStripMenuItem.CheckOnClick = true;
            this.curvatureToolStripMenuItem.Name = "curvatureToolStripMenuItem";
            this.curvatureToolStripMenuItem.Text = "&Principle Curvatures";
            this.curvatureToolStripMenuItem.Click += new System.EventHandler(this.curvatureToolStripMenuItem_Click);
            // 
            // textureCoordinatesToolStripMenuItem
            // 
            this.textureCoordinatesToolStripMenuItem.CheckOnClick = true;
            this.textureCoordinatesToolStripMenuItem.Name = "textureCoordinatesToolStripMenuItem";
            this.textureCoordinatesToolStripMenuItem.Text = "&Texture";
            this.textureCoordinatesToolStripMenuItem.Click += new System.EventHandler(this.textureToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            // 
            // boundingSphereToolStripMenuItem
            // 
            this.boundingSphereToolStripMenuItem.CheckOnClick = true;
            this.boundingSphereToolStripMenuItem.Name = "boundingSphereToolStripMenuItem";
            this.boundingSphereToolStripMenuItem.Text = "&Bounding Sphe&re";
            this.boundingSphereToolStripMenuItem.Click += new System.EventHandler(this.boundingSphereToolStripMenuItem_Click);
            // 
            // boundingBoxToolStripMenuItem
            // 
            this.boundingBoxToolStripMenuItem.CheckOnClick = true;
            this.boundingBoxToolStripMenuItem.Name = "boundingBoxToolStripMenuItem";
            this.boundingBoxToolStripMenuItem.Text = "Bounding &Box";
            this.boundingBoxToolStripMenuItem.Click += new System.EventHandler(this.boundingBoxToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // lightsToolStripMenuItem
            // 
            this.lightsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.light0ToolStripMenuItem,
            this.light1ToolStripMenuItem,
            this.light2ToolStripMenuItem});
            this.lightsToolStripMenuItem.Name = "lightsToolStripMenuItem";
            this.lightsToolStripMenuItem.Text = "&Lights";
            // 
            // light0ToolStripMenuItem
            // 
            this.light0ToolStripMenuItem.Checked = true;
            this.light0ToolStripMenuItem.CheckOnClick = true;
            this.light0ToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.light0ToolStripMenuItem.Name = "light0ToolStripMenuItem";
            this.light0ToolStripMenuItem.Text = "&Ambient light";
            this.light0ToolStripMenuItem.Click += new System.EventHandler(this.light0ToolStripMenuItem_Click);
            // 
            // light1ToolStripMenuItem
            // 
            this.light1ToolStripMenuItem.Checked = true;
            this.light1ToolStripMenuItem.CheckOnClick = true;
            this.light1ToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.light1ToolStripMenuItem.Name = "light1ToolStripMenuItem";
            this.light1ToolStripMenuItem.Text = "Light &1";
            this.light1ToolStripMenuItem.Click += new System.EventHandler(this.light1ToolStripMenuItem_Click);
            // 
            // light2ToolStripMenuItem
            // 
            this.light2ToolStripMenuItem.Checked = true;
            this.light2ToolStripMenuItem.CheckOnClick = true;
            this.light2ToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.light2ToolStripMenuItem.Name = "light2ToolStripMenuItem";
            this.light2ToolStripMenuItem.Text = "Light &2";
            this.light2ToolStripMenuItem.Click += new System.EventHandler(this.light2ToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripProgressBar1});
            this.statusStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.statusStrip1.Location = new System.Drawing.Point(0, 503);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(640, 23);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripProgressBar1.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(100, 16);
            this.toolStripProgressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.toolStripProgressBar1.Text = "toolStripProgressBar1";
            this.toolStripProgressBar1.Visible = false;
            // 
            // openGLControl
            // 
            this.openGLControl.AccumBits = ((byte)(0));
            this.openGLControl.BackColor = System.Drawing.Color.Black;
            this.openGLControl.Buffering = DisplayBuffering.Double;
            this.openGLControl.ColorBits = ((byte)(32));
            this.openGLControl.DepthBits = ((byte)(24));
            this.openGLControl.Location = new System.Drawing.Point(0, 24);
            this.openGLControl.Name = "openGLControl";
            this.openGLControl.RotateScale = 0.5F;
            this.openGLControl.Size = new System.Drawing.Size(640, 480);
            this.openGLControl.StencilBits = ((byte)(0));
            this.openGLControl.TabIndex = 3;
            this.openGLControl.TranslateScale = 0.025F;
            this.openGLControl.WatchKeyboard = true;
            this.openGLControl.WatchMouse = true;
            this.openGLControl.Redraw += new System.EventHandler<EventArgs>(this.openGLControl_Redraw);
            this.openGLControl.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.openGLControl_KeyPress);
            // 
            // ViewerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 526);
            this.Controls.Add(this.openGLControl);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.Name = "ViewerForm";
            this.Text = "Mesh Viewer";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ViewerForm_Paint);
            this.menuStrip1.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Designer container released in Dispose; InitializeComponent never fills it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openMeshToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem vertexNormalsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem faceVertexNormalsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem curvatureToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem boundingSphereToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripMenuItem edgesToolStripMenuItem;
        private Fenlefen.OpenGL.OpenGLCameraControl openGLControl;
        /// <summary>
        /// Starts as an empty mesh and is replaced by each successful load; the display lists
        /// always describe the mesh that was current when they were last compiled.
        /// </summary>
        private Fenlefen.Meshes.Custom.TriangleMeshes.TriMesh mesh = new Fenlefen.Meshes.Custom.TriangleMeshes.TriMesh();
        /// <summary>
        /// Lets ViewerForm_Paint clear the view on the first paint only.
        /// </summary>
        private bool firstPaint = true;
        /// <summary>
        /// All names are 0 until the first InitializeDisplayLists; RenderScene draws nothing while
        /// that is so.
        /// </summary>
        private DisplayLists displayLists;
        private ToolStripMenuItem textureCoordinatesToolStripMenuItem;
        private ToolStripMenuItem openTextureToolStripMenuItem;
        private ToolStripMenuItem saveScreenshotToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        /// <summary>
        /// Only set for files over the size limit in openMeshToolStripMenuItem_Click; a running
        /// loader is aborted before another load or on Escape.
        /// </summary>
        private MeshLoader meshLoader;
        private ToolStripProgressBar toolStripProgressBar1;
        private ToolStripMenuItem lightsToolStripMenuItem;
        private ToolStripMenuItem light0ToolStripMenuItem;
        private ToolStripMenuItem light1ToolStripMenuItem;
        private ToolStripMenuItem light2ToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem boundingBoxToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem axesToolStripMenuItem;

        /// <summary>
        /// Each flag mirrors the Checked state of its View menu item and is read by RenderScene on
        /// every draw.
        /// </summary>
        private bool showAxes = false;
        private bool showEdges = false;
        private bool showVertexNormals = false;
        private bool showFaceVertexNormals = false;
        private bool showPrincipleCurvatures = false;
        private bool showTexture = false;
        private bool showBoundingSphere = false;
        private bool showBoundingBox = false;
        /// <summary>
        /// False only after DisableLight finds all three light items unchecked; EnableLight sets it
        /// again.
        /// </summary>
        private bool useLights = true;
        private const float vectorScale = 0.1f;

        /// <summary>
        /// Constructs a viewer form.
        /// </summary>
        public ViewerForm()
        {
            // The controls must exist before the GL control's context can be set up.
            InitializeComponent();

            // InitializeOpenGL issues GL calls, so it can only run once the context exists.
            openGLControl.InitializeContext();
            InitializeOpenGL();
        }

        /// <summary>
        ///  Checks if the mesh is closed and has no vertices with no neighbors.
        /// </summary>
        private void CheckHoles()
        {
            // A single boundary edge is enough to call the mesh open, so the scan stops at the
            // first one.
            bool hasBoundary = false;
            foreach (TriMesh.Edge e in mesh.Edges)
            {
                if (e.OnBoundary)
                {
                    hasBoundary = true;
                    break;
                }
            }

            bool hasOrphans = false;
            // A vertex whose VertexCount is 0 counts as having no neighbours; again the first one
            // ends the scan.
            foreach (TriMesh.Vertex v in mesh.Vertices)
            {
                if (v.VertexCount == 0)
                {
                    hasOrphans = true;
                    break;
                }
            }

            // The four messages cover every mix of the two flags. An empty mesh has no edges and
            // no vertices, so it reports "Mesh is closed."
            if (hasBoundary && hasOrphans)
            {
                MessageBox.Show("Mesh is not closed and has vertices with no neighbors.");
            }
            else if (hasBoundary)
            {
                MessageBox.Show("Mesh is not closed.");
            }
            else if (hasOrphans)
            {
                MessageBox.Show("Mesh has vertices with no neighbors.");
            }
            else
            {
                MessageBox.Show("Mesh is closed.");
            }
        }
        
        /// <summary>
        /// Updates the projection and model-view matrices, draws the scene, and refreshes the control.
        /// </summary>
        private void Draw()
        {
            // Sets the camera's matrices before rendering, so the view follows any camera change;
            // RenderScene alone leaves the matrices as they are.
            openGLControl.SetToCameraView();
            RenderScene();
            // Repaints the control so the rendered frame appears on screen.
            openGLControl.Refresh();
        }

        /// <summary>Disables a light.</summary>
        /// <param name="lightID">The OpenGL ID of the light to disable.</param>
        private void DisableLight(int lightID)
        {
            // The menu item has already been unchecked when this runs, so the test below sees the
            // new state.
            Gl.glDisable(lightID);

            // Once all three lights are off, lighting is switched off altogether, and the mesh is
            // drawn in the plain white set in its display list rather than dark.
            if (!light0ToolStripMenuItem.Checked &&
                !light1ToolStripMenuItem.Checked &&
                !light2ToolStripMenuItem.Checked)
            {
                useLights = false;
            }

            Draw();
        }

        /// <summary>Enables a light.</summary>
        /// <param name="lightID">The OpenGL ID of the light to enable.</param>
        private void EnableLight(int lightID)
        {
            // Any single light turned on brings lighting back for the mesh.
            Gl.glEnable(lightID);
            useLights = true;

            Draw();
        }

        /// <summary>Generates an array of RGB values for a texture.</summary>
        /// <param name="width">Texture width.</param>
        /// <param name="height">Texture height.</param>
        /// <param name="gridScale">The grid size.</param>
        /// <returns>An array of RGB values for a texture.</returns>
        private byte[, ,] GenerateTexture(int width, int height, int gridScale)
        {
            // Indexed row first, [y, x, channel], so the bytes lie row by row in the order
            // glTexImage2D reads them; the width is GetLength(1) and the height GetLength(0).
            byte[, ,] colorTexture = new byte[height, width, 3];

            // Every texel gets one of three RGB colours; no other colours are written.
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // gridScale is used as a bit mask, so it should be a power of two. The chosen
                    // bit of the x and y index picks the cell. With 32, x 40 (bit set)
                    // and y 10 (bit clear) differ, so that texel is white. Both clear gives red
                    // and both set gives blue, making 32-texel squares in a repeating pattern.
                    if (((x & gridScale) == 0) == ((y & gridScale) == 0))
                    {
                        if ((x & gridScale) == 0)
                        {
                            colorTexture[y, x, 0] = 255;
                            colorTexture[y, x, 1] = 0;
                            colorTexture[y, x, 2] = 0;
                        }
                        else
                        {
                            colorTexture[y, x, 0] = 0;
                            colorTexture[y, x, 1] = 0;
                            colorTexture[y, x, 2] = 255;
                        }

                    }
                    else
                    {
                        colorTexture[y, x, 0] = 255;
                        colorTexture[y, x, 1] = 255;
                        colorTexture[y, x, 2] = 255;
                    }
                }
            }

            return colorTexture;
        }

        /// <summary>Initializes display lists for the model and additional info.</summary>
        private void InitializeDisplayLists()
        {
            // Names are made only for the first mesh; later loads recompile into the same eight
            // names, and GL_COMPILE replaces each list's old contents.
            if (Gl.glIsList(displayLists.Mesh) == Gl.GL_FALSE)
            {
                // Count is read from the default struct here; it is a constant 8, so this works
                // before any names exist.
                displayLists = new DisplayLists(Gl.glGenLists(displayLists.Count));
            }

            // The mesh.

            Gl.glNewList(displayLists.Mesh, Gl.GL_COMPILE);

            // Fixed white base colour; with lighting off this is the mesh colour, and with
            // GL_MODULATE it tints the texture.
            Gl.glColor3f(1.0f, 1.0f, 1.0f);

            // Draw the triangles of the mesh.
            Gl.glBegin(Gl.GL_TRIANGLES);
            foreach (TriMesh.Face f in mesh.Faces)
            {
                // Each face emits its halfedges in turn, and each halfedge adds its ToVertex as
                // one triangle corner; this relies on every face having exactly three halfedges.
                foreach (TriMesh.Halfedge h in f.Halfedges)
                {
                    TriMesh.Vertex v = h.ToVertex;
                    // Normal and texture coordinate come from the halfedge, not the vertex, so one
                    // vertex can have a different normal and UV in each face it touches. Both must
                    // come before glVertex3f, which captures the current values.
                    Gl.glNormal3f(h.Traits.Normal.X, h.Traits.Normal.Y, h.Traits.Normal.Z);
                    Gl.glTexCoord2f(h.Traits.TextureCoordinate.X, h.Traits.TextureCoordinate.Y);
                    Gl.glVertex3f(v.Traits.Position.X, v.Traits.Position.Y, v.Traits.Position.Z);
                }
            }
            Gl.glEnd();

            Gl.glEndList();

            // World axes.

            Gl.glNewList(displayLists.Axes, Gl.GL_COMPILE);

            // The translucent grid writes no depth, so it never hides geometry drawn after it. The
            // call is recorded in the list and takes effect each time the list is replayed.
            Gl.glDepthMask(false);

            // Blending is needed for the alpha ramps below; the blend function was set once in
            // InitializeOpenGL.
            Gl.glEnable(Gl.GL_BLEND);

            Gl.glBegin(Gl.GL_LINES);

            for (int x = -10; x <= 10; x++)
            {
                // XY
                Gl.glColor4f(1.0f, 0.3f, 0.3f, 0.0f);
                // Each grid line fades from alpha 0 at its -10 end to alpha 0.3 at its +10 end,
                // and OpenGL interpolates the colour between them. The loop draws 21 lines in each
                // of two directions per plane, one unit apart.
                Gl.glVertex3f(0.0f, -10.0f, x);
                Gl.glColor4f(1.0f, 0.3f, 0.3f, 0.3f);
                Gl.glVertex3f(0.0f, 10.0f, x);

                Gl.glColor4f(1.0f, 0.3f, 0.3f, 0.0f);
                Gl.glVertex3f(0.0f, x, -10.0f);
                Gl.glColor4f(1.0f, 0.3f, 0.3f, 0.3f);
                Gl.glVertex3f(0.0f, x, 10.0f);
            }

            for (int x = -10; x <= 10; x++)
            {
                // XZ
                Gl.glColor4f(0.3f, 1.0f, 0.3f, 0.0f);
                Gl.glVertex3f(-10.0f, 0.0f, x);
                Gl.glColor4f(0.3f, 1.0f, 0.3f, 0.3f);
                Gl.glVertex3f(10.0f, 0.0f, x);

                Gl.glColor4f(0.3f, 1.0f, 0.3f, 0.0f);
                Gl.glVertex3f(x, 0.0f, -10.0f);
                Gl.glColor4f(0.3f, 1.0f, 0.3f, 0.3f);
                Gl.glVertex3f(x, 0.0f, 10.0f);
            }

            for (int x = -10; x <= 10; x++)
            {
                // YZ
                Gl.glColor4f(0.3f, 0.3f, 1.0f, 0.0f);
                Gl.glVertex3f(x, -10.0f, 0.0f);
                Gl.glColor4f(0.3f, 0.3f, 1.0f, 0.3f);
                Gl.glVertex3f(x, 10.0f, 0.0f);

                Gl.glColor4f(0.3f, 0.3f, 1.0f, 0.0f);
                Gl.glVertex3f(-10.0f, x, 0.0f);
                Gl.glColor4f(0.3f, 0.3f, 1.0f, 0.3f);
                Gl.glVertex3f(10.0f, x, 0.0f);
            }

            Gl.glEnd();

            // The solid axis lines that follow are drawn opaque.
            Gl.glDisable(Gl.GL_BLEND);

            // Axis lines.

            Gl.glLineWidth(2.0f);

            // The X, Y and Z axes run from the origin to 10 in red, green and blue, matching the
            // colours of the grids lying in the x=0, y=0 and z=0 planes.
            Gl.glBegin(Gl.GL_LINES);
            Gl.glColor3f(1.0f, 0.3f, 0.3f);
            Gl.glVertex3f(0.0f, 0.0f, 0.0f);
            Gl.glVertex3f(10.0f, 0.0f, 0.0f);
            Gl.glColor3f(0.3f, 1.0f, 0.3f);
            Gl.glVertex3f(0.0f, 0.0f, 0.0f);
            Gl.glVertex3f(0.0f, 10.0f, 0.0f);
            Gl.glColor3f(0.3f, 0.3f, 1.0f);
            Gl.glVertex3f(0.0f, 0.0f, 0.0f);
            Gl.glVertex3f(0.0f, 0.0f, 10.0f);
            Gl.glEnd();

            // Resets the line width so later overlays draw 1-pixel lines.
            Gl.glLineWidth(1.0f);

            // Depth writes come back on before the list ends, so replaying the axes does not leave
            // depth writes off for the next frame.
            Gl.glDepthMask(true);

            Gl.glEndList();

            // Edges.

            Gl.glNewList(displayLists.Edges, Gl.GL_COMPILE);

            // Edges are drawn at alpha 0.5 over the mesh; the polygon offset set in
            // InitializeOpenGL pushes the filled triangles back, so lines lying on the surface
            // still pass the depth test.
            Gl.glEnable(Gl.GL_BLEND);

            Gl.glBegin(Gl.GL_LINES);
            foreach (TriMesh.Edge e in mesh.Edges)
            {
                Vector3F v0 = e.Vertex0.Traits.Position;
                Vector3F v1 = e.Vertex1.Traits.Position;

                // Boundary edges are red and inner edges green, so holes show as red outlines (the
                // same test CheckHoles uses).
                if (e.OnBoundary)
                {
                    Gl.glColor4f(1.0f, 0.2f, 0.2f, 0.5f);
                }
                else
                {
                    Gl.glColor4f(0.5f, 1.0f, 0.0f, 0.5f);
                }

                Gl.glVertex3f(v0.X, v0.Y, v0.Z);
                Gl.glVertex3f(v1.X, v1.Y, v1.Z);
            }
            Gl.glEnd();

            Gl.glDisable(Gl.GL_BLEND);

            Gl.glEndList();

            // Vertex normals.

            Gl.glNewList(displayLists.VertexNormals, Gl.GL_COMPILE);

            // A single colour is set before glBegin and holds for every line in this list.
            Gl.glColor4f(0.0f, 0.5f, 1.0f, 0.5f);

            Gl.glEnable(Gl.GL_BLEND);

            Gl.glBegin(Gl.GL_LINES);
            // One line per vertex, from its position along its vertex normal.
            foreach (TriMesh.Vertex v in mesh.Vertices)
            {
                Vector3F v0 = v.Traits.Position;
                // Example: a vertex at (1, 0, 0) with normal (0, 1, 0) draws a line to (1, 0.1,
                // 0).
                Vector3F v1 = v.Traits.Position + vectorScale * v.Traits.Normal;
                Gl.glVertex3f(v0.X, v0.Y, v0.Z);
                Gl.glVertex3f(v1.X, v1.Y, v1.Z);
            }
            Gl.glEnd();

            Gl.glDisable(Gl.GL_BLEND);

            Gl.glEndList();

            // Face vertex normals.

            Gl.glNewList(displayLists.FaceVertexNormals, Gl.GL_COMPILE);

            Gl.glColor4f(0.5f, 0.0f, 1.0f, 0.5f);

            Gl.glEnable(Gl.GL_BLEND);

            Gl.glBegin(Gl.GL_LINES);
            // Walks every halfedge of the mesh, so a vertex with k incident faces shows k lines,
            // one for each per-corner normal used by the mesh list.
            foreach (TriMesh.Halfedge h in mesh.Halfedges)
            {
                Vector3F v0 = h.ToVertex.Traits.Position;
                // Starts at the halfedge's ToVertex, the same corner the mesh list gives this
                // normal to.
                Vector3F v1 = v0 + vectorScale * h.Traits.Normal;
                Gl.glVertex3f(v0.X, v0.Y, v0.Z);
                Gl.glVertex3f(v1.X, v1.Y, v1.Z);
            }
            Gl.glEnd();

            Gl.glDisable(Gl.GL_BLEND);

            Gl.glEndList();

            // Principle curvatures.
            Gl.glNewList(displayLists.PrincipleCurvatures, Gl.GL_COMPILE);

            Gl.glEnable(Gl.GL_BLEND);

            Gl.glLineWidth(1.0f);

            Gl.glBegin(Gl.GL_LINES);

            foreach (TriMesh.Vertex v in mesh.Vertices)
            {
                // The curvature is clamped to [-1, 1] and used as the line's length factor. A
                // value of -3 becomes -1 and draws a line of 0.1 times the direction, pointing the
                // opposite way; a value of 0.4 draws 0.04 times the direction.
                float curvature = Functions.ClampRange(v.Traits.MinCurvature, -1.0f, 1.0f);
                Gl.glColor4f(1.0f, 0.0f, 0.5f, 0.5f);
                Vector3F v0 = v.Traits.Position;
                // The minimum curvature lines (pink) and, in the next loop, the maximum ones
                // (orange) share one GL_LINES batch, two lines per vertex in total.
                Vector3F v1 = v.Traits.Position + vectorScale * curvature * v.Traits.MinCurvatureDirection;
                Gl.glVertex3f(v0.X, v0.Y, v0.Z);
                Gl.glVertex3f(v1.X, v1.Y, v1.Z);
            }

            foreach (TriMesh.Vertex v in mesh.Vertices)
            {
                float curvature = Functions.ClampRange(v.Traits.MaxCurvature, -1.0f, 1.0f);
                Gl.glColor4f(1.0f, 0.5f, 0.0f, 0.5f);
                Vector3F v0 = v.Traits.Position;
                Vector3F v1 = v.Traits.Position + vectorScale * curvature * v.Traits.MaxCurvatureDirection;
                Gl.glVertex3f(v0.X, v0.Y, v0.Z);
                Gl.glVertex3f(v1.X, v1.Y, v1.Z);
            }

            Gl.glEnd();

            Gl.glDisable(Gl.GL_BLEND);

            Gl.glEndList();

            // Bounding sphere.

            Gl.glNewList(displayLists.BoundingSphere, Gl.GL_COMPILE);

            Gl.glEnable(Gl.GL_BLEND);

            // The quadric is only used while this list is compiled; the list stores the generated
            // geometry, so deleting the quadric below does not affect later replays.
            Glu.GLUquadric quad = Glu.gluNewQuadric();

            Gl.glPushMatrix();

            Vector3F sphereCenter = mesh.Traits.BoundingSphere.Center;
            Gl.glTranslatef(sphereCenter.X, sphereCenter.Y, sphereCenter.Z);
            // gluSphere builds its stacks around the local z axis; this rotation turns that axis
            // onto world y.
            Gl.glRotatef(90.0f, 1.0f, 0.0f, 0.0f);

            // A filled sphere at alpha 0.25 shows the volume, then a silhouette pass at alpha 0.5
            // outlines it.
            Glu.gluQuadricDrawStyle(quad, Glu.GLU_FILL);
            Gl.glColor4f(0.0f, 1.0f, 0.5f, 0.25f);
            Glu.gluSphere(quad, mesh.Traits.BoundingSphere.Radius, 24, 24);

            Gl.glColor4f(0.0f, 1.0f, 0.5f, 0.5f);
            Glu.gluQuadricDrawStyle(quad, Glu.GLU_SILHOUETTE);
            Glu.gluSphere(quad, mesh.Traits.BoundingSphere.Radius, 24, 24);

            Gl.glPopMatrix();

            // Frees the quadric once its geometry has been recorded.
            Glu.gluDeleteQuadric(quad);

            Gl.glDisable(Gl.GL_BLEND);

            Gl.glEndList();

            // Bounding box.

            Gl.glNewList(displayLists.BoundingBox, Gl.GL_COMPILE);

            Gl.glEnable(Gl.GL_BLEND);

            // Copied once at compile time; a later change to the mesh's box shows only after the
            // lists are rebuilt.
            Vector3F max = mesh.Traits.BoundingBox.Max;
            Vector3F min = mesh.Traits.BoundingBox.Min;

            Gl.glColor4f(0.0f, 0.666f, 0.666f, 0.25f);

            // Six faces as quads at alpha 0.25: y=min, y=max, x=min, x=max, z=max and z=min, in
            // that order.
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glVertex3f(min.X, min.Y, min.Z);
            Gl.glVertex3f(max.X, min.Y, min.Z);
            Gl.glVertex3f(max.X, min.Y, max.Z);
            Gl.glVertex3f(min.X, min.Y, max.Z);

            Gl.glVertex3f(min.X, max.Y, max.Z);
            Gl.glVertex3f(max.X, max.Y, max.Z);
            Gl.glVertex3f(max.X, max.Y, min.Z);
            Gl.glVertex3f(min.X, max.Y, min.Z);

            Gl.glVertex3f(min.X, max.Y, max.Z);
            Gl.glVertex3f(min.X, max.Y, min.Z);
            Gl.glVertex3f(min.X, min.Y, min.Z);
            Gl.glVertex3f(min.X, min.Y, max.Z);

            Gl.glVertex3f(max.X, max.Y, min.Z);
            Gl.glVertex3f(max.X, max.Y, max.Z);
            Gl.glVertex3f(max.X, min.Y, max.Z);
            Gl.glVertex3f(max.X, min.Y, min.Z);

            Gl.glVertex3f(max.X, max.Y, max.Z);
            Gl.glVertex3f(min.X, max.Y, max.Z);
            Gl.glVertex3f(min.X, min.Y, max.Z);
            Gl.glVertex3f(max.X, min.Y, max.Z);

            Gl.glVertex3f(min.X, max.Y, min.Z);
            Gl.glVertex3f(max.X, max.Y, min.Z);
            Gl.glVertex3f(max.X, min.Y, min.Z);
            Gl.glVertex3f(min.X, min.Y, min.Z);
            Gl.glEnd();

            // The stronger outline covers all twelve box edges: a loop around the y=min face, a
            // loop around the y=max face, then the four vertical edges joining them.
            Gl.glColor4f(0.0f, 0.666f, 0.666f, 0.5f);

            Gl.glBegin(Gl.GL_LINE_LOOP);
            Gl.glVertex3f(min.X, min.Y, min.Z);
            Gl.glVertex3f(max.X, min.Y, min.Z);
            Gl.glVertex3f(max.X, min.Y, max.Z);
            Gl.glVertex3f(min.X, min.Y, max.Z);
            Gl.glEnd();

            Gl.glBegin(Gl.GL_LINE_LOOP);
            Gl.glVertex3f(min.X, max.Y, max.Z);
            Gl.glVertex3f(max.X, max.Y, max.Z);
            Gl.glVertex3f(max.X, max.Y, min.Z);
            Gl.glVertex3f(min.X, max.Y, min.Z);
            Gl.glEnd();

            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex3f(min.X, min.Y, max.Z);
            Gl.glVertex3f(min.X, max.Y, max.Z);
            Gl.glVertex3f(max.X, min.Y, max.Z);
            Gl.glVertex3f(max.X, max.Y, max.Z);
            Gl.glVertex3f(max.X, min.Y, min.Z);
            Gl.glVertex3f(max.X, max.Y, min.Z);
            Gl.glVertex3f(min.X, min.Y, min.Z);
            Gl.glVertex3f(min.X, max.Y, min.Z);
            Gl.glEnd();

            Gl.glDisable(Gl.GL_BLEND);

            Gl.glEndList();
        }

        /// <summary>Initializes OpenGL variables.</summary>
        private void InitializeOpenGL()
        {
            // Background color.
            Gl.glClearColor(0.0f, 0.0f, 0.0f, 0.0f);

            // Configure light 0.
            Gl.glEnable(Gl.GL_LIGHT0);
            // Light 0 only adds ambient light (half grey); its diffuse and specular terms are
            // zero, so it brightens the mesh evenly without depending on any direction.
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_AMBIENT, new float[] { 0.5f, 0.5f, 0.5f, 1.0f });
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, new float[] { 0.0f, 0.0f, 0.0f, 1.0f });
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, new float[] { 0.0f, 0.0f, 0.0f, 1.0f});
            
            // Configure light 1.
            Gl.glEnable(Gl.GL_LIGHT1);
            // w = 0 in the position below makes light 1 directional: white light from direction
            // (0, 4, 5), above and in front.
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_DIFFUSE, new float[] { 1.0f, 1.0f, 1.0f, 1.0f });
            // OpenGL transforms a light position by the model-view matrix current when glLightfv
            // runs, so the direction is fixed against whatever that matrix is here.
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_POSITION, new float[] { 0.0f, 4.0f, 5.0f, 0.0f });

            // Configure light 2.
            Gl.glEnable(Gl.GL_LIGHT2);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_DIFFUSE, new float[] { 0.0f, 0.2f, 1.0f, 1.0f });
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_POSITION, new float[] { -4.0f, -4.0f, 5.0f, 0.0f });

            // Set up settings for polygons.
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            // Back faces are culled, so looking through a hole or into an open mesh shows nothing
            // behind the missing faces.
            Gl.glEnable(Gl.GL_CULL_FACE);
            // Filled polygons are pushed back in depth by this offset, so edge and normal lines
            // drawn at the same depth are not hidden by the surface.
            Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
            Gl.glPolygonOffset(1.0f, 1.0f);

            // Configure blending.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            // Create the texture.
            byte[, ,] colorTexture = GenerateTexture(128, 128, 32);
            
            uint textureID;
            // One texture object is made and left bound; it is the texture GL_TEXTURE_2D uses when
            // RenderScene turns texturing on.
            Gl.glGenTextures(1, out textureID);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureID);
            // Rows of tightly packed RGB bytes are not always multiples of four bytes, so unpack
            // alignment 1 stops OpenGL from expecting padding at the end of each row.
            Gl.glPixelStorei(Gl.GL_UNPACK_ALIGNMENT, 1);
            // MODULATE multiplies texel colours by the lit surface colour, so lighting still
            // shades the textured mesh.
            Gl.glTexEnvi(Gl.GL_TEXTURE_ENV, Gl.GL_TEXTURE_ENV_MODE, Gl.GL_MODULATE);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_REPEAT);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_REPEAT);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
            // REPEAT wrapping tiles the 128x128 checker when texture coordinates go outside 0 to
            // 1.
            Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGB8, colorTexture.GetLength(1), colorTexture.GetLength(0), 0, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, colorTexture);
        }

        /// <summary>Draws a loaded mesh.</summary>
        private void LoadedMesh()
        {
            // Hides the marquee shown during a background load; harmless after a direct load.
            toolStripProgressBar1.Visible = false;
            // The counts are read from the freshly assigned mesh, so they describe the model that
            // is about to be drawn.
            toolStripStatusLabel1.Text = "Loaded " + mesh.Edges.Count + " edges, " + mesh.Faces.Count + " faces, " + mesh.Vertices.Count + " vertices";

            // Initialize display lists

            InitializeDisplayLists();

            // Draw the mesh.
            Draw();
        }

        /// <summary>Renders the scene.</summary>
        private void RenderScene()
        {
            // Both buffers are cleared even when nothing is loaded, so an empty view shows the
            // background colour.
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

            // Before any mesh is loaded the list names are 0; glIsList then returns false and only
            // the cleared frame is shown.
            if (Gl.glIsList(displayLists.Mesh) == Gl.GL_FALSE)
            {
                return;
            }

            // Draw the mesh.

            if (showTexture)
            {
                // Texturing and lighting are turned on only around the mesh list and off again
                // right after it, so every overlay below is drawn unlit and untextured in its own
                // colours.
                Gl.glEnable(Gl.GL_TEXTURE_2D);
            }
            if (useLights)
            {
                Gl.glEnable(Gl.GL_LIGHTING);
            }
            // The mesh is always drawn first, so the translucent overlays blend over the finished
            // surface.
            Gl.glCallList(displayLists.Mesh);
            if (useLights)
            {
                Gl.glDisable(Gl.GL_LIGHTING);
            }
            if (showTexture)
            {
                Gl.glDisable(Gl.GL_TEXTURE_2D);
            }

            // Draw info.

            if (showEdges)
            {
                Gl.glCallList(displayLists.Edges);
            }
            if (showVertexNormals)
            {
                Gl.glCallList(displayLists.VertexNormals);
            }
            if (showFaceVertexNormals)
            {
                Gl.glCallList(displayLists.FaceVertexNormals);
            }
            if (showPrincipleCurvatures)
            {
                Gl.glCallList(displayLists.PrincipleCurvatures);
            }
            if (showBoundingSphere)
            {
                Gl.glCallList(displayLists.BoundingSphere);
            }
            if (showBoundingBox)
            {
                Gl.glCallList(displayLists.BoundingBox);
            }

            // Draw the axes.
            if (showAxes)
            {
                // The axes are drawn last; they write no depth, so they cannot hide anything drawn
                // before them.
                Gl.glCallList(displayLists.Axes);
            }
        }

        /// <summary>Saves a screenshot to a file.</summary>
        /// <param name="fileName">The file name to which the screenshot is saved.</param>
        /// <param name="format">The file's extension.</param>
        private void SaveScreenshot(string fileName, ImageFormat format)
        {
            // The bitmap holds the GL control's colour buffer, which RenderScene last drew.
            System.Drawing.Bitmap image = openGLControl.CopyColorBuffer();
            try
            {
                // Any failure of the save is reported; the imaging library raises more than
                // IOException. The bitmap is disposed afterwards either way.
                image.Save(fileName, format);
                toolStripStatusLabel1.Text = "Screenshot saved";
            }
            catch (Exception e)
            {
                MessageBox.Show("Unable to save screenshot:\n\n" + e);
            }
            finally
            {
                image.Dispose();
            }
        }

        /// <summary>
        /// Opens a mesh file.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void openMeshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only .obj files are offered, matching TriMesh.FromObjFile below.
            OpenFileDialog o = new OpenFileDialog();
            o.Filter = "OBJ files|*.obj";
            o.Title = "Open OBJ File";
            if (o.ShowDialog() == DialogResult.OK)
            {
                // A running background load is stopped first, so a new choice of file takes over
                // from it.
                if ((meshLoader != null) && meshLoader.IsAlive)
                {
                    meshLoader.Abort();
                    toolStripProgressBar1.Visible = false;
                }

                System.IO.FileInfo info = new System.IO.FileInfo(o.FileName);
                // 1048576 bytes is 1 MiB. For example, a 2,000,000-byte file goes to a MeshLoader
                // and its mesh arrives later through meshLoader_MeshLoaded, while a 500,000-byte
                // file is parsed right here on the UI thread.
                if (info.Length > 1048576) // Load in the background
                {
                    meshLoader = new MeshLoader();
                    meshLoader.MeshLoaded += new EventHandler(meshLoader_MeshLoaded);
                    meshLoader.Load(o.FileName);
                    toolStripStatusLabel1.Text = "Loading mesh... (press escape to cancel)";
                    toolStripProgressBar1.Visible = true;
                }
                else
                {
                    // Parsing blocks the UI until it finishes; this path is only taken for files
                    // at or under the 1 MiB limit.
                    mesh = TriMesh.FromObjFile(o.FileName);
                    // Traits must be computed before LoadedMesh, because the display lists read
                    // normals, texture coordinates, curvatures and bounds from them.
                    mesh.ComputeAllTraits();
                    LoadedMesh();
                }
            }
        }

        /// <summary>
        /// Opens a texture file.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void openTextureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog o = new OpenFileDialog();
            o.Filter = "Image files|*.png;*.bmp;*.jpg;*.jpeg;*.gif;*.tif;*.tiff";
            o.Title = "Open Texture";
            if (o.ShowDialog() == DialogResult.OK)
            {
                // Draw repaints the view after the load; the mesh shows a texture only while the
                // Texture view item is checked.
                OpenGLFunctions.LoadTexture(o.FileName);
                Draw();
            }
        }

        /// <summary>
        /// Saves a screenshot to a file.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void saveScreenShotToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveFileDialog s = new SaveFileDialog();
            s.Filter = "BMP files (*.bmp)|*.bmp|JPEG files (*.jpg)|*.jpg|PNG files (*.png)|*.png|TIFF files (*.tif)|*.tif";
            s.Title = "Save Screenshot";
            // FilterIndex is 1-based, so 3 preselects PNG, the third entry of the filter list.
            s.FilterIndex = 3;
            if (s.ShowDialog() == DialogResult.OK)
            {
                ImageFormat format;
                // The index follows the order of the filter string: 1 BMP, 2 JPEG, 3 PNG, and the
                // default case covers 4, TIFF.
                switch (s.FilterIndex)
                {
                    case 1: format = ImageFormat.Bmp; break;
                    case 2: format = ImageFormat.Jpeg; break;
                    case 3: format = ImageFormat.Png; break;
                    default: format = ImageFormat.Tiff; break;
                }
                SaveScreenshot(s.FileName, format);
            }
        }

        /// <summary>
        /// Exits the application.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Toggles display of world axes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void axesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // With CheckOnClick set, the item has already flipped its Checked state before this
            // handler runs, so the flag takes the new value. The same holds for the toggle
            // handlers below.
            showAxes = axesToolStripMenuItem.Checked;
            Draw();
        }

        /// <summary>
        /// Toggles display of mesh edges.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void edgesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            showEdges = edgesToolStripMenuItem.Checked;
            Draw();
        }

        /// <summary>
        /// Toggles display of vertex normals.
        /// </summary>
        /// <param name="sender">The sneder.</param>
        /// <param name="e">The event args.</param>
        private void vertexNormalsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            showVertexNormals = vertexNormalsToolStripMenuItem.Checked;
            Draw();
        }

        /// <summary>
        /// Toggles display of face vertex normals.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void faceVertexNormalsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            showFaceVertexNormals = faceVertexNormalsToolStripMenuItem.Checked;
            Draw();
        }

        /// <summary>
        /// Toggles display of principle curvatures.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void curvatureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            showPrincipleCurvatures = curvatureToolStripMenuItem.Checked;
            Draw();
        }

        /// <summary>
        /// Shows or hides the texture on the mesh by copying the item's Checked state into
        /// showTexture and drawing again.
        /// </summary>
        private void textureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            showTexture = textureCoordinatesToolStripMenuItem.Checked;
            Draw();
        }
        
        /// <summary>
        /// Toggles display of the bounding sphere.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void boundingSphereToolStripMenuItem_Click(object sender, EventArgs e)
        {
            showBoundingSphere = boundingSphereToolStripMenuItem.Checked;
            Draw();
        }

        /// <summary>
        /// Toggles display of the bounding box.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void boundingBoxToolStripMenuItem_Click(object sender, EventArgs e)
        {
            showBoundingBox = boundingBoxToolStripMenuItem.Checked;
            Draw();
        }

        /// <summary>
        /// Toggles display of light 0.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void light0ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Checked is already the new state, so checked means the user just turned the light
            // on.
            if (light0ToolStripMenuItem.Checked)
            {
                EnableLight(Gl.GL_LIGHT0);
            }
            else
            {
                DisableLight(Gl.GL_LIGHT0);
            }
        }

        /// <summary>
        /// Toggles display of light 1.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void light1ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (light1ToolStripMenuItem.Checked)
            {
                EnableLight(Gl.GL_LIGHT1);
            }
            else
            {
                DisableLight(Gl.GL_LIGHT1);
            }
        }

        /// <summary>
        /// Toggles display of light 2.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void light2ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (light2ToolStripMenuItem.Checked)
            {
                EnableLight(Gl.GL_LIGHT2);
            }
            else
            {
                DisableLight(Gl.GL_LIGHT2);
            }
        }

        /// <summary>
        /// Mono treats a plain key as a menu mnemonic (v opens View), Windows only with Alt: the
        /// view's keys must reach the view.
        /// </summary>
        /// <param name="charCode">The character.</param>
        /// <returns>Whether a mnemonic took the character.</returns>
        protected override bool ProcessDialogChar(char charCode)
        {
            // Without Alt this returns false and skips the mnemonic step entirely, so the
            // character still reaches the focused control as a normal key press; with Alt the base
            // decides as usual.
            return (ModifierKeys & Keys.Alt) != 0 && base.ProcessDialogChar(charCode);
        }

        /// <summary>
        /// Handles key press events.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void openGLControl_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Matching is case-sensitive, so upper-case letters do nothing. Most keys call
            // PerformClick on their menu item instead of setting flags directly, so the item's
            // check mark, the show flag and the redraw stay together.
            switch (e.KeyChar)
            {
                // (char)Keys.Escape is 27, the same code as the Escape character the key produces.
                // If no background load is running, Escape does nothing.
                case (char)Keys.Escape: // Cancel background loading of mesh
                    if ((meshLoader != null) && meshLoader.IsAlive)
                    {
                        meshLoader.Abort();
                        toolStripProgressBar1.Visible = false;
                        toolStripStatusLabel1.Text = "Mesh loading canceled";
                    }
                    break;
                // The digit keys toggle the lights through the same path as the Lights menu,
                // including the useLights update.
                case '0':
                    light0ToolStripMenuItem.PerformClick();
                    break;
                case '1':
                    light1ToolStripMenuItem.PerformClick();
                    break;
                case '2':
                    light2ToolStripMenuItem.PerformClick();
                    break;
                case 'b':
                    boundingBoxToolStripMenuItem.PerformClick();
                    break;
                case 'c':
                    curvatureToolStripMenuItem.PerformClick();
                    break;
                case 'f':
                    faceVertexNormalsToolStripMenuItem.PerformClick();
                    break;
                case 'g':
                    edgesToolStripMenuItem.PerformClick();
                    break;
                case 'h':
                    // Runs the closedness check and shows its result in a message box; no view
                    // setting changes.
                    CheckHoles();
                    break;
                case 'r':
                    boundingSphereToolStripMenuItem.PerformClick();
                    break;
                case 't':
                    textureCoordinatesToolStripMenuItem.PerformClick();
                    break;
                case 'x':
                    axesToolStripMenuItem.PerformClick();
                    break;
                case 'v':
                    vertexNormalsToolStripMenuItem.PerformClick();
                    break;
            }
        }

        /// <summary>
        /// Handles redraw events.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void openGLControl_Redraw(object sender, EventArgs e)
        {
            // Replays the lists without setting the camera or refreshing, unlike Draw.
            RenderScene();
        }

        /// <summary>Handles repaint events.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void ViewerForm_Paint(object sender, PaintEventArgs e)
        {
            // Only the colour buffer is cleared on the first paint, so the view starts black
            // before any mesh is loaded; the flag keeps later paints from doing this again.
            if (firstPaint)
            {
                Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
                openGLControl.Refresh();
                firstPaint = false;
            }
        }

        /// <summary>Handles background mesh loading finished event.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void meshLoader_MeshLoaded(object sender, EventArgs e)
        {
            // The loader may raise its event on another thread. The display lists are built with
            // GL calls in the context set up on the UI thread, so the work has to run there.
            if (openGLControl.InvokeRequired) // Loading from non-GUI thread
            {
                // Queues the same handler on the UI thread without waiting; on that second call
                // InvokeRequired is false and the else branch runs.
                this.BeginInvoke(new EventHandler(meshLoader_MeshLoaded), new object[] { sender, e });
            }
            else
            {
                // The mesh is taken from the loader as it is; no ComputeAllTraits call happens
                // here, unlike the direct load path.
                mesh = meshLoader.Mesh;
                LoadedMesh();
            }
        }
    }
}
