using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Fenlefen.Meshes.Custom.TriangleMeshes
{
    /// <summary>
    /// Class for asynchronously loading a mesh from an OBJ file and computing its traits.
    /// </summary>
    public class MeshLoader
    {
        #region Private fields

        private EventHandler meshLoaded = null;
        private string file = null;
        private TriMesh mesh = null;
        private Thread loaderThread = null;

        #endregion

        #region Public members

        /// <summary>
        /// Raised when the mesh is loaded and its traits are computed, this event is raised on the
        /// loader thread. It is not raised for an aborted load.
        /// </summary>
        public event EventHandler MeshLoaded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { meshLoaded += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { meshLoaded -= value; }
        }

        /// <summary>
        /// Gets whether the loader thread is still running.
        /// </summary>
        public bool IsAlive
        {
            get { if (loaderThread != null) return loaderThread.IsAlive; else return false; }
        }

        /// <summary>
        /// Gets the loaded mesh with all its traits computed,
        /// returns null if no mesh has been loaded.
        /// </summary>
        public TriMesh Mesh
        {
            get { return mesh; }
        }

        /// <summary>
        /// Aborts asynchronous loading.
        /// </summary>
        public void Abort()
        {
            if (IsAlive)
                loaderThread.Abort();
        }

        /// <summary>
        /// Immediately starts loading the specified OBJ file.
        /// Abort the current asynchronous load with <see cref="MeshLoader.Abort"/>
        /// before calling this method if <see cref="MeshLoader.IsAlive"/> is true.
        /// </summary>
        /// <param name="fileName"></param>
        public void Load(string fileName)
        {
            file = fileName;

            loaderThread = new Thread(new ThreadStart(Run));
            loaderThread.Name = "Mesh loader thread";
            loaderThread.IsBackground = true;
            loaderThread.Priority = ThreadPriority.BelowNormal;
            loaderThread.Start();
        }

        #endregion

        #region Private methods

        private void Run()
        {
            try
            {
                TriMesh m = TriMesh.FromObjFile(file);
                m.ComputeAllTraits();
                mesh = m;

                // Raise the event.
                EventHandler handler = meshLoaded;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
                mesh = null;
                return;
            }
        }

        #endregion
    }
}
