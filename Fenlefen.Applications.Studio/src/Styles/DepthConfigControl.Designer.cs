namespace Fenlefen.Applications.Studio.Styles
{
    partial class DepthConfigControl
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
            this.depthRadioButton = new System.Windows.Forms.RadioButton();
            this.pseudodepthRadioButton = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // depthRadioButton
            // 
            this.depthRadioButton.AutoSize = true;
            this.depthRadioButton.Checked = true;
            this.depthRadioButton.Location = new System.Drawing.Point(3, 3);
            this.depthRadioButton.Name = "depthRadioButton";
            this.depthRadioButton.Size = new System.Drawing.Size(82, 17);
            this.depthRadioButton.TabIndex = 0;
            this.depthRadioButton.TabStop = true;
            this.depthRadioButton.Text = "Show depth";
            this.depthRadioButton.UseVisualStyleBackColor = true;
            // 
            // pseudodepthRadioButton
            // 
            this.pseudodepthRadioButton.AutoSize = true;
            this.pseudodepthRadioButton.Location = new System.Drawing.Point(3, 26);
            this.pseudodepthRadioButton.Name = "pseudodepthRadioButton";
            this.pseudodepthRadioButton.Size = new System.Drawing.Size(117, 17);
            this.pseudodepthRadioButton.TabIndex = 1;
            this.pseudodepthRadioButton.Text = "Show pseudodepth";
            this.pseudodepthRadioButton.UseVisualStyleBackColor = true;
            // 
            // DepthConfigControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pseudodepthRadioButton);
            this.Controls.Add(this.depthRadioButton);
            this.Name = "DepthConfigControl";
            this.Size = new System.Drawing.Size(184, 236);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.RadioButton depthRadioButton;
        private System.Windows.Forms.RadioButton pseudodepthRadioButton;
    }
}
