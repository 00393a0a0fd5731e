/*
 * Wraps the OpenGL control with a movable camera and a perspective or orthographic projection, and
 * steers the camera from the keyboard and mouse once WatchKeyboard or WatchMouse is turned on.
 * InitializeContext must run first: before it, the projection setters only record the chosen mode,
 * and InitializeOpenGL later applies that mode using the control's current size. Each handled
 * input event changes the shared Camera, loads its view into the modelview matrix, raises Redraw
 * so subscribers can draw the scene, and then calls Refresh to check GL errors and show the frame.
 */
using System;
using System.Windows.Forms;
using Fenlefen.Utilities;
using Tao.OpenGl;

namespace Fenlefen.OpenGLControls
{
	public class OpenGLCameraControl : OpenGLControl
	{

		#region Constants, Etc.

		/// <summary>
		/// Set once the base context exists; the projection methods issue GL calls only while this
		/// is true.
		/// </summary>
		private bool initialized;
		private Camera camera = new Camera(0, 0, 5, 0, 0, 0);
		/// <summary>
		/// Starts as Perspective, the enum's zero value.
		/// </summary>
		private DisplayProjection projectionMode;
		private bool watchKeyboard;
		private bool watchMouse;
		/// <summary>
		/// True between a mouse press and release; MouseMoveHandler ignores pointer motion while it
		/// is false.
		/// </summary>
		private bool mouseDown;
		private double fieldOfView = 45;
		private double nearDistance = 0.1;
		private double farDistance = 64;
		/// <summary>
		/// Multiplier from pixels dragged to rotation change; a roll key press changes rotation by
		/// four times this value.
		/// </summary>
		private float rotateScale = 0.5f;
		/// <summary>
		/// Multiplier from pixels dragged to camera movement; a key press moves ten times this,
		/// which is 0.25 at the default.
		/// </summary>
		private float translateScale = 0.025f;
		/// <summary>
		/// Pointer position at the last press or move, used to turn each move into a pixel delta.
		/// </summary>
		private int lastX;
		private int lastY;

		#endregion

	#region Constructors

		public OpenGLCameraControl()
		{
		}

		public OpenGLCameraControl(double fieldOfView, double nearDistance, double farDistance)
		{
			this.fieldOfView = fieldOfView;
			this.nearDistance = nearDistance;
			this.farDistance = farDistance;
		}

	#endregion

	#region Events

		/// <summary>
		/// Raised with null event args after the camera view is loaded and before the frame is
		/// shown, so handlers draw with the new view.
		/// </summary>
		public event EventHandler<EventArgs> Redraw;

	#endregion

	#region Methods

