using System.Windows.Forms;

namespace MixConfigurator
{
    /// <summary>
    /// KeyPress filters for text boxes.
    /// </summary>
    public static class InputHelper
    {
        /// <summary>
        /// Lets a TextBox take only a float: digits, one decimal separator ('.' or ','),
        /// a leading '-', and control keys (backspace, copy/paste ...).
        /// </summary>
        public static void textBoxFloat_KeyPress(object sender, KeyPressEventArgs e)
        {
            char c = e.KeyChar;
            if (char.IsControl(c) || char.IsDigit(c))
                return;

            TextBox tb = sender as TextBox;
            string text = tb != null ? tb.Text : string.Empty;
            int caret = tb != null ? tb.SelectionStart : text.Length;
            string kept = tb != null ? text.Remove(caret, tb.SelectionLength) : text;

            if ((c == '.' || c == ',') && kept.IndexOf('.') < 0 && kept.IndexOf(',') < 0)
                return;
            if (c == '-' && caret == 0 && kept.IndexOf('-') < 0)
                return;

            e.Handled = true;
        }
    }
}
