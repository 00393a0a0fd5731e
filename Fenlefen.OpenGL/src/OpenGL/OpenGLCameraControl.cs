/*
 * Wraps an OpenGLControl around a Camera so that key presses and mouse drags move the view. Each
 * input handler changes the camera, reloads the modelview matrix through SetToCameraView, raises
 * Redraw so subscribers can draw the scene, and then calls Refresh to swap or flush. Projection
 * settings can be changed at any time, but GL calls are made only after InitializeContext has set
 * the initialized flag. Before that, only the chosen mode is stored, and InitializeOpenGL applies
 * it once the context exists. WatchKeyboard and WatchMouse attach or detach the handlers, so input
 * has no effect until they are set to true.
 */
namespace Fenlefen.OpenGL
{
    using System;
    using System.Windows.Forms;

    using Sharp3D.Math.Core;
    using Tao.OpenGl;
    using Fenlefen.Utilities;

    /// <summary>
    /// An extension <see cref="OpenGLControl" /> that is specially tailored for use in a graphics program.
    /// </summary>
    public class OpenGLCameraControl : OpenGLControl
    {
        #region Events

        /// <summary>Event indicating that the camera has changed position or orientation.</summary>
        public event EventHandler<EventArgs> Redraw;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Keeps the field defaults: a 45 degree field of view, near 0.1, far 64 and both
        /// projection mode flags at their initial values.
        /// </summary>
        public OpenGLCameraControl()
        {
        }

        /// <summary>
        /// Only stores the values and makes no GL call, because no context exists yet;
        /// InitializeOpenGL applies them later.
        /// </summary>
        public OpenGLCameraControl(double fieldOfView, double nearDistance, double farDistance)
        {
            this.fieldOfView = fieldOfView;
            this.nearDistance = nearDistance;
            this.farDistance = farDistance;
        }

        #endregion

        #region Public Properties

        public Camera Camera
        {
            get
            {
                return this.camera;
            }
        }

        public double FarDistance
        {
            get
            {
                return this.farDistance;
            }
            set
            {
                this.farDistance = value;
                // In perspective mode the projection is rebuilt at once. In orthographic mode the
                // value is only stored until perspective is chosen again. Before initialization,
                // UsePerspectiveProjection records the mode without touching GL.
                if (this.projectionMode == DisplayProjection.Perspective)
                {
                    this.UsePerspectiveProjection();
                }
            }
        }

        public double FieldOfView
        {
            get
            {
                return this.fieldOfView;
            }

            set
            {
                this.fieldOfView = value;
                if (this.projectionMode == DisplayProjection.Perspective)
                {
                    this.UsePerspectiveProjection();
                }
            }
        }

        public double NearDistance
        {
            get
            {
                return this.nearDistance;
            }
            set
            {
                this.nearDistance = value;
                if (this.projectionMode == DisplayProjection.Perspective)
                {
                    this.UsePerspectiveProjection();
                }
            }
        }

        /// <summary>
        /// Gets or sets the display projection mode. 
        /// </summary>
        public DisplayProjection ProjectionMode
        {
            get
            {
                return this.projectionMode;
            }

            set
            {
                // Any value other than Orthographic selects perspective. The projection field is
                // set inside the Use methods, not here. Setting the current mode again rebuilds
                // the matrices.
                if (value == DisplayProjection.Orthographic)
                {
                    this.UseOrthographicProjection();
                }
                else
                {
                    this.UsePerspectiveProjection();
                }
            }
        }

        /// <summary>
        /// Multiplies mouse pixel deltas and key steps. With the default 0.5, a 10-pixel vertical
        /// drag changes Rotation.X by 5, and each ',' press adds 2 to Rotation.Z.
        /// </summary>
        public float RotateScale
        {
            get
            {
                return this.rotateScale;
            }
            set
            {
                this.rotateScale = value;
            }
        }

        /// <summary>
        /// With the default 0.025, one 'w' press moves the camera forward 0.25, and a 40-pixel
        /// right-button drag moves it 1.0.
        /// </summary>
        public float TranslateScale
        {
            get
            {
                return this.translateScale;
            }
            set
            {
                this.translateScale = value;
            }
        }

