/*
 * Builds the module page on first use and moves values between the registers dictionary and
 * WinForms controls found by name. The Update helpers copy a register into a control only when
 * CanShow allows it, formatting numbers and single bits. The Set and Parse helpers carry user
 * input back, convert it with Typed and mark the register Changed. A register being edited is set
 * Blocked so page reads keep its value. silentUpdate and pageShown keep updates made by code from
 * counting as user edits. The builder helpers lay out tables of bound text boxes, combo boxes and
 * on/off buttons, and MarkReload and reloadHighlightTrigger paint edits red.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MixConfigurator.Controls;
using MixConfigurator.Widgets.Components;

namespace MixConfigurator.Modules
{
    /// <summary>The module page and the helpers that bind registers to its controls by name.</summary>
    public abstract partial class Module
    {
        /// <summary>
        /// Created once by CreatePanel. FindControl and GetControlsOfType search only below it, so
        /// controls must be added under it to be found.
        /// </summary>
        private Panel panel;

        /// <summary>True once a page was shown from the device's registers (or from a loaded file).</summary>
        private bool pageShown;

        /// <summary>The root control of the module page (the online switch on top, the module's tabs below).</summary>
        public Control GetControls()
        {
            if (panel == null) CreatePanel();
            return panel;
        }

        protected void CreatePanel()
        {
            // GetControls and subclasses can both call this; the guard makes sure the online
            // switch and OnCreateModule run only once.
            if (panel != null) return;
            panel = new Panel { Name = "ModulePanel", Dock = DockStyle.Fill };
            CreateOnlineSwitch(panel);
            // panel is assigned before this call, so OnCreateModule can call GetControls or
            // AddControl without creating a second panel.
            OnCreateModule();
        }

        protected void AddControl(Control c)
        {
            GetControls().Controls.Add(c);
            // Puts the new control at the front of the z-order, which WinForms also uses to decide
            // the order in which docked controls take their space.
            c.BringToFront();
        }

        protected T FindControl<T>(string name) where T : Control
        {
            Control[] found = GetControls().Controls.Find(name, true);
            // Searches all descendants. With duplicate names the first match wins, and a match of
            // another control type gives null, exactly as no match does.
            return found.Length > 0 ? found[0] as T : null;
        }

        protected IEnumerable<T> GetControlsOfType<T>() where T : Control
        {
            // Walks the tree iteratively with a stack, so every descendant at any depth is yielded
            // lazily, but not in visual order; the panel itself is never yielded.
            var stack = new Stack<Control>();
            stack.Push(GetControls());
            while (stack.Count > 0)
            {
                foreach (Control c in stack.Pop().Controls)
                {
                    if (c is T) yield return (T)c;
                    stack.Push(c);
                }
            }
        }

        /// <summary>Width of the widest item of the combo box.</summary>
        protected int DropDownWidth(ComboBox cb)
        {
            // Starting from the current DropDownWidth means the result is never narrower than what
            // is already set.
            int width = cb.DropDownWidth;
            foreach (object item in cb.Items)
                width = Math.Max(width, TextRenderer.MeasureText(cb.GetItemText(item), cb.Font).Width);
            return width;
        }

        /// <summary>False when the register is missing, empty, or (unless ignoreLocked) not in step with the device.</summary>
        private bool CanShow(string regName, bool ignoreLocked, out Reg reg)
        {
            // TryGetValue makes an unknown register name a plain "don't show" instead of an
            // exception; a register with no value yet is not shown either.
            if (!registers.TryGetValue(regName, out reg) || reg.value == null) return false;
            // Only Unblocked passes: Blocked, Changed and Idle registers keep the control's
            // current content unless ignoreLocked is true.
            return ignoreLocked || reg.status == RegisterStatus.Unblocked;
        }

        private static bool IsSet(object value)
        {
            string s = value as string;
            // "active" and "inactive" are matched regardless of case. Any other text goes through
            // ToLong, so "0x1" and "2.6" (rounded to 3) count as set, while "0.4" rounds to 0 and
            // counts as not set.
            if (s != null && (s.Equals("active", StringComparison.OrdinalIgnoreCase))) return true;
            if (s != null && (s.Equals("inactive", StringComparison.OrdinalIgnoreCase))) return false;
            try { return ToLong(value) != 0; }
            catch (FormatException) { return false; }
        }

        private static string Format(object value, float multiplier)
        {
            string s = value as string;
            // Non-numeric text such as a status word is shown exactly as stored.
            if (s != null && !IsNumber(s)) return s;
            // Whole numbers with no scaling are printed as they are, for example ushort 123 gives
            // "123". Floats, decimal text and any multiplier take the rounding path.
            if (multiplier == 1f && !(value is float) && !(value is double) && (s == null || !s.Contains(".")))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            // Scales and then rounds to three decimals without trailing zeros: 215 with multiplier
            // 0.1 gives "21.5", 1.23456f gives "1.235", and 20.0 gives "20".
            return Math.Round(ToDouble(value) * multiplier, 3).ToString("0.###", CultureInfo.InvariantCulture);
        }

        protected void UpdateTextBox(string controlName, string regName, bool ignoreLocked)
        {
            TextBox tb = FindControl<TextBox>(controlName);
            // A missing control is ignored. The name-based overload always uses multiplier 1.
            if (tb != null) UpdateTextBox(tb, regName, ignoreLocked);
        }

        protected void UpdateTextBox(TextBox tb, string regName, bool ignoreLocked, float multiplier = 1f)
        {
            Reg reg;
            if (CanShow(regName, ignoreLocked, out reg)) tb.Text = Format(reg.value, multiplier);
        }

        protected void UpdateComboBox(string controlName, string regName, bool ignoreLocked, int offset)
        {
            ComboBox cb = FindControl<ComboBox>(controlName);
            if (cb != null) UpdateComboBox(cb, regName, ignoreLocked, offset);
        }

        /// <summary>SelectedIndex = register value + offset, when that is an item.</summary>
        protected void UpdateComboBox(ComboBox cb, string regName, bool ignoreLocked, int offset = 0)
        {
            Reg reg;
            if (!CanShow(regName, ignoreLocked, out reg)) return;
            // Example: the register holds 1 and offset is -1, so index 0 is selected. An index
            // outside the items leaves the selection as it is.
            long index = ToLong(reg.value) + offset;
            if (index >= 0 && index < cb.Items.Count) cb.SelectedIndex = (int)index;
        }

        /// <summary>SelectedIndex = 1 when the bit is set, else 0.</summary>
        protected void UpdateComboBoxBinary(ComboBox cb, string regName, int bit, bool ignoreLocked)
        {
            Reg reg;
            if (CanShow(regName, ignoreLocked, out reg) && cb.Items.Count > 1)
                cb.SelectedIndex = ((ToLong(reg.value) >> bit) & 1) != 0 ? 1 : 0;
        }

        protected void UpdateCheckBox(CheckBox cb, string regName, bool ignoreLocked)
        {
            Reg reg;
            if (CanShow(regName, ignoreLocked, out reg)) cb.Checked = IsSet(reg.value);
        }

        protected void UpdateCheckBox(CheckBox cb, string regName, int bit, bool ignoreLocked, bool invert = false)
        {
            Reg reg;
            // invert flips the result: with invert true, a set bit leaves the box unchecked.
            if (CanShow(regName, ignoreLocked, out reg)) cb.Checked = (((ToLong(reg.value) >> bit) & 1) != 0) ^ invert;
        }

        protected void UpdateCheckBox(string controlName, string regName, int bit, bool ignoreLocked)
        {
            CheckBox cb = FindControl<CheckBox>(controlName);
            if (cb != null) UpdateCheckBox(cb, regName, bit, ignoreLocked);
        }

        protected void SetTextBoxValue(string controlName, string text)
        {
            TextBox tb = FindControl<TextBox>(controlName);
            if (tb != null) tb.Text = text;
        }

        protected void SetComboBoxIndex(string controlName, int index)
        {
            ComboBox cb = FindControl<ComboBox>(controlName);
            // -1 is allowed and clears the selection. Indexes past the last item are ignored.
            if (cb != null && index >= -1 && index < cb.Items.Count) cb.SelectedIndex = index;
        }

        protected void SetCheckBoxChecked(string controlName, bool value)
        {
            CheckBox cb = FindControl<CheckBox>(controlName);
            if (cb != null) cb.Checked = value;
        }

        /// <summary>The register as a 16-bit number (0 when empty).</summary>
        protected ushort GetUShort(string regName)
        {
            object v = registers[regName].value;
            // The unchecked cast keeps the low 16 bits, so a stored -1 gives 65535 and 70000 gives
            // 4464.
            return v == null ? (ushort)0 : unchecked((ushort)ToLong(v));
        }

        /// <summary>Sets the register from the user's input (ignored while controls are being updated, and before a page was
        /// shown: values set while the page is built are not the user's) and marks it Changed when the value differs.</summary>
        protected void SetUShort(string regName, ushort value)
        {
            if (silentUpdate || !pageShown) return;
            Reg reg = registers[regName];
            // Typed converts the input to the register's stored type first, so Equals compares
            // like with like. An unchanged value returns here and keeps the register's current
            // status instead of marking it Changed.
            object typed = Typed(reg, value);
            if (typed.Equals(reg.value)) return;
            reg.value = typed;
            reg.status = RegisterStatus.Changed;
            // Stores the updated Reg back under its name, as every setter in this file does.
            registers[regName] = reg;
        }

        protected void SetRegisterBit(string regName, byte bit, bool value)
        {
            if (silentUpdate || !pageShown) return;
            Reg reg = registers[regName];
            long v = reg.value == null ? 0 : ToLong(reg.value);
            // Example: v = 0x0004 with bit 0 set gives 0x0005; clearing bit 2 gives 0x0001. Unlike
            // SetUShort, the register is marked Changed even when the bit already had that value.
            v = value ? v | (1L << bit) : v & ~(1L << bit);
            reg.value = Typed(reg, v);
            reg.status = RegisterStatus.Changed;
            registers[regName] = reg;
        }

        protected bool ReadRegisterBit(string regName, int bit)
        {
            object v = registers[regName].value;
            // An empty register reads as bit clear.
            return v != null && ((ToLong(v) >> bit) & 1) != 0;
        }

        /// <summary>The user is editing the register: reads leave it alone.</summary>
        protected void BlockRegister(string regName)
        {
            Reg reg = registers[regName];
            // ParseAndSetRegister later releases this Blocked state, either by marking the
            // register Changed or by setting it back to Unblocked.
            reg.status = RegisterStatus.Blocked;
            registers[regName] = reg;
        }

        /// <summary>register = text * multiplier + offset, if the text is a number and the result lies in [min, max]:
        /// then Changed and true. Otherwise the register is released (Unblocked) unchanged and false.</summary>
        protected bool ParseAndSetRegister(string regName, string text, float multiplier, float offset, float min, float max)
        {
            Reg reg = registers[regName];
            double input;
            // Accepts a comma as the decimal point and treats null as empty text. Example: "21,5"
            // with multiplier 10 and offset 0 gives 215.
            bool ok = double.TryParse((text ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out input);
            // When parsing fails, input is 0 and this result is not used, because ok is false.
            double v = input * multiplier + offset;
            if (ok && v >= min && v <= max)
            {
                // Only flt registers and BACnet registers that currently hold a float or double
                // keep fractions. Example: for a u16 register, 214.6 is stored as 215; for a flt
                // register it stays 214.6f.
                bool integral = reg.size != RegisterSize.flt && !(reg.isBacnet && (reg.value is float || reg.value is double));
                reg.value = Typed(reg, integral ? (object)(long)Math.Round(v) : (object)(float)v);
                reg.status = RegisterStatus.Changed;
            }
            else if (reg.status == RegisterStatus.Blocked)
            {
                reg.status = RegisterStatus.Unblocked;
                ok = false;
            }
            else ok = false;
            registers[regName] = reg;
            return ok;
        }

        /// <summary>Unit suffix of temperatures on this page ("°C" unless the universal inputs say otherwise).</summary>
        protected string GetTemperatureSuffix()
        {
            // The first non-empty unit wins. If the list is missing or every entry is empty, the
            // suffix is "°C".
            if (universalInputTemperatureUnits != null)
                foreach (string unit in universalInputTemperatureUnits)
                    if (!string.IsNullOrEmpty(unit)) return unit;
            return "°C";
        }

        /// <summary>Takes the red "changed, reload needed" colour off every input under the given containers.</summary>
        protected void normalizeInputFields(Control[] controls)
        {
            foreach (Control container in controls)
            {
                if (container == null) continue;
                foreach (Control c in container.Controls)
                {
                    // Only text boxes, combo boxes and check boxes are recoloured. The recursion
                    // still visits every child, so inputs nested at any depth are reached.
                    if (c is TextBox || c is ComboBox || c is CheckBox) c.ForeColor = Color.Black;
                    normalizeInputFields(new[] { c });
                }
            }
        }

        /// <summary>Marks the edited control red and lights the page's reload buttons and labels.</summary>
        protected void reloadHighlightTrigger(object sender)
        {
            // Values filled in by code must not look like user edits.
            if (silentUpdate) return;
            Control c = sender as Control;
            if (c != null) c.ForeColor = Color.Red;
            // The broadcast carries the page root as its argument, so the highlight request is
            // tied to this module's page.
            ControlBroadcast.Broadcast(BroadcastType.ReloadHighlight, GetControls());
        }
    

        #region building a page from controls bound to registers

        protected TableLayoutPanel NewTable(string name, int columns, int rows)
        {
            TableLayoutPanel tlp = new FocusableTableLayoutPanel();
            tlp.Name = name;
            tlp.AutoSize = true;
            tlp.ColumnCount = columns;
            // Every column and every row is AutoSize, so the table grows to fit its content.
            for (int x = 0; x < columns; ++x)
                tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.Padding = new Padding(10);
            tlp.Location = new Point(0, 0);
            tlp.RowCount = rows;
            for (int y = 0; y < rows; ++y)
                tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            return tlp;
        }

        protected Label AddLabel(TableLayoutPanel tlp, string text, int column, int row)
        {
            Label l = new Label();
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            l.Text = text;
            l.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(l, column, row);
            return l;
        }

        protected void AddTitle(TableLayoutPanel tlp, string text, ref int row)
        {
            // A title takes two rows, both spanning two columns: an empty spacer row and then the
            // text. Example: row 3 puts the spacer in row 3 and the title in row 4, and leaves row
            // at 5.
            tlp.SetColumnSpan(AddLabel(tlp, string.Empty, 0, row++), 2);
            tlp.SetColumnSpan(AddLabel(tlp, text, 0, row++), 2);
        }

        protected TextBox AddTextBox(TableLayoutPanel tlp, string name, string text, bool readOnly, int column, int row)
        {
            // Read-only fields use a plain TextBox; only editable fields get
            // BackColorChangingTextBox.
            TextBox tb = readOnly ? new TextBox() : new BackColorChangingTextBox();
            tb.AutoSize = true;
            tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tb.Name = name;
            tb.Text = text;
            tb.ReadOnly = readOnly;
            tlp.Controls.Add(tb, column, row);
            return tb;
        }

        /// <summary>An editable number bound to a register: blocked while edited, Changed when left with a new value.</summary>
        protected TextBox BoundTextBox(TableLayoutPanel tlp, string name, string regName, int column, int row, bool u32)
        {
            TextBox tb = AddTextBox(tlp, name, "0", false, column, row);
            // Each text box keeps its own oldValue in this closure. Enter sets it, and Leave
            // compares against it.
            string oldValue = null;
            tb.Enter += (s, e) =>
            {
                SetStatus(RegisterStatus.Blocked, regName);
                oldValue = tb.Text;
            };
            tb.Leave += (s, e) =>
            {
                if (silentUpdate)
                    return;
                // Leaving without an edit releases the register, so reads update it again.
                if (tb.Text.Equals(oldValue))
                {
                    SetStatus(RegisterStatus.Unblocked, regName);
                    return;
                }
                uint v;
                // A str register takes the text as it is. Any other register needs an unsigned
                // number that fits 16 bits unless u32 is set; for example "70000" without u32 is
                // rejected and the old text is restored.
                if (registers[regName].size == RegisterSize.str)
                    SetValue(regName, tb.Text);
                else if (uint.TryParse(tb.Text, out v) && (u32 || v <= ushort.MaxValue))
                    SetValue(regName, u32 ? (object)v : (ushort)v);
                else
                {
                    tb.Text = oldValue;
                    SetStatus(RegisterStatus.Unblocked, regName);
                    return;
                }
                // Only edits in the table named "tlpCOMM" bring up the reload prompt.
                if (tlp.Name == "tlpCOMM")
                    MarkReload(tb);
            };
            return tb;
        }

        /// <summary>A choice bound to a register holding SelectedIndex + offset.</summary>
        protected void BoundComboBox(TableLayoutPanel tlp, string name, string regName, string[] items, int offset, int column, int row)
        {
            ComboBox cb = new ComboBox();
            cb.Items.AddRange(items);
            cb.AutoSize = true;
            cb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            cb.DropDownStyle = ComboBoxStyle.DropDownList;
            // The default selection (index 1 for "databits", 0 otherwise) is set before the
            // SelectedIndexChanged handler is attached, so it writes nothing to the register.
            cb.SelectedIndex = name == "databits" ? 1 : 0;
            cb.Name = name;
            // There is no Leave handler, so the register stays Blocked until a selection change
            // marks it Changed or other code sets its status.
            cb.Enter += (s, e) => SetStatus(RegisterStatus.Blocked, regName);
            cb.SelectedIndexChanged += (s, e) =>
            {
                if (silentUpdate)
                    return;
                // Example: index 2 with offset 1 stores 3.
                ushort v = (ushort)(cb.SelectedIndex + offset);
                if (regName == "STOP_BITS" && registers[regName].value != null)
                    v |= (ushort)((ushort)registers[regName].value & 0x100);
                SetValue(regName, v);
                // Unlike bound text boxes, every combo box change asks for a reload, whatever
                // table it is in.
                MarkReload(cb);
            };
            tlp.Controls.Add(cb, column, row);
        }

        protected CheckBox OnOffButton(TableLayoutPanel tlp, string name, int column, int row)
        {
            CheckBox cb = new CheckBox();
            cb.AutoSize = true;
            cb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            cb.Name = name;
            cb.Appearance = Appearance.Button;
            cb.Text = "OFF";
            cb.TextAlign = ContentAlignment.MiddleCenter;
            // The caption follows the state, including changes made by code.
            cb.CheckedChanged += (a, b) => { cb.Text = cb.Checked ? "ON" : "OFF"; };
            tlp.Controls.Add(cb, column, row);
            return cb;
        }

        protected void MarkReload(Control changed)
        {
            changed.ForeColor = Color.Red;
            Control.ControlCollection cc = GetControls().Controls;
            // The page must contain a Button named "reloadSettings" and a Label named
            // "reloadSettingsInfoLabel", otherwise indexing the empty Find result throws.
            Button reload = cc.Find("reloadSettings", true)[0] as Button;
            reload.ForeColor = Color.Red;
            reload.Text = "! Reload Settings !";
            (cc.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
        }

        /// <summary>
        /// Stores the value without conversion and without checking silentUpdate or pageShown. With
        /// changed false, the status stays as it was.
        /// </summary>
        protected void SetValue(string regName, object value, bool changed = true)
        {
            Reg reg = registers[regName];
            reg.value = value;
            if (changed)
                reg.status = RegisterStatus.Changed;
            registers[regName] = reg;
        }

        protected void SetStatus(RegisterStatus status, params string[] regNames)
        {
            foreach (string regName in regNames)
            {
                Reg reg = registers[regName];
                reg.status = status;
                registers[regName] = reg;
            }
        }

        protected bool Shown(string regName, bool onlyIdle)
        {
            // With onlyIdle, the register must be in Idle, which is a different state from the
            // Unblocked that a page read sets.
            return registers[regName].value != null && (!onlyIdle || registers[regName].status == RegisterStatus.Idle);
        }

        protected static bool IsOn(object value)
        {
            // A bool is returned as it is. Numeric text counts when it is non-zero, for example
            // "0.0" is off. Any other text counts only as "active" in any case, so "Active" is on
            // and "yes" is off.
            if (value is bool)
                return (bool)value;
            double d;
            return double.TryParse(value.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)
                ? d != 0 : value.ToString().ToLower() == "active";
        }

        #endregion
    }
}
