/*
 * Drives an OpenGL scene viewer: it loads scenes on a background loader, renders them through a
 * swappable renderer, and can post-process each frame with an artistic style that works from
 * reference images (element IDs, normals, colors, depths) read back from OpenGL. Menu clicks
 * rebuild the renderer, style or segmentation and then call Draw, which funnels into RenderScene.
 * Two ReferenceImages buffers are swapped every styled render, so the segmentation can compare the
 * current frame with the previous one. Animation is a WinForms timer that steps currentFrame one
 * frame per tick, optionally saving each frame to a numbered image file, and locks most of the UI
 * while it runs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using Tao.OpenGl;

using Fenlefen.Utilities;
using Fenlefen.OpenGL;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;
using Fenlefen.Applications.Studio.Renderers;
using Fenlefen.Applications.Studio.Styles;
using Fenlefen.Applications.Studio.Properties;

namespace Fenlefen.Applications.Studio
{
public partial class ViewerForm : Form
    {
    /// <summary>
    /// Receives the style and segmentation config controls; it is created last in the constructor
    /// and kept for the form's lifetime.
    /// </summary>
    ConfigForm configForm;
    /// <summary>
    /// Replaced wholesale when a load finishes; its camera is then made the OpenGL control's
    /// camera, so navigation moves the scene camera directly.
    /// </summary>
    Scene scene;
    SceneLoader sceneLoader;
    SceneTraits sceneTraits;
    /// <summary>
    /// Always non-null after construction; SetUpNewRenderer disposes it before replacing it.
    /// </summary>
    Renderer renderer;
    /// <summary>
    /// Two same-sized buffers that trade places at the start of every styled render;
    /// previousReferenceImages then holds the last frame's data.
    /// </summary>
    ReferenceImages referenceImages, previousReferenceImages;
    /// <summary>
    /// Null while the None style is checked, and also between disposal and re-creation in the style
    /// click handler.
    /// </summary>
    ArtisticStyle artisticStyle;
    /// <summary>
    /// Kept only while the current style needs segmentation; otherwise disposed and set to null.
    /// </summary>
    Segmentation segmentation;

    /// <summary>
    /// stopButtonPressed asks the timer's finishing branch to rewind to frame 0; recordFrames makes
    /// DrawFrame save every drawn frame.
    /// </summary>
    bool animationPlaying = false, recordFrames = false,
        stopButtonPressed = false;
    /// <summary>
    /// Prefix (directory plus name without extension) and extension; the zero-padded frame number
    /// goes between them.
    /// </summary>
    string recordFileName, recordFileExtension;
    /// <summary>
    /// Chosen from the record dialog's filter index, in the same way as for single screenshots.
    /// </summary>
    ImageFormat recordFormat;
    Timer animationTimer;
    DateTime animationStartTime;
    /// <summary>
    /// Frame at which playback began, used with animationStartTime to report the measured frame
    /// rate.
    /// </summary>
    int animationStartFrame;
    /// <summary>
    /// maxFrame is MaxTime * FrameRate, truncated; zero means the scene has no animation and the
    /// playback controls stay disabled.
    /// </summary>
    int currentFrame, maxFrame;

    //
    // Hack to avoid visual artifacts in OpenGL control
    //
    bool firstPaint = true;

    //
    // Constructor
    //
    public ViewerForm() {
        // Creates the controls; everything below depends on openGLControl existing.
        InitializeComponent();

        // Size the window correctly
        int displayWidth = Settings.Default.DisplayWidth;
        // The saved display size is the size wanted for the OpenGL area, not for the whole window.
        int displayHeight = Settings.Default.DisplayHeight;
        // The client area adds the menu, playback panel and status bar heights, so the docked-fill
        // OpenGL control ends up exactly displayWidth by displayHeight; for 640x480 and the
        // designer heights 24, 31 and 22, the client height is 557.
        ClientSize = new Size(displayWidth, displayHeight + menuStrip.Height +
            playbackPanel.Height + statusStrip.Height);
        // Catches, in debug builds, layout that leaves the control at another width than
        // requested, which would mismatch the reference image sizes.
        Debug.Assert(openGLControl.Width == displayWidth,
            "OpenGLControl width not set correctly (requested " + displayWidth +
            ", got " + openGLControl.Width + ")");
        Debug.Assert(openGLControl.Height == displayHeight,
            "OpenGLControl height not set correctly (requested " +
            displayHeight + ", got " + openGLControl.Height + ")");

        // The context must exist and be current before InitializeOpenGL issues GL calls.
        openGLControl.InitializeContext();
        InitializeOpenGL();

        scene = new Scene();
        sceneTraits = new SceneTraits();
        // Starts with the plain renderer and an empty scene, so events that draw before any scene
        // is loaded still have something to call.
        renderer = new Renderer(scene);

        // Both reference buffers share the control's size and near/far range, so their pixels and
        // depths line up after a swap.
        referenceImages = new ReferenceImages(openGLControl.Width,
            openGLControl.Height, (float)openGLControl.NearDistance,
            (float)openGLControl.FarDistance);
        previousReferenceImages = new ReferenceImages(openGLControl.Width,
            openGLControl.Height, (float)openGLControl.NearDistance,
            (float)openGLControl.FarDistance);

        // Passes the form itself, so the config form can act back on this form.
        configForm = new ConfigForm(this);
        }

    //
    // Overall state queries
    //
    bool HaveSegmentation {
        get {
            // True only when a segmentation object exists and has produced at least one segment; a
            // freshly created one with zero segments counts as none.
            return segmentation != null && segmentation.SegmentCount > 0;
            }
        }

    bool UseArtisticStyle {
        get {
            // The style items behave as a radio group, so any checked item other than None means a
            // style is active.
            return !noneToolStripMenuItem.Checked;
            }
        }

    //
    // Animation control
    //
    void Animate() {
        // Scenes without animation have maxFrame 0, so play does nothing.
        if (maxFrame == 0)
            return;

        animationPlaying = true;
        // The button uses a Webdings font, where this character is shown as the pause symbol.
        playButton.Text = ";"; // Reclined pause button

        // Frame, file, view and camera input are locked during playback; animationTimer_Tick's
        // finishing branch re-enables them in the same order.
        recordButton.Enabled = false;
        frameNumericUpDown.Enabled = false;
        frameTrackBar.Enabled = false;
        fileToolStripMenuItem.Enabled = false;
        viewToolStripMenuItem.Enabled = false;
        openGLControl.WatchKeyboard = false;
        openGLControl.WatchMouse = false;

        // Start at the beginning and draw the first frame
        if (currentFrame >= maxFrame)
            currentFrame = 0;
        // Steps back one frame because each tick draws currentFrame + 1; from frame 10 this gives
        // 9, so the first tick draws 10, and from the end it gives -1, so the first tick draws 0.
        currentFrame--;

        // Examine timing
        animationStartTime = DateTime.Now;
        // Taken after the decrement, so the final count matches frames drawn: start -1 and end 120
        // gives 121 frames, frames 0 through 120.
        animationStartFrame = currentFrame;

        // A new timer is made for each playback; at 30 frames per second the interval is 1000 /
        // 30, truncated to 33 ms.
        animationTimer = new Timer();
        animationTimer.Tick += new EventHandler(animationTimer_Tick);
        animationTimer.Interval = (int)(1000f / scene.FrameRate);
        animationTimer.Start();
        }

    //
    // Reference image helper methods
    //
    void CopyPreviousSegmentation() {
        // Used when a redraw must keep the last segmentation: after the swap, the current buffer
        // holds stale segments, so the previous frame's segment count and every pixel's segment ID
        // are copied over.
        referenceImages.SegmentCount = previousReferenceImages.SegmentCount;
        for (int y = 0; y < referenceImages.Height; y++)
            for (int x = 0; x < referenceImages.Width; x++)
                referenceImages.SetSegment(x, y,
                    previousReferenceImages.GetSegment(x, y));
        }

    //
    // Simple, common scene rendering
    //
    // Call this to draw the scene.  It does a render pass to draw the scene,
    // another render pass to generate reference images, then we can do post-
    // processing based on those reference images.  We can also either draw to
    // the screen or record the output as an image or series of images.
    //
    public void Draw() {
        // Applies the interactive camera before rendering, then Refresh shows the result; the
        // one-argument overload with false keeps the existing segmentation.
        openGLControl.SetToCameraView();

        RenderScene();

        openGLControl.Refresh();
        }

    public void Draw(bool needNewSegments) {
        // Passing false reuses the last segmentation when one exists instead of segmenting the
        // scene again.
        openGLControl.SetToCameraView();

        RenderScene(needNewSegments);

        openGLControl.Refresh();
        }

    void DrawFrame() {
        // Converts the frame index to seconds: frame 45 at 30 frames per second gives 1.5 s.
        float time = currentFrame / scene.FrameRate;

        // The scene and the config form both get the time before drawing, so the frame shows the
        // animated state.
        scene.SetTime(time);
        configForm.SetTime(time);
        Draw();

        if (recordFrames) {
            // Frame numbers are padded to five digits, so frame 45 with prefix shot and extension
            // .png gives shot00045.png, and files sort in frame order.
            string fileName = recordFileName + currentFrame.ToString("d5") +
                recordFileExtension;
            try {
                SaveScreenshot(fileName, recordFormat);
                }
            catch (Exception e) {
                // The imaging library raises more than IOException. A failed save stops playback
                // only at the next tick, because StopAnimation just clears the flag.
                StopAnimation();
                // The exception text is shown in full, including the failing file name.
                MessageBox.Show("Unable to save screenshot '" + fileName + "':" +
                    "\n\n" + e);
                }
            }
        }

    //
    // Animation control UI
    //
    void EnableAnimationControls(bool enable) {
        // Enables or disables all playback controls together; the limits below are refreshed even
        // when disabling.
        playButton.Enabled = enable;
        stopButton.Enabled = enable;
        recordButton.Enabled = enable;
        frameTrackBar.Enabled = enable;
        frameNumericUpDown.Enabled = enable;

        // Both frame controls are limited to maxFrame, so a seek can never pass the last frame.
        frameTrackBar.Maximum = maxFrame;
        frameNumericUpDown.Maximum = maxFrame;

        int frameRate = (int)scene.FrameRate;
        // A large trackbar step and the tick spacing both equal one second of frames, such as 30
        // at 30 frames per second.
        frameTrackBar.LargeChange = frameRate;
        frameTrackBar.TickFrequency = frameRate;
        }

    //
    // Initialize OpenGL state
    //
    void InitializeOpenGL() {
        //
        // General stuff
        //
        Gl.glClearColor(0, 0, 0, 0);
        // Depth testing and back-face culling hold for every render pass drawn with this context.
        Gl.glEnable(Gl.GL_DEPTH_TEST);

        Gl.glEnable(Gl.GL_CULL_FACE);

        // Necessary to avoid z-buffer fighting with outlines
        Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
        // A units value of 20 with no slope factor pushes filled polygons a fixed distance back in
        // depth, so lines drawn later at the same place win the depth test.
        Gl.glPolygonOffset(0, 20);

        //
        // Normal lighting (for the first render pass)
        //
        Gl.glLightModelfv(Gl.GL_LIGHT_MODEL_AMBIENT,
            new float[] { .2f, .2f, .2f, 1 });
        // White material for both faces, so the lights alone set the surface color.
        Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT_AND_DIFFUSE,
            new float[] { 1, 1, 1, 1 });

        // A w of 0 makes LIGHT0 directional: a blue-tinted fill light from below left with no
        // ambient or specular part.
        Gl.glEnable(Gl.GL_LIGHT0);
        Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_AMBIENT,
            new float[] { 0, 0, 0, 1 });
        Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR,
            new float[] { 0, 0, 0, 1 });
        Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE,
            new float[] { 0, .2f, 1, 1 });
        Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_POSITION,
            new float[] { -4, -4, 5, 0 });

        // A second directional, neutral grey light from above, the brighter of the two.
        Gl.glEnable(Gl.GL_LIGHT1);
        Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_DIFFUSE,
            new float[] { .8f, .8f, .8f, 1 });
        Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_POSITION,
            new float[] { 0, 4, 5, 0 });

        //
        // Additional OpenGL features
        //
        OpenGLFunctions.LoadExtension("GL_EXT_stencil_two_side");
        // Depth clamping keeps geometry past the near or far plane from being clipped; it clamps
        // the depth instead, and the stencil extension is loaded alongside it.
        OpenGLFunctions.LoadExtension("GL_NV_depth_clamp");
        Gl.glEnable(Gl.GL_DEPTH_CLAMP_NV);
        }

    //
    // What we do after loading a new scene
    //
    void LoadedScene() {
        // Copy over any stored camera control to the scene
        openGLControl.Camera.Position = scene.Camera.Position;
        // Carries the loaded scene's stored view into the interactive camera, then shares that one
        // camera object with the scene.
        openGLControl.Camera.Rotation = scene.Camera.Rotation;
        scene.Camera = openGLControl.Camera;

        // Load element traits file if one exists
        LoadSceneTraits(Path.ChangeExtension(scene.FileName, "traits.xml"));

        // Setup style/segmentation processes to show configuration conrols
        if (UseArtisticStyle) {
            // Existing style and segmentation objects are recreated so they are built against the
            // new scene and the newly loaded traits.
            artisticStyle.Dispose();
            SetUpNewStyle();
            if (artisticStyle.NeedsSegmentation) {
                segmentation.Dispose();
                SetUpNewSegmentation();
                }

            // Lets the config form show the freshly created style and segmentation controls.
            configForm.UpdateControls();
            }

        // Populate UI accordingly
        toolStripProgressBar.Visible = false;
        // Builds a summary such as "Loaded 3 meshes, 2 lights, 1 textures, 5 scene elements, 4
        // second animation"; the animation part appears only when MaxTime is above zero.
        string statusText = "Loaded " + scene.Meshes.Count + " meshes, " +
            scene.Lights.Count + " lights, " + scene.Textures.Count +
            " textures, " + scene.Elements.Count + " scene elements";
        if (scene.MaxTime > 0)
            statusText += ", " + scene.MaxTime + " second animation";
        toolStripStatusLabel.Text = statusText;

        // Prepare for possible animation and render the first frame
        SetFrame(0, false);
        // Frame count from scene length: 4 s at 30 frames per second gives 120.
        maxFrame = (int)(scene.MaxTime * scene.FrameRate);
        EnableAnimationControls(maxFrame > 0);

        // The renderer is rebuilt last, so it is constructed with the new scene before the first
        // Draw.
        SetUpNewRenderer();
        Draw();
        }

    //
    // Read (or create) the scene traits file
    //
    void LoadSceneTraits(String fileName) {
        // The traits file sits next to the scene: "room.scene.xml" becomes
        // "room.scene.traits.xml", since only the last extension is replaced.
        XmlSerializer serializer = new XmlSerializer(
            typeof(SceneTraits));

        if (File.Exists(fileName)) {
            using (Stream stream = new FileStream(fileName, FileMode.Open)) {
                XmlReaderSettings settings = new XmlReaderSettings();
                // The reader refuses DTDs and has no resolver, so the traits XML is parsed without
                // fetching anything external.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(stream, settings)) {
                    sceneTraits = (SceneTraits)serializer.Deserialize(reader);
                    }
                }
            }
        else {
            // With no file, default traits sized to the scene's element count are written to that
            // path, so the next load of the same scene reads them back.
            sceneTraits = new SceneTraits(scene.Elements.Count);

            using (TextWriter writer = new StreamWriter(fileName)) {
                serializer.Serialize(writer, sceneTraits);
                }
            }
        }

    //
    // Do the rendering required to generate reference images
    //
    // Only gets exact element IDs and normals when needed by active/style/seg.
    // But always renders colors into the backbuffer, and if needed reads that
    // back into the reference images.
    //
    void RenderScene() {
        // The parameterless form always asks for new segments; timer redraws and control redraws
        // take this path.
        RenderScene(true);
        }

    void RenderScene(bool needNewSegments) {
        if (UseArtisticStyle) {
            // The swap comes first, so the current buffer is overwritten below while the previous
            // one keeps the last frame.
            SwapReferenceImages();

            // The ID and normal passes run before the main render because each draws into the same
            // buffer the main render later fills.
            if (artisticStyle.NeedsElementIDs ||
                    (segmentation != null && segmentation.NeedsElementIDs)) {
                renderer.RenderElementIDImage();
                referenceImages.ReadElementIDs();
                }
            if (artisticStyle.NeedsNormals ||
                    (segmentation != null && segmentation.NeedsNormals)) {
                renderer.RenderNormalImage();
                referenceImages.ReadNormals();
                }
            }

        // The visible image is always drawn; with no style, this is the only step.
        renderer.RenderScene();

        if (UseArtisticStyle) {
            // Colors and depths are read after the main render, since they come from the buffer it
            // just drew.
            if (artisticStyle.NeedsColor ||
                    (segmentation != null && segmentation.NeedsColor)) {
                referenceImages.ReadColors();
                }
            if (artisticStyle.NeedsDepth ||
                    (segmentation != null && segmentation.NeedsDepth)) {
                referenceImages.ReadPseudodepths();
                }

            if (artisticStyle.NeedsSegmentation) {
                // New segments are computed when asked for or when none exist; otherwise the
                // previous frame's segments are carried over.
                if (needNewSegments || !HaveSegmentation) {
                    segmentation.SegmentScene(referenceImages,
                        previousReferenceImages);
                    // Segmentation statistics replace the status text on every new segmentation.
                    toolStripStatusLabel.Text =
                        segmentation.CondensedNodeCount + " condensed nodes, " +
                        segmentation.SegmentCount + " segments";
                    }
                else
                    CopyPreviousSegmentation();
                }

            // A segmentation-based style draws only once at least one segment exists; styles
            // without segmentation always draw.
            if (!artisticStyle.NeedsSegmentation ||
                    referenceImages.SegmentCount > 0) {
                artisticStyle.Draw(referenceImages);
                }
            }
        }

    //
    // Take a screenshot by reading OpenGL's display back in to a bitmap
    //
    void SaveScreenshot(String fileName, ImageFormat format) {
        // The copied color buffer is disposed even when saving fails, and the exception still
        // reaches the caller.
        Bitmap bitmap = openGLControl.CopyColorBuffer();
        try {
            bitmap.Save(fileName, format);
            }
        finally {
            bitmap.Dispose();
            }
        }

    //
    // Draw a given color buffer.  The rear color buffer is used.
    //
    void SetColorBuffer(Byte[] buffer) {
        // Three bytes per pixel, RGB: a 640x480 control needs exactly 921600 bytes.
        if (buffer.Length != openGLControl.Width * openGLControl.Height * 3)
            throw new ArgumentException("The size of the color buffer array " +
                "must be (width * height * 3)", "buffer");

        // Pixels are drawn from the current raster position, as unsigned bytes.
        Gl.glDrawPixels(openGLControl.Width, openGLControl.Height, Gl.GL_RGB,
            Gl.GL_UNSIGNED_BYTE, buffer);
        }

    //
    // Set a frame, making sure the animation controls get updated
    //
    void SetFrame(int frame, bool needDraw) {
        // Repeated requests for the current frame do nothing, including not drawing it.
        if (currentFrame == frame)
            return;

        // currentFrame is set before the controls, so the ValueChanged and Scroll handlers they
        // raise call SetFrame with the same frame and return at once instead of drawing twice.
        currentFrame = frame;

        if ((int)frameNumericUpDown.Value != currentFrame)
            frameNumericUpDown.Value = currentFrame;
        if (frameTrackBar.Value != currentFrame)
            frameTrackBar.Value = currentFrame;

        // Callers that only reposition the controls pass false and draw later or not at all.
        if (needDraw)
            DrawFrame();
        }

    //
    // Create a new renderer based on current selections
    //
    void SetUpNewRenderer() {
        // The old renderer is disposed before any new one is built.
        renderer.Dispose();

        // Only one renderer item is checked at a time; the shadow volume renderer is tried first.
        if (shadowsToolStripMenuItem.Checked) {
            try {
                renderer = new Renderers.ShadowVolumeRenderer(scene);
                }
            catch (NullReferenceException e) {
                // An open mesh: say so and draw with the default renderer.
                toolStripStatusLabel.Text = e.Message;
                // Reverts the menu to match the fallback renderer, so the menu keeps showing the
                // one in use.
                shadowsToolStripMenuItem.Checked = false;
                defaultToolStripMenuItem.Checked = true;
                renderer = new Renderer(scene);
                }
            }
        else if (toonRendererToolStripMenuItem.Checked)
            renderer = new Renderers.ToonRenderer(scene);
        else
            renderer = new Renderer(scene);

        // A new renderer does not keep the old one's settings, so the texture and light toggles
        // are applied to it again.
        renderer.ShowTextures = textureToolStripMenuItem.Checked;
        renderer.UseLights = lightsToolStripMenuItem.Checked;
        }

    //
    // Create a new segmentation based on current selections
    //
    void SetUpNewSegmentation() {
        // Built from the current traits; its config control is then handed to the config form.
        segmentation = new Segmentation(sceneTraits);

        configForm.SegmentationControl = segmentation.ConfigControl;
        }

    //
    // Create a new style based on current selections
    //
    void SetUpNewStyle() {
        // The first checked item wins; the style click handler keeps only one checked.
        if (matExportToolStripMenuItem.Checked)
            artisticStyle = new MatExportStyle(sceneTraits);
        else if (contoursToolStripMenuItem.Checked) {
            // Ray-casting styles get a caster matching the control's current size, field of view
            // and depth range.
            RayCaster caster = new RayCaster(scene, openGLControl.Width,
                openGLControl.Height, (float)openGLControl.FieldOfView,
                (float)openGLControl.NearDistance,
                (float)openGLControl.FarDistance);
            artisticStyle = new ContoursStyle(scene, sceneTraits, caster);
            }
        else if (depthToolStripMenuItem.Checked)
            artisticStyle = new DepthStyle((float)openGLControl.FarDistance);
        else if (elementsToolStripMenuItem.Checked)
            artisticStyle = new ElementsStyle();
        else if (groupsToolStripMenuItem.Checked)
            artisticStyle = new GroupsStyle(sceneTraits);
        else if (hsbToolStripMenuItem.Checked)
            artisticStyle = new HsbStyle();
        else if (importanceToolStripMenuItem.Checked)
            artisticStyle = new ImportanceStyle(sceneTraits);
        else if (normalsToolStripMenuItem.Checked)
            artisticStyle = new NormalsStyle();
        else if (acrylicToolStripMenuItem.Checked) {
            RayCaster caster = new RayCaster(scene, openGLControl.Width,
                openGLControl.Height, (float)openGLControl.FieldOfView,
                (float)openGLControl.NearDistance,
                (float)openGLControl.FarDistance);
            artisticStyle = new AcrylicStyle(scene, caster);
            }
        else if (averageColorToolStripMenuItem.Checked)
            artisticStyle = new AverageColorStyle();
        else if (directionFieldToolStripMenuItem.Checked)
            artisticStyle = new DirectionFieldStyle();
        else if (distanceTransformToolStripMenuItem.Checked)
            artisticStyle = new DistanceTransformStyle();
        else if (highlightSegmentsToolStripMenuItem.Checked)
            artisticStyle = new HighlightSegmentsStyle();
        else if (oilPaintToolStripMenuItem.Checked) {
            RayCaster caster = new RayCaster(scene, openGLControl.Width,
                openGLControl.Height, (float)openGLControl.FieldOfView,
                (float)openGLControl.NearDistance,
                (float)openGLControl.FarDistance);
            artisticStyle = new OilPaintStyle(scene, caster);
            }
        else if (segmentContoursToolStripMenuItem.Checked) {
            RayCaster caster = new RayCaster(scene, openGLControl.Width,
                openGLControl.Height, (float)openGLControl.FieldOfView,
                (float)openGLControl.NearDistance,
                (float)openGLControl.FarDistance);
            artisticStyle = new SegmentContoursStyle(scene, sceneTraits,
                caster);
            }
        else if (softToolStripMenuItem.Checked)
            artisticStyle = new SoftStyle();
        else if (stippleToolStripMenuItem.Checked)
            artisticStyle = new StippleStyle(openGLControl.Width,
                openGLControl.Height);
        else if (toonToolStripMenuItem.Checked) {
            RayCaster caster = new RayCaster(scene, openGLControl.Width,
                openGLControl.Height, (float)openGLControl.FieldOfView,
                (float)openGLControl.NearDistance,
                (float)openGLControl.FarDistance);
            artisticStyle = new ToonStyle(scene, sceneTraits, caster);
            }
        else if (watercolorToolStripMenuItem.Checked)
            artisticStyle = new WatercolorStyle();
        else
            throw new NotImplementedException("No style selected, make sure " +
                "SetUpNewStyle() is ready to handle the style type.");

        // Some styles may have no config control; the style click handler checks for that null
        // before drawing.
        configForm.StyleControl = artisticStyle.ConfigControl;
        }

    //
    // Stop animation
    //
    // This will also make sure any rendering/recording in progress is stopped.
    //
    void StopAnimation() {
        // Only clears the flag; the timer's next tick sees it, ends playback, restores the UI and,
        // for recording, stops saving.
        animationPlaying = false;
        }

    //
    // Toggle between current and previous reference images
    //
    void SwapReferenceImages() {
        // Exchanges the two references; no pixel data is copied.
        Functions.Swap<ReferenceImages>(ref referenceImages,
            ref previousReferenceImages);
        }

    //
    // Toggle between the two navigation speeds
    //
    void ToggleNavigationSpeed() {
        // Switches between 0.025 and 0.25, a tenfold change in movement per input; any value below
        // 0.25 counts as slow.
        if (openGLControl.TranslateScale < .25f) {
            openGLControl.TranslateScale = .25f;
            toolStripStatusLabel.Text = "Fast navigation enabled";
            }
        else {
            openGLControl.TranslateScale = .025f;
            toolStripStatusLabel.Text = "Fast navigation disabled";
            }
        }

    //
    // Mono treats a plain key as a menu mnemonic (f opens File), Windows only with Alt: the view's
    // keys must reach the view.
    //
    protected override bool ProcessDialogChar(char charCode) {
        // Without Alt, the character is reported as unhandled, so it goes on to the focused
        // control's KeyPress handler.
        return (ModifierKeys & Keys.Alt) != 0 && base.ProcessDialogChar(charCode);
        }

    //
    // Event handlers
    //
    void ViewerForm_FormClosing(object sender, FormClosingEventArgs e) {
        // Clean up OpenGL-related objects?
        renderer.Dispose();
        }

    //
    // Main UI event handlers
    //
    void openSceneToolStripMenuItem_Click(object sender, EventArgs e) {
        // Only *.scene.xml files are offered.
        OpenFileDialog dialog = new OpenFileDialog();
        dialog.Filter = "Scene files|*.scene.xml";
        dialog.Title = "Open Scene File";

        if (dialog.ShowDialog() == DialogResult.OK) {
            // A load still running is aborted before a new one starts, so only one loader ever
            // reports a scene.
            if (sceneLoader != null && sceneLoader.IsAlive) {
                sceneLoader.Abort();
                toolStripProgressBar.Visible = false;
                }

            sceneLoader = new SceneLoader();
            // The handler is attached before Load starts, so completion cannot be missed.
            sceneLoader.SceneLoaded += sceneLoader_SceneLoaded;
            sceneLoader.Load(dialog.FileName);

            // Escape in the OpenGL view cancels the load, through its KeyPress handler.
            toolStripStatusLabel.Text =
                "Loading scene... (press escape to cancel)";
            toolStripProgressBar.Visible = true;
            }
        }

    void saveScreenShotToolStripMenuItem_Click(object sender, EventArgs e) {
        SaveFileDialog dialog = new SaveFileDialog();
        dialog.Filter = "BMP files (*.bmp)|*.bmp" +
            "|JPEG files (*.jpg)|*.jpg" +
            "|PNG files (*.png)|*.png" +
            "|TIFF files (*.tif)|*.tif";
        dialog.Title = "Save Screenshot";
        // Filter indexes start at 1, so 3 selects PNG as the default.
        dialog.FilterIndex = 3;

        if (dialog.ShowDialog() == DialogResult.OK) {
            ImageFormat format;

            // Indexes 1 to 3 map to BMP, JPEG and PNG; 4 or anything else gives TIFF.
            switch(dialog.FilterIndex) {
                case 1:
                    format = ImageFormat.Bmp;
                    break;
                case 2:
                    format = ImageFormat.Jpeg;
                    break;
                case 3:
                    format = ImageFormat.Png;
                    break;
                default:
                    format = ImageFormat.Tiff;
                    break;
                }

            try {
                SaveScreenshot(dialog.FileName, format);
                // On failure, the status text stays unchanged and the error is shown in a message
                // box.
                toolStripStatusLabel.Text = "Screenshot saved";
                }
            catch (Exception e2) {
                MessageBox.Show("Unable to save screenshot:" +
                    "\n\n" + e2);
                }
            }
        }

    void exitToolStripMenuItem_Click(object sender, EventArgs e) {
        Close();
        }

    void lightsToolStripMenuItem_Click(object sender, EventArgs e) {
        // With CheckOnClick, the item is already toggled when Click fires, so Checked is the new
        // state.
        renderer.UseLights = lightsToolStripMenuItem.Checked;
        Draw();
        }

    void textureToolStripMenuItem_Click(object sender, EventArgs e) {
        renderer.ShowTextures = textureToolStripMenuItem.Checked;
        Draw();
        }

    void rendererToolStripMenuItems_Click(object sender, EventArgs e) {
        // Makes the renderer items a radio group: all are cleared, then the sender is checked
        // again, which also undoes CheckOnClick unchecking an item clicked twice.
        foreach (Object item in rendererToolStripMenuItem.DropDownItems) {
            // The exact type test skips separators and any other item type.
            if (item.GetType() == typeof(ToolStripMenuItem)) {
                ToolStripMenuItem toolStripMenuItem = (ToolStripMenuItem)item;
                toolStripMenuItem.Checked = false;
                }
            }
        ToolStripMenuItem clicked = (ToolStripMenuItem)sender;
        clicked.Checked = true;

        // Rebuilds the renderer from the checks just set, then redraws.
        SetUpNewRenderer();
        Draw();
        }

    void styleToolStripMenuItems_Click(object sender, EventArgs e) {
        // Same radio-group behaviour as the renderer menu, across all style items.
        foreach (Object item in styleToolStripMenuItem.DropDownItems) {
            if (item.GetType() == typeof(ToolStripMenuItem)) {
                ToolStripMenuItem toolStripMenuItem = (ToolStripMenuItem)item;
                toolStripMenuItem.Checked = false;
                }
            }
        ToolStripMenuItem clicked = (ToolStripMenuItem)sender;
        clicked.Checked = true;

        // The old style and its config control are dropped before a new one is made.
        if (artisticStyle != null) {
            artisticStyle.Dispose();
            artisticStyle = null;
            configForm.StyleControl = null;
            }

        // scheduleRedraw marks a style needing segmentation; haveToDraw turns false when segments
        // already exist.
        bool scheduleRedraw = false, haveToDraw = true;
        if (UseArtisticStyle) {
            SetUpNewStyle();
            if (artisticStyle.NeedsSegmentation) {
                scheduleRedraw = true;
                if (HaveSegmentation)
                    haveToDraw = false;
                // An existing segmentation is kept, so switching between segmentation styles keeps
                // its segments.
                if (segmentation == null)
                    SetUpNewSegmentation();
                }
            }

        // Styles without segmentation, including None, release any segmentation and its config
        // control.
        if (!scheduleRedraw && segmentation != null) {
            configForm.SegmentationControl = null;
            segmentation.Dispose();
            segmentation = null;
            }

        configForm.UpdateControls();

        // Draws with the existing segmentation only when the style has no config control, and
        // either needs no segmentation or already has segments; otherwise this handler draws
        // nothing.
        if ((!scheduleRedraw || !haveToDraw) && (artisticStyle == null ||
                artisticStyle.ConfigControl == null))
            Draw(false);
        }

    //
    // OpenGL control event handlers
    //
    void openGLControl_KeyPress(object sender, KeyPressEventArgs e) {
        switch (e.KeyChar) {
            // Escape arrives as character 27; it cancels a running load and does nothing
            // otherwise.
            case (char)Keys.Escape: // Escape key
                if (sceneLoader != null && sceneLoader.IsAlive) {
                    sceneLoader.Abort();
                    toolStripProgressBar.Visible = false;
                    toolStripStatusLabel.Text = "Scene loading canceled";
                    }
                break;
            case 'f': // Fast navigation toggle
                ToggleNavigationSpeed();
                break;
            case 'l': // Toggle lights
                // Letter keys go through PerformClick, so they run the same handlers and checkmark
                // logic as the menus and buttons.
                lightsToolStripMenuItem.PerformClick();
                break;
            case 'o': // Stop animation
                stopButton.PerformClick();
                break;
            case 'p': // Start/pause animation
                playButton.PerformClick();
                break;
            case 't': // Toggle textures
                textureToolStripMenuItem.PerformClick();
                break;
            }
        }

    void openGLControl_Click(object sender, EventArgs e) {
        // Clicking the view gives it focus, so its key shortcuts work.
        openGLControl.Focus();
        }

    void openGLControl_MouseClick(object sender, MouseEventArgs e) {
        if (e.Button == MouseButtons.Left) {
            // Need to flip y-axis
            int x = e.X, y = openGLControl.Height - 1 - e.Y;

            // The reference images hold only what the style needs: read them for the click, then
            // draw the view again into the buffer screenshots read.
            renderer.RenderElementIDImage();
            // Reads all three buffers whatever the style needs, so the values shown below are
            // current for this frame.
            referenceImages.ReadElementIDs();
            renderer.RenderNormalImage();
            referenceImages.ReadNormals();
            referenceImages.ReadPseudodepths();

            // Show buffer information
            string text = "(" + x + ", " + y + "): element " +
                referenceImages.GetElementID(x, y) + ", depth: " +
                referenceImages.GetDepth(x, y) + ", normal: " +
                referenceImages.GetNormal(x, y);
            // Draw(false) renders the scene again without re-segmenting; the status text is set
            // afterwards so the draw cannot overwrite it.
            Draw(false);
            toolStripStatusLabel.Text = text;
            }
        else
            toolStripStatusLabel.Text = "Camera position: " +
                scene.Camera.Position;
        }

    //
    // Rendering public event handler
    //
    void openGLControl_Redraw(object sender, EventArgs e) {
        // Redraws requested by the control itself, such as after navigation, compute new segments.
        RenderScene();
        }

    //
    // Form event handler
    //
    void ViewerForm_Paint(object sender, PaintEventArgs e) {
        // Only the first paint clears the buffer to black and refreshes the control; later paints
        // do nothing here.
        if (firstPaint) {
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
            openGLControl.Refresh();
            firstPaint = false;
            }
        }

    //
    // Event handlers for reading a new scene
    //
    void sceneLoader_SceneLoaded(object sender, EventArgs e) {
        // The loader may report from another thread, so the call is re-posted to the UI thread
        // with BeginInvoke and handled there.
        if (!openGLControl.InvokeRequired) {
            // A null scene means the load failed; the loader's Error is shown, and the old scene
            // stays in use.
            if (sceneLoader.Scene == null) {
                toolStripProgressBar.Visible = false;
                toolStripStatusLabel.Text = "Scene loading failed";
                MessageBox.Show("Unable to load scene:\n\n" + sceneLoader.Error);
                return;
                }
            scene = sceneLoader.Scene;
            LoadedScene();
            }
        else
            BeginInvoke(new EventHandler(sceneLoader_SceneLoaded), sender, e);
        }

    //
    // Event handlers for animation
    //
    void playButton_Click(object sender, EventArgs e) {
        // The button toggles: while playing it only clears the flag, and the next tick ends
        // playback.
        if (animationPlaying)
            StopAnimation();
        else {
            toolStripStatusLabel.Text = "Playing animation";
            Animate();
            }
        }

    void stopButton_Click(object sender, EventArgs e) {
        if (animationPlaying) {
            // Stopping during playback sets a flag, so the finishing tick rewinds to frame 0,
            // without drawing it.
            stopButtonPressed = true;
            StopAnimation();
            }
        else {
            // When idle, it rewinds and then draws explicitly, because SetFrame does not draw when
            // the frame is already 0.
            SetFrame(0, false);
            DrawFrame();
            }
        }

    void recordButton_Click(object sender, EventArgs e) {
        SaveFileDialog dialog = new SaveFileDialog();
        dialog.Filter = "BMP files (*.bmp)|*.bmp" +
            "|JPEG files (*.jpg)|*.jpg" +
            "|PNG files (*.png)|*.png" +
            "|TIFF files (*.tif)|*.tif";
        dialog.Title = "Save Animation";
        // Uses the same format list and PNG default as single screenshots.
        dialog.FilterIndex = 3;

        if (dialog.ShowDialog() == DialogResult.OK) {
            switch(dialog.FilterIndex) {
                case 1:
                    recordFormat = ImageFormat.Bmp;
                    break;
                case 2:
                    recordFormat = ImageFormat.Jpeg;
                    break;
                case 3:
                    recordFormat = ImageFormat.Png;
                    break;
                default:
                    recordFormat = ImageFormat.Tiff;
                    break;
                }

            // The extension is cut off; the frame number goes before it.
            recordFileName = Path.Combine(Path.GetDirectoryName(dialog.FileName),
                Path.GetFileNameWithoutExtension(dialog.FileName));
            // Recording during playback only sets the flag, and the frames drawn afterwards are
            // saved; when idle, it also starts playback.
            recordFileExtension = Path.GetExtension(dialog.FileName);
            recordFrames = true;

            if (!animationPlaying) {
                toolStripStatusLabel.Text = "Recording animation";
                Animate();
                }
            }
        }

    /// <summary>
    /// Seeking from the trackbar or numeric box draws the chosen frame, and records it if recording
    /// is on.
    /// </summary>
    void frameTrackBar_Scroll(object sender, EventArgs e) {
        SetFrame(frameTrackBar.Value, true);
        }

    void frameNumericUpDown_ValueChanged(object sender, EventArgs e) {
        SetFrame((int)frameNumericUpDown.Value, true);
        }

    void animationTimer_Tick(object sender, EventArgs e) {
        // The timer is stopped while the frame draws and re-enabled afterwards, so slow frames
        // delay the next tick instead of piling up.
        animationTimer.Stop();

        // Playback continues until the flag is cleared or the last frame has been drawn.
        if (animationPlaying && currentFrame < maxFrame) {
            SetFrame(currentFrame + 1, true);

            animationTimer.Enabled = true;
            }
        else {
            TimeSpan timeElapsed = DateTime.Now - animationStartTime;
            int framesElapsed = currentFrame - animationStartFrame;
            // Measured rate, for example 121 frames over 8.0 s gives 15.13 frames per second.
            double framesPerSecond =
                ((currentFrame - animationStartFrame) /
                timeElapsed.TotalSeconds);

            toolStripStatusLabel.Text = "Rendered " + framesElapsed +
                " frames in " + timeElapsed.TotalSeconds.ToString("f1") +
                " seconds (" + framesPerSecond.ToString("f2") +
                " frames per second)";

            animationPlaying = false;
            // Recording always ends with playback; a new recording needs the record button again.
            recordFrames = false;
            playButton.Text = "4"; // Webdings play button

            recordButton.Enabled = true;
            frameNumericUpDown.Enabled = true;
            frameTrackBar.Enabled = true;
            fileToolStripMenuItem.Enabled = true;
            viewToolStripMenuItem.Enabled = true;
            openGLControl.WatchKeyboard = true;
            openGLControl.WatchMouse = true;

            // Rewinds only when stop ended playback; pausing or reaching the end leaves the
            // current frame in place.
            if (stopButtonPressed) {
                stopButtonPressed = false;
                SetFrame(0, false);
                }
            }
        }
    }
}
