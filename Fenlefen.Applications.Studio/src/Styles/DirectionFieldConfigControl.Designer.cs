using System.Windows.Forms;
using System.Drawing;
namespace Fenlefen.Applications.Studio.Styles
{
    partial class DirectionFieldConfigControl : UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.arrowsCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // arrowsCheckBox
            // 
            this.arrowsCheckBox.AutoSize = true;
            this.arrowsCheckBox.Checked = true;
            this.arrowsCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.arrowsCheckBox.Location = new System.Drawing.Point(3, 3);
            this.arrowsCheckBox.Name = "arrowsCheckBox";
            this.arrowsCheckBox.Size = new System.Drawing.Size(87, 17);
            this.arrowsCheckBox.TabIndex = 0;
            this.arrowsCheckBox.Text = "Show arrows";
            this.arrowsCheckBox.UseVisualStyleBackColor = true;
            // 
            // DirectionFieldConfigControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.arrowsCheckBox);
            this.Name = "DirectionFieldConfigControl";
            this.Size = new System.Drawing.Size(269, 150);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private CheckBox arrowsCheckBox;
    }
}
