using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Tao.OpenGl;
using Tao.Platform.Windows;

namespace Fenlefen.OpenGL
{

    /// <summary>
    /// A user control for viewing OpenGL-generated graphics.
    /// </summary>
    public class OpenGLControl : Control
    {
        private IntPtr deviceContext = IntPtr.Zero;
        private IntPtr renderingContext = IntPtr.Zero;
        private IntPtr windowHandle = IntPtr.Zero;
        private DisplayBuffering buffering = DisplayBuffering.Double;
        private byte accumBits;
        private byte alphaBits = 0; // disable alpha buffer by default.
        private byte colorBits = 32; // use 32-bit colors by default.
        private byte depthBits = 24; // use at least 24-bit depth buffer, though this could be set to as low a 16-bit buffer.
        private byte stencilBits;
        private IContainer components;
        
        /// <summary>
        /// Constructs a new <see cref="OpenGLControl" />.
        /// </summary>
        public OpenGLControl() : base()
        {
            InitializeStyle();
            InitializeComponent();
        }


        #region Public Accessor Properties


        /// <summary>
        /// Gets or sets the number of accumulation buffer bits.
        /// Must be zero (default) if accumulation buffering will not be used.
        /// </summary>
        /// <exception cref="ContextException">Context has already been created.</exception>
        public byte AccumBits
        {
            get { return accumBits; }
            set { 
                // The buffer settings are read only by InitializeContext. Once a device context
                // exists, changing them would have no effect, so the setters refuse.
                if (deviceContext == IntPtr.Zero)
                    accumBits = value;
                else
                    throw new ContextException("Unable to set accumulation buffer bits after context is created.");
            }
        }


        /// <summary>
        /// Gets or sets the number of alpha buffer bits.
        /// Must be zero (default) if the alpha component of the color buffer is unused.
        /// </summary>
        /// <exception cref="ContextException">Context has already been created.</exception>
        public byte AlphaBits
        {
            get { return alphaBits; }
            set { 
                if (deviceContext == IntPtr.Zero)
                    alphaBits = value;
                else
                    throw new ContextException("Unable to set alpha buffer bits after context is created.");
            }
        }


        /// <summary>
        /// Gets or sets the display buffering mode.
        /// </summary>
        /// <exception cref="ContextException">Context has already been created.</exception>
        public DisplayBuffering Buffering
        {
            get { return buffering; }
            set { 
                if (deviceContext == IntPtr.Zero)
                    buffering = value;
                else
                    throw new ContextException("Unable to set display buffering mode after context is created.");
            }
        }


        /// <summary>
        /// Gets or sets the number of color buffer bits.
        /// Default is to use 32-bit (using alpha) color.
        /// </summary>
        /// <exception cref="ContextException">Context has already been created.</exception>
        public byte ColorBits
        {
            get { return colorBits; }
            set { 
                if (deviceContext == IntPtr.Zero)
                    colorBits = value;
                else
                    throw new ContextException("Unable to set color buffer bits after context is created.");
            }
        }


        /// <summary>
        /// Gets or sets the number of depth buffer bits.
        /// If your system offers more bits, use them!
        /// </summary>
        /// <exception cref="ContextException">Context has already been created.</exception>
        public byte DepthBits
        {
            get { return depthBits; }
            set { 
                if (deviceContext == IntPtr.Zero)
                    depthBits = value;
                else
                    throw new ContextException("Unable to set depth buffer bits after context is created.");
            }
        }


        /// <summary>
        /// Gets or sets the number of stencil buffer bits.
        /// Must be zero (default) if stencil buffering will not be used.
        /// </summary>
        /// <exception cref="ContextException">Context has already been created.</exception>
        public byte StencilBits
        {
            get { return stencilBits; }
            set {
                if (deviceContext == IntPtr.Zero)
                    stencilBits = value;
                else
                    throw new ContextException("Unable to set stencil buffer bits after context is created.");
            }
        }


        #endregion Public Accessor Properties


        #region Public Control Methods