        /// <summary>
        /// Gets or sets value indicating whether key presses move the camera.
        /// </summary>
        public bool WatchKeyboard
        {
            get
            {
                return this.watchKeyboard;
            }
            set
            {
                // The equality check stops a second subscription; without it, setting true twice
                // would attach KeyPressHandler twice, and each key would move the camera twice.
                if (value != this.watchKeyboard)
                {
                    this.watchKeyboard = value;
                    if (this.watchKeyboard)
                    {
                        this.WatchKeyboardEvents();
                    }
                    else
                    {
                        this.UnwatchKeyboardEvents();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets value indicating whether mouse drags move the camera.
        /// </summary>
        public bool WatchMouse
        {
            get
            {
                return this.watchMouse;
            }
            set
            {
                if (value != this.watchMouse)
                {
                    this.watchMouse = value;
                    if (this.watchMouse)
                    {
                        this.WatchMouseEvents();
                    }
                    else
                    {
                        this.UnwatchMouseEvents();
                    }
                }
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Forces a refresh of the control and catches any OpenGL exceptions.
        /// </summary>
        public override void Refresh()
        {
            // Only OpenGLException is caught; CheckErrors in the base Refresh raises it before the
            // buffers are swapped. A ContextException thrown for a missing context still reaches
            // the caller.
            try
            {
                base.Refresh();
            }
            catch (OpenGLException ex)
            {
                DialogResult dr =
                    MessageBox.Show(
                        "There was an OpenGL exception:\n\n" + ex + "\n\nContinue program?", 
                        "OpenGL Exception", 
                        MessageBoxButtons.YesNo, 
                        MessageBoxIcon.Error, 
                        MessageBoxDefaultButton.Button1, 
                        (MessageBoxOptions)0);
                // Answering Yes returns normally, so the frame that failed is simply not
                // presented.
                if (dr == DialogResult.No)
                {
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// The initialized flag also gates both projection methods, so it must become true before
        /// InitializeOpenGL runs.
        /// </summary>
        public override void InitializeContext()
        {
            // base.InitializeContext() may be called more than once if this
            // control's parent form has alternate themes that reinitialize it.
            if (!this.initialized)
            {
                base.InitializeContext();
                this.initialized = true;
                // This must follow base.InitializeContext, which ends by making the rendering
                // context current; GL calls made earlier would have no context.
                this.InitializeOpenGL();
            }
        }

        public void SetToCameraView()
        {
            // gluLookAt takes a target point rather than a direction, so the target is built as
            // the camera position plus its view vector.
            Vector3F lookAtPosition = this.camera.Position + this.camera.ViewVector;
            Vector3F upVector = this.camera.UpVector;
            // gluLookAt multiplies into the current matrix, so without this reset each call would
            // stack on the previous view. Callers rely on the modelview matrix being current,
            // which both Use methods leave selected.
            Gl.glLoadIdentity();
            Glu.gluLookAt(
                this.camera.X, 
                this.camera.Y, 
                this.camera.Z, 
                lookAtPosition.X, 
                lookAtPosition.Y, 
                lookAtPosition.Z, 
                upVector.X, 
                upVector.Y, 
                upVector.Z);
        }

        #endregion

        #region Methods

        private void InitializeOpenGL()
        {
            // The viewport is set only here, from the size the control has when the context is
            // first created.
            Gl.glViewport(0, 0, this.Width, this.Height);
            if (this.projectionMode == DisplayProjection.Perspective)
            {
                this.UsePerspectiveProjection();
            }
            else
            {
                this.UseOrthographicProjection();
            }
        }

        private void OnRedraw()
        {
            // Copying to a local keeps a handler that unsubscribes between the null check and the
            // call from causing a null reference. Handlers receive null rather than
            // EventArgs.Empty.
            EventHandler<EventArgs> handler = this.Redraw;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        private void KeyPressHandler(object sender, KeyPressEventArgs e)
        {
            // Only unmapped keys clear this flag, so they trigger no redraw. KeyChar is
            // case-sensitive, so 'A' falls to the default branch.
            bool refresh = true;
            switch (e.KeyChar)
            {
                case 'a':
                    this.camera.TranslateRight(this.translateScale * -10.0f);
                    break;
                case 'd':
                    this.camera.TranslateRight(this.translateScale * 10.0f);
                    break;
                case 'q':
                    this.camera.TranslateUp(this.translateScale * -10.0f);
                    break;
                case 'e':
                    this.camera.TranslateUp(this.translateScale * 10.0f);
                    break;
                case 's':
                    this.camera.TranslateForward(this.translateScale * -10.0f);
                    break;
                case 'w':
                    this.camera.TranslateForward(this.translateScale * 10.0f);
                    break;
                case ',':
                    {
                        this.camera.Rotation.Z += (this.rotateScale * 4);
                        break;
                    }
                case '.':
                    {
                        this.camera.Rotation.Z -= (this.rotateScale * 4);
                        break;
                    }
                case '/':
                    {
                        // '/' zeroes all three rotation angles but leaves the camera position
                        // unchanged.
                        this.camera.Rotation.X = 0;
                        this.camera.Rotation.Y = 0;
                        this.camera.Rotation.Z = 0;
                        break;
                    }
                default:
                    refresh = false;
                    break;
            }

            // The view matrix must be loaded before Redraw so subscribers draw with the new
            // camera, and Refresh must come last to present what they drew.
            if (refresh)
            {
                this.SetToCameraView();
                // Event
                this.OnRedraw();
                this.Refresh();
            }
        }

        private void MouseDownHandler(object sender, MouseEventArgs e)         
        {
            // The press point is stored so the first MouseMove measures its delta from where the
            // drag began.
            this.mouseDown = true;
            this.lastX = e.X;
            this.lastY = e.Y;
        }
        
        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (this.mouseDown)
            {
                // e.Button holds every pressed button, so a combination matches neither
                // single-button case and pans. Dragging upward makes lastY - e.Y positive, which
                // increases Rotation.X.
                if (e.Button == MouseButtons.Left)
                {
                    this.camera.Rotation.X += (this.rotateScale * (this.lastY - e.Y));
                    this.camera.Rotation.Y += (this.rotateScale * (this.lastX - e.X));
                }
                else if (e.Button == MouseButtons.Right)
                {
                    // The right button moves the camera along its view direction by horizontal
                    // motion; dragging right moves it forward.
                    this.camera.TranslateForward(this.translateScale * (e.X - this.lastX));
                }
                else
                {
                    this.camera.TranslateRight(this.translateScale * (e.X - this.lastX));
                    this.camera.TranslateUp(this.translateScale * (this.lastY - e.Y));
                }
                // Storing the current point makes each event apply only the movement since the
                // previous one, not the total since the press.
                this.lastX = e.X;
                this.lastY = e.Y;
                this.SetToCameraView();
                // Event
                this.OnRedraw();
                this.Refresh();
            }
        }

        private void MouseUpHandler(object sender, MouseEventArgs e)
        {
            this.mouseDown = false;
        }

        private void UnwatchKeyboardEvents()
        {
            this.KeyPress -= this.KeyPressHandler;
        }

        private void UnwatchMouseEvents()
        {
            // Clearing the flag stops a drag whose MouseUp was never received from resuming when
            // mouse watching is turned back on.
            this.mouseDown = false;
            this.MouseDown -= this.MouseDownHandler;
            this.MouseMove -= this.MouseMoveHandler;
            this.MouseUp -= this.MouseUpHandler;
        }

        private void UseOrthographicProjection()
        {
            // Before initialization only the mode is recorded; InitializeOpenGL builds the
            // matrices later.
            if (this.initialized)
            {
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();
                // Gives one unit per pixel with the origin at the bottom left and depth from 0 to
                // 1. Modelview is reset to identity, so the camera view is not applied in this
                // mode.
                Gl.glOrtho(0, this.Width, 0, this.Height, 0, 1);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
            }
            this.projectionMode = DisplayProjection.Orthographic;
        }

        private void UsePerspectiveProjection()
        {
            if (this.initialized)
            {
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();
                // The aspect ratio comes from the control's current size. The method ends in
                // modelview mode with the camera view loaded, which SetToCameraView expects.
                Glu.gluPerspective(this.fieldOfView, (double)this.Width / this.Height, this.nearDistance, this.farDistance);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                this.SetToCameraView();
            }
            this.projectionMode = DisplayProjection.Perspective;
        }

        private void WatchKeyboardEvents()
        {
            this.KeyPress += this.KeyPressHandler;
        }

        private void WatchMouseEvents()
        {
            this.MouseDown += this.MouseDownHandler;
            this.MouseMove += this.MouseMoveHandler;
            this.MouseUp += this.MouseUpHandler;
        }
        #endregion

        #region Fields

        /// <summary>
        /// The Camera property exposes this instance without a setter, but callers can still change
        /// its state.
        /// </summary>
        private Camera camera = new Camera(0.0f, 0.0f, 5.0f, 0.0f, 0.0f, 0.0f);
        private double fieldOfView = 45.0;
        private double nearDistance = 0.1;
        private double farDistance = 64.0;
        /// <summary>
        /// Set only by InitializeContext; it decides whether the projection methods issue GL calls.
        /// </summary>
        private bool initialized = false;
        private DisplayProjection projectionMode = DisplayProjection.Perspective;
        private float rotateScale = 0.5f;
        private float translateScale = 0.025f;
        private bool watchKeyboard = false;
        private bool watchMouse = false;
        /// <summary>
        /// This flag and lastX/lastY hold the drag state shared by the three mouse handlers.
        /// </summary>
        private bool mouseDown = false;
        private int lastX = 0;
        private int lastY = 0;

        #endregion

    }

    /// <summary>
    /// An enumeration of valid <see cref="OpenGLControl" /> display buffering modes.
    /// </summary>
    public enum DisplayBuffering
    {
        /// <summary>
        /// In single buffer mode, changes immediately drawn to viewport.  Displayed images might
        /// flicker due to redrawing process being entirely visible.
        /// </summary>
        Single,
        
        /// <summary>
        /// In double-buffer mode, changes will be drawn to a separate buffer and then swapped
        /// with the existing one to remove flicker.
        /// </summary>
        Double
    }

    /// <summary>
    /// An enumeration of valid <see cref="OpenGLControl" /> display projection types.
    /// </summary>
    public enum DisplayProjection
    {
        /// <summary>
        /// Create a perspective projection.
        /// </summary>
        Perspective,
        
        /// <summary>
        /// Create an orthographic projection.
        /// </summary>
        Orthographic
    }
}
