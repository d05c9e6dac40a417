/*
 * Static helpers that show an InputForm with a caption and starting text and hand back what was
 * typed. ShowDialog returns the raw string through its ref parameter. The Get methods parse it
 * into an IP address or a number and return null when the dialog is cancelled, the text is empty,
 * or parsing fails, so callers need only a null check. Each call creates and disposes its own
 * form.
 */
using System.Net;
using System.Windows.Forms;

namespace MixConfigurator.Widgets.Components
{
    public static class InputBox
    {
        /// <summary>
        /// defaultValue is overwritten only on OK; any other dialog result is reported as Cancel
        /// and leaves it unchanged.
        /// </summary>
        public static DialogResult ShowDialog(string caption, ref string defaultValue)
        {
            using (InputForm dlg = new InputForm(caption, defaultValue))
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    defaultValue = dlg.StringValue;
                    return DialogResult.OK;
                }
                else
                    return DialogResult.Cancel;
            }
        }

        public static IPAddress GetIP(string caption, string defaultValue)
        {
            using (InputForm dlg = new InputForm(caption, defaultValue))
            {
                // Only Cancel counts as dismissal; any other dialog result goes on to parsing. The
                // same holds for each Get method below.
                if (dlg.ShowDialog() == DialogResult.Cancel) return null;
                if (dlg.StringValue == string.Empty) return null;
                try
                {
                    return IPAddress.Parse(dlg.StringValue);
                }
                catch
                {
                    // Any parse failure becomes null rather than an exception.
                    return null;
                }
            }
        }

        public static double? GetDouble(string caption, string defaultValue)
        {
            using (InputForm dlg = new InputForm(caption, defaultValue))
            {
                if (dlg.ShowDialog() == DialogResult.Cancel) return null;
                if (dlg.StringValue == string.Empty) return null;
                try
                {
                    // double.Parse uses the current culture, so the decimal separator follows the
                    // system settings.
                    return double.Parse(dlg.StringValue);
                }
                catch
                {
                    return null;
                }
            }
        }

        public static int? GetInt(string caption, string defaultValue)
        {
            using (InputForm dlg = new InputForm(caption, defaultValue))
            {
                if (dlg.ShowDialog() == DialogResult.Cancel) return null;
                if (dlg.StringValue == string.Empty) return null;
                try
                {
                    // Non-integral or out-of-range text, such as "2.5", returns null.
                    return int.Parse(dlg.StringValue);
                }
                catch
                {
                    return null;
                }
            }
        }

        public static byte? getByte(string caption, string defaultValue)
        {
            using (InputForm dlg = new InputForm(caption, defaultValue))
            {
                if (dlg.ShowDialog() == DialogResult.Cancel) return null;
                if (dlg.StringValue == string.Empty) return null;
                try
                {
                    // Out-of-range input also fails: "300" overflows a byte and returns null.
                    return byte.Parse(dlg.StringValue);
                }
                catch
                {
                    return null;
                }
            }
        }

        public static long? GetLong(string caption, string defaultValue)
        {
            using (InputForm dlg = new InputForm(caption, defaultValue))
            {
                if (dlg.ShowDialog() == DialogResult.Cancel) return null;
                if (dlg.StringValue == string.Empty) return null;
                try
                {
                    return long.Parse(dlg.StringValue);
                }
                catch
                {
                    return null;
                }
            }
        }

    }
}
