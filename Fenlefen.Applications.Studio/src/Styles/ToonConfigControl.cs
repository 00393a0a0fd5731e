/*
 * A settings panel whose checkbox shows or hides an embedded SegmentContoursConfigControl supplied
 * by the caller. The constructor places that control below the checkbox and keeps a reference to
 * it. The contour properties read and write the embedded control's values and store none of their
 * own, so the two objects never disagree. UseContours maps to the checkbox, and the checkbox's
 * change handler toggles the embedded control's visibility.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Windows.Forms;

using Fenlefen.Utilities;
using Fenlefen.Meshes.Custom.TriangleMeshes.Scenes;

#endregion
namespace Fenlefen.Applications.Studio.Styles
{
    #region ToonConfigControl class

    public class ToonConfigControl : UserControl
    {
        #region Protected methods

        /// <summary>
        /// components stays null unless designer code assigns it, and InitializeComponent here does
        /// not, hence the null check.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
            this.contoursCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // contoursCheckBox
            // 
            this.contoursCheckBox.AutoSize = true;
            this.contoursCheckBox.Location = new System.Drawing.Point(3, 3);
            this.contoursCheckBox.Name = "contoursCheckBox";
            this.contoursCheckBox.Size = new System.Drawing.Size(89, 17);
            this.contoursCheckBox.TabIndex = 1;
            this.contoursCheckBox.Text = "Use contours";
            this.contoursCheckBox.UseVisualStyleBackColor = true;
            this.contoursCheckBox.CheckedChanged += new System.EventHandler(this.contoursCheckBox_CheckedChanged);
            // 
            // ToonConfigControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.contoursCheckBox);
            this.Name = "ToonConfigControl";
            this.Size = new System.Drawing.Size(257, 384);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Public constructors

        /// <summary>
        /// InitializeComponent runs first so the checkbox exists. The embedded control starts
        /// hidden, matching the checkbox's default unchecked state, and sits at y 26 just below the
        /// checkbox. Adding it to Controls makes this panel its parent.
        /// </summary>
        public ToonConfigControl(SegmentContoursConfigControl segmentContoursConfigControl)
        {
            InitializeComponent();

            segmentContoursConfigControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            segmentContoursConfigControl.Location = new System.Drawing.Point(0, 26);
            segmentContoursConfigControl.Size = new System.Drawing.Size(254, 347);
            segmentContoursConfigControl.Visible = false;
			this.Controls.Add(segmentContoursConfigControl);
            this.segmentContoursConfigControl = segmentContoursConfigControl;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Each property marked SerializableProperty forwards straight to the embedded control.
        /// </summary>
        [SerializableProperty]
        public float ExteriorContourWidth
        {
            get
            {
                return segmentContoursConfigControl.ExteriorContourWidth;
            }
            set
            {
                segmentContoursConfigControl.ExteriorContourWidth = value;
            }
        }

        [SerializableProperty]
        public bool ExteriorReduceWidth
        {
            get { return segmentContoursConfigControl.ExteriorReduceWidth; }
            set { segmentContoursConfigControl.ExteriorReduceWidth = value; }
        }

        [SerializableProperty]
        public string ExteriorTextureFileName
        {
            get { return segmentContoursConfigControl.ExteriorTextureFileName; }
            set { segmentContoursConfigControl.ExteriorTextureFileName = value; }
        }

        [SerializableProperty]
        public bool ExteriorUseTexture
        {
            get { return segmentContoursConfigControl.ExteriorUseTexture; }
            set { segmentContoursConfigControl.ExteriorUseTexture = value; }
        }

        [SerializableProperty]
        public bool HideInteriorContours
        {
            get { return segmentContoursConfigControl.HideInteriorContours; }
            set { segmentContoursConfigControl.HideInteriorContours = value; }
        }

        [SerializableProperty]
        public float InteriorContourWidth
        {
            get { return segmentContoursConfigControl.InteriorContourWidth; }
            set { segmentContoursConfigControl.InteriorContourWidth = value; }
        }

        [SerializableProperty]
        public bool InteriorReduceWidth
        {
            get { return segmentContoursConfigControl.InteriorReduceWidth; }
            set { segmentContoursConfigControl.InteriorReduceWidth = value; }
        }

        [SerializableProperty]
        public string InteriorTextureFileName
        {
            get { return segmentContoursConfigControl.InteriorTextureFileName; }
            set { segmentContoursConfigControl.InteriorTextureFileName = value; }
        }

        [SerializableProperty]
        public bool InteriorUseTexture
        {
            get { return segmentContoursConfigControl.InteriorUseTexture; }
            set { segmentContoursConfigControl.InteriorUseTexture = value; }
        }

        /// <summary>
        /// Setting this raises CheckedChanged only when the value actually changes, which then
        /// shows or hides the embedded contour settings.
        /// </summary>
        [SerializableProperty]
        public bool UseContours
        {
            get
            {
                return contoursCheckBox.Checked;
            }
            set
            {
                contoursCheckBox.Checked = value;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Uses segmentContoursConfigControl, which the constructor assigns only after
        /// InitializeComponent, so the checkbox must not change before then.
        /// </summary>
        private void contoursCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.segmentContoursConfigControl.Visible = contoursCheckBox.Checked;
        }

        #endregion

        #region Private data members

        /// <summary>
        /// Once added to Controls in the constructor, this child is disposed along with the panel.
        /// </summary>
        private SegmentContoursConfigControl segmentContoursConfigControl;
        private CheckBox contoursCheckBox;

        #endregion
	}

    #endregion
}
