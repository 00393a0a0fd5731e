namespace Fenlefen.Applications.Studio
{
    partial class ViewerForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openSceneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.saveScreenshotToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lightsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rendererToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.defaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.shadowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toonRendererToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.styleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.noneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.matExportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.contoursToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.depthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.elementsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.hsbToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importanceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.normalsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.acrylicToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.averageColorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.directionFieldToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.distanceTransformToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.highlightSegmentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.oilPaintToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.segmentContoursToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.softToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stippleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toonToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.watercolorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.playbackPanel = new System.Windows.Forms.Panel();
            this.recordButton = new System.Windows.Forms.Button();
            this.frameTrackBar = new System.Windows.Forms.TrackBar();
            this.stopButton = new System.Windows.Forms.Button();
            this.playButton = new System.Windows.Forms.Button();
            this.frameNumericUpDown = new QuietNumericUpDown();
            this.openGLControl = new Fenlefen.OpenGL.OpenGLCameraControl();
            this.menuStrip.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.playbackPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.frameTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.frameNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.viewToolStripMenuItem});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(640, 24);
            this.menuStrip.TabIndex = 0;
            this.menuStrip.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openSceneToolStripMenuItem,
            this.toolStripSeparator1,
            this.saveScreenshotToolStripMenuItem,
            this.toolStripSeparator2,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // openSceneToolStripMenuItem
            // 
            this.openSceneToolStripMenuItem.Name = "openSceneToolStripMenuItem";
            this.openSceneToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.openSceneToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.openSceneToolStripMenuItem.Text = "&Open Scene...";
            this.openSceneToolStripMenuItem.Click += new System.EventHandler(this.openSceneToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(202, 6);
            // 
            // saveScreenshotToolStripMenuItem
            // 
            this.saveScreenshotToolStripMenuItem.Name = "saveScreenshotToolStripMenuItem";
            this.saveScreenshotToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.saveScreenshotToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.saveScreenshotToolStripMenuItem.Text = "&Save Screenshot...";
            this.saveScreenshotToolStripMenuItem.Click += new System.EventHandler(this.saveScreenShotToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(202, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.textureToolStripMenuItem,
            this.lightsToolStripMenuItem,
            this.rendererToolStripMenuItem,
            this.styleToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(41, 20);
            this.viewToolStripMenuItem.Text = "&View";
            // 
            // textureToolStripMenuItem
            // 
            this.textureToolStripMenuItem.Checked = true;
            this.textureToolStripMenuItem.CheckOnClick = true;
            this.textureToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.textureToolStripMenuItem.Name = "textureToolStripMenuItem";
            this.textureToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.textureToolStripMenuItem.Text = "&Textures";
            this.textureToolStripMenuItem.Click += new System.EventHandler(this.textureToolStripMenuItem_Click);
            // 
            // lightsToolStripMenuItem
            // 
            this.lightsToolStripMenuItem.Checked = true;
            this.lightsToolStripMenuItem.CheckOnClick = true;
            this.lightsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.lightsToolStripMenuItem.Name = "lightsToolStripMenuItem";
            this.lightsToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.lightsToolStripMenuItem.Text = "&Lights";
            this.lightsToolStripMenuItem.Click += new System.EventHandler(this.lightsToolStripMenuItem_Click);
            // 
            // rendererToolStripMenuItem
            // 
            this.rendererToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.defaultToolStripMenuItem,
            this.shadowsToolStripMenuItem,
            this.toonRendererToolStripMenuItem});
            this.rendererToolStripMenuItem.Name = "rendererToolStripMenuItem";
            this.rendererToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.rendererToolStripMenuItem.Text = "Renderer";
            // 
            // defaultToolStripMenuItem
            // 
            this.defaultToolStripMenuItem.Checked = true;
            this.defaultToolStripMenuItem.CheckOnClick = true;
            this.defaultToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.defaultToolStripMenuItem.Name = "defaultToolStripMenuItem";
            this.defaultToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.defaultToolStripMenuItem.Text = "Default";
            this.defaultToolStripMenuItem.Click += new System.EventHandler(this.rendererToolStripMenuItems_Click);
            // 
            // shadowsToolStripMenuItem
            // 
            this.shadowsToolStripMenuItem.CheckOnClick = true;
            this.shadowsToolStripMenuItem.Name = "shadowsToolStripMenuItem";
            this.shadowsToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.shadowsToolStripMenuItem.Text = "Shadows";
            this.shadowsToolStripMenuItem.Click += new System.EventHandler(this.rendererToolStripMenuItems_Click);
            // 
            // toonRendererToolStripMenuItem
            // 
            this.toonRendererToolStripMenuItem.CheckOnClick = true;
            this.toonRendererToolStripMenuItem.Name = "toonRendererToolStripMenuItem";
            this.toonRendererToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.toonRendererToolStripMenuItem.Text = "Toon";
            this.toonRendererToolStripMenuItem.Click += new System.EventHandler(this.rendererToolStripMenuItems_Click);
            // 
            // styleToolStripMenuItem
            // 
            this.styleToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.noneToolStripMenuItem,
            this.matExportToolStripMenuItem,
            this.toolStripSeparator4,
            this.contoursToolStripMenuItem,
            this.depthToolStripMenuItem,
            this.elementsToolStripMenuItem,
            this.groupsToolStripMenuItem,
            this.hsbToolStripMenuItem,
            this.importanceToolStripMenuItem,
            this.normalsToolStripMenuItem,
            this.toolStripSeparator3,
            this.acrylicToolStripMenuItem,
            this.averageColorToolStripMenuItem,
            this.directionFieldToolStripMenuItem,
            this.distanceTransformToolStripMenuItem,
            this.highlightSegmentsToolStripMenuItem,
            this.oilPaintToolStripMenuItem,
            this.segmentContoursToolStripMenuItem,
            this.softToolStripMenuItem,
            this.stippleToolStripMenuItem,
            this.toonToolStripMenuItem,
            this.watercolorToolStripMenuItem});
            this.styleToolStripMenuItem.Name = "styleToolStripMenuItem";
            this.styleToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.styleToolStripMenuItem.Text = "&Style";
            // 
            // noneToolStripMenuItem
            // 
            this.noneToolStripMenuItem.Checked = true;
            this.noneToolStripMenuItem.CheckOnClick = true;
            this.noneToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.noneToolStripMenuItem.Name = "noneToolStripMenuItem";
            this.noneToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.noneToolStripMenuItem.Text = "None";
            this.noneToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // matExportToolStripMenuItem
            // 
            this.matExportToolStripMenuItem.CheckOnClick = true;
            this.matExportToolStripMenuItem.Name = "matExportToolStripMenuItem";
            this.matExportToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.matExportToolStripMenuItem.Text = "Mat Export";
            this.matExportToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(164, 6);
            // 
            // contoursToolStripMenuItem
            // 
            this.contoursToolStripMenuItem.CheckOnClick = true;
            this.contoursToolStripMenuItem.Name = "contoursToolStripMenuItem";
            this.contoursToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.contoursToolStripMenuItem.Text = "Contours";
            this.contoursToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // depthToolStripMenuItem
            // 
            this.depthToolStripMenuItem.CheckOnClick = true;
            this.depthToolStripMenuItem.Name = "depthToolStripMenuItem";
            this.depthToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.depthToolStripMenuItem.Text = "Depth";
            this.depthToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // elementsToolStripMenuItem
            // 
            this.elementsToolStripMenuItem.CheckOnClick = true;
            this.elementsToolStripMenuItem.Name = "elementsToolStripMenuItem";
            this.elementsToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.elementsToolStripMenuItem.Text = "Elements";
            this.elementsToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // groupsToolStripMenuItem
            // 
            this.groupsToolStripMenuItem.CheckOnClick = true;
            this.groupsToolStripMenuItem.Name = "groupsToolStripMenuItem";
            this.groupsToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.groupsToolStripMenuItem.Text = "Groups";
            this.groupsToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // hsbToolStripMenuItem
            // 
            this.hsbToolStripMenuItem.CheckOnClick = true;
            this.hsbToolStripMenuItem.Name = "hsbToolStripMenuItem";
            this.hsbToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.hsbToolStripMenuItem.Text = "HSB";
            this.hsbToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // importanceToolStripMenuItem
            // 
            this.importanceToolStripMenuItem.CheckOnClick = true;
            this.importanceToolStripMenuItem.Name = "importanceToolStripMenuItem";
            this.importanceToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.importanceToolStripMenuItem.Text = "Importance";
            this.importanceToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // normalsToolStripMenuItem
            // 
            this.normalsToolStripMenuItem.CheckOnClick = true;
            this.normalsToolStripMenuItem.Name = "normalsToolStripMenuItem";
            this.normalsToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.normalsToolStripMenuItem.Text = "Normals";
            this.normalsToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(164, 6);
            // 
            // acrylicToolStripMenuItem
            // 
            this.acrylicToolStripMenuItem.CheckOnClick = true;
            this.acrylicToolStripMenuItem.Name = "acrylicToolStripMenuItem";
            this.acrylicToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.acrylicToolStripMenuItem.Text = "Acrylic";
            this.acrylicToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // averageColorToolStripMenuItem
            // 
            this.averageColorToolStripMenuItem.CheckOnClick = true;
            this.averageColorToolStripMenuItem.Name = "averageColorToolStripMenuItem";
            this.averageColorToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.averageColorToolStripMenuItem.Text = "Average Color";
            this.averageColorToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // directionFieldToolStripMenuItem
            // 
            this.directionFieldToolStripMenuItem.CheckOnClick = true;
            this.directionFieldToolStripMenuItem.Name = "directionFieldToolStripMenuItem";
            this.directionFieldToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.directionFieldToolStripMenuItem.Text = "Direction Field";
            this.directionFieldToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // distanceTransformToolStripMenuItem
            // 
            this.distanceTransformToolStripMenuItem.CheckOnClick = true;
            this.distanceTransformToolStripMenuItem.Name = "distanceTransformToolStripMenuItem";
            this.distanceTransformToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.distanceTransformToolStripMenuItem.Text = "Distance Transform";
            this.distanceTransformToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // highlightSegmentsToolStripMenuItem
            // 
            this.highlightSegmentsToolStripMenuItem.CheckOnClick = true;
            this.highlightSegmentsToolStripMenuItem.Name = "highlightSegmentsToolStripMenuItem";
            this.highlightSegmentsToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.highlightSegmentsToolStripMenuItem.Text = "Highlight Segments";
            this.highlightSegmentsToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // oilPaintToolStripMenuItem
            // 
            this.oilPaintToolStripMenuItem.Name = "oilPaintToolStripMenuItem";
            this.oilPaintToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.oilPaintToolStripMenuItem.Text = "Oil Paint";
            this.oilPaintToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // segmentContoursToolStripMenuItem
            // 
            this.segmentContoursToolStripMenuItem.CheckOnClick = true;
            this.segmentContoursToolStripMenuItem.Name = "segmentContoursToolStripMenuItem";
            this.segmentContoursToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.segmentContoursToolStripMenuItem.Text = "Segment Contours";
            this.segmentContoursToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // softToolStripMenuItem
            // 
            this.softToolStripMenuItem.Name = "softToolStripMenuItem";
            this.softToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.softToolStripMenuItem.Text = "Soft";
            this.softToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // stippleToolStripMenuItem
            // 
            this.stippleToolStripMenuItem.CheckOnClick = true;
            this.stippleToolStripMenuItem.Name = "stippleToolStripMenuItem";
            this.stippleToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.stippleToolStripMenuItem.Text = "Stipple";
            this.stippleToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // toonToolStripMenuItem
            // 
            this.toonToolStripMenuItem.CheckOnClick = true;
            this.toonToolStripMenuItem.Name = "toonToolStripMenuItem";
            this.toonToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.toonToolStripMenuItem.Text = "Toon";
            this.toonToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // watercolorToolStripMenuItem
            // 
            this.watercolorToolStripMenuItem.CheckOnClick = true;
            this.watercolorToolStripMenuItem.Name = "watercolorToolStripMenuItem";
            this.watercolorToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.watercolorToolStripMenuItem.Text = "Watercolor";
            this.watercolorToolStripMenuItem.Click += new System.EventHandler(this.styleToolStripMenuItems_Click);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel,
            this.toolStripProgressBar});
            this.statusStrip.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.statusStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.statusStrip.Location = new System.Drawing.Point(0, 535);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(640, 22);
            this.statusStrip.SizingGrip = false;
            this.statusStrip.TabIndex = 2;
            this.statusStrip.Text = "statusStrip1";
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            this.toolStripStatusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // toolStripProgressBar
            // 
            this.toolStripProgressBar.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripProgressBar.Name = "toolStripProgressBar";
            this.toolStripProgressBar.Size = new System.Drawing.Size(100, 16);
            this.toolStripProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.toolStripProgressBar.Visible = false;
            // 
            // playbackPanel
            // 
            this.playbackPanel.BackColor = System.Drawing.SystemColors.Control;
            this.playbackPanel.Controls.Add(this.recordButton);
            this.playbackPanel.Controls.Add(this.frameTrackBar);
            this.playbackPanel.Controls.Add(this.stopButton);
            this.playbackPanel.Controls.Add(this.playButton);
            this.playbackPanel.Controls.Add(this.frameNumericUpDown);
            this.playbackPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.playbackPanel.Location = new System.Drawing.Point(0, 504);
            this.playbackPanel.Name = "playbackPanel";
            this.playbackPanel.Size = new System.Drawing.Size(640, 31);
            this.playbackPanel.TabIndex = 4;
            // 
            // recordButton
            // 
            this.recordButton.Enabled = false;
            this.recordButton.Font = new System.Drawing.Font("Webdings", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
            this.recordButton.ForeColor = System.Drawing.Color.Red;
            this.recordButton.Location = new System.Drawing.Point(71, 3);
            this.recordButton.Name = "recordButton";
            this.recordButton.Size = new System.Drawing.Size(28, 24);
            this.recordButton.TabIndex = 2;
            this.recordButton.Text = "=";
            this.recordButton.Click += new System.EventHandler(this.recordButton_Click);
            // 
            // frameTrackBar
            // 
            this.frameTrackBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.frameTrackBar.Enabled = false;
            this.frameTrackBar.LargeChange = 0;
            this.frameTrackBar.Location = new System.Drawing.Point(105, 0);
            this.frameTrackBar.Maximum = 0;
            this.frameTrackBar.Name = "frameTrackBar";
            this.frameTrackBar.Size = new System.Drawing.Size(478, 45);
            this.frameTrackBar.TabIndex = 3;
            this.frameTrackBar.Scroll += new System.EventHandler(this.frameTrackBar_Scroll);
            // 
            // stopButton
            // 
            this.stopButton.Enabled = false;
            this.stopButton.Font = new System.Drawing.Font("Webdings", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
            this.stopButton.Location = new System.Drawing.Point(37, 3);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(28, 24);
            this.stopButton.TabIndex = 1;
            this.stopButton.Text = "<";
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // playButton
            // 
            this.playButton.Enabled = false;
            this.playButton.Font = new System.Drawing.Font("Webdings", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
            this.playButton.Location = new System.Drawing.Point(3, 3);
            this.playButton.Name = "playButton";
            this.playButton.Size = new System.Drawing.Size(28, 24);
            this.playButton.TabIndex = 0;
            this.playButton.Text = "4";
            this.playButton.Click += new System.EventHandler(this.playButton_Click);
            // 
            // frameNumericUpDown
            // 
            this.frameNumericUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.frameNumericUpDown.Enabled = false;
            this.frameNumericUpDown.Location = new System.Drawing.Point(589, 6);
            this.frameNumericUpDown.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.frameNumericUpDown.Name = "frameNumericUpDown";
            this.frameNumericUpDown.Size = new System.Drawing.Size(48, 20);
            this.frameNumericUpDown.TabIndex = 4;
            this.frameNumericUpDown.ValueChanged += new System.EventHandler(this.frameNumericUpDown_ValueChanged);
            // 
            // openGLControl
            // 
            this.openGLControl.AccumBits = ((byte)(0));
            this.openGLControl.AlphaBits = ((byte)(8));
            this.openGLControl.BackColor = System.Drawing.Color.Black;
            this.openGLControl.Buffering = Fenlefen.OpenGL.DisplayBuffering.Double;
            this.openGLControl.ColorBits = ((byte)(32));
            this.openGLControl.DepthBits = ((byte)(24));
            this.openGLControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.openGLControl.FarDistance = 128;
            this.openGLControl.FieldOfView = 45;
            this.openGLControl.Location = new System.Drawing.Point(0, 24);
            this.openGLControl.Name = "openGLControl";
            this.openGLControl.NearDistance = 0.5;
            this.openGLControl.ProjectionMode = Fenlefen.OpenGL.DisplayProjection.Perspective;
            this.openGLControl.RotateScale = 0.5F;
            this.openGLControl.Size = new System.Drawing.Size(640, 480);
            this.openGLControl.StencilBits = ((byte)(8));
            this.openGLControl.TabIndex = 3;
            this.openGLControl.TranslateScale = 0.025F;
            this.openGLControl.WatchKeyboard = true;
            this.openGLControl.WatchMouse = true;
            this.openGLControl.Click += new System.EventHandler(this.openGLControl_Click);
            this.openGLControl.MouseClick += new System.Windows.Forms.MouseEventHandler(this.openGLControl_MouseClick);
            this.openGLControl.Redraw += new System.EventHandler<System.EventArgs>(this.openGLControl_Redraw);
            this.openGLControl.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.openGLControl_KeyPress);
            // 
            // ViewerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 557);
            this.Controls.Add(this.openGLControl);
            this.Controls.Add(this.playbackPanel);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.menuStrip;
            this.MaximizeBox = false;
            this.Name = "ViewerForm";
            this.Text = "Studio";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ViewerForm_Paint);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ViewerForm_FormClosing);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.playbackPanel.ResumeLayout(false);
            this.playbackPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.frameTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.frameNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openSceneToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel;
        private System.Windows.Forms.ToolStripMenuItem saveScreenshotToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar;
        private System.Windows.Forms.ToolStripMenuItem lightsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem textureToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem styleToolStripMenuItem;
        private System.Windows.Forms.Panel playbackPanel;
        private System.Windows.Forms.Button playButton;
        private QuietNumericUpDown frameNumericUpDown;
        private System.Windows.Forms.Button stopButton;
        private Fenlefen.OpenGL.OpenGLCameraControl openGLControl;
        private System.Windows.Forms.TrackBar frameTrackBar;
        private System.Windows.Forms.Button recordButton;
        private System.Windows.Forms.ToolStripMenuItem noneToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem acrylicToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem averageColorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem directionFieldToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem distanceTransformToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem highlightSegmentsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem watercolorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem depthToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem elementsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem normalsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem groupsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem importanceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem matExportToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem stippleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem contoursToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem segmentContoursToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hsbToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toonToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem softToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem oilPaintToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rendererToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem defaultToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem shadowsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toonRendererToolStripMenuItem;
    }
}
