/*
 * Exposes the arrow checkbox's checked state as a serializable property; ShowArrows reads and
 * writes the box directly, and the box starts checked.
 */
using System.Windows.Forms;
using Fenlefen.Utilities;

namespace Fenlefen.Applications.Studio.Styles
{
    public partial class DirectionFieldConfigControl : UserControl
    {
        public DirectionFieldConfigControl()
        {
            InitializeComponent();
        }

        [SerializableProperty]
        public bool ShowArrows
        {
            get { return arrowsCheckBox.Checked; }
            set { arrowsCheckBox.Checked = value; }
        }
    }
}
