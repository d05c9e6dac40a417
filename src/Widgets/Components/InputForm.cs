/*
 * Builds a fixed-size modal dialog with a text box preset to a default value, plus OK and Cancel
 * buttons. The caller shows it and then reads StringValue.
 */
using System.Windows.Forms;

namespace MixConfigurator.Widgets.Components
{
    /// <summary>
    /// Dialog asking for one line of text (see InputBox).
    /// </summary>
    public class InputForm : Form
    {
        private readonly TextBox textBox = new TextBox();

        public InputForm(string caption, string defaultValue)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new System.Drawing.Size(300, 70);
            textBox.SetBounds(10, 10, 280, 20);
            textBox.Text = defaultValue;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.SetBounds(130, 40, 75, 23);
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            cancel.SetBounds(215, 40, 75, 23);
            Controls.AddRange(new Control[] { textBox, ok, cancel });
            // Enter closes the dialog with OK and Escape with Cancel. Both buttons carry a
            // DialogResult, so clicking one closes the form.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Returns the text even after Cancel, so the caller has to check the dialog result.
        /// </summary>
        public string StringValue
        {
            get { return textBox.Text; }
        }
    }
}
