namespace Fenlefen.Applications.Studio
{
    using System.Windows.Forms;

    /// <summary>
    /// Enter is swallowed so the box does not beep or pass the key on; every other key works as
    /// usual.
    /// </summary>
    class QuietNumericUpDown : NumericUpDown
    {
        protected override void OnTextBoxKeyPress(object source, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
            }
            else
            {
                base.OnTextBoxKeyPress(source, e);
            }
        }

    }
}
