/*
 * A WinForms panel holds an export file path and an "export on next render" flag. Both are exposed
 * as SerializableProperty-marked properties. These properties read and write the text box and
 * check box directly, so the controls are the only storage. The path defaults to export.mat in the
 * current directory when the control loads empty, and a save dialog can replace it.
 */
using System;
using Fenlefen.Utilities;
using System.Windows.Forms;
using System.ComponentModel;

namespace Fenlefen.Applications.Studio.Styles
{
    public class MatExportConfigControl : UserControl
    {

        public MatExportConfigControl()
        {
            // This call must run first, because every property dereferences the controls it
            // creates.
            InitializeComponent();
        }

        /// <summary>
        /// There is no backing field. Setting Export before InitializeComponent would throw, and
        /// the value lives only as long as the check box does.
        /// </summary>
        [SerializableProperty()]
        public bool Export
        {
            get
            {
                return exportCheckBox.Checked;
            }
            set
            {
                exportCheckBox.Checked = value;
            }
        }

        /// <summary>
        /// Writes to the text box directly. A value set before the control loads keeps the Load
        /// handler from replacing it.
        /// </summary>
        [SerializableProperty()]
        public string FileName
        {
            get
            {
                return fileNameTextBox.Text;
            }
            set
            {
                fileNameTextBox.Text = value;
            }
        }
        
        #region Component Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released, and only when Dispose is called explicitly.
            // The child controls are released through base.Dispose.
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.fileNameTextBox = new System.Windows.Forms.TextBox();
            this.chooseFileNameButton = new System.Windows.Forms.Button();
            this.exportCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // fileNameTextBox
            // 
            this.fileNameTextBox.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right;
            this.fileNameTextBox.Location = new System.Drawing.Point(3, 3);
            this.fileNameTextBox.Name = "fileNameTextBox";
            this.fileNameTextBox.Size = new System.Drawing.Size(197, 20);
            this.fileNameTextBox.TabIndex = 0;
            // 
            // chooseFileNameButton
            // 
            this.chooseFileNameButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.chooseFileNameButton.Location = new System.Drawing.Point(125, 29);
            this.chooseFileNameButton.Name = "chooseFileNameButton";
            this.chooseFileNameButton.Size = new System.Drawing.Size(75, 23);
            this.chooseFileNameButton.TabIndex = 1;
            this.chooseFileNameButton.Text = "Save to...";
            this.chooseFileNameButton.UseVisualStyleBackColor = true;
            this.chooseFileNameButton.Click += new System.EventHandler(this.chooseFileNameButton_Click);
            // 
            // exportCheckBox
            // 
            this.exportCheckBox.AutoSize = true;
            this.exportCheckBox.Location = new System.Drawing.Point(3, 58);
            this.exportCheckBox.Name = "exportCheckBox";
            this.exportCheckBox.Size = new System.Drawing.Size(127, 17);
            this.exportCheckBox.TabIndex = 2;
            this.exportCheckBox.Text = "Export on next render";
            this.exportCheckBox.UseVisualStyleBackColor = true;
            // 
            // MatExportConfigControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.exportCheckBox);
            this.Controls.Add(this.chooseFileNameButton);
            this.Controls.Add(this.fileNameTextBox);
            this.Name = "MatExportConfigControl";
            this.Size = new System.Drawing.Size(203, 150);
            this.Load += new System.EventHandler(this.MatExportConfigControl_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// These fields are assigned in InitializeComponent and are null until it runs.
        /// </summary>
        private System.Windows.Forms.TextBox fileNameTextBox;
        private System.Windows.Forms.Button chooseFileNameButton;
        private System.Windows.Forms.CheckBox exportCheckBox;
        
        /// <summary>
        /// Runs when the control loads; a FileName assigned before that, e.g. a restored setting,
        /// is kept.
        /// </summary>
        private void MatExportConfigControl_Load(object sender, EventArgs e)
        {
            if (FileName == "")
                FileName = System.IO.Path.Combine(Environment.CurrentDirectory, "export.mat");
        }

        private void chooseFileNameButton_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Filter = "Mat files (*.mat)|*.mat";
            saveDialog.Title = "Mat File Save Location";
            // The chosen path is stored only on OK. Cancelling leaves the existing file name
            // unchanged.
            if (saveDialog.ShowDialog() == DialogResult.OK) {
                fileNameTextBox.Text = saveDialog.FileName;
            }
            saveDialog.Dispose();
        }
    }
}
