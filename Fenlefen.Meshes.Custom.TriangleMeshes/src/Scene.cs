/*
 * Holds a 3D scene (ambient and background colors, a camera, lights, triangle meshes, texture
 * paths and elements that refer to meshes and textures by index) and the keyframed splines that
 * animate those values. It reads and writes the whole scene as XML. FromXmlFile and FromXmlStream
 * build an empty scene, then read fixed XPath locations in order: colors, camera, lights, meshes,
 * textures, elements, and then animation keyframes. Each light and element read from XML gets its
 * own empty spline at the same list position, and keyframe Index values refer to those positions.
 * Save writes the same sections and merges every spline's points into KeyFrame elements ordered by
 * time. SetTime samples every non-empty spline with InterpolationFunctions.CatmullRom and
 * overwrites the matching live scene values.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Fenlefen.Utilities;
using Fenlefen.Utilities.Colors;
using Sharp3D.Math.Core;

namespace Fenlefen.Meshes.Custom.TriangleMeshes.Scenes {
    /// <summary>
    /// The nested collection views are also marked Serializable, and each one holds a reference
    /// back to this scene.
    /// </summary>
    [Serializable]
    public class Scene {
        #region Private members
        /// <summary>
        /// Set only when loading from a file path; a scene loaded with FromXmlStream leaves it
        /// null, and Save does not change it.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Replaced as a whole by loading, and by SetTime when the matching spline has points.
        /// </summary>
        private ColorRgb backgroundColor = new ColorRgb();
        private ColorRgb ambientColor    = new ColorRgb();

        /// <summary>
        /// Backing lists for the four collection views below; the views read and append to these
        /// same lists, so the scene and its views share one state.
        /// </summary>
        private List<Element> elements                            = new List<Element>();
        private List<Fenlefen.Utilities.Light> lights                = new List<Fenlefen.Utilities.Light>();
        private List<TriMesh> meshes                              = new List<TriMesh>();
        private List<string> textures                             = new List<string>();
        /// <summary>
        /// Replaced by loading, but changed in place by SetTime.
        /// </summary>
        private Camera camera;
        /// <summary>
        /// Kept at 30 when the loaded XML has no Animation/FrameRate value.
        /// </summary>
        private float frameRate = 30;
        // splines
        private Interpolator<ColorRgb> ambientColorSpline         = new Interpolator<ColorRgb>();
        private Interpolator<ColorRgb> backgroundColorSpline      = new Interpolator<ColorRgb>();
        private Interpolator<Camera> cameraSpline                 = new Interpolator<Camera>();
        /// <summary>
        /// Parallel to elements and lights: SetTime and the keyframe Index values treat spline i as
        /// animating list entry i. The XML loader adds one entry for each Light or Element it
        /// reads.
        /// </summary>
        private List<Interpolator<Transform>> elementTransformSplines = new List<Interpolator<Transform>>();
        private List<Interpolator<Fenlefen.Utilities.Light>> lightSplines= new List<Interpolator<Fenlefen.Utilities.Light>>();

        /// <summary>
        /// Collection class for scene elements.
        /// </summary>
        [Serializable]
        public class ElementCollection : IEnumerable<Element> {
            /// <summary>
            /// Back-reference to the owning scene; the view holds no list of its own.
            /// </summary>
            private readonly Scene scene;
            internal ElementCollection(Scene s) { scene = s; }

            /// <summary>
            /// Return the element at the given index.
            /// </summary>
            /// <param name="index">Index of element to return.</param>
            public Element this[int index] {
                // Uses the List indexer, so an index outside 0..Count-1 throws
                // ArgumentOutOfRangeException.
                get { return scene.elements[index]; }
            }

            /// <summary>
            /// Return the total number of elements in the scene.
            /// </summary>
            public int Count { 
                get { return scene.elements.Count; } 
            }

            /// <summary>
            /// Returns an enumerator that iterates across all elements.
            /// </summary>
            /// <returns>
            /// <see cref="IEnumerator"/> object that iterates over elements.
            /// </returns>
            public IEnumerator<Element> GetEnumerator()
            {
                // Walks the live list through its List enumerator, so adding elements to the scene
                // during a foreach throws InvalidOperationException.
                foreach (Element element in scene.elements)
                    yield return element;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Adds an element to the scene.
            /// </summary>
            public void Add(Element element) {
                // Links the element back to this scene before storing it, so every element added
                // through this view reports its owner.
                element.Scene = this.scene;
                scene.elements.Add(element);
            }
        }

        /// <summary>
        /// Collection class for scene lights.
        /// </summary>
        [Serializable]
        public class LightCollection : IEnumerable<Fenlefen.Utilities.Light> {
            private readonly Scene scene;
            internal LightCollection(Scene s) { scene = s; }

            /// <summary>
            /// Return the light at the given index.
            /// </summary>
            /// <param name="index">Index of light to return.</param>
            public Fenlefen.Utilities.Light this[int index] {
                get { return scene.lights[index]; }
            }

            /// <summary>
            /// Return the total number of lights in the scene.
            /// </summary>
            public int Count { 
                get { return scene.lights.Count; } 
            }

            /// <summary>
            /// Returns an enumerator that iterates across all lights.
            /// </summary>
            /// <returns>
            /// <see cref="IEnumerator"/> object that iterates over lights.
            /// </returns>
            public IEnumerator<Fenlefen.Utilities.Light> GetEnumerator()
            {
                foreach (Fenlefen.Utilities.Light light in scene.lights)
                    yield return light;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Adds a light to the scene.
            /// </summary>
            public void Add(Fenlefen.Utilities.Light light) {
                scene.lights.Add(light);
            }
        }

        /// <summary>
        /// Collection class for scene triangle meshes.
        /// </summary>
        [Serializable]
        public class MeshCollection : IEnumerable<TriMesh> {
            private readonly Scene scene;
            internal MeshCollection(Scene s) { scene = s; }

            /// <summary>
            /// Return the mesh at the given index.
            /// </summary>
            /// <param name="index">Index of mesh to return.</param>
            /// <returns>Mesh at given index.</returns>
            public TriMesh this[int index] {
                get { return scene.meshes[index]; }
            }

            /// <summary>
            /// Return the total number of meshes in the scene.
            /// </summary>
            public int Count { 
                get { return scene.meshes.Count; } 
            }

            /// <summary>
            /// Returns an enumerator that iterates across all meshes.
            /// </summary>
            /// <returns>
            /// <see cref="IEnumerator"/> object that iterates over meshes.
            /// </returns>
            public IEnumerator<TriMesh> GetEnumerator() 
            {
                foreach (TriMesh mesh in scene.meshes)
                    yield return mesh;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Adds a mesh to the scene.
            /// </summary>
            /// <param name="mesh">mesh to add to scene</param>
            public void Add(TriMesh mesh) {
                // Save writes a stored mesh back only as its FileName.
                scene.meshes.Add(mesh);
            }
        }

        /// <summary>
        /// Collection class for scene textures.
        /// </summary>
        [Serializable]
        public class TextureCollection : IEnumerable<string> {
            private readonly Scene scene;
            internal TextureCollection(Scene s) { scene = s; }

            /// <summary>
            /// Return the texture file path at the given index.
            /// </summary>
            /// <param name="index">Index of texture to return.</param>
            public string this[int index] {
                get { return scene.textures[index]; }
            }

            /// <summary>
            /// Return the total number of textures in the scene.
            /// </summary>
            public int Count { 
                get { return scene.textures.Count; } 
            }

            /// <summary>
            /// Returns an enumerator that iterates across all textures.
            /// </summary>
            /// <returns>
            /// <see cref="IEnumerator"/> object that iterates over textures.
            /// </returns>
            public IEnumerator<string> GetEnumerator()
            {
                foreach (string texture in scene.textures)
                    yield return texture;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Adds a texture file path to the scene.
            /// </summary>
            public void Add(string fileName) {
                // Stored only as a path string; no file is opened here. Element TextureIndex
                // values index into this list.
                scene.textures.Add(fileName);
            }
        }
        #endregion Private members

        #region Constructors
        /// <summary>
        /// Scene constructor with a default camera.
        /// </summary>
        public Scene() : this( new Camera() ) { }

        /// <summary>
        /// Scene constructor with the given camera.
        /// </summary>
        /// <param name="camera">Scene camera.</param>
        public Scene(Camera camera) {
            // The collection views are created right after this check, so the readonly fields are
            // set before any loading code runs.
            if (camera == null) throw new ArgumentNullException("camera");

            Elements = new ElementCollection(this);
            Lights   = new LightCollection(this);
            Meshes   = new MeshCollection(this);
            Textures = new TextureCollection(this);
            // Stored by reference; SetTime later changes this object's Position and Rotation in
            // place.
            this.camera = camera;
        }
        #endregion Constructors

        #region Public methods
        /// <summary>
        /// The tone of the scene.
        /// </summary>
        public ColorRgb AmbientColor {
            get { return ambientColor; }
            set { ambientColor = value; }
        }

        /// <summary>
        /// The color of the backdrop or 'background' color.
        /// </summary>
        public ColorRgb BackgroundColor {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }

        /// <summary>
        /// The camera used to view the 3D scene.
        /// </summary>
        public Camera Camera {
            get { return camera; }
            set { camera = value; }
        }

        /// <summary>
        /// The last path and file name given for this scene.
        /// </summary>
        public string FileName {
            get { return fileName; }
            // Within this class, LoadXmlFile writes the backing field directly.
            internal set { fileName = value; }
        }

        /// <summary>
        /// The interface to the elements of the scene.
        /// </summary>
        public readonly ElementCollection Elements;

        /// <summary>
        /// The frame rate for animation playback.
        /// </summary>
        public float FrameRate {
            get { return frameRate; }
            set { frameRate = value; }
        }

        /// <summary>
        /// The interface to the lights of the scene.
        /// </summary>
        public readonly LightCollection Lights;
        
        /// <summary>
        /// The greatest time value of the animation splines.
        /// </summary>
        public float MaxTime {
            get {
                // Starts at 0, so a scene with no keyframes, or with only negative key times,
                // reports 0.
                float maxTime = 0f;
                // Uses the time of each spline's last point as that spline's end; for example,
                // ambient ending at 2 and camera ending at 5 gives 5.
                if (ambientColorSpline.Count > 0 &&    ambientColorSpline.GetTime(ambientColorSpline.Count - 1) > maxTime)
                    maxTime = ambientColorSpline.GetTime(ambientColorSpline.Count - 1);
                if (backgroundColorSpline.Count > 0 && backgroundColorSpline.GetTime(backgroundColorSpline.Count - 1) > maxTime)
                    maxTime = backgroundColorSpline.GetTime(backgroundColorSpline.Count - 1);
                if (cameraSpline.Count > 0 && cameraSpline.GetTime(cameraSpline.Count - 1) > maxTime)
                    maxTime = cameraSpline.GetTime(cameraSpline.Count - 1);
                foreach (Interpolator<Fenlefen.Utilities.Light> l in lightSplines)
                    if (l.Count > 0 && l.GetTime(l.Count - 1) > maxTime)
                        maxTime = l.GetTime(l.Count - 1);
                foreach (Interpolator<Transform> t in elementTransformSplines)
                    if (t.Count > 0 && t.GetTime(t.Count - 1) > maxTime)
                        maxTime = t.GetTime(t.Count - 1);
                return maxTime;
            }
        }

        /// <summary>
        /// The interface to the triangle meshes of the scene.
        /// </summary>
        public readonly MeshCollection Meshes;

        /// <summary>
        /// The path is stored before the file is opened, and the stream is disposed whether or not
        /// parsing succeeds.
        /// </summary>
        private void LoadXmlFile(string fileName) {
            this.fileName = fileName;
            using (Stream stream = File.OpenRead(fileName)) {
                LoadXmlStream(stream);
            }
        }

        private void LoadXmlStream(Stream stream) {
            // XPathDocument reads the whole stream into a read-only tree here, so the stream is
            // not used after this line.
            XPathDocument doc = new XPathDocument(stream);
            XPathNavigator nav = doc.CreateNavigator();
            XPathNodeIterator iter;
            
            // get ambient color
            iter = (XPathNodeIterator)nav.Evaluate("/Scene/Ambient/Color");
            // A missing Ambient/Color node gives a fresh ColorRgb from ParseXmlColor rather than
            // an error.
            ambientColor = ParseXmlColor(nav, iter);

            // get background color
            iter = (XPathNodeIterator)nav.Evaluate("/Scene/Background/Color");
            backgroundColor = ParseXmlColor(nav, iter);

            // get camera
            iter = (XPathNodeIterator)nav.Evaluate("/Scene/Camera/Transform");
            Transform xform = ParseXmlTransform(nav, iter);
            // Only translation and rotation reach the camera; any Scale in the camera transform is
            // read and then dropped.
            camera = new Camera(xform.Translation, xform.Rotation);

            // get lights
            XPathNodeIterator nodeIter = (XPathNodeIterator)nav.Evaluate("/Scene/Light");
            // Each Light node becomes the context for the relative Color and Transform queries
            // below, through the Evaluate overload that takes the iterator's current node.
            while (nodeIter.MoveNext()) {
                Fenlefen.Utilities.Light light = new Fenlefen.Utilities.Light();
                iter = (XPathNodeIterator)nav.Evaluate(nav.Compile("Color"), nodeIter);
                light.Color = ParseXmlColor(nav, iter);
                iter = (XPathNodeIterator)nav.Evaluate(nav.Compile("Transform"), nodeIter);
                xform = ParseXmlTransform(nav, iter);
                // Only the translation is kept; the rotation and scale of the light's transform
                // are discarded.
                light.Position = xform.Translation;
                Lights.Add(light);
                // One empty spline per light, added in file order, so a keyframe Light with Index
                // i refers to the light at position i.
                lightSplines.Add(new Interpolator<Fenlefen.Utilities.Light>());
            }

            // get mesh files
            iter = (XPathNodeIterator)nav.Evaluate(nav.Compile("/Scene/Mesh"));
            while (iter.MoveNext()) {
                // The node text is used as the OBJ path, and ComputeAllTraits runs once on each
                // mesh before it joins the list.
                TriMesh mesh = TriMesh.FromObjFile(iter.Current.Value);
                mesh.ComputeAllTraits();
                this.Meshes.Add(mesh);
            }

            // get texture files
            iter = (XPathNodeIterator)nav.Evaluate(nav.Compile("/Scene/Texture"));
            while (iter.MoveNext()) {
                Textures.Add(iter.Current.Value);
            }

            // get elements
            nodeIter = (XPathNodeIterator)nav.Evaluate("/Scene/Element");
            while (nodeIter.MoveNext()) {
                // MeshIndex and TextureIndex keep the Element defaults when their nodes are
                // absent; ValueAsInt fails on text that is not an integer.
                Element el = new Element();
                iter = (XPathNodeIterator)nav.Evaluate(nav.Compile("MeshIndex"), nodeIter);
                if (iter.MoveNext()) el.MeshIndex = iter.Current.ValueAsInt;
                iter = (XPathNodeIterator)nav.Evaluate(nav.Compile("TextureIndex"), nodeIter);
                if (iter.MoveNext()) el.TextureIndex = iter.Current.ValueAsInt;
                iter = (XPathNodeIterator)nav.Evaluate(nav.Compile("Transform"), nodeIter);
                // Added through Elements.Add so each element gets its Scene back-reference.
                el.Transform = ParseXmlTransform(nav, iter);
                Elements.Add(el);
                // Keeps elementTransformSplines index-aligned with elements, as is done for lights
                // above.
                elementTransformSplines.Add(new Interpolator<Transform>());
            }

            // get animation defs
            iter = (XPathNodeIterator)nav.Evaluate("/Scene/Animation/FrameRate");
            if (iter.MoveNext()) frameRate = (float)iter.Current.ValueAsDouble;

            // Keyframes are read last because their Light and Element entries index into the
            // splines created above.
            iter = (XPathNodeIterator)nav.Evaluate("/Scene/Animation/KeyFrame");
            while (iter.MoveNext()) {
                ReadXmlKeyframe(nav, iter);
            }
        }

        /// <summary>
        /// Adds one point, at this keyframe's Time, to each spline named in the KeyFrame; splines
        /// it does not mention get no point.
        /// </summary>
        private void ReadXmlKeyframe(XPathNavigator nav, XPathNodeIterator keyFrameIter) {
            XPathNodeIterator iter, nodeIter;
            // A KeyFrame without Time places its points at 0.
            float time = 0f;
            int i;
            ColorRgb color;
            Fenlefen.Utilities.Transform xform;

            iter = (XPathNodeIterator)nav.Evaluate(nav.Compile("Time"), keyFrameIter);
            if (iter.MoveNext()) time = (float)iter.Current.ValueAsDouble;

            iter = (XPathNodeIterator)nav.Evaluate(nav.Compile("Ambient/Color"), keyFrameIter);
            // Count does not move the iterator, so ParseXmlColor can still call MoveNext to reach
            // the first Color node.
            if (iter.Count>0) ambientColorSpline.AddPoint(ParseXmlColor(nav, iter), time);

            iter = (XPathNodeIterator)nav.Evaluate(nav.Compile("Background/Color"), keyFrameIter);
            if (iter.Count>0) backgroundColorSpline.AddPoint(ParseXmlColor(nav, iter), time);

            nodeIter = (XPathNodeIterator)nav.Evaluate(nav.Compile("Camera"), keyFrameIter);
            // Only the first Camera child is used, and a Camera without a Transform adds no point.
            if (nodeIter.MoveNext()) {
                iter = (XPathNodeIterator)nav.Evaluate(nav.Compile("Transform"), nodeIter);
                if (iter.Count>0) {
                    xform = ParseXmlTransform(nav, iter);
                    cameraSpline.AddPoint( new Camera(xform.Translation, xform.Rotation), time);
                }
            }

            nodeIter = (XPathNodeIterator)nav.Evaluate(nav.Compile("Light"), keyFrameIter);
            while (nodeIter.MoveNext()) {
                iter = (XPathNodeIterator)nav.Evaluate(nav.Compile("Index"), nodeIter);
                if (iter.MoveNext()) {
                    // The Index must fall within the lightSplines list built during loading; a
                    // value outside it makes the List indexer throw ArgumentOutOfRangeException,
                    // which ends the load.
                    i = iter.Current.ValueAsInt;
                    color = new ColorRgb();
                    // A light keyframe with no Color or Transform falls back to a new ColorRgb or
                    // a new Transform's translation, not to the light's current value.
                    xform = new Transform();
                    iter = (XPathNodeIterator)nav.Evaluate(nav.Compile("Color"), nodeIter);
                    if (iter.Count>0) {
                        color = ParseXmlColor(nav, iter);
                    }
                    iter = (XPathNodeIterator)nav.Evaluate(nav.Compile("Transform"), nodeIter);
                    if (iter.Count>0) {
                        xform = ParseXmlTransform(nav, iter);
                    }
                    // Light keyframes keep only position and color, matching what WriteKeyFrames
                    // writes.
                    lightSplines[i].AddPoint( new Fenlefen.Utilities.Light(xform.Translation,color), time);
                }
            }

            nodeIter = (XPathNodeIterator)nav.Evaluate(nav.Compile("Element"), keyFrameIter);
            while (nodeIter.MoveNext()) {
                iter = (XPathNodeIterator)nav.Evaluate(nav.Compile("Index"), nodeIter);
                // An Element entry with no Index is skipped, and one with no Transform adds no
                // point.
                if (iter.MoveNext()) {
                    i = iter.Current.ValueAsInt;
                    iter = (XPathNodeIterator)nav.Evaluate(nav.Compile("Transform"), nodeIter);
                    if (iter.Count>0) {
                        elementTransformSplines[i].AddPoint( ParseXmlTransform(nav, iter) , time);
                    }
                }
            }
        }

        /// <summary>
        /// Writes scene out in XML format.
        /// </summary>
        public void Save(Stream stream) {
            int i = 0;
            // Output is UTF-8 and indented with one tab per nesting level.
            XmlTextWriter xmlWriter = new XmlTextWriter(stream,Encoding.UTF8);
            xmlWriter.Formatting  = Formatting.Indented;
            xmlWriter.Indentation = 1;
            xmlWriter.IndentChar  = '\t';

            xmlWriter.WriteStartDocument();
            // The loader reads each kind of node in document order, so the list order written here
            // is what restores the light, mesh, texture and element indices.
            xmlWriter.WriteStartElement("Scene");

            xmlWriter.WriteStartElement("Ambient");
            WriteXmlColor(xmlWriter, ambientColor);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Background");
            WriteXmlColor(xmlWriter, backgroundColor);
            xmlWriter.WriteEndElement();

            // camera
            xmlWriter.WriteStartElement("Camera");
            xmlWriter.WriteStartElement("Transform");
            // Rotation is written before translation, and no Scale is written, because the camera
            // supplies only a rotation and a position.
            WriteXmlRotate(xmlWriter, camera.Rotation);
            WriteXmlTranslate(xmlWriter, camera.Position);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            i = 0;
            foreach (Fenlefen.Utilities.Light light in lights) {
                // The XML comment shows the light's list position, which is the Index that
                // keyframes use to refer to it.
                xmlWriter.WriteComment(" Light " + i.ToString() + " ");
                xmlWriter.WriteStartElement("Light");
                WriteXmlColor(xmlWriter, light.Color);
                xmlWriter.WriteStartElement("Transform");
                WriteXmlTranslate(xmlWriter, light.Position);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                i++;
            }

            i = 0;
            foreach (TriMesh mesh in meshes) {
                xmlWriter.WriteComment(" Mesh " + i.ToString() + " ");
                // Only the mesh's FileName is saved; loading rebuilds the mesh from that file.
                xmlWriter.WriteElementString("Mesh", mesh.FileName);
                i++;
            }

            i = 0;
            foreach (string texture in textures) {
                xmlWriter.WriteComment(" Texture " + i.ToString() + " ");
                xmlWriter.WriteElementString("Texture", texture);
                i++;
            }

            i = 0;
            foreach (Element el in elements) {
                xmlWriter.WriteComment(" Element " + i.ToString() + " ");
                xmlWriter.WriteStartElement("Element");
                xmlWriter.WriteElementString("MeshIndex",el.MeshIndex.ToString());
                xmlWriter.WriteElementString("TextureIndex",el.TextureIndex.ToString());
                WriteXmlTransform(xmlWriter, el.Transform);
                xmlWriter.WriteEndElement();
                i++;
            }

            // animation
            xmlWriter.WriteStartElement("Animation");
            // Numbers are written in the invariant culture, the XML number format that ParseXmlColor
            // and ParseXmlTransform read back with ValueAsDouble.
            xmlWriter.WriteElementString("FrameRate", frameRate.ToString(CultureInfo.InvariantCulture));
            // Keyframes are written inside Animation after FrameRate, where the loader looks for
            // /Scene/Animation/KeyFrame.
            WriteKeyFrames(xmlWriter);
            xmlWriter.WriteEndElement(); // animation

            xmlWriter.WriteEndDocument();
            // Closing the XmlTextWriter also closes the stream that was passed in, so the caller
            // cannot keep writing to it.
            xmlWriter.Close();
        }

        /// <summary>
        /// Writes out an XML version of the scene to the given file name.
        /// </summary>
        /// <param name="fileName">Path and filename to write out to.</param>
        public void Save(string fileName) {
            // The old file is deleted first because File.OpenWrite does not truncate; without this
            // step, saving a shorter scene over a longer file would leave old bytes at the end.
            if (File.Exists(fileName)) {
                File.Delete(fileName);
            }
            using (Stream fileStream = File.OpenWrite(fileName)) {
                Save(fileStream);
            }
        }

        /// <summary>
        /// Set the current time within the animation timeline (in seconds).
        /// </summary>
        /// <param name="time">The new current time for the animation.</param>
        public void SetTime(float time) {
            Camera cam;
            
            // A value is overwritten only when its spline has points, so unanimated values keep
            // whatever was loaded or set.
            if (ambientColorSpline.Count>0) {
                ambientColor = ambientColorSpline.Interpolate(time, InterpolationFunctions.CatmullRom);
            }
            if (backgroundColorSpline.Count>0) {
                backgroundColor = backgroundColorSpline.Interpolate(time, InterpolationFunctions.CatmullRom);
            }
            if (cameraSpline.Count>0) {
                cam = cameraSpline.Interpolate(time, InterpolationFunctions.CatmullRom);
                // Copies Position and Rotation into the existing camera instead of replacing it,
                // so code holding the Camera reference sees the change.
                camera.Position = cam.Position;
                camera.Rotation = cam.Rotation;
            }
            // Loops over the spline lists, not the light and element lists; spline i updates entry
            // i.
            for (int i=0; i<lightSplines.Count; i++) {
                if (lightSplines[i].Count>0) {
                    // The list entry is replaced with the interpolated light.
                    lights[i] = lightSplines[i].Interpolate(time, InterpolationFunctions.CatmullRom);
                }
            }
            for (int i=0; i<elementTransformSplines.Count; i++) {
                if (elementTransformSplines[i].Count>0) {
                    elements[i].Transform = elementTransformSplines[i].Interpolate(time, InterpolationFunctions.CatmullRom);
                }
            }
        }

        /// <summary>
        /// Merges the points of every spline into one stream of KeyFrame elements ordered by time,
        /// keeping one read cursor per spline.
        /// </summary>
        private void WriteKeyFrames(XmlTextWriter xmlWriter) {
            // make an enumerator for each one of the splines
            int ai = 0, bi = 0, ci = 0;
            List<int> ei = new List<int>();
            List<int> li = new List<int>();

            for (int i=0; i<elementTransformSplines.Count; i++) ei.Add(0);
            for (int i=0; i< lightSplines.Count; i++) li.Add(0);

            float time;
            bool foundNextKeyFrame = true;

            // step through time instances of all spines until reaching the end
            while (foundNextKeyFrame) {
                foundNextKeyFrame = false;
                // Each pass finds the smallest time among the points the cursors still point at;
                // positive infinity means every cursor is exhausted.
                time = float.PositiveInfinity;
                if (ai<ambientColorSpline.Count)
                    time = Math.Min(time, ambientColorSpline.GetTime(ai));
                if (bi<backgroundColorSpline.Count)
                    time = Math.Min(time, backgroundColorSpline.GetTime(bi));
                if (ci<cameraSpline.Count)
                    time = Math.Min(time, cameraSpline.GetTime(ci));
                for (int i=0; i<lightSplines.Count; i++)
                    if (li[i]<lightSplines[i].Count)
                        time = Math.Min(time, lightSplines[i].GetTime(li[i]));
                for (int i=0; i<elementTransformSplines.Count; i++)
                    if (ei[i]<elementTransformSplines[i].Count)
                        time = Math.Min(time, elementTransformSplines[i].GetTime(ei[i]));

                // Example: ambient times {0, 2} and camera times {0, 1} give passes at 0 (ambient
                // and camera), then 1 (camera), then 2 (ambient); the next pass finds infinity and
                // ends the loop.
                foundNextKeyFrame = !float.IsPositiveInfinity(time);
                if (foundNextKeyFrame) {
                    xmlWriter.WriteStartElement("KeyFrame");
                    xmlWriter.WriteElementString("Time", time.ToString(CultureInfo.InvariantCulture));

                    // Exact equality works because time was copied from one of these GetTime
                    // results. Every spline whose current point has that time is written into the
                    // same KeyFrame and advanced, so each pass advances at least one cursor and
                    // the loop runs at most once per point.
                    if (ai<ambientColorSpline.Count && ambientColorSpline.GetTime(ai)==time) {
                        xmlWriter.WriteStartElement("Ambient");
                        WriteXmlColor(xmlWriter, ambientColorSpline.GetPoint(ai));
                        xmlWriter.WriteEndElement();
                        ai++;
                    }

                    if (bi<backgroundColorSpline.Count && backgroundColorSpline.GetTime(bi)==time) {
                        xmlWriter.WriteStartElement("Background");
                        WriteXmlColor(xmlWriter, backgroundColorSpline.GetPoint(bi));
                        xmlWriter.WriteEndElement();
                        bi++;
                    }

                    if (ci<cameraSpline.Count && cameraSpline.GetTime(ci)==time) {
                        xmlWriter.WriteStartElement("Camera");
                        xmlWriter.WriteStartElement("Transform");
                        WriteXmlRotate(xmlWriter, cameraSpline.GetPoint(ci).Rotation);
                        WriteXmlTranslate(xmlWriter, cameraSpline.GetPoint(ci).Position);
                        xmlWriter.WriteEndElement(); // transform
                        xmlWriter.WriteEndElement(); // camera
                        ci++;
                    }

                    for (int i=0; i<lightSplines.Count; i++) {
                        if (li[i]<lightSplines[i].Count && lightSplines[i].GetTime(li[i])==time) {
                            xmlWriter.WriteStartElement("Light");
                            // Index is the light's list position, which the loader uses to choose
                            // lightSplines[i].
                            xmlWriter.WriteElementString("Index", i.ToString());
                            // Only color and position are stored, so this Transform holds a
                            // Translate and nothing else.
                            WriteXmlColor(xmlWriter, lightSplines[i].GetPoint(li[i]).Color);
                            xmlWriter.WriteStartElement("Transform");
                            WriteXmlTranslate(xmlWriter, lightSplines[i].GetPoint(li[i]).Position);
                            xmlWriter.WriteEndElement(); // transform
                            xmlWriter.WriteEndElement(); // light
                            li[i]++;
                        }
                    }

                    for (int i=0; i<elementTransformSplines.Count; i++) {
                        if (ei[i]<elementTransformSplines[i].Count && elementTransformSplines[i].GetTime(ei[i])==time) {
                            xmlWriter.WriteStartElement("Element");
                            xmlWriter.WriteElementString("Index", i.ToString());
                            // Element keyframes store the full transform: scale, rotation and
                            // translation.
                            WriteXmlTransform(xmlWriter, elementTransformSplines[i].GetPoint(ei[i]));
                            xmlWriter.WriteEndElement(); // element
                            ei[i]++;
                        }
                    }

                    xmlWriter.WriteEndElement(); // key frame
                }
            }
        }

        /// <summary>
        /// Creates a scene from the data in the given xml file.
        /// </summary>
        /// <param name="fileName">Path and filename to read from.</param>
        public static Scene FromXmlFile(string fileName) {
            // Built through the parameterless constructor, so the scene starts with a new default
            // Camera, which loading then replaces.
            Scene s = new Scene();
            s.LoadXmlFile(fileName);
            return s;
        }

        /// <summary>
        /// Creates a scene from the data in the given xml stream.
        /// </summary>
        /// <param name="stream">Xml stream to read from.</param>
        public static Scene FromXmlStream(Stream stream) {
            // FileName stays null for a scene loaded from a stream.
            Scene s = new Scene();
            s.LoadXmlStream(stream);
            return s;
        }

        /// <summary>
        /// The interface to the texture file paths of the scene.
        /// </summary>
        public readonly TextureCollection Textures;
        #endregion Public methods

        #region Private methods
        /// <summary>
        /// Reads a color from an Xml color.
        /// </summary>
        private static ColorRgb ParseXmlColor(XPathNavigator nav, XPathNodeIterator colorIter) {
            // Moves the given iterator to its first node and reads Red, Green and Blue relative to
            // that node; any further matches are ignored.
            XPathNodeIterator pars;
            ColorRgb v = new ColorRgb();
            // An empty iterator returns a new default ColorRgb, and any missing channel keeps its
            // default value.
            if (colorIter.MoveNext()) {
                pars = (XPathNodeIterator)nav.Evaluate(nav.Compile("Red"), colorIter);
                if (pars.MoveNext()) v.Red = (float)pars.Current.ValueAsDouble;
                pars = (XPathNodeIterator)nav.Evaluate(nav.Compile("Green"), colorIter);
                if (pars.MoveNext()) v.Green = (float)pars.Current.ValueAsDouble;
                pars = (XPathNodeIterator)nav.Evaluate(nav.Compile("Blue"), colorIter);
                if (pars.MoveNext()) v.Blue = (float)pars.Current.ValueAsDouble;
            }
            return v;
        }

        /// <summary>
        /// Reads a transform from an Xml transform.
        /// </summary>
        private static Fenlefen.Utilities.Transform ParseXmlTransform(XPathNavigator nav, XPathNodeIterator transformIter) {
            XPathNodeIterator pars;
            Fenlefen.Utilities.Transform xform = new Fenlefen.Utilities.Transform();
            // An empty iterator returns a new default Transform, and any value missing below keeps
            // that default.
            if (transformIter.MoveNext()) {
                pars = (XPathNodeIterator)nav.Evaluate(nav.Compile("Scale/X"), transformIter);
                if (pars.MoveNext()) xform.ScaleX = (float)pars.Current.ValueAsDouble;
                pars = (XPathNodeIterator)nav.Evaluate(nav.Compile("Scale/Y"), transformIter);
                if (pars.MoveNext()) xform.ScaleY = (float)pars.Current.ValueAsDouble;
                pars = (XPathNodeIterator)nav.Evaluate(nav.Compile("Scale/Z"), transformIter);
                if (pars.MoveNext()) xform.ScaleZ = (float)pars.Current.ValueAsDouble;
                pars = (XPathNodeIterator)nav.Evaluate(nav.Compile("Rotate/Order"), transformIter);
                // Matches the text to a RotateOrder name, ignoring case; text that names no member
                // makes Enum.Parse throw ArgumentException.
                if (pars.MoveNext()) xform.Rotation.Order = (RotateOrder)Enum.Parse(typeof(RotateOrder), pars.Current.Value, true);
                pars = (XPathNodeIterator)nav.Evaluate(nav.Compile("Rotate/X"), transformIter);
                if (pars.MoveNext()) xform.Rotation.X = (float)pars.Current.ValueAsDouble;
                pars = (XPathNodeIterator)nav.Evaluate(nav.Compile("Rotate/Y"), transformIter);
                if (pars.MoveNext()) xform.Rotation.Y = (float)pars.Current.ValueAsDouble;
                pars = (XPathNodeIterator)nav.Evaluate(nav.Compile("Rotate/Z"), transformIter);
                if (pars.MoveNext()) xform.Rotation.Z = (float)pars.Current.ValueAsDouble;
                pars = (XPathNodeIterator)nav.Evaluate(nav.Compile("Translate/X"), transformIter);
                // Translate values go to X, Y and Z on the transform itself rather than through
                // Rotation or a scale field.
                if (pars.MoveNext()) xform.X = (float)pars.Current.ValueAsDouble;
                pars = (XPathNodeIterator)nav.Evaluate(nav.Compile("Translate/Y"), transformIter);
                if (pars.MoveNext()) xform.Y = (float)pars.Current.ValueAsDouble;
                pars = (XPathNodeIterator)nav.Evaluate(nav.Compile("Translate/Z"), transformIter);
                if (pars.MoveNext()) xform.Z = (float)pars.Current.ValueAsDouble;
            }
            return xform;
        }

        /// <summary>
        /// Writes the given color c to an xml writer.
        /// </summary>
        private static void WriteXmlColor(XmlTextWriter xmlWriter, ColorRgb c) {
            xmlWriter.WriteStartElement("Color");
            xmlWriter.WriteElementString("Red", c.Red.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Green", c.Green.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Blue", c.Blue.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the rotation r to an xml writer.
        /// </summary>
        private static void WriteXmlRotate(XmlTextWriter xmlWriter, Rotation r) {
            xmlWriter.WriteStartElement("Rotate");
            // Written as the enum's ToString name so the case-insensitive Enum.Parse in
            // ParseXmlTransform can read it back.
            xmlWriter.WriteElementString("Order", r.Order.ToString());
            xmlWriter.WriteElementString("X", r.X.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Y", r.Y.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Z", r.Z.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the scaling s to an xml writer.
        /// </summary>
        private static void WriteXmlScale(XmlTextWriter xmlWriter, Vector3F s) {
            xmlWriter.WriteStartElement("Scale");
            xmlWriter.WriteElementString("X", s.X.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Y", s.Y.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Z", s.Z.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the transform t to an xml writer.
        /// </summary>
        private static void WriteXmlTransform(XmlTextWriter xmlWriter, Fenlefen.Utilities.Transform t) {
            xmlWriter.WriteStartElement("Transform");
            // Writes Scale, Rotate and Translate, the three child paths that ParseXmlTransform
            // looks up.
            WriteXmlScale(xmlWriter, t.Scaling);
            WriteXmlRotate(xmlWriter, t.Rotation);
            WriteXmlTranslate(xmlWriter, t.Translation);
            xmlWriter.WriteEndElement();
        }
        
        /// <summary>
        /// Writes the translation t to an xml writer.
        /// </summary>
        private static void WriteXmlTranslate(XmlTextWriter xmlWriter, Vector3F t) {
            xmlWriter.WriteStartElement("Translate");
            xmlWriter.WriteElementString("X", t.X.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Y", t.Y.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Z", t.Z.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteEndElement();
        }
        #endregion Private methods
    }
}
