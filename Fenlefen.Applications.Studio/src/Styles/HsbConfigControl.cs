/*
 * A settings panel with three radio buttons for hue, saturation and brightness, with hue selected
 * by default. Because the buttons share one parent, WinForms keeps at most one of them checked.
 * Each Show property reads or writes one button's Checked state directly.
 */
using System.Windows.Forms;
using Fenlefen.Utilities;

namespace Fenlefen.Applications.Studio.Styles
{
	public class HsbConfigControl : UserControl
	{
		private RadioButton hueRadioButton;
		private RadioButton saturationRadioButton;
		private RadioButton brightnessRadioButton;

		private System.ComponentModel.IContainer components = null;

		public HsbConfigControl()
		{
			InitializeComponent();
		}

		//**********************************************************************

		[SerializableProperty]
		public bool ShowBrightness
		{
			get { return brightnessRadioButton.Checked; }
			// Setting true unchecks the other two buttons through radio button grouping, while
			// setting false can leave no button selected.
			set { brightnessRadioButton.Checked = value; }
		}

		[SerializableProperty]
		public bool ShowHue
		{
			get { return hueRadioButton.Checked; }
			set { hueRadioButton.Checked = value; }
		}

		[SerializableProperty]
		public bool ShowSaturation
		{
			get { return saturationRadioButton.Checked; }
			set { saturationRadioButton.Checked = value; }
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
			this.hueRadioButton = new System.Windows.Forms.RadioButton();
			this.saturationRadioButton = new System.Windows.Forms.RadioButton();
			this.brightnessRadioButton = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// hueRadioButton
			// 
			this.hueRadioButton.AutoSize = true;
			this.hueRadioButton.Checked = true;
			this.hueRadioButton.Location = new System.Drawing.Point(3, 3);
			this.hueRadioButton.Name = "hueRadioButton";
			this.hueRadioButton.Size = new System.Drawing.Size(73, 17);
			this.hueRadioButton.TabIndex = 0;
			this.hueRadioButton.TabStop = true;
			this.hueRadioButton.Text = "Show hue";
			this.hueRadioButton.UseVisualStyleBackColor = true;
			// 
			// saturationRadioButton
			// 
			this.saturationRadioButton.AutoSize = true;
			this.saturationRadioButton.Location = new System.Drawing.Point(3, 26);
			this.saturationRadioButton.Name = "saturationRadioButton";
			this.saturationRadioButton.Size = new System.Drawing.Size(101, 17);
			this.saturationRadioButton.TabIndex = 1;
			this.saturationRadioButton.Text = "Show saturation";
			this.saturationRadioButton.UseVisualStyleBackColor = true;
			// 
			// brightnessRadioButton
			// 
			this.brightnessRadioButton.AutoSize = true;
			this.brightnessRadioButton.Location = new System.Drawing.Point(3, 49);
			this.brightnessRadioButton.Name = "brightnessRadioButton";
			this.brightnessRadioButton.Size = new System.Drawing.Size(103, 17);
			this.brightnessRadioButton.TabIndex = 2;
			this.brightnessRadioButton.Text = "Show brightness";
			this.brightnessRadioButton.UseVisualStyleBackColor = true;
			// 
			// HsbConfigControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.brightnessRadioButton);
			this.Controls.Add(this.saturationRadioButton);
			this.Controls.Add(this.hueRadioButton);
			this.Name = "HsbConfigControl";
			this.Size = new System.Drawing.Size(239, 261);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
