using System.Drawing;
namespace Fenlefen.Applications.Studio.Styles
{
    partial class ContoursConfigControl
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

        #region Codice generato da Progettazione Windows Form

        /// <summary> 
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare 
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.widthNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.widthLabel = new System.Windows.Forms.Label();
            this.textureCheckBox = new System.Windows.Forms.CheckBox();
            this.textureTextBox = new System.Windows.Forms.TextBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.reduceCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.widthNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // widthNumericUpDown
            // 
            this.widthNumericUpDown.Location = new System.Drawing.Point(47, 3);
            this.widthNumericUpDown.Maximum = new decimal(new int[] {
            32,
            0,
            0,
            0});
            this.widthNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.widthNumericUpDown.Name = "widthNumericUpDown";
            this.widthNumericUpDown.Size = new System.Drawing.Size(57, 20);
            this.widthNumericUpDown.TabIndex = 0;
            this.widthNumericUpDown.Value = new decimal(new int[] {
            4,
            0,
            0,
            0});
            // 
            // widthLabel
            // 
            this.widthLabel.AutoSize = true;
            this.widthLabel.Location = new System.Drawing.Point(3, 5);
            this.widthLabel.Name = "widthLabel";
            this.widthLabel.Size = new System.Drawing.Size(38, 13);
            this.widthLabel.TabIndex = 1;
            this.widthLabel.Text = "Width:";
            // 
            // textureCheckBox
            // 
            this.textureCheckBox.AutoSize = true;
            this.textureCheckBox.Location = new System.Drawing.Point(3, 52);
            this.textureCheckBox.Name = "textureCheckBox";
            this.textureCheckBox.Size = new System.Drawing.Size(80, 17);
            this.textureCheckBox.TabIndex = 2;
            this.textureCheckBox.Text = "Use texture";
            this.textureCheckBox.UseVisualStyleBackColor = true;
            this.textureCheckBox.CheckedChanged += new System.EventHandler(this.textureCheckBox_CheckedChanged);
            // 
            // textureTextBox
            // 
            this.textureTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textureTextBox.Location = new System.Drawing.Point(3, 75);
            this.textureTextBox.Name = "textureTextBox";
            this.textureTextBox.Size = new System.Drawing.Size(217, 20);
            this.textureTextBox.TabIndex = 3;
            this.textureTextBox.Visible = false;
            // 
            // browseButton
            // 
            this.browseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseButton.Location = new System.Drawing.Point(145, 101);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(75, 23);
            this.browseButton.TabIndex = 4;
            this.browseButton.Text = "Browse...";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Visible = false;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // reduceCheckBox
            // 
            this.reduceCheckBox.AutoSize = true;
            this.reduceCheckBox.Location = new System.Drawing.Point(3, 29);
            this.reduceCheckBox.Name = "reduceCheckBox";
            this.reduceCheckBox.Size = new System.Drawing.Size(144, 17);
            this.reduceCheckBox.TabIndex = 5;
            this.reduceCheckBox.Text = "Reduce width with depth";
            this.reduceCheckBox.UseVisualStyleBackColor = true;
            // 
            // ContoursConfigControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.reduceCheckBox);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.textureTextBox);
            this.Controls.Add(this.textureCheckBox);
            this.Controls.Add(this.widthLabel);
            this.Controls.Add(this.widthNumericUpDown);
            this.Name = "ContoursConfigControl";
            this.Size = new System.Drawing.Size(223, 150);
            ((System.ComponentModel.ISupportInitialize)(this.widthNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.NumericUpDown widthNumericUpDown;
        private System.Windows.Forms.Label widthLabel;
        private System.Windows.Forms.CheckBox textureCheckBox;
        private System.Windows.Forms.TextBox textureTextBox;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.CheckBox reduceCheckBox;
    }
}