		/// <summary>
		/// Catches the OpenGLException subclasses thrown by the base Refresh's error check and asks
		/// whether to go on; answering No calls Application.Exit. ContextException is not caught
		/// here.
		/// </summary>
		public override void Refresh()
		{
			try
			{
				base.Refresh();
			}
			catch (OpenGLException openGLException)
			{
				DialogResult buttonPress = MessageBox.Show("There was an OpenGL exception:\n\n" + openGLException.ToString() + "\n\nContinue program?",
					"OpenGL Exception", MessageBoxButtons.YesNo, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
				if (buttonPress == DialogResult.No)
					Application.Exit();
			}
		}

		public override void InitializeContext()
		{
			// Guarded so that a second call neither creates another context nor resets the
			// projection.
			if (!initialized)
			{
				base.InitializeContext();
				// Set before InitializeOpenGL because the projection methods skip their GL calls
				// while it is false.
				initialized = true;
				InitializeOpenGL();
			}
		}

		private void InitializeOpenGL()
		{
			Gl.glViewport(0, 0, Width, Height);
			if (projectionMode == DisplayProjection.Perspective)
				UsePerspectiveProjection();
			else
				UseOrthographicProjection();
		}

		/// <summary>
		/// Replaces the current matrix, which both projection methods leave as modelview, with a
		/// view from the camera position toward that position plus the view vector, oriented by the
		/// camera's up vector.
		/// </summary>
		public void SetToCameraView()
		{
			Sharp3D.Math.Core.Vector3F lookAt = camera.Position + camera.ViewVector;
			Sharp3D.Math.Core.Vector3F upVector = camera.UpVector;
			Gl.glLoadIdentity();
			Glu.gluLookAt(camera.X, camera.Y, camera.Z, lookAt.X, lookAt.Y, lookAt.Z, upVector.X, upVector.Y, upVector.Z);
		}

	#region Event Handling Methods

		private void UnwatchKeyboardEvents()
		{
			KeyPress -= new KeyPressEventHandler(KeyPressHandler);
		}

		private void UnwatchMouseEvents()
		{
			// Cleared so that if mouse events are watched again later, moves without a new press
			// are not treated as a drag.
			mouseDown = false;
			MouseDown -= new MouseEventHandler(MouseDownHandler);
			MouseMove -= new MouseEventHandler(MouseMoveHandler);
			MouseUp -= new MouseEventHandler(MouseUpHandler);
		}

		private void UseOrthographicProjection()
		{
			if (initialized)
			{
				Gl.glMatrixMode(Gl.GL_PROJECTION);
				Gl.glLoadIdentity();
				// Maps one unit to one pixel with the origin at the bottom-left, so on a 640x480
				// control x runs 0 to 640 and y runs 0 to 480. The modelview is reset to identity,
				// so the camera is not applied.
				Gl.glOrtho(0.0, Width, 0.0, Height, 0.0, 1.0);
				Gl.glMatrixMode(Gl.GL_MODELVIEW);
				Gl.glLoadIdentity();
			}
			projectionMode = DisplayProjection.Orthographic;
		}

		private void UsePerspectiveProjection()
		{
			if (initialized)
			{
				Gl.glMatrixMode(Gl.GL_PROJECTION);
				Gl.glLoadIdentity();
				// The aspect ratio is computed in double, so 800/600 gives 1.333 rather than the
				// integer 1.
				Glu.gluPerspective(fieldOfView, (double)Width / Height, nearDistance, farDistance);
				Gl.glMatrixMode(Gl.GL_MODELVIEW);
				// Loads the camera view into the modelview matrix selected just above.
				SetToCameraView();
			}
			projectionMode = DisplayProjection.Perspective;
		}

		private void WatchKeyboardEvents()
		{
			KeyPress += new KeyPressEventHandler(KeyPressHandler);
		}

		private void WatchMouseEvents()
		{
			MouseDown += new MouseEventHandler(MouseDownHandler);
			MouseMove += new MouseEventHandler(MouseMoveHandler);
			MouseUp += new MouseEventHandler(MouseUpHandler);
		}

		private void MouseDownHandler(object sender, MouseEventArgs e)
		{
			mouseDown = true;
			lastX = e.X;
			lastY = e.Y;
		}

		private void KeyPressHandler(object sender, KeyPressEventArgs e)
		{
			// Only the default case clears this; every handled key keeps it true.
			bool refresh = true;
			switch (e.KeyChar)
			{
				// Keys are matched case-sensitively. Each move is ten times translateScale (0.25
				// at the default 0.025), and negative values move left, back or down.
				case 'a':
					camera.TranslateRight(-10 * translateScale);
					refresh = true;
					break;
				case 's':
					camera.TranslateForward(-10 * translateScale);
					refresh = true;
					break;
				case 'd':
					camera.TranslateRight(10 * translateScale);
					refresh = true;
					break;
				case 'w':
					camera.TranslateForward(10 * translateScale);
					refresh = true;
					break;
				case 'q':
					camera.TranslateUp(-10 * translateScale);
					refresh = true;
					break;
				case 'e':
					camera.TranslateUp(10 * translateScale);
					refresh = true;
					break;
				// Roll changes by four times rotateScale, which is 2 at the default.
				case ',':
					camera.Rotation.Z += rotateScale * 4.0f;
					refresh = true;
					break;
				case '.':
					camera.Rotation.Z -= rotateScale * 4.0f;
					refresh = true;
					break;
				// Resets rotation only; the camera position is kept.
				case '/':
					camera.Rotation.X = 0.0f;
					camera.Rotation.Y = 0.0f;
					camera.Rotation.Z = 0.0f;
					refresh = true;
					break;
				default: refresh = false; break;
			}
			if (refresh)
			{
				// The view is loaded first, then Redraw runs so handlers draw with it, then
				// Refresh checks errors and presents the frame.
				SetToCameraView();
				if (Redraw != null)
					Redraw(this, null);
				Refresh();
			}
		}

		private void MouseMoveHandler(object sender, MouseEventArgs e)
		{
			if (mouseDown)
			{
				if (e.Button == MouseButtons.Left)
				{
					// Dragging up 10 pixels gives lastY - e.Y = 10, which adds 5 to Rotation.X at
					// the default scale; a horizontal drag turns Rotation.Y the same way.
					camera.Rotation.X += rotateScale * (lastY - e.Y);
					camera.Rotation.Y += rotateScale * (lastX - e.X);
				}
				else if (e.Button == MouseButtons.Right)
				{
					// A right-button drag moves forward by the horizontal distance only, so 20
					// pixels to the right gives 0.5 at the default scale.
					camera.TranslateForward(translateScale * (e.X - lastX));
				}
				else
				{
					// Any other button, such as the middle one, pans right and up; moving the
					// pointer up gives a positive up step.
					camera.TranslateRight(translateScale * (e.X - lastX));
					camera.TranslateUp(translateScale * (lastY - e.Y));
				}
				// Updated on every move so the next delta is measured from here, not from the
				// press.
				lastX = e.X;
				lastY = e.Y;
				SetToCameraView();
				if (Redraw != null)
					Redraw(this, null);
				Refresh();
			}
		}

		private void MouseUpHandler(object sender, MouseEventArgs e)
		{
			mouseDown = false;
		}

	#endregion

	#endregion


	#region Properties

		/// <summary>
		/// Returns the live instance; changes made through it reach GL only on the next
		/// SetToCameraView.
		/// </summary>
		public Camera Camera
		{
			get { return camera; }
		}

		public double FarDistance
		{
			get { return farDistance; }
			set
			{
				farDistance = value;
				// UsePerspectiveProjection itself skips its GL calls until the context is
				// initialized.
				if (projectionMode == DisplayProjection.Perspective)
					UsePerspectiveProjection();
			}
		}

		public double FieldOfView
		{
			get { return fieldOfView; }
			set
			{
				fieldOfView = value;
				if (projectionMode == DisplayProjection.Perspective)
					UsePerspectiveProjection();
			}
		}

		public double NearDistance
		{
			get { return nearDistance; }
			set
			{
				nearDistance = value;
				if (projectionMode == DisplayProjection.Perspective)
					UsePerspectiveProjection();
			}
		}

		/// <summary>
		/// Any value other than Orthographic selects perspective.
		/// </summary>
		public DisplayProjection ProjectionMode
		{
			get { return projectionMode; }
			set
			{
				if (value == DisplayProjection.Orthographic)
					UseOrthographicProjection();
				else
					UsePerspectiveProjection();
			}
		}

		/// <summary>
		/// Read on each input event, so a new value applies from the next key press or drag.
		/// </summary>
		public float RotateScale
		{
			get { return rotateScale; }
			set { rotateScale = value; }
		}

		public float TranslateScale
		{
			get { return translateScale; }
			set { translateScale = value; }
		}

		public bool WatchKeyboard
		{
			get { return watchKeyboard; }
			set
			{
				// Only a real change subscribes or unsubscribes, so the handler is never added
				// twice and never runs twice per key.
				if (value != watchKeyboard)
				{
					watchKeyboard = value;
					if (watchKeyboard)
						WatchKeyboardEvents();
					else
						UnwatchKeyboardEvents();
				}
			}
		}

		public bool WatchMouse
		{
			get { return watchMouse; }
			set
			{
				if (value != watchMouse)
				{
					watchMouse = value;
					if (watchMouse)
						WatchMouseEvents();
					else
						UnwatchMouseEvents();
				}
			}
		}

	#endregion

	}

}
