/*
 * Tests the OpenGL control and the OpenGLFunctions helpers against a real context. One form
 * holding the control is created, shown and given its context once for the whole fixture, together
 * with a temp folder. Each test makes that context current before it issues GL calls. Drawing
 * tests render directly and read the result back through CopyColorBuffer. Texture tests load PNG
 * files that SavePng writes into the fixture folder. Teardown disposes the form and deletes the
 * folder with its files.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;
using Tao.OpenGl;

namespace Fenlefen.OpenGL.Tests
{
    [TestFixture]
    public class OpenGLControlTests
    {
        private Form form;
        private OpenGLCameraControl control;
        private string folder;

        [TestFixtureSetUp]
        public void CreateControl()
        {
            // The control needs a shown window on the X display (Xvfb) before it can get a context.
            form = new Form();
            // The control fills this 128×96 client area, so pixel (64, 48) is the image centre.
            form.ClientSize = new Size(128, 96);
            control = new OpenGLCameraControl();
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            // Before any paint message is handled: the control's OnPaint needs the context.
            control.InitializeContext();

            // The "N" format is 32 hex digits without hyphens, so each run gets a folder of its
            // own.
            folder = Path.Combine(Path.GetTempPath(), "FenlefenOpenGLTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
        }

        [TestFixtureTearDown]
        public void DestroyControl()
        {
            form.Dispose();
            Directory.Delete(folder, true);
        }

        [SetUp]
        public void MakeCurrent()
        {
            // GL calls act on the current context, so every test starts with the control's context
            // made current.
            control.MakeCurrent();
        }

        [Test]
        public void DrawAndCopyColorBuffer()
        {
            // A red triangle seen by the default camera (at z = 5, looking down -z) on blue.
            Gl.glClearColor(0, 0, 1, 1);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            control.SetToCameraView();
            Gl.glColor3f(1, 0, 0);
            Gl.glBegin(Gl.GL_TRIANGLES);
            Gl.glVertex3f(-1, -1, 0);
            Gl.glVertex3f(1, -1, 0);
            Gl.glVertex3f(0, 1, 0);
            Gl.glEnd();
            OpenGLFunctions.CheckErrors();

            using (Bitmap pixels = control.CopyColorBuffer())
            {
                Assert.AreEqual(control.Size, pixels.Size);
                // The centre lies inside the triangle, and x = 5 near the left edge lies outside
                // it.
                Assert.AreEqual(Color.Red.ToArgb(), pixels.GetPixel(64, 48).ToArgb());
                Assert.AreEqual(Color.Blue.ToArgb(), pixels.GetPixel(5, 48).ToArgb());
                // The apex points up: right of the centre the triangle is wide near its base (low
                // in the image) and narrow near its apex.
                Assert.AreEqual(Color.Red.ToArgb(), pixels.GetPixel(82, 68).ToArgb());
                Assert.AreEqual(Color.Blue.ToArgb(), pixels.GetPixel(82, 28).ToArgb());
            }
            // Repaints through the control's own OnPaint with the context that was set up at
            // fixture start.
            control.Refresh();
        }

        [Test]
        public void LoadExtension()
        {
            OpenGLFunctions.LoadExtension("GL_NV_depth_clamp");
            Gl.glEnable(Gl.GL_DEPTH_CLAMP_NV);
            Gl.glDisable(Gl.GL_DEPTH_CLAMP_NV);
            // The one extension function the code calls is reached after loading.
            OpenGLFunctions.LoadExtension("GL_EXT_stencil_two_side");
            Gl.glActiveStencilFaceEXT(Gl.GL_FRONT);
            OpenGLFunctions.CheckErrors();
        }

        [Test]
        [ExpectedException(typeof(OpenGLException))]
        public void LoadMissingExtension()
        {
            // A name that no driver reports is expected to make LoadExtension throw
            // OpenGLException.
            OpenGLFunctions.LoadExtension("GL_FENLEFEN_not_an_extension");
        }

        [Test]
        public void LoadTexture()
        {
            int texture;
            // A fresh texture is bound first; it is the one drawn below and deleted afterwards.
            Gl.glGenTextures(1, out texture);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, texture);
            OpenGLFunctions.LoadTexture(SavePng(8, 4, Color.Yellow));
            OpenGLFunctions.CheckErrors();

            // Drawn over the whole viewport, the texture gives every pixel its colour.
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            // Identity projection and modelview make the quad from −1 to 1 cover the whole
            // viewport; the projection is pushed here and popped below to restore the camera's.
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            // White vertex colour leaves texels unchanged under the default GL_MODULATE texture
            // environment.
            Gl.glColor3f(1, 1, 1);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(0, 0);
            Gl.glVertex2f(-1, -1);
            Gl.glTexCoord2f(1, 0);
            Gl.glVertex2f(1, -1);
            Gl.glTexCoord2f(1, 1);
            Gl.glVertex2f(1, 1);
            Gl.glTexCoord2f(0, 1);
            Gl.glVertex2f(-1, 1);
            Gl.glEnd();
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            // Deleting the texture here is harmless, because the colour buffer already holds the
            // drawn pixels.
            Gl.glDeleteTextures(1, ref texture);
            OpenGLFunctions.CheckErrors();

            using (Bitmap pixels = control.CopyColorBuffer())
                Assert.AreEqual(Color.Yellow.ToArgb(), pixels.GetPixel(10, 10).ToArgb());
        }

        [Test]
        [ExpectedException(typeof(IOException))]
        public void LoadTextureNotPowerOfTwo()
        {
            // A width of 6 is not a power of two, so loading is expected to fail with IOException.
            OpenGLFunctions.LoadTexture(SavePng(6, 4, Color.Yellow));
        }

        private string SavePng(int width, int height, Color color)
        {
            // The file name comes from the size, e.g. "8x4.png", inside the fixture's own folder.
            string path = Path.Combine(folder, width + "x" + height + ".png");
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(color);
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }
    }
}
