/*
 * Provides a WinForms panel of check boxes, numeric spinners and a drop-down that hold the acrylic
 * style's settings, and exposes each setting as a typed public property marked
 * SerializableProperty. The properties keep no state of their own: every getter reads its control
 * and every setter writes it, so the panel and the code always agree. The constructor runs
 * InitializeComponent before anything else, so the controls exist before any property is used.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Fenlefen.Utilities;

namespace Fenlefen.Applications.Studio.Styles
{
    public class AcrylicConfigControl : UserControl
    {
        #region Member variables

        /// <summary>
        /// Owns the tool tip component, so disposing this container releases the tool tip along
        /// with the control.
        /// </summary>
        private IContainer components = null;

        private CheckBox showSeedsCheckBox;
        private CheckBox traceStrokesCheckBox;
        private CheckBox coverageMapCheckBox;
        private NumericUpDown boundaryDistanceNumericUpDown;
        private Label boundaryDistanceLabel;
        private CheckBox boundaryOnTopCheckBox;
        private NumericUpDown boundaryDeadNumericUpDown;
        private Label boundaryDeadLabel;

        private ToolTip toolTip;
        private CheckBox detailCheckBox;
        private Label backFillLabel;
        private ComboBox backFillComboBox;
        private NumericUpDown colorToleranceNumericUpDown;
        private Label colorToleranceLabel;
        private NumericUpDown angleToleranceNumericUpDown;
        private Label angleToleranceLabel;
        private NumericUpDown seedColorNumericUpDown;
        private NumericUpDown segmentColorNumericUpDown;
        private NumericUpDown colorShiftNumericUpDown;
        private Label seedColorLabel;
        private Label segmentColorLabel;
        private Label colorShiftLabel;
        private CheckBox fullCoverageCheckBox;
        private CheckBox trackStrokesCheckBox;

        #endregion

        #region IDispose functions

        /// <summary>
        /// Releases the component container only on an explicit dispose; the base call then
        /// disposes the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component definition

        /// <summary>
        /// Builds the controls in one column at x = 3, with most labels beside them at x = 61, and
        /// sets their ranges and defaults. Spinners with no Maximum set keep the NumericUpDown
        /// default range of 0 to 100, while the others stop at 1 or 90. In the decimal bit arrays
        /// the fourth word holds the scale, so {1,0,0,65536} is 0.1 and {25,0,0,131072} is 0.25.
        /// BeginInit/EndInit around the spinner setup defers range checks until every limit is set.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.showSeedsCheckBox = new System.Windows.Forms.CheckBox();
            this.traceStrokesCheckBox = new System.Windows.Forms.CheckBox();
            this.coverageMapCheckBox = new System.Windows.Forms.CheckBox();
            this.boundaryDistanceNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.boundaryDistanceLabel = new System.Windows.Forms.Label();
            this.boundaryOnTopCheckBox = new System.Windows.Forms.CheckBox();
            this.boundaryDeadNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.boundaryDeadLabel = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.detailCheckBox = new System.Windows.Forms.CheckBox();
            this.backFillLabel = new System.Windows.Forms.Label();
            this.colorToleranceLabel = new System.Windows.Forms.Label();
            this.angleToleranceLabel = new System.Windows.Forms.Label();
            this.seedColorLabel = new System.Windows.Forms.Label();
            this.segmentColorLabel = new System.Windows.Forms.Label();
            this.colorShiftLabel = new System.Windows.Forms.Label();
            this.fullCoverageCheckBox = new System.Windows.Forms.CheckBox();
            this.trackStrokesCheckBox = new System.Windows.Forms.CheckBox();
            this.backFillComboBox = new System.Windows.Forms.ComboBox();
            this.colorToleranceNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.angleToleranceNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.seedColorNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.segmentColorNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.colorShiftNumericUpDown = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.boundaryDistanceNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.boundaryDeadNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorToleranceNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.angleToleranceNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.seedColorNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.segmentColorNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorShiftNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // showSeedsCheckBox
            // 
            this.showSeedsCheckBox.AutoSize = true;
            this.showSeedsCheckBox.Location = new System.Drawing.Point(3, 304);
            this.showSeedsCheckBox.Name = "showSeedsCheckBox";
            this.showSeedsCheckBox.Size = new System.Drawing.Size(84, 17);
            this.showSeedsCheckBox.TabIndex = 1;
            this.showSeedsCheckBox.Text = "Show seeds";
            this.toolTip.SetToolTip(this.showSeedsCheckBox, "Check to show stroke seed points");
            this.showSeedsCheckBox.UseVisualStyleBackColor = true;
            // 
            // traceStrokesCheckBox
            // 
            this.traceStrokesCheckBox.AutoSize = true;
            this.traceStrokesCheckBox.Location = new System.Drawing.Point(3, 327);
            this.traceStrokesCheckBox.Name = "traceStrokesCheckBox";
            this.traceStrokesCheckBox.Size = new System.Drawing.Size(91, 17);
            this.traceStrokesCheckBox.TabIndex = 2;
            this.traceStrokesCheckBox.Text = "Trace strokes";
            this.toolTip.SetToolTip(this.traceStrokesCheckBox, "Check to trace stroke quad strips");
            this.traceStrokesCheckBox.UseVisualStyleBackColor = true;
            // 
            // coverageMapCheckBox
            // 
            this.coverageMapCheckBox.AutoSize = true;
            this.coverageMapCheckBox.Location = new System.Drawing.Point(3, 350);
            this.coverageMapCheckBox.Name = "coverageMapCheckBox";
            this.coverageMapCheckBox.Size = new System.Drawing.Size(124, 17);
            this.coverageMapCheckBox.TabIndex = 3;
            this.coverageMapCheckBox.Text = "Show coverage map";
            this.toolTip.SetToolTip(this.coverageMapCheckBox, "Check to stop rendering after the coverage map is complete");
            this.coverageMapCheckBox.UseVisualStyleBackColor = true;
            // 
            // boundaryDistanceNumericUpDown
            // 
            this.boundaryDistanceNumericUpDown.Location = new System.Drawing.Point(3, 200);
            this.boundaryDistanceNumericUpDown.Name = "boundaryDistanceNumericUpDown";
            this.boundaryDistanceNumericUpDown.Size = new System.Drawing.Size(52, 20);
            this.boundaryDistanceNumericUpDown.TabIndex = 7;
            this.boundaryDistanceNumericUpDown.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            // 
            // boundaryDistanceLabel
            // 
            this.boundaryDistanceLabel.AutoSize = true;
            this.boundaryDistanceLabel.Location = new System.Drawing.Point(61, 202);
            this.boundaryDistanceLabel.Name = "boundaryDistanceLabel";
            this.boundaryDistanceLabel.Size = new System.Drawing.Size(95, 13);
            this.boundaryDistanceLabel.TabIndex = 8;
            this.boundaryDistanceLabel.Text = "Boundary distance";
            this.toolTip.SetToolTip(this.boundaryDistanceLabel, "The number of pixels from a boundary where\r\nboundary strokes are drawn");
            // 
            // boundaryOnTopCheckBox
            // 
            this.boundaryOnTopCheckBox.AutoSize = true;
            this.boundaryOnTopCheckBox.Location = new System.Drawing.Point(3, 99);
            this.boundaryOnTopCheckBox.Name = "boundaryOnTopCheckBox";
            this.boundaryOnTopCheckBox.Size = new System.Drawing.Size(141, 17);
            this.boundaryOnTopCheckBox.TabIndex = 4;
            this.boundaryOnTopCheckBox.Text = "Boundary strokes on top";
            this.toolTip.SetToolTip(this.boundaryOnTopCheckBox, "Check to render boundary strokes on top of other strokes\r\nUncheck to render stroke" +
                    "s from back to front");
            this.boundaryOnTopCheckBox.UseVisualStyleBackColor = true;
            // 
            // boundaryDeadNumericUpDown
            // 
            this.boundaryDeadNumericUpDown.Location = new System.Drawing.Point(3, 174);
            this.boundaryDeadNumericUpDown.Name = "boundaryDeadNumericUpDown";
            this.boundaryDeadNumericUpDown.Size = new System.Drawing.Size(52, 20);
            this.boundaryDeadNumericUpDown.TabIndex = 5;
            this.boundaryDeadNumericUpDown.Value = new decimal(new int[] {
            8,
            0,
            0,
            0});
            // 
            // boundaryDeadLabel
            // 
            this.boundaryDeadLabel.AutoSize = true;
            this.boundaryDeadLabel.Location = new System.Drawing.Point(61, 176);
            this.boundaryDeadLabel.Name = "boundaryDeadLabel";
            this.boundaryDeadLabel.Size = new System.Drawing.Size(105, 13);
            this.boundaryDeadLabel.TabIndex = 6;
            this.boundaryDeadLabel.Text = "Boundary dead zone";
            this.toolTip.SetToolTip(this.boundaryDeadLabel, "The number of pixels from a segment boundary\r\nwhere no strokes are drawn");
            // 
            // detailCheckBox
            // 
            this.detailCheckBox.AutoSize = true;
            this.detailCheckBox.Checked = true;
            this.detailCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.detailCheckBox.Location = new System.Drawing.Point(3, 53);
            this.detailCheckBox.Name = "detailCheckBox";
            this.detailCheckBox.Size = new System.Drawing.Size(110, 17);
            this.detailCheckBox.TabIndex = 9;
            this.detailCheckBox.Text = "Use detail strokes";
            this.toolTip.SetToolTip(this.detailCheckBox, "Check to enable detail stroke passes");
            this.detailCheckBox.UseVisualStyleBackColor = true;
            // 
            // backFillLabel
            // 
            this.backFillLabel.AutoSize = true;
            this.backFillLabel.Location = new System.Drawing.Point(119, 6);
            this.backFillLabel.Name = "backFillLabel";
            this.backFillLabel.Size = new System.Drawing.Size(44, 13);
            this.backFillLabel.TabIndex = 11;
            this.backFillLabel.Text = "Back fill";
            this.toolTip.SetToolTip(this.backFillLabel, "Determines how unpainted areas are filled");
            // 
            // colorToleranceLabel
            // 
            this.colorToleranceLabel.AutoSize = true;
            this.colorToleranceLabel.Location = new System.Drawing.Point(61, 124);
            this.colorToleranceLabel.Name = "colorToleranceLabel";
            this.colorToleranceLabel.Size = new System.Drawing.Size(111, 13);
            this.colorToleranceLabel.TabIndex = 13;
            this.colorToleranceLabel.Text = "Stroke color tolerance";
            this.toolTip.SetToolTip(this.colorToleranceLabel, "The maximum difference in color between\r\nstroke sample points");
            // 
            // angleToleranceLabel
            // 
            this.angleToleranceLabel.AutoSize = true;
            this.angleToleranceLabel.Location = new System.Drawing.Point(61, 150);
            this.angleToleranceLabel.Name = "angleToleranceLabel";
            this.angleToleranceLabel.Size = new System.Drawing.Size(114, 13);
            this.angleToleranceLabel.TabIndex = 15;
            this.angleToleranceLabel.Text = "Stroke angle tolerance";
            this.toolTip.SetToolTip(this.angleToleranceLabel, "The maximum difference in angle between\r\nstroke sample points");
            // 
            // seedColorLabel
            // 
            this.seedColorLabel.AutoSize = true;
            this.seedColorLabel.Location = new System.Drawing.Point(61, 228);
            this.seedColorLabel.Name = "seedColorLabel";
            this.seedColorLabel.Size = new System.Drawing.Size(92, 13);
            this.seedColorLabel.TabIndex = 19;
            this.seedColorLabel.Text = "Seed color weight";
            this.toolTip.SetToolTip(this.seedColorLabel, "The contribution to stroke color from its seed point");
            // 
            // segmentColorLabel
            // 
            this.segmentColorLabel.AutoSize = true;
            this.segmentColorLabel.Location = new System.Drawing.Point(61, 254);
            this.segmentColorLabel.Name = "segmentColorLabel";
            this.segmentColorLabel.Size = new System.Drawing.Size(109, 13);
            this.segmentColorLabel.TabIndex = 20;
            this.segmentColorLabel.Text = "Segment color weight";
            this.toolTip.SetToolTip(this.segmentColorLabel, "The contribution to stroke color from its segment");
            // 
            // colorShiftLabel
            // 
            this.colorShiftLabel.AutoSize = true;
            this.colorShiftLabel.Location = new System.Drawing.Point(61, 280);
            this.colorShiftLabel.Name = "colorShiftLabel";
            this.colorShiftLabel.Size = new System.Drawing.Size(53, 13);
            this.colorShiftLabel.TabIndex = 21;
            this.colorShiftLabel.Text = "Color shift";
            this.toolTip.SetToolTip(this.colorShiftLabel, "The amount to shift stroke color");
            // 
            // fullCoverageCheckBox
            // 
            this.fullCoverageCheckBox.AutoSize = true;
            this.fullCoverageCheckBox.Location = new System.Drawing.Point(3, 76);
            this.fullCoverageCheckBox.Name = "fullCoverageCheckBox";
            this.fullCoverageCheckBox.Size = new System.Drawing.Size(126, 17);
            this.fullCoverageCheckBox.TabIndex = 22;
            this.fullCoverageCheckBox.Text = "Full coverage passes";
            this.toolTip.SetToolTip(this.fullCoverageCheckBox, "Makes several extra passes to fill any gaps in coverage");
            this.fullCoverageCheckBox.UseVisualStyleBackColor = true;
            // 
            // trackStrokesCheckBox
            // 
            this.trackStrokesCheckBox.AutoSize = true;
            this.trackStrokesCheckBox.Checked = true;
            this.trackStrokesCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.trackStrokesCheckBox.Location = new System.Drawing.Point(3, 30);
            this.trackStrokesCheckBox.Name = "trackStrokesCheckBox";
            this.trackStrokesCheckBox.Size = new System.Drawing.Size(91, 17);
            this.trackStrokesCheckBox.TabIndex = 23;
            this.trackStrokesCheckBox.Text = "Track strokes";
            this.toolTip.SetToolTip(this.trackStrokesCheckBox, "Check to track strokes on objects for coherency");
            this.trackStrokesCheckBox.UseVisualStyleBackColor = true;
            // 
            // backFillComboBox
            // 
            this.backFillComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.backFillComboBox.FormattingEnabled = true;
            this.backFillComboBox.Location = new System.Drawing.Point(3, 3);
            this.backFillComboBox.Name = "backFillComboBox";
            this.backFillComboBox.Size = new System.Drawing.Size(110, 21);
            this.backFillComboBox.TabIndex = 10;
            // 
            // colorToleranceNumericUpDown
            // 
            this.colorToleranceNumericUpDown.DecimalPlaces = 2;
            this.colorToleranceNumericUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.colorToleranceNumericUpDown.Location = new System.Drawing.Point(3, 122);
            this.colorToleranceNumericUpDown.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.colorToleranceNumericUpDown.Name = "colorToleranceNumericUpDown";
            this.colorToleranceNumericUpDown.Size = new System.Drawing.Size(52, 20);
            this.colorToleranceNumericUpDown.TabIndex = 12;
            this.colorToleranceNumericUpDown.Value = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            // 
            // angleToleranceNumericUpDown
            // 
            this.angleToleranceNumericUpDown.Location = new System.Drawing.Point(3, 148);
            this.angleToleranceNumericUpDown.Maximum = new decimal(new int[] {
            90,
            0,
            0,
            0});
            this.angleToleranceNumericUpDown.Name = "angleToleranceNumericUpDown";
            this.angleToleranceNumericUpDown.Size = new System.Drawing.Size(52, 20);
            this.angleToleranceNumericUpDown.TabIndex = 14;
            this.angleToleranceNumericUpDown.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // seedColorNumericUpDown
            // 
            this.seedColorNumericUpDown.DecimalPlaces = 2;
            this.seedColorNumericUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.seedColorNumericUpDown.Location = new System.Drawing.Point(3, 226);
            this.seedColorNumericUpDown.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.seedColorNumericUpDown.Name = "seedColorNumericUpDown";
            this.seedColorNumericUpDown.Size = new System.Drawing.Size(52, 20);
            this.seedColorNumericUpDown.TabIndex = 16;
            this.seedColorNumericUpDown.Value = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            // 
            // segmentColorNumericUpDown
            // 
            this.segmentColorNumericUpDown.DecimalPlaces = 2;
            this.segmentColorNumericUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.segmentColorNumericUpDown.Location = new System.Drawing.Point(3, 252);
            this.segmentColorNumericUpDown.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.segmentColorNumericUpDown.Name = "segmentColorNumericUpDown";
            this.segmentColorNumericUpDown.Size = new System.Drawing.Size(52, 20);
            this.segmentColorNumericUpDown.TabIndex = 17;
            this.segmentColorNumericUpDown.Value = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            // 
            // colorShiftNumericUpDown
            // 
            this.colorShiftNumericUpDown.DecimalPlaces = 2;
            this.colorShiftNumericUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.colorShiftNumericUpDown.Location = new System.Drawing.Point(3, 278);
            this.colorShiftNumericUpDown.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.colorShiftNumericUpDown.Name = "colorShiftNumericUpDown";
            this.colorShiftNumericUpDown.Size = new System.Drawing.Size(52, 20);
            this.colorShiftNumericUpDown.TabIndex = 18;
            // 
            // AcrylicConfigControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.trackStrokesCheckBox);
            this.Controls.Add(this.fullCoverageCheckBox);
            this.Controls.Add(this.colorShiftLabel);
            this.Controls.Add(this.segmentColorLabel);
            this.Controls.Add(this.seedColorLabel);
            this.Controls.Add(this.colorShiftNumericUpDown);
            this.Controls.Add(this.segmentColorNumericUpDown);
            this.Controls.Add(this.seedColorNumericUpDown);
            this.Controls.Add(this.angleToleranceLabel);
            this.Controls.Add(this.angleToleranceNumericUpDown);
            this.Controls.Add(this.colorToleranceLabel);
            this.Controls.Add(this.colorToleranceNumericUpDown);
            this.Controls.Add(this.backFillLabel);
            this.Controls.Add(this.backFillComboBox);
            this.Controls.Add(this.detailCheckBox);
            this.Controls.Add(this.boundaryDeadLabel);
            this.Controls.Add(this.boundaryDeadNumericUpDown);
            this.Controls.Add(this.boundaryOnTopCheckBox);
            this.Controls.Add(this.boundaryDistanceLabel);
            this.Controls.Add(this.boundaryDistanceNumericUpDown);
            this.Controls.Add(this.coverageMapCheckBox);
            this.Controls.Add(this.traceStrokesCheckBox);
            this.Controls.Add(this.showSeedsCheckBox);
            this.Name = "AcrylicConfigControl";
            this.Size = new System.Drawing.Size(215, 381);
            ((System.ComponentModel.ISupportInitialize)(this.boundaryDistanceNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.boundaryDeadNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorToleranceNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.angleToleranceNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.seedColorNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.segmentColorNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorShiftNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public AcrylicConfigControl()
        {
            // Must come before the binding below, because the combo box does not exist until this
            // call creates it.
            InitializeComponent();

            // Binding the enum values makes every BackFill member a choice and, with the
            // DropDownList style, the only choices; BackFillMode reads and writes these boxed
            // values.
            backFillComboBox.DataSource = System.Enum.GetValues(typeof(BackFill));
        }

        [SerializableProperty]
        public float AngleTolerance
        {
            // Spinner values are decimal, so each float property casts both ways. A setter outside
            // the spinner's range throws ArgumentOutOfRangeException instead of clamping; for
            // example, 120 fails here against a maximum of 90.
            get { return (float)angleToleranceNumericUpDown.Value; }
            set { angleToleranceNumericUpDown.Value = (decimal)value; }
        }

        [SerializableProperty]
        public BackFill BackFillMode
        {
            // Unboxes the selected enum value; the setter selects the matching item from the bound
            // list.
            get { return (BackFill)backFillComboBox.SelectedItem; }
            set { backFillComboBox.SelectedItem = value; }
        }

        [SerializableProperty]
        public float BoundaryDeadZone
        {
            get { return (float)boundaryDeadNumericUpDown.Value; }
            set { boundaryDeadNumericUpDown.Value = (decimal)value; }
        }

        [SerializableProperty]
        public float BoundaryDistance
        {
            get { return (float)boundaryDistanceNumericUpDown.Value; }
            set { boundaryDistanceNumericUpDown.Value = (decimal)value; }
        }

        [SerializableProperty]
        public bool BoundaryStrokesOnTop
        {
            get { return boundaryOnTopCheckBox.Checked; }
            set { boundaryOnTopCheckBox.Checked = value; }
        }

        [SerializableProperty]
        public float ColorShift
        {
            get { return (float)colorShiftNumericUpDown.Value; }
            set { colorShiftNumericUpDown.Value = (decimal)value; }
        }

        [SerializableProperty]
        public float ColorTolerance
        {
            get { return (float)colorToleranceNumericUpDown.Value; }
            set { colorToleranceNumericUpDown.Value = (decimal)value; }
        }

        [SerializableProperty]
        public bool FullCoverage
        {
            get { return fullCoverageCheckBox.Checked; }
            set { fullCoverageCheckBox.Checked = value; }
        }

        [SerializableProperty]
        public float SeedColorWeight
        {
            get { return (float)seedColorNumericUpDown.Value; }
            set { seedColorNumericUpDown.Value = (decimal)value; }
        }

        [SerializableProperty]
        public float SegmentColorWeight
        {
            get { return (float)segmentColorNumericUpDown.Value; }
            set { segmentColorNumericUpDown.Value = (decimal)value; }
        }

        [SerializableProperty]
        public bool ShowCoverageMap
        {
            get { return coverageMapCheckBox.Checked; }
            set { coverageMapCheckBox.Checked = value; }
        }

        [SerializableProperty]
        public bool ShowSeeds
        {
            get { return showSeedsCheckBox.Checked; }
            set { showSeedsCheckBox.Checked = value; }
        }

        [SerializableProperty]
        public bool TraceStrokes
        {
            get { return traceStrokesCheckBox.Checked; }
            set { traceStrokesCheckBox.Checked = value; }
        }

        [SerializableProperty]
        public bool TrackStrokes
        {
            get { return trackStrokesCheckBox.Checked; }
            set { trackStrokesCheckBox.Checked = value; }
        }

        [SerializableProperty]
        public bool UseDetailStrokes
        {
            get { return detailCheckBox.Checked; }
            set { detailCheckBox.Checked = value; }
        }
    }
}