        /// <summary>
        /// Copy the color buffer into a bitmap.
        /// </summary>
        /// <returns>Bitmap</returns>
        public Bitmap CopyColorBuffer() {
            // With a zero Width or Height the Bitmap constructor throws before any pixels are
            // read.
            Bitmap target =
                new Bitmap(this.Width, this.Height);
            BitmapData targetData =
                target.LockBits(
                    new Rectangle(0, 0, target.Width, target.Height),
                    ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

            // This reads from the context current on this thread. Rows come back bottom-first,
            // hence the flip below. The default pack alignment of 4 matches the 4-byte row padding
            // GDI+ uses for 24bpp data.
            Gl.glReadPixels(0, 0, target.Width, target.Height, Gl.GL_BGR, Gl.GL_UNSIGNED_BYTE, targetData.Scan0);
            target.UnlockBits(targetData);

            target.RotateFlip(RotateFlipType.Rotate180FlipX);

            return target;
        }


        /// <summary>
        /// Destroy all handles and disable rendering.
        /// </summary>
        public void DestroyContexts() 
        {
            if (renderingContext != IntPtr.Zero)
            {
                // The context is released from this thread before it is deleted, so the thread is
                // not left with a deleted context current.
                Wgl.wglMakeCurrent(IntPtr.Zero, IntPtr.Zero);
                Wgl.wglDeleteContext(renderingContext);
                // Handles are zeroed so repeated calls (explicit, then from Dispose) do nothing.
                // After this the buffer setters accept values again, and Refresh and OnPaint
                // throw.
                renderingContext = IntPtr.Zero;
            }

            if (deviceContext != IntPtr.Zero)
            {
                // ReleaseDC must receive the same window the DC was obtained from.
                if (windowHandle != IntPtr.Zero)
                    User.ReleaseDC(windowHandle, deviceContext);
                deviceContext = IntPtr.Zero;
            }
        }


        /// <summary>
        /// Initialize OpenGL. Call this only after handler has been created.
        /// </summary>
        /// <exception cref="ContextException">Unable to create device or rendering context.</exception>
        public virtual void InitializeContext()
        {
            // Reading Handle creates the window handle if it does not exist yet.
            windowHandle = this.Handle;

            if (windowHandle == IntPtr.Zero)
                throw new ContextException("No window handle.");

            // Passing -1 for both sizes asks Windows to trim the process working set. It changes
            // no OpenGL state.
            Kernel.SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);

            Gdi.PIXELFORMATDESCRIPTOR pixelFormat = new Gdi.PIXELFORMATDESCRIPTOR();
            pixelFormat.nSize = (short) Marshal.SizeOf(pixelFormat); // Marshalled size of PIXELFORMATDESCRIPTOR struct
            pixelFormat.nVersion = 1; // Structure version number (use 1).

            // Single buffering leaves out PFD_DOUBLEBUFFER. Refresh and OnPaint then call glFlush
            // instead of SwapBuffers.
            if (buffering == DisplayBuffering.Single)
                pixelFormat.dwFlags = Gdi.PFD_SUPPORT_OPENGL | Gdi.PFD_DRAW_TO_WINDOW; // Must support OpenGL and drawing to a window.
            else
                pixelFormat.dwFlags = Gdi.PFD_DOUBLEBUFFER | Gdi.PFD_SUPPORT_OPENGL | Gdi.PFD_DRAW_TO_WINDOW;

            pixelFormat.iPixelType = Gdi.PFD_TYPE_RGBA; // Type of pixel format (default: RGBA).

            // Color bits.  Ignored if device can select graphics from a palette.
            pixelFormat.cColorBits = colorBits; // can be 0.
            pixelFormat.cRedBits = 0; // not used
            pixelFormat.cRedShift = 0; // not used
            pixelFormat.cGreenBits = 0; // not used
            pixelFormat.cGreenShift = 0; // not used
            pixelFormat.cBlueBits = 0; // not used
            pixelFormat.cBlueShift = 0; // not used

            // Valid for either single or doubled buffering.
            pixelFormat.cAlphaBits = alphaBits; // can be 0
            pixelFormat.cAlphaShift = 0; // not used yet

            // Accumulation buffer: may not be supported by all hardware. 16 bit buffer is a good compromise between speed and image quality
            pixelFormat.cAccumBits = accumBits; // Default 0
            pixelFormat.cAccumRedBits = 0; // not used
            pixelFormat.cAccumGreenBits = 0; // not used
            pixelFormat.cAccumBlueBits = 0; // not used
            pixelFormat.cAccumAlphaBits = 0; // not used

            pixelFormat.cDepthBits = depthBits; // can be set to 16-bit
            pixelFormat.cStencilBits = stencilBits; // Default 0, valid for stenciling
            pixelFormat.cAuxBuffers = 0; // auxiliary not used
            pixelFormat.iLayerType = Gdi.PFD_MAIN_PLANE; // Not used
            pixelFormat.bReserved = 0;
            pixelFormat.dwLayerMask = 0; // Used for overlay and underlay planes, we don't support those
            pixelFormat.dwVisibleMask = 0; // Not used
            pixelFormat.dwDamageMask = 0; // Not used

            // Get a device context
            deviceContext = User.GetDC(windowHandle);
            if (deviceContext == IntPtr.Zero)
                throw new ContextException("Unable to create a device context.");
            // ChoosePixelFormat returns the closest match it has. The buffer bit counts actually
            // obtained can differ from the ones requested.
            int pixelFormatCode = Gdi.ChoosePixelFormat(deviceContext, ref pixelFormat);
            if (pixelFormatCode == 0)
                throw new ContextException("No suitable pixel format.");
            // Windows lets a window's pixel format be set only once, so initializing the same
            // window again can fail here.
            if (!Gdi.SetPixelFormat(deviceContext, pixelFormatCode, ref pixelFormat))
                throw new ContextException("Unable to set the pixel format.");

            renderingContext = Wgl.wglCreateContext(deviceContext); // Obtain rendering context.
            if (renderingContext == IntPtr.Zero)
                throw new ContextException("Unable to create an OpenGL rendering context.");

            // The context is made current on the calling thread only. OpenGL calls from other
            // threads do not reach it.
            MakeCurrent();
        }


