using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Fenlefen.Meshes.Custom.TriangleMeshes.Scenes
{
    /// <summary>
    /// Class for asynchronously loading scene XML data from a file.
    /// </summary>
    public class SceneLoader
    {
        #region Private fields

        private EventHandler sceneLoaded = null;
        private string file = null;
        private Scene scene = null;
        private Thread loaderThread = null;
        private Exception error = null;

        #endregion

        #region Public members

        /// <summary>
        /// Raised when scene load is complete or has failed (then Scene is null and Error tells why),
        /// this event is raised on the loader thread.
        /// Use <see cref="SceneLoader.IsAlive"/> to find out when the loading process is finished. 
        /// </summary>
        public event EventHandler SceneLoaded
        {
            // Synchronized locks on this instance, so concurrent adds and removes do not lose
            // handlers from the combined delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { sceneLoaded += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { sceneLoaded -= value; }
        }

        /// <summary>
        /// Gets whether the loader thread is still running.
        /// </summary>
        public bool IsAlive
        {
            get { if (loaderThread != null) return loaderThread.IsAlive; else return false; }
        }

        /// <summary>
        /// Gets the loaded scene in the model world coordinates,
        /// returns null if no scene has been loaded.
        /// </summary>
        public Scene Scene
        {
            get { return scene; }
        }

        /// <summary>
        /// Gets why the last load failed, or null.
        /// </summary>
        public Exception Error
        {
            get { return error; }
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
        /// Immediately starts loading the specified scene.
        /// Abort the current asynchronous load with <see cref="SceneLoader.Abort"/>
        /// before calling this method if <see cref="SceneLoader.IsAlive"/> is true.
        /// </summary>
        /// <param name="fileName"></param>
        public void Load(string fileName)
        {
            file = fileName;
            error = null;

            // A new thread is created on every call; the previous one is not stopped here.
            loaderThread = new Thread(new ThreadStart(Run));
            loaderThread.Name = "Scene loader thread";
            // A background thread does not keep the process alive if the application exits
            // mid-load.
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
                // Load the scene in the model world coordinates.
                scene = Scene.FromXmlFile(file);
            }
            catch (ThreadAbortException)
            {
                // ResetAbort cancels the rethrow a ThreadAbortException would otherwise get at the
                // end of this catch block, so an aborted load ends quietly instead of propagating.
                Thread.ResetAbort();
                // Clearing the field means an aborted load leaves Scene null rather than holding a
                // scene loaded earlier, unless a newer Load already runs on another thread.
                if (loaderThread == Thread.CurrentThread)
                    scene = null;
                return;
            }
            catch (Exception e)
            {
                // A file that cannot be read or parsed is reported through SceneLoaded, with
                // Scene null and the cause in Error.
                scene = null;
                error = e;
            }

            // Raise the event.
            EventHandler handler = sceneLoaded;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion
    }
}
