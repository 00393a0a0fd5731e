/*
 * A settings panel that holds two nested ContoursConfigControl instances, one for exterior
 * contours and one for interior contours. It exposes their width, width reduction, texture file
 * and texture toggle as prefixed properties marked SerializableProperty. A check box inside the
 * interior group hides interior contours, and its CheckedChanged handler disables the interior
 * settings while the box is checked.
 */
using System;
using System.Windows.Forms;
using Fenlefen.Utilities;

namespace Fenlefen.Applications.Studio.Styles
{
	public class SegmentContoursConfigControl : UserControl
	{
		private CheckBox interiorCheckBox;
		private GroupBox exteriorGroupBox;
		private GroupBox interiorGroupBox;
		private ContoursConfigControl exteriorConfigControl;
		private ContoursConfigControl interiorConfigControl;

		private System.ComponentModel.IContainer components = null;

		public SegmentContoursConfigControl()
		{
			InitializeComponent();
		}

		//**********************************************************************

		[SerializableProperty]
		public float ExteriorContourWidth
		{
			// Each Exterior and Interior property forwards straight to its nested control, so the
			// value exists in only one place. The defaults are width 4, no width reduction, an
			// empty file name and the texture turned off.
			get { return exteriorConfigControl.ContourWidth; }
			set { exteriorConfigControl.ContourWidth = value; }
		}

		[SerializableProperty]
		public bool ExteriorReduceWidth
		{
			get { return exteriorConfigControl.ReduceWidth; }
			set { exteriorConfigControl.ReduceWidth = value; }
		}

		[SerializableProperty]
		public string ExteriorTextureFileName
		{
			get { return exteriorConfigControl.TextureFileName; }
			set { exteriorConfigControl.TextureFileName = value; }
		}

		[SerializableProperty]
		public bool ExteriorUseTexture
		{
			get { return exteriorConfigControl.UseTexture; }
			set { exteriorConfigControl.UseTexture = value; }
		}

		[SerializableProperty]
		public bool HideInteriorContours
		{
			get { return interiorCheckBox.Checked; }
			// Setting this from code also raises CheckedChanged when the value changes, so the
			// interior panel's Enabled state stays in step.
			set { interiorCheckBox.Checked = value; }
		}

		[SerializableProperty]
		public float InteriorContourWidth
		{
			get { return interiorConfigControl.ContourWidth; }
			set { interiorConfigControl.ContourWidth = value; }
		}

		[SerializableProperty]
		public bool InteriorReduceWidth
		{
			get { return interiorConfigControl.ReduceWidth; }
			set { interiorConfigControl.ReduceWidth = value; }
		}

		[SerializableProperty]
		public string InteriorTextureFileName
		{
			get { return interiorConfigControl.TextureFileName; }
			set { interiorConfigControl.TextureFileName = value; }
		}

		[SerializableProperty]
		public bool InteriorUseTexture
		{
			get { return interiorConfigControl.UseTexture; }
			set { interiorConfigControl.UseTexture = value; }
		}

		//**********************************************************************

		private void interiorCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Disabling the nested control greys out its inputs but keeps their values, so they
			// can still be read and written through the Interior properties.
			interiorConfigControl.Enabled = !interiorCheckBox.Checked;
		}

		//**********************************************************************

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		//**********************************************************************

		private void InitializeComponent()
		{
			this.interiorCheckBox = new System.Windows.Forms.CheckBox();
			this.exteriorGroupBox = new System.Windows.Forms.GroupBox();
			this.exteriorConfigControl = new Fenlefen.Applications.Studio.Styles.ContoursConfigControl();
			this.interiorGroupBox = new System.Windows.Forms.GroupBox();
			this.interiorConfigControl = new Fenlefen.Applications.Studio.Styles.ContoursConfigControl();
			this.exteriorGroupBox.SuspendLayout();
			this.interiorGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// interiorCheckBox
			// 
			this.interiorCheckBox.AutoSize = true;
			this.interiorCheckBox.Location = new System.Drawing.Point(6, 150);
			this.interiorCheckBox.Name = "interiorCheckBox";
			this.interiorCheckBox.Size = new System.Drawing.Size(126, 17);
			this.interiorCheckBox.TabIndex = 0;
			this.interiorCheckBox.Text = "Hide interior contours";
			this.interiorCheckBox.UseVisualStyleBackColor = true;
			this.interiorCheckBox.CheckedChanged += new System.EventHandler(this.interiorCheckBox_CheckedChanged);
			// 
			// exteriorGroupBox
			// 
			this.exteriorGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right));
			this.exteriorGroupBox.Controls.Add(this.exteriorConfigControl);
			this.exteriorGroupBox.Location = new System.Drawing.Point(3, 3);
			this.exteriorGroupBox.Name = "exteriorGroupBox";
			this.exteriorGroupBox.Size = new System.Drawing.Size(235, 150);
			this.exteriorGroupBox.TabIndex = 1;
			this.exteriorGroupBox.TabStop = false;
			this.exteriorGroupBox.Text = "Exterior contours";
			// 
			// exteriorConfigControl
			// 
			this.exteriorConfigControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.exteriorConfigControl.ContourWidth = 4F;
			this.exteriorConfigControl.Location = new System.Drawing.Point(6, 19);
			this.exteriorConfigControl.Name = "exteriorConfigControl";
			this.exteriorConfigControl.ReduceWidth = false;
			this.exteriorConfigControl.Size = new System.Drawing.Size(223, 125);
			this.exteriorConfigControl.TabIndex = 0;
			this.exteriorConfigControl.TextureFileName = "";
			this.exteriorConfigControl.UseTexture = false;
			// 
			// interiorGroupBox
			// 
			this.interiorGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right));
			this.interiorGroupBox.Controls.Add(this.interiorConfigControl);
			this.interiorGroupBox.Controls.Add(this.interiorCheckBox);
			this.interiorGroupBox.Location = new System.Drawing.Point(3, 159);
			this.interiorGroupBox.Name = "interiorGroupBox";
			this.interiorGroupBox.Size = new System.Drawing.Size(235, 173);
			this.interiorGroupBox.TabIndex = 2;
			this.interiorGroupBox.TabStop = false;
			this.interiorGroupBox.Text = "Interior contours";
			// 
			// interiorConfigControl
			// 
			this.interiorConfigControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.interiorConfigControl.ContourWidth = 4F;
			this.interiorConfigControl.Location = new System.Drawing.Point(6, 19);
			this.interiorConfigControl.Name = "interiorConfigControl";
			this.interiorConfigControl.ReduceWidth = false;
			this.interiorConfigControl.Size = new System.Drawing.Size(223, 125);
			this.interiorConfigControl.TabIndex = 1;
			this.interiorConfigControl.TextureFileName = "";
			this.interiorConfigControl.UseTexture = false;
			// 
			// SegmentContoursConfigControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.interiorGroupBox);
			this.Controls.Add(this.exteriorGroupBox);
			this.Name = "SegmentContoursConfigControl";
			this.Size = new System.Drawing.Size(241, 347);
			this.exteriorGroupBox.ResumeLayout(false);
			this.interiorGroupBox.ResumeLayout(false);
			this.interiorGroupBox.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}
