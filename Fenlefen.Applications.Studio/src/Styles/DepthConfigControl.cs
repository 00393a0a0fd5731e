/*
 * Settings panel for the depth style, exposing its two radio buttons as saved properties.
 */
using System.Windows.Forms;

using Fenlefen.Utilities;

namespace Fenlefen.Applications.Studio.Styles
{
    public partial class DepthConfigControl : UserControl
    {
        public DepthConfigControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both buttons share a parent, so checking one unchecks the other; setting one to false
        /// does not check the other.
        /// </summary>
        [SerializableProperty]
        public bool ShowDepth
        {
            get
            {
                return depthRadioButton.Checked;
            }
            set
            {
                depthRadioButton.Checked = value;
            }
        }

        [SerializableProperty]
        public bool ShowPseudodepth
        {
            get
            {
                return pseudodepthRadioButton.Checked;
            }
            set
            {
                pseudodepthRadioButton.Checked = value;
            }
        }
    }
}
