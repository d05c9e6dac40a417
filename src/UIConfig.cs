using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MixConfigurator
{
    /// <summary>
    /// Dialog choosing the sensor type of a universal input (register UIn_TEMP_CFG).
    /// Modbus: the register holds the sensor code (bits 0-6) and a flag in bit 7 (checkBox1, +128);
    /// BACnet: the multi-state value holds the position of the sensor in the list (1-based).
    /// </summary>
    public class UIConfig : Form
    {
        public ComboBox comboBox1;
        public CheckBox checkBox1;

        /// <summary>
        /// Dialog of a Modbus module without firmware-dependent choices (AAC20).
        /// </summary>
        public UIConfig(ushort cfg)
            : this(false, cfg, null)
        {
        }

        /// <param name="isBacnet">the module is reached over BACnet (cfg is the multi-state value)</param>
        /// <param name="cfg">the current register value, preselected</param>
        /// <param name="firmwareVersion">the module's firmware, shown in the caption</param>
        public UIConfig(bool isBacnet, ushort cfg, Version firmwareVersion)
        {
            Text = firmwareVersion == null ? "Universal input" : "Universal input (firmware " + firmwareVersion + ")";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 130);

            Label label = new Label { Text = "Sensor type:", Location = new Point(12, 15), AutoSize = true };
            comboBox1 = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(12, 35), Width = 276 };
            checkBox1 = new CheckBox { Text = "Set bit 7 of the configuration (+128)", Location = new Point(12, 65), AutoSize = true, Visible = !isBacnet };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(132, 95), Width = 75 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(213, 95), Width = 75 };
            Controls.AddRange(new Control[] { label, comboBox1, checkBox1, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;

            Dictionary<int, string> table = isBacnet ? SensorTypes.BacnetSensorsRegisterValuesAndNames : SensorTypes.ModbusSensorsRegisterValuesAndNames;
            List<int> codes = table.Keys.OrderBy(k => k).ToList();
            comboBox1.Items.AddRange(codes.Select(k => (object)table[k]).ToArray());
            int index = codes.IndexOf(isBacnet ? cfg : cfg & 0x7F);
            comboBox1.SelectedIndex = index < 0 ? 0 : index;
            checkBox1.Checked = !isBacnet && (cfg & 0x80) != 0;
        }

        /// <summary>
        /// The sensor types of the universal inputs and their register codes.
        /// </summary>
        public static class SensorTypes
        {
            public const string UnknownSensor = "Unknown sensor";
            public const string DefaultSensorName = "10K3A1 NTC B=3975K";

            private static readonly string[] Names =
            {
                "DISABLE RESISTANCE INPUT",
                "10K3A1 NTC B=3975K", "10K4A1 NTC B=3695K", "10K NTC B=3435K Carel", "20K6A1 NTC B=4262K",
                "2.2K3A1 NTC B=3975K", "3K3A1 NTC B=3975K", "30K6A1 NTC B=4262K", "SIE1", "TAC1", "SAT1",
                "PT1000", "NI1000",
                "Resistance Input", "Dry Contact Input"
            };

            /// <summary>
            /// Modbus code (UIn_TEMP_CFG &amp; 0x7F) of each entry of Names, in the same order.
            /// </summary>
            private static readonly int[] ModbusCodes = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 16, 17, 126, 127 };

            private const int FirstTemperatureSensor = 1, LastTemperatureSensor = 12;

            /// <summary>
            /// Modbus register value (bits 0-6) -> sensor name.
            /// </summary>
            public static readonly Dictionary<int, string> ModbusSensorsRegisterValuesAndNames =
                Enumerable.Range(0, Names.Length).ToDictionary(i => ModbusCodes[i], i => Names[i]);

            /// <summary>
            /// BACnet multi-state value (1-based position) -> sensor name.
            /// </summary>
            public static readonly Dictionary<int, string> BacnetSensorsRegisterValuesAndNames =
                Enumerable.Range(0, Names.Length).ToDictionary(i => i + 1, i => Names[i]);

            /// <summary>
            /// BACnet engineering units of a universal input's analog input (property UNITS).
            /// </summary>
            public enum BacnetSensorsRegisterValues : ushort
            {
                Measure_Resistance = 4,
                Deg_Celsius = 62,
                Deg_Fahrenheit = 64,
                Measure_Voltage_mV = 124
            }

            /// <summary>
            /// Modbus codes of the sensors whose resistance the module measures in 0.1 ohm (PT1000, NI1000).
            /// </summary>
            public static readonly HashSet<int> SensorsWith16BitAccuracy = new HashSet<int> { 16, 17 };

            /// <summary>
            /// Modbus code of the sensor at position index of the dialog's list.
            /// </summary>
            public static ushort GetModbusRegisterValueFromComboBoxSelectedIndex(int index)
            {
                return (ushort)ModbusCodes[index];
            }

            /// <summary>
            /// Unit of a universal input's temperature for a Modbus code (bit 7 ignored): a temperature sensor reads in °C,
            /// other inputs keep the current unit.
            /// </summary>
            public static string GetTemperatureUnitForModbus(int registerValue, string currentUnit)
            {
                int position = Array.IndexOf(ModbusCodes, registerValue & 0x7F);
                return IsTemperatureSensor(position) ? "°C" : currentUnit;
            }

            /// <summary>
            /// Unit of a universal input's temperature for a BACnet multi-state value: a temperature sensor reads in the
            /// module's temperature unit (°F if that is the current one, else °C), other inputs keep the current unit.
            /// </summary>
            public static string GetTemperatureUnitForBacnetFromRegisterValue(ushort registerValue, string currentUnit)
            {
                if (!IsTemperatureSensor(registerValue - 1))
                    return currentUnit;
                return currentUnit == "°F" ? "°F" : "°C";
            }

            /// <summary>
            /// Temperature unit of a BACnet engineering unit: 62 = °C, 64 = °F, anything else none.
            /// </summary>
            public static string GetTemperatureUnitForBacnetFromUnits(ushort bacnetUnits)
            {
                switch (bacnetUnits)
                {
                    case (ushort)BacnetSensorsRegisterValues.Deg_Celsius: return "°C";
                    case (ushort)BacnetSensorsRegisterValues.Deg_Fahrenheit: return "°F";
                    default: return "";
                }
            }

            private static bool IsTemperatureSensor(int position)
            {
                return position >= FirstTemperatureSensor && position <= LastTemperatureSensor;
            }
        }
    }
}
