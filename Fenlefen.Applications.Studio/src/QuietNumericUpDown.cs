namespace Fenlefen.Applications.Studio
{
    using System.Windows.Forms;

    /// <summary>
    /// Enter is swallowed so the box does not beep or pass the key on, and commits the typed value
    /// (Mono's box commits it only in the key press this skips); every other key works as usual.
    /// </summary>
    class QuietNumericUpDown : NumericUpDown
    {
        protected override void OnTextBoxKeyPress(object source, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                ValidateEditText();
                e.Handled = true;
            }
            else
            {
                base.OnTextBoxKeyPress(source, e);
            }
        }

    }
}