        /// <summary>
        /// Takes the OpenGL context and attempts to put it into the current rendering context.
        /// </summary>
        /// <exception cref="ContextException">Unable to initialize and make OpenGL rendering context current.</exception>
        public void MakeCurrent()
        {
            if (!Wgl.wglMakeCurrent(deviceContext, renderingContext)) 
                throw new ContextException("Unable to activate the OpenGL rendering context.");
        }


        /// <summary>
        /// Forces a refresh of the control.
        /// </summary>
        public override void Refresh()
        {
            // Unlike Control.Refresh, this raises no Paint event. It only checks for errors and
            // presents what has already been drawn.
            if (deviceContext == IntPtr.Zero || renderingContext == IntPtr.Zero)
                throw new ContextException("No device or rendering context available, be sure to call InitializeContext().");

            // Errors are checked before presenting, so a throw skips this swap or flush.
            OpenGLFunctions.CheckErrors();

            if (buffering == DisplayBuffering.Double)
                Gdi.SwapBuffers(deviceContext);
            else
                Gl.glFlush();
        }


        #endregion Public Control Methods


        #region Protected Control Methods

        /// <summary>
        /// Releases all resources used by this <see cref="OpenGLControl" />.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing && (components != null)) 
                components.Dispose();
            
            // This runs whether or not disposing is true, so the GL and device handles are
            // released on both paths.
            DestroyContexts();
            base.Dispose(disposing);
        }
        
        
        /// <summary>
        /// Perform an OpenGL-render and paint with current contexts.
        /// </summary>
        /// <exception cref="ContextException">No device or rendering context available.</exception>
        protected override void OnPaint(PaintEventArgs e)
        {
            // In design mode no device or rendering context exists, so just clear the control.
            if (this.DesignMode)
                e.Graphics.Clear(this.BackColor);
            else
            {
                if (deviceContext == IntPtr.Zero || renderingContext == IntPtr.Zero)
                    throw new ContextException("No device or rendering context available, be sure to call InitializeContext().");

                // Paint handlers draw with OpenGL here, before the buffer is swapped or flushed.
                base.OnPaint(e);

                if (buffering == DisplayBuffering.Double)
                    Gdi.SwapBuffers(deviceContext);
                else
                    Gl.glFlush();
            }
        }
        

        #endregion Protected Control Methods


        #region Private Methods


        /// <summary>
        /// Defaults are a black background and a 64x64 size.
        /// </summary>
        private void InitializeComponent() 
        {
            this.components = new Container();
            this.BackColor = Color.Black;
            this.Size = new System.Drawing.Size(64, 64);
        }


        /// <summary>
        /// Initialize control style parameters.
        /// </summary>
        private void InitializeStyle()
        {
            // Together with UserPaint, this sends all drawing through OnPaint with no separate
            // background erase. Opaque stops the background from being painted over the OpenGL
            // output, and ResizeRedraw repaints on resize.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.Opaque, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.UserPaint, true);
        }


        #endregion Private Methods

    }
}
