using System.Drawing;
using System.Windows.Forms;

namespace MixConfigurator
{
    /// <summary>
    /// Dialog choosing the function of an output (register AOn_CFG / TOn_CFG).
    /// Modbus: the register holds the position in the list (0-based); BACnet: the multi-state value (1-based).
    /// </summary>
    public class AOConfig : Form
    {
        public ComboBox comboBox1;

        /// <summary>
        /// Analog output (0-10 V or PWM). Without extendedAO the slow PWM frequencies (0.1 Hz, 0.01 Hz) are not offered.
        /// </summary>
        public AOConfig(bool isBacnet, ushort cfg, bool extendedAO)
            : this(isBacnet, cfg, extendedAO, 0)
        {
        }

        /// <param name="outputKind">0 = analog output, 1 = triac output (digital or PWM; code 3 is not supported over Modbus)</param>
        public AOConfig(bool isBacnet, ushort cfg, bool extendedAO, int outputKind)
        {
            Text = outputKind == 1 ? "Triac output" : "Analog output";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(240, 100);

            Label label = new Label { Text = "Output function:", Location = new Point(12, 15), AutoSize = true };
            comboBox1 = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(12, 35), Width = 216 };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(72, 65), Width = 75 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(153, 65), Width = 75 };
            Controls.AddRange(new Control[] { label, comboBox1, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;

            comboBox1.Items.AddRange(Functions(isBacnet, extendedAO, outputKind));
            int index = isBacnet ? cfg - 1 : cfg & 0x7;
            comboBox1.SelectedIndex = index >= 0 && index < comboBox1.Items.Count ? index : 0;
        }

        private static object[] Functions(bool isBacnet, bool extendedAO, int outputKind)
        {
            if (outputKind == 1)
                return isBacnet
                    ? new object[] { "Digital Output", "PWM 1Hz", "PWM 10Hz", "PWM 0.1Hz", "PWM 0.01Hz" }
                    : new object[] { "Digital Output", "PWM 1Hz", "PWM 10Hz", "Not Supported", "PWM 0.1Hz", "PWM 0.01Hz" };
            return extendedAO
                ? new object[] { "0-10V", "PWM 1Hz", "PWM 10Hz", "PWM 100Hz", "PWM 0.1Hz", "PWM 0.01Hz" }
                : new object[] { "0-10V", "PWM 1Hz", "PWM 10Hz", "PWM 100Hz" };
        }
    }
}
