/*
 * Hosts a native OpenGL rendering context inside a Windows Forms control. The pixel-format
 * settings (buffering and bit depths) can be changed only while no device context exists.
 * InitializeContext then acquires the window's device context, chooses and sets a pixel format
 * from those settings, creates the rendering context and makes it current. Drawing code renders
 * with GL and then calls Refresh or handles Paint, and the frame is shown by swapping buffers or
 * flushing, depending on the buffering mode; DestroyContexts reverses the setup and also runs on
 * Dispose.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Tao.OpenGl;
using Tao.Platform.Windows;

namespace Fenlefen.OpenGLControls
{
	public class OpenGLControl : Control
	{

		#region Constants, Etc.

		/// <summary>
		/// Zero until InitializeContext acquires it; the property setters test this field to tell
		/// whether the pixel format is already fixed.
		/// </summary>
		private IntPtr deviceContext = IntPtr.Zero;
		private IntPtr renderingContext = IntPtr.Zero;
		private IntPtr windowHandle = IntPtr.Zero;
		private Container components;
		private DisplayBuffering buffering = DisplayBuffering.Double;
		private byte accumBits;
		private byte alphaBits;
		/// <summary>
		/// Requested sizes passed to ChoosePixelFormat, which may pick the closest available format
		/// rather than an exact match.
		/// </summary>
		private byte colorBits = 32;
		private byte depthBits = 24;
		private byte stencilBits;

		#endregion

	#region Constructor

		public OpenGLControl()
		{
			InitializeStyle();
			InitializeComponent();
		}

	#endregion

	#region Methods

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			// Runs on both dispose paths, since the context handles are native resources not held
			// by components.
			DestroyContexts();
			base.Dispose(disposing);
		}

		public Bitmap CopyColorBuffer()
		{
			Bitmap result = new Bitmap(Width, Height);
			BitmapData data = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
			// Reads from the current context's read buffer into the locked bitmap. GL_BGR matches
			// the byte order of Format24bppRgb, and both sides pad rows to four bytes as long as
			// GL_PACK_ALIGNMENT keeps its default.
			Gl.glReadPixels(0, 0, result.Width, result.Height, Gl.GL_BGR, Gl.GL_UNSIGNED_BYTE, data.Scan0);
			result.UnlockBits(data);
			// GL returns the bottom row first while the bitmap stores the top row first; rotating
			// 180 degrees and flipping on X amounts to a vertical flip.
			result.RotateFlip(RotateFlipType.Rotate180FlipX);
			return result;
		}

		public void DestroyContexts()
		{
			if (renderingContext != IntPtr.Zero)
			{
				// The context is released from the calling thread before it is deleted.
				Wgl.wglMakeCurrent(IntPtr.Zero, IntPtr.Zero);
				Wgl.wglDeleteContext(renderingContext);
				renderingContext = IntPtr.Zero;
			}
			if (deviceContext != IntPtr.Zero)
			{
				if (windowHandle != IntPtr.Zero)
					User.ReleaseDC(windowHandle, deviceContext);
				// Both fields return to zero, so a second call does nothing and the pixel-format
				// setters accept values again.
				deviceContext = IntPtr.Zero;
			}
		}

		private void InitializeComponent()
		{
			components = new Container();
			BackColor = Color.Black;
			this.Size = new Size(64, 64);
		}

		public virtual void InitializeContext()
		{
			// Reading Handle creates the window if it does not exist yet.
			windowHandle = this.Handle;
			if (windowHandle == IntPtr.Zero)
				throw new ContextException("No window handle.");
			// Passing -1 for both sizes asks Windows to trim the process working set.
			Kernel.SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
			int pixelFormat;
			Gdi.PIXELFORMATDESCRIPTOR pixelFormatDescriptor = new Gdi.PIXELFORMATDESCRIPTOR();
			pixelFormatDescriptor.nSize = (short)Marshal.SizeOf(pixelFormatDescriptor);
			pixelFormatDescriptor.nVersion = 1;
			if (buffering == DisplayBuffering.Single)
				pixelFormatDescriptor.dwFlags = Gdi.PFD_DRAW_TO_WINDOW | Gdi.PFD_SUPPORT_OPENGL;
			else
				pixelFormatDescriptor.dwFlags = Gdi.PFD_DRAW_TO_WINDOW | Gdi.PFD_SUPPORT_OPENGL | Gdi.PFD_DOUBLEBUFFER;
			pixelFormatDescriptor.iPixelType = Gdi.PFD_TYPE_RGBA;
			pixelFormatDescriptor.cColorBits = colorBits;
			// Per-channel sizes and shifts are left at zero so ChoosePixelFormat derives them from
			// cColorBits.
			pixelFormatDescriptor.cRedBits = 0;
			pixelFormatDescriptor.cRedShift = 0;
			pixelFormatDescriptor.cGreenBits = 0;
			pixelFormatDescriptor.cGreenShift = 0;
			pixelFormatDescriptor.cBlueBits = 0;
			pixelFormatDescriptor.cBlueShift = 0;
			pixelFormatDescriptor.cAlphaBits = alphaBits;
			pixelFormatDescriptor.cAlphaShift = 0;
			pixelFormatDescriptor.cAccumBits = accumBits;
			pixelFormatDescriptor.cAccumRedBits = 0;
			pixelFormatDescriptor.cAccumGreenBits = 0;
			pixelFormatDescriptor.cAccumBlueBits = 0;
			pixelFormatDescriptor.cAccumAlphaBits = 0;
			pixelFormatDescriptor.cDepthBits = depthBits;
			pixelFormatDescriptor.cStencilBits = stencilBits;
			pixelFormatDescriptor.cAuxBuffers = 0;
			pixelFormatDescriptor.iLayerType = Gdi.PFD_MAIN_PLANE;
			pixelFormatDescriptor.bReserved = 0;
			pixelFormatDescriptor.dwLayerMask = 0;
			pixelFormatDescriptor.dwVisibleMask = 0;
			pixelFormatDescriptor.dwDamageMask = 0;
			// Order matters here: the device context is needed to choose and set the pixel format,
			// and the pixel format must be set before wglCreateContext can create a context for
			// it.
			deviceContext = User.GetDC(windowHandle);
			if (deviceContext == IntPtr.Zero)
				throw new ContextException("Unable to create a device context.");
			pixelFormat = Gdi.ChoosePixelFormat(deviceContext, ref pixelFormatDescriptor);
			if (pixelFormat == 0)
				throw new ContextException("No suitable pixel format.");
			if (!Gdi.SetPixelFormat(deviceContext, pixelFormat, ref pixelFormatDescriptor))
				throw new ContextException("Unable to set the pixel format.");
			renderingContext = Wgl.wglCreateContext(deviceContext);
			if (renderingContext == IntPtr.Zero)
				throw new ContextException("Unable to create an OpenGL rendering context.");
			// Throws if activation fails, leaving the acquired handles in place for
			// DestroyContexts.
			MakeCurrent();
		}

		private void InitializeStyle()
		{
			// With AllPaintingInWmPaint, UserPaint and Opaque set, Windows Forms does not erase
			// the background and so does not paint over the GL frame; ResizeRedraw repaints on
			// every resize.
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.Opaque, true);
			this.SetStyle(ControlStyles.ResizeRedraw, true);
			this.SetStyle(ControlStyles.UserPaint, true);
		}

		public void MakeCurrent()
		{
			if (!Wgl.wglMakeCurrent(deviceContext, renderingContext))
				throw new ContextException("Unable to activate the OpenGL rendering context.");
		}

		/// <summary>
		/// Does not call Control.Refresh. It throws ContextException before InitializeContext has
		/// run, raises the first pending GL error as an OpenGLException, then presents the frame.
		/// </summary>
		public override void Refresh()
		{
			if (deviceContext == IntPtr.Zero || renderingContext == IntPtr.Zero)
				throw new ContextException("No device or rendering context available, be sure to call InitializeContext().");
			OpenGLFunctions.CheckErrors();
			if (buffering == DisplayBuffering.Double)
				Gdi.SwapBuffers(deviceContext);
			else
				Gl.glFlush();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The designer has no GL context, so only the back colour is drawn there.
			if (this.DesignMode)
			{
				e.Graphics.Clear(this.BackColor);
				return;
			}
			if (deviceContext == IntPtr.Zero || renderingContext == IntPtr.Zero)
				throw new ContextException("No device or rendering context available, be sure to call InitializeContext().");
			// Raises Paint, where handlers draw with GL, before the frame is swapped or flushed;
			// unlike Refresh, no GL error check is made.
			base.OnPaint(e);
			if (buffering == DisplayBuffering.Double)
				Gdi.SwapBuffers(deviceContext);
			else
				Gl.glFlush();
		}

	#endregion

	#region Properties

		/// <summary>
		/// Each of the six setters throws ContextException once a device context exists, because
		/// the pixel format is fixed when the context is created.
		/// </summary>
		public byte AccumBits
		{
			get { return accumBits; }
			set
			{
				if (deviceContext == IntPtr.Zero)
					accumBits = value;
				else
					throw new ContextException("Unable to set accumulation buffer bits after context is created.");
			}
		}

		public byte AlphaBits
		{
			get { return alphaBits; }
			set
			{
				if (deviceContext == IntPtr.Zero)
					alphaBits = value;
				else
					throw new ContextException("Unable to set alpha buffer bits after context is created.");
			}
		}

		public DisplayBuffering Buffering
		{
			get { return buffering; }
			set
			{
				if (deviceContext == IntPtr.Zero)
					buffering = value;
				else
					throw new ContextException("Unable to set display buffering mode after context is created.");
			}
		}

		public byte ColorBits
		{
			get { return colorBits; }
			set
			{
				if (deviceContext == IntPtr.Zero)
					colorBits = value;
				else
					throw new ContextException("Unable to set color buffer bits after context is created.");
			}
		}

		public byte DepthBits
		{
			get { return depthBits; }
			set
			{
				if (deviceContext == IntPtr.Zero)
					depthBits = value;
				else
					throw new ContextException("Unable to set depth buffer bits after context is created.");
			}
		}

		public byte StencilBits
		{
			get { return stencilBits; }
			set
			{
				if (deviceContext == IntPtr.Zero)
					stencilBits = value;
				else
					throw new ContextException("Unable to set stencil buffer bits after context is created.");
			}
		}

	#endregion

	}

}
