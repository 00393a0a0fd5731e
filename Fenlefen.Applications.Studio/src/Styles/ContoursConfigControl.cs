/*
 * Settings panel for the contours style. Each tagged property reads or writes its control
 * directly, so saved values and the UI are one state.
 */
using System.Windows.Forms;

using Fenlefen.Utilities;

namespace Fenlefen.Applications.Studio.Styles
{
    public partial class ContoursConfigControl : UserControl
    {
        public ContoursConfigControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The designer limits this box to 1..32 with a default of 4; NumericUpDown throws
        /// ArgumentOutOfRangeException when Value is set outside that range.
        /// </summary>
        [SerializableProperty]
        public float ContourWidth
        {
            get
            {
                return (float)widthNumericUpDown.Value;
            }
            set
            {
                widthNumericUpDown.Value = (decimal)value;
            }
        }

        [SerializableProperty]
        public bool ReduceWidth
        {
            get
            {
                return reduceCheckBox.Checked;
            }
            set
            {
                reduceCheckBox.Checked = value;
            }
        }

        [SerializableProperty]
        public string TextureFileName
        {
            get
            {
                return textureTextBox.Text;
            }
            set
            {
                textureTextBox.Text = value;
            }
        }

        /// <summary>
        /// Setting this fires CheckedChanged only when the value changes, and that handler shows or
        /// hides the file controls.
        /// </summary>
        [SerializableProperty]
        public bool UseTexture
        {
            get
            {
                return textureCheckBox.Checked;
            }
            set
            {
                textureCheckBox.Checked = value;
            }
        }

        private void textureCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // Hiding the file controls keeps the text that TextureFileName returns.
            textureTextBox.Visible = textureCheckBox.Checked;
            browseButton.Visible = textureCheckBox.Checked;
        }

        private void browseButton_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "Image files|*.png;*.bmp;*.jpg;*.jpeg;*.gif;*.tif;*.tiff";
            fileDialog.Title = "Open Texture";

            // A cancelled dialog leaves the current file name unchanged.
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                textureTextBox.Text = fileDialog.FileName;
            }
            fileDialog.Dispose();
        }
    }
}
