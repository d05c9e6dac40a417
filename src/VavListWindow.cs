/*
 * Shows a grid with one row per device and a strip of commands below it. Each button runs its
 * command through ForChecked, which applies it to every device whose checked flag is set, reports
 * any exception for that device, and then rebuilds the grid through RefreshRows. The grid's check
 * boxes write back to the device objects through each row's Tag. RefreshRows unhooks that handler
 * while it refills the grid. Typed values are parsed with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using MixConfigurator.Modules;
using MixConfigurator.Settings;

namespace MixConfigurator
{
    /// <summary>
    /// The VAV list: one row per VAV14 controller found on a BACnet line, for air balancing.
    /// Commands act on the rows whose "Selected" box is checked.
    /// </summary>
    public class VavListWindow : Form
    {
        /// <summary>
        /// This is the caller's list, not a copy. Rows are built in its order, and each row's Tag
        /// holds its device.
        /// </summary>
        private readonly List<IListable> devices;
        private readonly DataGridView grid = new DataGridView();
        private readonly ComboBox modeComboBox = new ComboBox();
        private readonly ComboBox settingComboBox = new ComboBox();
        private readonly ComboBox configComboBox = new ComboBox();
        private readonly TextBox valueTextBox = new TextBox();

        public VavListWindow(List<IListable> devices)
        {
            this.devices = devices;
            Text = "VAV list";
            ClientSize = new System.Drawing.Size(1000, 450);

            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.RowHeadersVisible = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            grid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Selected", HeaderText = "Selected" });
            grid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Balancing", HeaderText = "Balancing" });
            foreach (string column in new[] { "Position", "Name", "Address", "Vendor", "Model", "Software", "Status", "Mode", "Flow setpoint", "Damper", "Measured flow" })
            {
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = column, HeaderText = column, ReadOnly = true });
            }
            grid.CellValueChanged += Grid_CellValueChanged;
            // Commits a check box click at once. Without this, CellValueChanged would fire only
            // after the cell loses focus.
            grid.CurrentCellDirtyStateChanged += (s, e) => grid.CommitEdit(DataGridViewDataErrorContexts.Commit);

            modeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // The names come from Enum.GetNames, and Set mode parses them back by name, so this
            // list's order does not have to match the enum values.
            modeComboBox.Items.AddRange(Array.ConvertAll(Enum.GetNames(typeof(Module.DamperCommand)), n => (object)n));
            modeComboBox.SelectedIndex = 1;
            modeComboBox.Width = 220;
            settingComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // The setting and config lists are cast back from SelectedIndex. This works only while
            // GetNames order, which is by value, matches the implicit values 0, 1, 2 and so on.
            settingComboBox.Items.AddRange(Array.ConvertAll(Enum.GetNames(typeof(SettingsParameters)), n => (object)n));
            settingComboBox.SelectedIndex = 0;
            configComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            configComboBox.Items.AddRange(Array.ConvertAll(Enum.GetNames(typeof(ConfigParameters)), n => (object)n));
            configComboBox.SelectedIndex = 0;
            configComboBox.Width = 180;
            valueTextBox.Width = 60;

            FlowLayoutPanel commands = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            commands.Controls.Add(new Label { Text = "Value", AutoSize = true, Margin = new Padding(3, 7, 0, 0) });
            commands.Controls.Add(valueTextBox);
            commands.Controls.Add(modeComboBox);
            // Set mode passes null when the text box does not parse, so a mode can be sent without
            // a value. The other commands call Value, which throws on bad text.
            commands.Controls.Add(MakeButton("Set mode", () => ForChecked(d => d.SetMode((Module.DamperCommand)Enum.Parse(typeof(Module.DamperCommand), (string)modeComboBox.SelectedItem), OptionalValue()))));
            commands.Controls.Add(MakeButton("Set measured flow", () => ForChecked(d => Check(d.SetMeasuredFlow(Value())))));
            commands.Controls.Add(settingComboBox);
            commands.Controls.Add(MakeButton("Set setting", () => ForChecked(d => Check(d.SetSettingParameter((SettingsParameters)settingComboBox.SelectedIndex, Value())))));
            commands.Controls.Add(configComboBox);
            commands.Controls.Add(MakeButton("Set config", () => ForChecked(d => Check(d.SetConfigPrameter((ConfigParameters)configComboBox.SelectedIndex, Value())))));
            commands.Controls.Add(MakeButton("Zeroing", () => ForChecked(d => d.SetZeroing())));
            commands.Controls.Add(MakeButton("Refresh", RefreshRows));

            Controls.Add(grid);
            Controls.Add(commands);
            Load += (s, e) => RefreshRows();
        }

        private Button MakeButton(string text, Action action)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => action();
            return button;
        }

        /// <summary>
        /// The invariant culture makes '.' the decimal point. Text that does not parse throws here.
        /// Because this runs inside each device's command, ForChecked shows the error once per
        /// checked device.
        /// </summary>
        private float Value()
        {
            return float.Parse(valueTextBox.Text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Uses NumberStyles.Float and TryParse, so it returns null instead of throwing on empty or
        /// unparsable text.
        /// </summary>
        private float? OptionalValue()
        {
            float value;
            return float.TryParse(valueTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (float?)null;
        }

        /// <summary>
        /// Turns a false write result into an exception, so ForChecked reports it like any other
        /// device error.
        /// </summary>
        private static void Check(bool written)
        {
            if (!written)
            {
                throw new Exception("The device did not answer.");
            }
        }

        /// <summary>
        /// Runs a command on every checked device; an error from a device is shown, then the rows are read again.
        /// </summary>
        internal void ForChecked(Action<IListable> command)
        {
            // Visits devices in list order. The catch sits inside the loop, so one failing device
            // does not stop the rest.
            foreach (IListable device in devices)
            {
                if (!device.IsChecked())
                {
                    continue;
                }
                try
                {
                    command(device);
                }
                catch (Exception ex)
                {
                    // Shows a modal box for each failed device. With three failing devices, the
                    // user dismisses three boxes before the refresh.
                    MessageBox.Show(this, device.GetName() + ": " + ex.Message, "VAV list", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // Runs even when no device was checked or every command failed, so the grid always
            // shows values read after the command.
            RefreshRows();
        }

        private void Grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Ignores header cells (RowIndex -1) and any row beyond the device list.
            if (e.RowIndex < 0 || e.RowIndex >= devices.Count)
            {
                return;
            }
            // Convert.ToBoolean turns a null cell value into false.
            bool value = Convert.ToBoolean(grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
            if (grid.Columns[e.ColumnIndex].Name == "Selected")
            {
                ((IListable)grid.Rows[e.RowIndex].Tag).SetChecked(value);
            }
            else if (grid.Columns[e.ColumnIndex].Name == "Balancing")
            {
                ((IListable)grid.Rows[e.RowIndex].Tag).SetBalChecked(value);
            }
        }

        /// <summary>
        /// Reads every device again and shows what the getters return.
        /// </summary>
        public void RefreshRows()
        {
            // Unhooked while the rows are refilled, so that filling the check box cells cannot
            // reach the devices through Grid_CellValueChanged.
            grid.CellValueChanged -= Grid_CellValueChanged;
            grid.Rows.Clear();
            foreach (IListable d in devices)
            {
                string status = d.ReadStatus();
                float? damper = d.GetDamper();
                float? flowSetpoint = d.GetSettingParameter(SettingsParameters.SetFlow);
                // A null damper or flow setpoint becomes an empty cell. Numbers are written with
                // the invariant culture, for example 12.5.
                int row = grid.Rows.Add(d.IsChecked(), d.IsBalChecked(), d.GetPosition(), d.GetName(), d.GetMacAddress(), d.GetVendor(), d.GetModel(), d.GetSWVersion(),
                    status, d.GetMode(), flowSetpoint.HasValue ? flowSetpoint.Value.ToString(CultureInfo.InvariantCulture) : "", damper.HasValue ? damper.Value.ToString(CultureInfo.InvariantCulture) : "", d.GetMeasuredFlow().ToString(CultureInfo.InvariantCulture));
                // Grid_CellValueChanged casts this Tag back to find the row's device.
                grid.Rows[row].Tag = d;
            }
            grid.CellValueChanged += Grid_CellValueChanged;
        }
    }
}
