/*
 * A settings panel with two check boxes, both checked by default, whose states are exposed as
 * TraceBoundaries and Transparency under the SerializableProperty attribute. Each property reads
 * or writes its check box directly.
 */
using System.Windows.Forms;
using Fenlefen.Utilities;

namespace Fenlefen.Applications.Studio.Styles
{
	public class HighlightSegmentsConfigControl : UserControl
	{
		private CheckBox boundariesCheckBox;
		private CheckBox transparencyCheckBox;

		private System.ComponentModel.IContainer components = null;

		public HighlightSegmentsConfigControl()
		{
			// InitializeComponent must run before any property is used, because the properties
			// dereference the check boxes it creates.
			InitializeComponent();
		}

		//**********************************************************************

		[SerializableProperty]
		public bool TraceBoundaries
		{
			// The value is read live from the check box, so it always matches what the user sees
			// and no separate field is kept.
			get { return boundariesCheckBox.Checked; }
			set { boundariesCheckBox.Checked = value; }
		}

		[SerializableProperty]
		public bool Transparency
		{
			get { return transparencyCheckBox.Checked; }
			set { transparencyCheckBox.Checked = value; }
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
			this.boundariesCheckBox = new System.Windows.Forms.CheckBox();
			this.transparencyCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// boundariesCheckBox
			// 
			this.boundariesCheckBox.AutoSize = true;
			this.boundariesCheckBox.Checked = true;
			this.boundariesCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.boundariesCheckBox.Location = new System.Drawing.Point(3, 3);
			this.boundariesCheckBox.Name = "boundariesCheckBox";
			this.boundariesCheckBox.Size = new System.Drawing.Size(152, 17);
			this.boundariesCheckBox.TabIndex = 0;
			this.boundariesCheckBox.Text = "Trace segment boundaries";
			this.boundariesCheckBox.UseVisualStyleBackColor = true;
			// 
			// transparencyCheckBox
			// 
			this.transparencyCheckBox.AutoSize = true;
			this.transparencyCheckBox.Checked = true;
			this.transparencyCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.transparencyCheckBox.Location = new System.Drawing.Point(3, 26);
			this.transparencyCheckBox.Name = "transparencyCheckBox";
			this.transparencyCheckBox.Size = new System.Drawing.Size(91, 17);
			this.transparencyCheckBox.TabIndex = 1;
			this.transparencyCheckBox.Text = "Transparency";
			this.transparencyCheckBox.UseVisualStyleBackColor = true;
			// 
			// HighlightSegmentsConfigControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.transparencyCheckBox);
			this.Controls.Add(this.boundariesCheckBox);
			this.Name = "HighlightSegmentsConfigControl";
			this.Size = new System.Drawing.Size(258, 196);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
