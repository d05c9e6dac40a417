/*
 * Builds the configuration and monitoring view for one AAC20 I/O module and keeps a map of named
 * registers in step with it. Over a Modbus, USB or TCP link, the constructor fills the inherited
 * registers map with addresses for inputs, outputs, counters and two serial ports, then builds one
 * tab per group. Over BACnet it adds only a firmware-version object and shows a single
 * device-information tab. Control handlers rebuild bitmasks or parse text and write the result
 * into registers, marking an entry Blocked while its field has focus and Changed when the edit is
 * committed. The two refresh methods copy register values back into the controls with silentUpdate
 * set, so those handlers do not re-mark anything, and readControls copies every editable control
 * into register values in one pass.
 */
using System;
using System.Drawing;
using System.IO.BACnet;
using System.Windows.Forms;
using MixConfigurator.Classes;

namespace MixConfigurator.Modules
{
    /// <summary>
    /// Module subclass for one device type. Every per-channel control and register is found by a
    /// name built from a prefix and a zero-based channel index, so the channel counts below drive
    /// the register map, the grid rows and the bitmask loops together.
    /// </summary>
    public class ModuleAAC20 : Module
    {
        /// <summary>
        /// Set only by the BACnet constructor. Every build, refresh and read method branches on it,
        /// so it must be assigned before CreateControls runs.
        /// </summary>
        protected bool isBacnetModule;
        /// <summary>
        /// Device instance number copied from the BACnet node. CreateBacnetObjects uses it to
        /// address the device object, so the constructor assigns it first.
        /// </summary>
        protected uint bacnetId;
        /// <summary>
        /// Channel counts for digital inputs, universal inputs, analog outputs and digital outputs.
        /// Field initializers run before any constructor body, so the counts are in place when
        /// CreateRegisters and CreateControls use them. Handlers recover a channel index from one
        /// character of a control name, so each count must stay at ten or below.
        /// </summary>
        protected int noOfDI = 4;
        protected int noOfUI = 8;
        protected int noOfAO = 6;
        protected int noOfDO = 4;

        /// <summary>
        /// Builds the Modbus register map and then the tabbed controls. isBacnetModule stays false,
        /// so the full set of I/O, serial-port and information tabs is created.
        /// </summary>
        public ModuleAAC20(byte addr, MixConfigurator.Communication.Modbus mb) : base(addr, mb) {
            CreateRegisters();
            CreateControls();
        }

        /// <summary>
        /// Same build sequence as the Modbus constructor, with a USB connection handed to the base
        /// class instead.
        /// </summary>
        public ModuleAAC20(MixConfigurator.Communication.USB usb) : base(usb) {
            CreateRegisters();
            CreateControls();
        }

        /// <summary>
        /// Same build sequence again for a TCP link; addr is passed to the base class together with
        /// the connection.
        /// </summary>
        public ModuleAAC20(byte addr, MixConfigurator.Communication.TCP tcp) : base(addr, tcp) {
            CreateRegisters();
            CreateControls();
        }

        /// <summary>
        /// BACnet constructor. The flag and device id must be set before CreateBacnetObjects, which
        /// reads bacnetId, and before CreateControls, which builds only the device-information tab
        /// when the flag is true. CreateRegisters is not called, so none of the Modbus register
        /// names exist for this instance, and the Modbus branches of the refresh and read methods
        /// are skipped by the same flag.
        /// </summary>
        public ModuleAAC20(BacNode bn, BacnetClient comm) : base(bn, comm) {
            isBacnetModule = true;
            bacnetId = bn.device_id;
            CreateBacnetObjects();
            CreateControls();
        }

        /// <summary>
        /// Fixed numeric type identifier, available without an instance.
        /// </summary>
        public static byte getId() {
            return 100;
        }

        /// <summary>
        /// Instance display name; returns the same text as getStaticString.
        /// </summary>
        public override string getName() {
            return "AAC20";
        }
        /// <summary>
        /// Static twin of getName, for use where no instance exists yet.
        /// </summary>
        public static string getStaticString() { return "AAC20"; }

        /// <summary>
        /// Fills the inherited registers map with one Reg per named value. Each Reg gets a leading
        /// number, a 16-bit register address, a size, read-only or read-write access and an initial
        /// value. Entries that start as null are skipped by every refresh step guarded by a null
        /// check until a value is stored. Names must stay unique, because all later code finds
        /// entries by exact name.
        /// </summary>
        protected void CreateRegisters() {
            // Identification registers are read-only. MODULE_TYPE_VERSION carries the firmware
            // version in its high byte, which the Information page decodes. UPTIME is 32 bits wide
            // and spans two words from 0x0003.
            registers.Add("MODULE_TYPE_VERSION", new Reg(6, 0x0000, RegisterSize.u16, RegisterType.RO, (ushort)0, false));
            registers.Add("UPTIME", new Reg(6, 0x0003, RegisterSize.u32, RegisterType.RO, 0u, false));
            registers.Add("HARDWARE_VERSION", new Reg(6, 0x0001, RegisterSize.u16, RegisterType.RO, (ushort)0, false));
            registers.Add("MODBUS_ADDRESS", new Reg(4, 0x0002, RegisterSize.u16, RegisterType.RW, 0u, false));

            // Packed state words: bit i stands for channel i. A DIGITAL_INPUT value of 6 (binary
            // 110) therefore means DI1 and DI2 are active, and DIGITAL_OUTPUT bit 0 belongs to the
            // first output toggle.
            registers.Add("DIGITAL_INPUT", new Reg(0, 0x000F, RegisterSize.u16, RegisterType.RO, null, false));
            registers.Add("UNIVERSAL_INPUT_FLAG", new Reg(2, 0x0010, RegisterSize.u16, RegisterType.RO, null, false));
            registers.Add("DIGITAL_OUTPUT", new Reg(1, 0x0011, RegisterSize.u16, RegisterType.RW, null, false));
            registers.Add("ANALOG_OUTPUT_FLAG", new Reg(3, 0x0012, RegisterSize.u16, RegisterType.RW, null, false));

            // Counter reset flags use the same one-bit-per-input packing. Each counter is 32 bits
            // and takes two consecutive addresses, hence the stride of 2: DI0 at 0x0016, DI1 at
            // 0x0018, up to DI3 at 0x001C.
            registers.Add("COUNTER_RESET_FLAG", new Reg(0, 0x0015, RegisterSize.u16, RegisterType.RW, null, false));
            for (int i = 0; i < noOfDI; i++) {
                registers.Add(string.Format("DI{0}_COUNTER", i), new Reg(0, (ushort)(0x0016 + 2 * i), RegisterSize.u32, RegisterType.RW, null, false));
            }

            // Three per-input blocks laid out back to back: voltages at 0x0056–0x005D, signed
            // temperatures at 0x005E–0x0065, and 32-bit resistances from 0x0066 with a stride of
            // 2, which puts UI7's resistance at 0x0074.
            for (int i = 0; i < noOfUI; i++) {
                registers.Add(string.Format("UI{0}_VOLTAGE", i), new Reg(2, (ushort)(0x0056 + i), RegisterSize.u16, RegisterType.RO, null, false));
                registers.Add(string.Format("UI{0}_TEMP", i), new Reg(2, (ushort)(0x005E + i), RegisterSize.s16, RegisterType.RO, null, false));
                registers.Add(string.Format("UI{0}_RESISTANCE", i), new Reg(2, (ushort)(0x0066 + 2 * i), RegisterSize.u32, RegisterType.RO, null, false));
            }

            // Live analog output values, one word each from 0x0078, so AO5 is at 0x007D.
            for (int i = 0; i < noOfAO; i++) {
                registers.Add(string.Format("AO{0}_VALUE", i), new Reg(3, (ushort)(0x0078 + i), RegisterSize.u16, RegisterType.RW, null, false));
            }

            // COM1 serial settings, stored as small codes that the combo boxes convert: stop bits
            // as 1 or 2, data bits as 7 or 8, parity as 0–4 in the combo's item order, Modbus type
            // as 0 or 1.
            registers.Add("BOUD_RATE", new Reg(4, 0x0087, RegisterSize.u16, RegisterType.RW, null, false));
            registers.Add("STOP_BITS", new Reg(4, 0x0088, RegisterSize.u16, RegisterType.RW, null, false));
            registers.Add("DATA_BITS", new Reg(4, 0x0089, RegisterSize.u16, RegisterType.RW, null, false));
            registers.Add("PARITY_BITS", new Reg(4, 0x008A, RegisterSize.u16, RegisterType.RW, null, false));
            registers.Add("RESPONSE_DELAY", new Reg(4, 0x008B, RegisterSize.u16, RegisterType.RW, null, false));
            registers.Add("MODBUS_TYPE", new Reg(4, 0x008D, RegisterSize.u16, RegisterType.RW, 0u, false));
            // Both watchdog entries use address 0x008C and differ only in the leading number; the
            // two names keep them as separate entries in the map.
            registers.Add("WATCHDOG_TIME_CFG_DO", new Reg(1, 0x008C, RegisterSize.u16, RegisterType.RW, null, false));
            registers.Add("WATCHDOG_TIME_CFG_AO", new Reg(3, 0x008C, RegisterSize.u16, RegisterType.RW, null, false));

            // COM2 settings mirror COM1 with the same encodings, in their own address range
            // starting at 0x0008.
            registers.Add("BOUD_RATE2", new Reg(5, 0x0008, RegisterSize.u16, RegisterType.RW, null, false));
            registers.Add("STOP_BITS2", new Reg(5, 0x0009, RegisterSize.u16, RegisterType.RW, null, false));
            registers.Add("DATA_BITS2", new Reg(5, 0x000A, RegisterSize.u16, RegisterType.RW, null, false));
            registers.Add("PARITY_BITS2", new Reg(5, 0x000B, RegisterSize.u16, RegisterType.RW, null, false));
            registers.Add("RESPONSE_DELAY2", new Reg(5, 0x000C, RegisterSize.u16, RegisterType.RW, null, false));
            registers.Add("MODBUS_TYPE2", new Reg(5, 0x000D, RegisterSize.u16, RegisterType.RW, 0u, false));

            // Power-up defaults: two output bitmasks with the same one-bit-per-channel packing,
            // then one power-up value per analog output from 0x0090 to 0x0095.
            registers.Add("DIGITAL_OUTPUT_STATEONPOWERUP", new Reg(1, 0x008E, RegisterSize.u16, RegisterType.RW, null, false));
            registers.Add("ANALOG_OUTPUT_FLAG_STATEONPOWERUP", new Reg(3, 0x008F, RegisterSize.u16, RegisterType.RW, null, false));
            for (int i = 0; i < noOfAO; i++) {
                registers.Add(string.Format("AO{0}_VALUE_ONPOWERUP", i), new Reg(3, (ushort)(0x0090 + i), RegisterSize.u16, RegisterType.RW, null, false));
            }

            // Per-input sensor type and filter setting. The sensor-type word holds a type code in
            // its low seven bits and an option in bit 7, which the Configure handler sets. Its
            // initial 1 maps to the same type name the label shows before the first refresh.
            for (int i = 0; i < noOfUI; i++) {
                registers.Add(string.Format("UI{0}_TEMP_CFG", i), new Reg(2, (ushort)(0x0096 + i), RegisterSize.s16, RegisterType.RW, 1u, false));
                registers.Add(string.Format("UI{0}_FILTER_CFG", i), new Reg(2, (ushort)(0x009E + i), RegisterSize.u16, RegisterType.RW, null, false));
            }

            // One resolution bit per universal input. A set bit selects the 16-bit radio button
            // and a clear bit the 12-bit one.
            registers.Add("UNIVERSAL_INPUT_RESOLUTION_FLAG", new Reg(2, 0x00A6, RegisterSize.u16, RegisterType.RW, null, false));

            // Analog output type codes from 0x00A7. The refresh uses the low three bits to index a
            // six-name table, so a code of 2 shows PWM 10Hz.
            for (int i = 0; i < noOfAO; i++) {
                registers.Add(string.Format("AO{0}_CFG", i), new Reg(3, (ushort)(0x00A7 + i), RegisterSize.u16, RegisterType.RW, 0u, false));
            }
        }

        /// <summary>
        /// BACnet counterpart of CreateRegisters. It adds one entry that reads the firmware
        /// revision property of this device's device object, addressed with bacnetId, which the
        /// constructor sets before calling here. The size and access arguments come in the opposite
        /// order from the Modbus Reg constructor.
        /// </summary>
        protected void CreateBacnetObjects() {
            registers.Add("FIRMWARE-VERSION", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId),
                BacnetPropertyIds.PROP_FIRMWARE_REVISION, RegisterType.RO, RegisterSize.u16, null, false));
        }

        /// <summary>
        /// Builds the whole UI as one TabControl. The non-BACnet branch adds seven tabs in a fixed
        /// order: DI, DO, UI, AO, COM1, COM2, Information. Their indices 0–6 are the page numbers
        /// the refresh methods switch on, so reordering tabs means changing those cases as well.
        /// Controls are later found by name through a recursive search that takes the first match,
        /// so every name must be unique across the whole tree.
        /// </summary>
        protected void CreateControls() {
            CreatePanel();

            TabControl tc = new TabControl();
            tc.Name = "TabControl"; tc.Dock = DockStyle.Fill;
            // Keeps the inherited currentPage equal to the selected tab index, which uses the same
            // numbering as the page cases in the refresh methods.
            tc.SelectedIndexChanged += (a, b) => currentPage = tc.SelectedIndex;

            // Modbus, USB and TCP modules get the full I/O tabs; the else branch builds only the
            // BACnet information tab.
            if (!isBacnetModule) {
                //Page 0
                //DI
                TabPage tpDI = new Widgets.Components.FocusableTabPage();
                tpDI.Name = "tpDI"; tpDI.Text = "Digital Inputs";
                tc.TabPages.Add(tpDI);

                TableLayoutPanel diGrid = new Widgets.Components.FocusableTableLayoutPanel();
                // Four auto-sized columns: name, LED state, counter text box and reset toggle.
                diGrid.Name = "tlpDI"; diGrid.AutoSize = true; diGrid.ColumnCount = 4; for (int i = 0; i < diGrid.ColumnCount; i++) { diGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize)); }
                diGrid.Padding = new Padding(10); diGrid.Location = new Point(0, 0);
                // One header row plus one row per input. Data rows are placed at i + 1, so row 0
                // keeps the headers.
                diGrid.RowCount = 1 + noOfDI; for (int i = 0; i < diGrid.RowCount; i++) { diGrid.RowStyles.Add(new RowStyle(SizeType.AutoSize)); }

                Label lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Input Name"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; diGrid.Controls.Add(lbl, 0, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Input State"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; diGrid.Controls.Add(lbl, 1, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Counter"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; diGrid.Controls.Add(lbl, 2, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Counter Reset"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; diGrid.Controls.Add(lbl, 3, 0);

                // Control names use the zero-based index (DI0Counter), while visible labels count
                // from 1 (Input 1). The handlers and refresh code depend on the zero-based names.
                for (int i = 0; i < noOfDI; i++) {
                    lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    lbl.Name = string.Format("DIName{0}", i + 1); lbl.Text = string.Format("Input {0}", i + 1); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; diGrid.Controls.Add(lbl, 0, i + 1);

                    // The Anchor set first is replaced a line later by None, which centres the LED
                    // in its cell.
                    SFAR.LED.LED led = new SFAR.LED.LED(); led.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    led.Name = string.Format("DI{0}State", i); led.ColorOn = Color.LimeGreen; led.Anchor = System.Windows.Forms.AnchorStyles.None; diGrid.Controls.Add(led, 1, i + 1);

                    TextBox tb = new Widgets.Components.BackColorChangingTextBox(); tb.AutoSize = true; tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb.Name = string.Format("DI{0}Counter", i); tb.Text = "0";
                    // Focus on a counter box marks its register Blocked, so the status-aware
                    // refresh stops overwriting what is being typed. The index is the single
                    // character after the DI prefix: 'DI3Counter'.Substring(2, 1) is '3'. The
                    // entry is read, changed and stored back under the same key.
                    tb.Enter += (s, e) => { short curId = Convert.ToInt16(((TextBox)s).Name.Substring(2, 1)); Reg r = registers[string.Format("DI{0}_COUNTER", curId)];
                                            r.status = RegisterStatus.Blocked; registers[string.Format("DI{0}_COUNTER", curId)] = r; };
                    // Leaving the box commits the edit: the status becomes Changed and the text is
                    // parsed as uint. Text that fails to parse, such as an empty box or a negative
                    // number, stores 0, because TryParse sets its out value to 0 on failure.
                    tb.Leave += (s, e) => { short curId = Convert.ToInt16(((TextBox)s).Name.Substring(2, 1)); Reg r = registers[string.Format("DI{0}_COUNTER", curId)];
                                            r.status = RegisterStatus.Changed; uint val = 0; uint.TryParse(((TextBox)s).Text, out val); r.value = val; registers[string.Format("DI{0}_COUNTER", curId)] = r; };
                    diGrid.Controls.Add(tb, 2, i + 1);

                    // Reset toggles use button appearance, so the checked state shows as a pressed
                    // button captioned ON or OFF.
                    CheckBox chkbx = new CheckBox(); chkbx.AutoSize = true; chkbx.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    chkbx.Name = string.Format("DI{0}Reset", i); chkbx.Appearance = Appearance.Button; chkbx.Text = "OFF"; chkbx.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    // The caption is switched before the silentUpdate check. Captions therefore
                    // follow programmatic refreshes too, while only user clicks mark the register
                    // Changed.
                    chkbx.CheckedChanged += (a, b) => {
                        if (((CheckBox)a).Checked) ((CheckBox)a).Text = "ON";
                        else ((CheckBox)a).Text = "OFF";
                        if (silentUpdate) return;
                        Control.ControlCollection controls = GetControls().Controls;
                        ushort val = 0;
                        // Rebuilds the whole reset mask from all four toggles rather than flipping
                        // one bit, so the register matches every toggle at once. Example: DI0 and
                        // DI2 checked gives 1 | 4 = 5.
                        for (byte j = 0; j < noOfDI; j++) {
                            if (((CheckBox)controls.Find(string.Format("DI{0}Reset", j), true)[0]).Checked) val |= (ushort)(1 << j);
                        }
                        Reg reg = registers[string.Format("COUNTER_RESET_FLAG")];
                        reg.value = val; reg.status = RegisterStatus.Changed;
                        registers[string.Format("COUNTER_RESET_FLAG")] = reg;
                    };
                    diGrid.Controls.Add(chkbx, 3, i + 1);
                }

                tpDI.Controls.Add(diGrid);
                //DI

                //DO
                TabPage tpDO = new Widgets.Components.FocusableTabPage();
                tpDO.Name = "tpDO"; tpDO.Text = "Digital Outputs";
                tc.TabPages.Add(tpDO);

                // Three auto-sized columns: name, live output toggle and power-up default toggle.
                TableLayoutPanel doGrid = new Widgets.Components.FocusableTableLayoutPanel();
                doGrid.Name = "tlpDO"; doGrid.AutoSize = true; doGrid.ColumnCount = 3; for (int i = 0; i < doGrid.ColumnCount; i++) { doGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize)); }
                doGrid.Padding = new Padding(10); doGrid.Location = new Point(0, 0);
                // Two rows beyond the outputs: the header row and a last row at index noOfDO + 1
                // for the watchdog setting.
                doGrid.RowCount = 2 + noOfDO; for (int i = 0; i < doGrid.RowCount; i++) { doGrid.RowStyles.Add(new RowStyle(SizeType.AutoSize)); }

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Output Name"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; doGrid.Controls.Add(lbl, 0, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Output State"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; doGrid.Controls.Add(lbl, 1, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Default state of\ndigital outputs"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; doGrid.Controls.Add(lbl, 2, 0);

                for (int i = 0; i < noOfDO; i++) {
                    lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    lbl.Name = string.Format("DOName{0}", i + 1); lbl.Text = string.Format("Output {0}", i + 1); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; doGrid.Controls.Add(lbl, 0, i + 1);

                    CheckBox chkbx = new CheckBox(); chkbx.AutoSize = true; chkbx.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    chkbx.Name = string.Format("DO{0}State", i); chkbx.Appearance = Appearance.Button; chkbx.Text = "OFF"; chkbx.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    // Same pattern as the reset toggles, packing all DO states into
                    // DIGITAL_OUTPUT. With only DO3 checked the mask is 1 << 3 = 8.
                    chkbx.CheckedChanged += (a, b) => {
                        if (((CheckBox)a).Checked) ((CheckBox)a).Text = "ON";
                        else ((CheckBox)a).Text = "OFF";
                        if (silentUpdate) return;
                        Control.ControlCollection controls = GetControls().Controls;
                        ushort val = 0;
                        for (byte j = 0; j < noOfDO; j++) {
                            if (((CheckBox)controls.Find(string.Format("DO{0}State", j), true)[0]).Checked) val |= (ushort)(1 << j);
                        }
                        Reg reg = registers["DIGITAL_OUTPUT"];
                        reg.value = val; reg.status = RegisterStatus.Changed;
                        registers["DIGITAL_OUTPUT"] = reg;
                    };
                    doGrid.Controls.Add(chkbx, 1, i + 1);

                    // The second toggle in each row feeds DIGITAL_OUTPUT_STATEONPOWERUP with the
                    // same packing. The chkbx variable is reused, but each handler reads its
                    // sender and finds the other boxes by name, so the earlier toggle's handler
                    // keeps working on its own box.
                    chkbx = new CheckBox(); chkbx.AutoSize = true; chkbx.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    chkbx.Name = string.Format("DO{0}DefState", i); chkbx.Appearance = Appearance.Button; chkbx.Text = "OFF"; chkbx.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    chkbx.CheckedChanged += (a, b) => {
                        if (((CheckBox)a).Checked) ((CheckBox)a).Text = "ON";
                        else ((CheckBox)a).Text = "OFF";
                        if (silentUpdate) return;
                        Control.ControlCollection controls = GetControls().Controls;
                        ushort val = 0;
                        for (byte j = 0; j < noOfDO; j++) {
                            if (((CheckBox)controls.Find(string.Format("DO{0}DefState", j), true)[0]).Checked) val |= (ushort)(1 << j);
                        }
                        Reg reg = registers["DIGITAL_OUTPUT_STATEONPOWERUP"];
                        reg.value = val; reg.status = RegisterStatus.Changed;
                        registers["DIGITAL_OUTPUT_STATEONPOWERUP"] = reg;
                    };
                    doGrid.Controls.Add(chkbx, 2, i + 1);
                }

                // The watchdog row sits below the last output row, at index noOfDO + 1.
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Watchdog time [s]"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; doGrid.Controls.Add(lbl, 0, noOfDO + 1);
                TextBox wd_do = new Widgets.Components.BackColorChangingTextBox(); wd_do.AutoSize = true; wd_do.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                wd_do.Name = string.Format("watchdog_do"); wd_do.Text = "10000";
                // Focus blocks refresh of WATCHDOG_TIME_CFG_DO, so typed text survives polling.
                wd_do.Enter += (s, e) => { Reg r = registers[string.Format("WATCHDOG_TIME_CFG_DO")]; r.status = RegisterStatus.Blocked; registers["WATCHDOG_TIME_CFG_DO"] = r; };
                // On leave the text is parsed as ushort. Anything unparseable or above 65535
                // stores 0, and the register is marked Changed either way.
                wd_do.Leave += (s, e) => { Reg r = registers[string.Format("WATCHDOG_TIME_CFG_DO")]; r.status = RegisterStatus.Changed; ushort val = 0; ushort.TryParse(((TextBox)s).Text, out val); r.value = val; registers["WATCHDOG_TIME_CFG_DO"] = r; };
                doGrid.Controls.Add(wd_do, 1, noOfDO + 1);

                tpDO.Controls.Add(doGrid);
                //DO

                //UI
                TabPage tpUI = new Widgets.Components.FocusableTabPage();
                tpUI.Name = "tpUI"; tpUI.Text = "Universal Inputs";
                tc.TabPages.Add(tpUI);

                TableLayoutPanel uiGrid = new Widgets.Components.FocusableTableLayoutPanel();
                // Nine columns: name, LED, voltage, temperature, resistance, current type name,
                // Configure button, filter box, and a nested panel holding the resolution radio
                // buttons.
                uiGrid.Name = "tlpUI"; uiGrid.AutoSize = true; uiGrid.ColumnCount = 9; for (int i = 0; i < uiGrid.ColumnCount; i++) { uiGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize)); }
                uiGrid.Padding = new Padding(10); uiGrid.Location = new Point(0, 0);
                uiGrid.RowCount = 1 + noOfUI; for (int i = 0; i < uiGrid.RowCount; i++) { uiGrid.RowStyles.Add(new RowStyle(SizeType.AutoSize)); }

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Input Name"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; uiGrid.Controls.Add(lbl, 0, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Input\nState"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; uiGrid.Controls.Add(lbl, 1, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Voltage"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; uiGrid.Controls.Add(lbl, 2, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Temperature"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; uiGrid.Controls.Add(lbl, 3, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Resistance"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; uiGrid.Controls.Add(lbl, 4, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Actual Type"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; uiGrid.Controls.Add(lbl, 5, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Configuration"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; uiGrid.Controls.Add(lbl, 6, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Filter [s]"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; uiGrid.Controls.Add(lbl, 7, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Resolution"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; uiGrid.Controls.Add(lbl, 8, 0);

                for (int i = 0; i < noOfUI; i++) {
                    lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    lbl.Name = string.Format("UIName{0}", i + 1); lbl.Text = string.Format("UI {0}", i + 1); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; uiGrid.Controls.Add(lbl, 0, i + 1);

                    // The LED is lit from this input's bit in UNIVERSAL_INPUT_FLAG during refresh.
                    SFAR.LED.LED led = new SFAR.LED.LED();
                    led.Name = string.Format("UI{0}State", i); led.ColorOn = Color.LimeGreen; led.Anchor = AnchorStyles.None; uiGrid.Controls.Add(led, 1, i + 1);

                    // The voltage, temperature and resistance labels are display-only and are
                    // filled only by the refresh methods. Their names carry the zero-based index.
                    lbl = new Label(); lbl.AutoSize = true; lbl.TextAlign = ContentAlignment.MiddleCenter; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    lbl.Name = string.Format("UI{0}Voltage", i); lbl.Text = "0 mV"; uiGrid.Controls.Add(lbl, 2, i + 1);

                    lbl = new Label(); lbl.AutoSize = true; lbl.TextAlign = ContentAlignment.MiddleCenter; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    lbl.Name = string.Format("UI{0}Temperature", i); lbl.Text = "0 °C"; uiGrid.Controls.Add(lbl, 3, i + 1);

                    lbl = new Label(); lbl.AutoSize = true; lbl.TextAlign = ContentAlignment.MiddleCenter; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    lbl.Name = string.Format("UI{0}Resistance", i); lbl.Text = "0 Ω"; lbl.Width = 20; uiGrid.Controls.Add(lbl, 4, i + 1);

                    // Type-name label. Both the Configure dialog and the refresh methods overwrite
                    // it.
                    lbl = new Label(); lbl.AutoSize = true; lbl.TextAlign = ContentAlignment.MiddleCenter; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    lbl.Name = string.Format("UI{0}CfgLbl", i); lbl.Text = "10K3A1 NTC B=3975K"; uiGrid.Controls.Add(lbl, 5, i + 1);

                    Button btn = new Button(); btn.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    btn.Name = string.Format("UI{0}Cfg", i); btn.Text = "Configure";
                    // Opens the sensor-type dialog seeded with the current UI{n}_TEMP_CFG value.
                    // On OK, it turns the chosen list index into the register code. Cancel leaves
                    // the register and label untouched. Unlike the AO Configure button, this one
                    // does not mark the register Blocked while the dialog is open.
                    btn.Click += (s, e) => {
                        short curId = Convert.ToInt16(((Button)s).Name.Substring(2, 1));
                        Reg reg = registers[string.Format("UI{0}_TEMP_CFG", curId)];
                        UIConfig uiFrom = new UIConfig(Convert.ToUInt16(reg.value));
                        if (uiFrom.ShowDialog() == DialogResult.OK) {
                            // List index to code: indices 0–10 are stored unchanged; 11 and 12 are
                            // shifted by 5 to 16 and 17; 13 and above are shifted by 241, so 13
                            // becomes 254 and 14 becomes 255.
                            if (uiFrom.comboBox1.SelectedIndex < 11)
                                reg.value = uiFrom.comboBox1.SelectedIndex;
                            else if (uiFrom.comboBox1.SelectedIndex < 13) reg.value = uiFrom.comboBox1.SelectedIndex + 5;
                            else reg.value = uiFrom.comboBox1.SelectedIndex + 241;
                            // The dialog's check box adds 128 (bit 7), but only to codes below
                            // 128. Index 1 with the box checked stores 129, while codes 254 and
                            // 255 already have bit 7 set and are left as they are.
                            if (Convert.ToUInt16(reg.value) < 128 && uiFrom.checkBox1.Checked) reg.value = Convert.ToUInt16(reg.value) + 128;
                            reg.status = RegisterStatus.Changed;
                            registers[string.Format("UI{0}_TEMP_CFG", curId)] = reg;
                            ((Label)GetControls().Controls.Find(string.Format("UI{0}CfgLbl", curId), true)[0]).Text = uiFrom.comboBox1.SelectedItem.ToString();
                        }
                    };
                    uiGrid.Controls.Add(btn, 6, i + 1);

                    // Filter box, using the same focus protocol as the other numeric fields and
                    // writing UI{n}_FILTER_CFG.
                    TextBox tb = new Widgets.Components.BackColorChangingTextBox(); tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb.Name = string.Format("UI{0}Filter", i); tb.Text = "0"; tb.Width = 20; uiGrid.Controls.Add(tb, 7, i + 1);
                    // The index is read from one character: 'UI5Filter'.Substring(2, 1) is '5'.
                    // Focus blocks refresh of that input's filter register.
                    tb.Enter += (s, e) => { short curId = Convert.ToInt16(((TextBox)s).Name.Substring(2, 1)); Reg r = registers[string.Format("UI{0}_FILTER_CFG", curId)];
                                            r.status = RegisterStatus.Blocked; registers[string.Format("UI{0}_FILTER_CFG", curId)] = r; };
                    // Commits on leave as ushort. Unparseable or out-of-range text stores 0.
                    tb.Leave += (s, e) => { short curId = Convert.ToInt16(((TextBox)s).Name.Substring(2, 1)); Reg r = registers[string.Format("UI{0}_FILTER_CFG", curId)];
                                            r.status = RegisterStatus.Changed; ushort cfg = 0; ushort.TryParse(((TextBox)s).Text, out cfg); r.value = cfg; registers[string.Format("UI{0}_FILTER_CFG", curId)] = r; };

                    // Gives each row its own two-cell panel. WinForms radio buttons in one
                    // container uncheck each other, so each input's pair must sit in a separate
                    // container; otherwise all sixteen buttons in uiGrid would form one group.
                    TableLayoutPanel resGrid = new TableLayoutPanel();
                    resGrid.AutoSize = true; resGrid.ColumnCount = 2; resGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize)); resGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                    resGrid.Padding = new Padding(1); resGrid.Location = new Point(0, 0);
                    resGrid.RowCount = 1; resGrid.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                    RadioButton opt = new RadioButton(); opt.AutoSize = true; opt.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    // Only the 12-bit button has a handler. Choosing either button of a pair
                    // changes the 12-bit button's Checked state, so this one handler sees every
                    // switch. It rebuilds the mask from every input's 16-bit button: UI1 and UI4
                    // at 16 bit gives 2 | 16 = 18. Checked is set before the handler is attached,
                    // so building the form fires nothing.
                    opt.Name = string.Format("UI{0}Resolution12", i); opt.Checked = true; opt.Text = "12 bit"; opt.CheckedChanged += (s, e) => {
                        if (silentUpdate) return;
                        Control.ControlCollection controls = GetControls().Controls;
                        ushort val = 0;
                        for (byte j = 0; j < noOfUI; j++) {
                            if (((RadioButton)controls.Find(string.Format("UI{0}Resolution16", j), true)[0]).Checked) val |= (ushort)(1 << j);
                        }
                        Reg reg = registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"];
                        reg.value = val; reg.status = RegisterStatus.Changed;
                        registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"] = reg;
                    };
                    resGrid.Controls.Add(opt, 0, 0);

                    // The 16-bit button needs no handler of its own; its Checked state is what the
                    // resolution mask reads.
                    opt = new RadioButton(); opt.AutoSize = true; opt.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    opt.Name = string.Format("UI{0}Resolution16", i); opt.Text = "16 bit";
                    resGrid.Controls.Add(opt, 1, 0);

                    uiGrid.Controls.Add(resGrid, 8, i + 1);
                }
                tpUI.Controls.Add(uiGrid);
                //UI

                //AO
                TabPage tpAO = new Widgets.Components.FocusableTabPage();
                tpAO.Name = "tpAO"; tpAO.Text = "Analog Outputs";
                tc.TabPages.Add(tpAO);

                TableLayoutPanel aoGrid = new Widgets.Components.FocusableTableLayoutPanel();
                // Seven columns: name, output toggle, value box, power-up toggle, power-up value
                // box, type name and Configure button.
                aoGrid.Name = "tlpAO"; aoGrid.AutoSize = true; aoGrid.ColumnCount = 7; for (int i = 0; i < aoGrid.ColumnCount; i++) { aoGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize)); }
                aoGrid.Padding = new Padding(10); aoGrid.Location = new Point(0, 0);
                // As on the DO page, the extra row at noOfAO + 1 holds the watchdog field.
                aoGrid.RowCount = 2 + noOfAO; for (int i = 0; i < aoGrid.RowCount; i++) { aoGrid.RowStyles.Add(new RowStyle(SizeType.AutoSize)); }

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Output Name"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; aoGrid.Controls.Add(lbl, 0, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Output State"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; aoGrid.Controls.Add(lbl, 1, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Output Value"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; aoGrid.Controls.Add(lbl, 2, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Default state of the\nanalog outputs (digital)"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; aoGrid.Controls.Add(lbl, 3, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Default state\nof the analog output"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; aoGrid.Controls.Add(lbl, 4, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Actual Type"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; aoGrid.Controls.Add(lbl, 5, 0);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = "Configuration"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; aoGrid.Controls.Add(lbl, 6, 0);

                for (int i = 0; i < noOfAO; i++) {
                    lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    lbl.Name = string.Format("AOName{0}", i + 1); lbl.Text = string.Format("Output {0}", i + 1); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; aoGrid.Controls.Add(lbl, 0, i + 1);

                    CheckBox chkbx = new CheckBox(); chkbx.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    chkbx.Name = string.Format("AO{0}State", i); chkbx.AutoSize = true; chkbx.Appearance = Appearance.Button; chkbx.Text = "OFF"; chkbx.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    // Packs all AO toggles into ANALOG_OUTPUT_FLAG. AO0 and AO5 checked gives 1 |
                    // 32 = 33.
                    chkbx.CheckedChanged += (a, b) => {
                        if (((CheckBox)a).Checked) ((CheckBox)a).Text = "ON";
                        else ((CheckBox)a).Text = "OFF";
                        if (silentUpdate) return;
                        Control.ControlCollection controls = GetControls().Controls;
                        ushort val = 0;
                        for (byte j = 0; j < noOfAO; j++) {
                            if (((CheckBox)controls.Find(string.Format("AO{0}State", j), true)[0]).Checked) val |= (ushort)(1 << j);
                        }
                        Reg reg = registers["ANALOG_OUTPUT_FLAG"];
                        reg.value = val; reg.status = RegisterStatus.Changed;
                        registers["ANALOG_OUTPUT_FLAG"] = reg;
                    };
                    aoGrid.Controls.Add(chkbx, 1, i + 1);

                    TextBox tb = new Widgets.Components.BackColorChangingTextBox(); tb.AutoSize = true; tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb.Name = string.Format("AO{0}Value", i); tb.Text = "0"; tb.Width = 20;
                    // Value box. The index comes from 'AO2Value'.Substring(2, 1). On leave the
                    // text is parsed as uint, and unparseable text stores 0.
                    tb.Enter += (s, e) => { short curId = Convert.ToInt16(((TextBox)s).Name.Substring(2, 1)); Reg r = registers[string.Format("AO{0}_VALUE", curId)];
                                            r.status = RegisterStatus.Blocked; registers[string.Format("AO{0}_VALUE", curId)] = r; };
                    tb.Leave += (s, e) => { short curId = Convert.ToInt16(((TextBox)s).Name.Substring(2, 1)); Reg r = registers[string.Format("AO{0}_VALUE", curId)];
                                            r.status = RegisterStatus.Changed; uint val = 0; uint.TryParse(((TextBox)s).Text, out val); r.value = val; registers[string.Format("AO{0}_VALUE", curId)] = r; };
                    aoGrid.Controls.Add(tb, 2, i + 1);

                    chkbx = new CheckBox(); chkbx.Name = string.Format("AO{0}DefState", i); chkbx.AutoSize = true; chkbx.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    chkbx.Appearance = Appearance.Button; chkbx.Text = "OFF"; chkbx.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    // Power-up toggles feed ANALOG_OUTPUT_FLAG_STATEONPOWERUP with the same
                    // packing as the live toggles.
                    chkbx.CheckedChanged += (a, b) => {
                        if (((CheckBox)a).Checked) ((CheckBox)a).Text = "ON";
                        else ((CheckBox)a).Text = "OFF";
                        if (silentUpdate) return;
                        Control.ControlCollection controls = GetControls().Controls;
                        ushort val = 0;
                        for (byte j = 0; j < noOfAO; j++) {
                            if (((CheckBox)controls.Find(string.Format("AO{0}DefState", j), true)[0]).Checked) val |= (ushort)(1 << j);
                        }
                        Reg reg = registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"];
                        reg.value = val; reg.status = RegisterStatus.Changed;
                        registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"] = reg;
                    };
                    aoGrid.Controls.Add(chkbx, 3, i + 1);

                    tb = new Widgets.Components.BackColorChangingTextBox(); tb.AutoSize = true; tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    tb.Name = string.Format("AO{0}DefValue", i); tb.Text = "0"; tb.Width = 20;
                    // Power-up value box. It writes AO{n}_VALUE_ONPOWERUP with the same
                    // Blocked-then-Changed protocol.
                    tb.Enter += (s, e) => { short curId = Convert.ToInt16(((TextBox)s).Name.Substring(2, 1)); Reg r = registers[string.Format("AO{0}_VALUE_ONPOWERUP", curId)];
                                            r.status = RegisterStatus.Blocked; registers[string.Format("AO{0}_VALUE_ONPOWERUP", curId)] = r; };
                    tb.Leave += (s, e) => { short curId = Convert.ToInt16(((TextBox)s).Name.Substring(2, 1)); Reg reg = registers[string.Format("AO{0}_VALUE_ONPOWERUP", curId)];
                                            reg.status = RegisterStatus.Changed; uint val = 0; uint.TryParse(((TextBox)s).Text, out val); reg.value = val;
                                            registers[string.Format("AO{0}_VALUE_ONPOWERUP", curId)] = reg; };
                    aoGrid.Controls.Add(tb, 4, i + 1);

                    lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    // Starts with the name for type code 0. The refresh methods or the Configure
                    // dialog replace it.
                    lbl.Name = string.Format("AO{0}CfgLbl", i); lbl.Text = string.Format("0-10V"); lbl.TextAlign = ContentAlignment.MiddleCenter; aoGrid.Controls.Add(lbl, 5, i + 1);

                    Button btn = new Button(); btn.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    btn.Name = string.Format("AO{0}Cfg", i); btn.Text = "Configure";
                    // Configure button for the analog output type. Before the modal dialog opens,
                    // it marks AO{n}_CFG Blocked, and it settles the status after the dialog
                    // closes, whatever the result.
                    btn.Click += (s, e) => {
                        short curId = Convert.ToInt16(((Button)s).Name.Substring(2, 1));
                        Reg reg = registers[string.Format("AO{0}_CFG", curId)];
                        AOConfig aoForm = new AOConfig(false, Convert.ToUInt16(reg.value), true);
                        reg.status = RegisterStatus.Blocked; registers[string.Format("AO{0}_CFG", curId)] = reg;
                        if (aoForm.ShowDialog() == DialogResult.OK) {
                            // The stored code is the list index itself, so the dialog's item order
                            // must match the name table used on refresh; index 3 shows as PWM
                            // 100Hz.
                            reg.value = aoForm.comboBox1.SelectedIndex;
                            reg.status = RegisterStatus.Changed; registers[string.Format("AO{0}_CFG", curId)] = reg;
                            ((Label)GetControls().Controls.Find(string.Format("AO{0}CfgLbl", curId), true)[0]).Text = aoForm.comboBox1.SelectedItem.ToString();
                        } else {
                            // Cancel sets the status to Unblocked, not back to whatever status the
                            // register had before the click.
                            reg.status = RegisterStatus.Unblocked; registers[string.Format("AO{0}_CFG", curId)] = reg;
                        }
                    };
                    aoGrid.Controls.Add(btn, 6, i + 1);
                }

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Watchdog time [s]"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; aoGrid.Controls.Add(lbl, 0, noOfAO + 1);
                // The wd_do variable is reused for the AO watchdog box. Its handlers name
                // WATCHDOG_TIME_CFG_AO directly, so the DO box and its handlers are unaffected.
                wd_do = new Widgets.Components.BackColorChangingTextBox(); wd_do.AutoSize = true; wd_do.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                wd_do.Name = string.Format("watchdog_ao"); wd_do.Text = "10000";
                wd_do.Enter += (s, e) => { Reg r = registers[string.Format("WATCHDOG_TIME_CFG_AO")]; r.status = RegisterStatus.Blocked; registers["WATCHDOG_TIME_CFG_AO"] = r; };
                wd_do.Leave += (s, e) => { Reg r = registers[string.Format("WATCHDOG_TIME_CFG_AO")]; r.status = RegisterStatus.Changed; ushort val = 0; ushort.TryParse(((TextBox)s).Text, out val); r.value = val; registers["WATCHDOG_TIME_CFG_AO"] = r; };
                aoGrid.Controls.Add(wd_do, 1, noOfAO + 1);


                tpAO.Controls.Add(aoGrid);
                //AO

                //COM 1
                TabPage tpCOMM = new Widgets.Components.FocusableTabPage();
                tpCOMM.Name = "tpCOMM"; tpCOMM.Text = "COM1 Communication";
                tc.TabPages.Add(tpCOMM);

                TableLayoutPanel stcommGrid = new Widgets.Components.FocusableTableLayoutPanel();
                // The COM1 grid takes the inherited DeviceInformationWidth. Eleven auto-sized rows
                // are created, but only rows 1–6 are filled, which leaves row 0 empty.
                stcommGrid.Name = "tlpCOMM"; stcommGrid.AutoSize = true; stcommGrid.Width = DeviceInformationWidth; stcommGrid.ColumnCount = 3; for (int i = 0; i < stcommGrid.ColumnCount; i++) { stcommGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize)); }
                stcommGrid.Padding = new Padding(10); stcommGrid.Location = new Point(0, 0);
                stcommGrid.RowCount = 7 + 4; for (int i = 0; i < stcommGrid.RowCount; i++) { stcommGrid.RowStyles.Add(new RowStyle(SizeType.AutoSize)); }

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("User Baudrate"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stcommGrid.Controls.Add(lbl, 0, 1);
                TextBox baudrate = new Widgets.Components.BackColorChangingTextBox(); baudrate.AutoSize = true; baudrate.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                baudrate.Name = string.Format("baudrate"); baudrate.Text = "0";
                // Shows the entered number times ten as the effective rate: text 960 shows '9600
                // baud'. Any conversion error, such as empty or non-numeric text, is swallowed,
                // and the label keeps its previous text.
                baudrate.TextChanged += (s, e) => {
                    try {
                        ((Label)GetControls().Controls.Find("baudrateLbl", true)[0]).Text = string.Format("{0} baud", Convert.ToUInt32(((TextBox)s).Text) * 10);
                    } catch { }
                };
                baudrate.Enter += (s, e) => { Reg r = registers[string.Format("BOUD_RATE")]; r.status = RegisterStatus.Blocked; registers["BOUD_RATE"] = r; };
                // Unlike the other numeric boxes, a failed parse here does not store 0. It puts
                // the register's current value back into the box, and the status still becomes
                // Changed.
                baudrate.Leave += (s, e) => { Reg r = registers[string.Format("BOUD_RATE")]; r.status = RegisterStatus.Changed; ushort val = 0; 
                    if (ushort.TryParse(((TextBox)s).Text, out val)) r.value = val; else ((TextBox)s).Text = Convert.ToString(r.value); registers["BOUD_RATE"] = r; };
                stcommGrid.Controls.Add(baudrate, 1, 1);

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Name = "baudrateLbl"; lbl.Text = string.Format("0 baud"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stcommGrid.Controls.Add(lbl, 2, 1);

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Stop bits"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stcommGrid.Controls.Add(lbl, 0, 2);
                ComboBox stopBits = new ComboBox(); stopBits.Items.Add("1"); stopBits.Items.Add("2"); stopBits.AutoSize = true; stopBits.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // SelectedIndex is set before the handlers are attached, so the initial selection
                // fires nothing.
                stopBits.SelectedIndex = 0; stopBits.Name = string.Format("stopbits");
                stopBits.Enter += (s, e) => { Reg r = registers[string.Format("STOP_BITS")]; r.status = RegisterStatus.Blocked; registers["STOP_BITS"] = r; };
                // Combo changes commit at once instead of waiting for Leave. Index 0 ('1') stores
                // 1 and index 1 ('2') stores 2.
                stopBits.SelectedIndexChanged += (s, e) => {
                    if (silentUpdate) return;
                    Reg r = registers[string.Format("STOP_BITS")]; r.status = RegisterStatus.Changed; ushort val = (ushort)(((ComboBox)s).SelectedIndex + 1); r.value = val; registers["STOP_BITS"] = r;
                };
                stcommGrid.Controls.Add(stopBits, 1, 2);

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Data bits"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stcommGrid.Controls.Add(lbl, 0, 3);
                ComboBox dataBits = new ComboBox(); dataBits.Items.Add("7"); dataBits.Items.Add("8"); dataBits.AutoSize = true; dataBits.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                dataBits.SelectedIndex = 1; dataBits.Name = string.Format("databits");
                dataBits.Enter += (s, e) => { Reg r = registers[string.Format("DATA_BITS")]; r.status = RegisterStatus.Blocked; registers["DATA_BITS"] = r; };
                dataBits.SelectedIndexChanged += (s, e) => {
                    if (silentUpdate) return;
                    // Data bits are stored as index + 7: '7' stores 7 and '8' stores 8.
                    Reg r = registers[string.Format("DATA_BITS")]; r.status = RegisterStatus.Changed; ushort val = (ushort)(((ComboBox)s).SelectedIndex + 7); r.value = val; registers["DATA_BITS"] = r;
                };
                stcommGrid.Controls.Add(dataBits, 1, 3);

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Parity bits"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stcommGrid.Controls.Add(lbl, 0, 4);
                ComboBox parity = new ComboBox(); parity.Items.Add("None"); parity.Items.Add("Odd"); parity.Items.Add("Even"); parity.Items.Add("Allways 1"); parity.Items.Add("Allways 0"); parity.AutoSize = true; parity.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                parity.SelectedIndex = 0; parity.Name = string.Format("parity");
                parity.Enter += (s, e) => { Reg r = registers[string.Format("PARITY_BITS")]; r.status = RegisterStatus.Blocked; registers["PARITY_BITS"] = r; };
                parity.SelectedIndexChanged += (s, e) => {
                    if (silentUpdate) return;
                    // Parity is stored as the raw list index, from 0 for None to 4 for the last
                    // item.
                    Reg r = registers[string.Format("PARITY_BITS")]; r.status = RegisterStatus.Changed; ushort val = (ushort)(((ComboBox)s).SelectedIndex); r.value = val; registers["PARITY_BITS"] = r;
                };
                stcommGrid.Controls.Add(parity, 1, 4);

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Modbus type"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stcommGrid.Controls.Add(lbl, 0, 5);
                ComboBox modbusType = new ComboBox(); modbusType.Items.Add("RTU"); modbusType.Items.Add("ASCII"); modbusType.AutoSize = true; modbusType.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                modbusType.SelectedIndex = 0; modbusType.Name = "MODBUS_TYPE";
                modbusType.Enter += (s, e) => { Reg r = registers[string.Format("MODBUS_TYPE")]; r.status = RegisterStatus.Blocked; registers["MODBUS_TYPE"] = r; };
                modbusType.SelectedIndexChanged += (s, e) => {
                    if (silentUpdate) return;
                    // RTU stores 0 and ASCII stores 1.
                    Reg r = registers[string.Format("MODBUS_TYPE")]; r.status = RegisterStatus.Changed; ushort val = (ushort)(((ComboBox)s).SelectedIndex); r.value = val; registers["MODBUS_TYPE"] = r;
                };
                stcommGrid.Controls.Add(modbusType, 1, 5);

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Response delay [ms]"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stcommGrid.Controls.Add(lbl, 0, 6);
                TextBox responseDelay = new Widgets.Components.BackColorChangingTextBox(); responseDelay.AutoSize = true; responseDelay.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                responseDelay.Name = string.Format("response"); responseDelay.Text = "0";
                responseDelay.Enter += (s, e) => { Reg r = registers[string.Format("RESPONSE_DELAY")]; r.status = RegisterStatus.Blocked; registers["RESPONSE_DELAY"] = r; };
                // Response delay commits as ushort on leave; unparseable text stores 0.
                responseDelay.Leave += (s, e) => { Reg r = registers[string.Format("RESPONSE_DELAY")]; r.status = RegisterStatus.Changed; ushort val = 0; ushort.TryParse(((TextBox)s).Text, out val); r.value = val; registers["RESPONSE_DELAY"] = r; };
                stcommGrid.Controls.Add(responseDelay, 1, 6);


                tpCOMM.Controls.Add(stcommGrid);
                //COM1

                //COM 2
                TabPage tpCOMM2 = new Widgets.Components.FocusableTabPage();
                tpCOMM2.Name = "tpCOMM2"; tpCOMM2.Text = "COM2 Communication";
                tc.TabPages.Add(tpCOMM2);

                TableLayoutPanel com2Grid = new Widgets.Components.FocusableTableLayoutPanel();
                // COM2 repeats the COM1 layout and encodings against the registers ending in 2.
                // Its style loops take their counts from the COM1 grid, which has the same 3
                // columns and 11 rows.
                com2Grid.Name = "tlpCOMM2"; com2Grid.AutoSize = true; com2Grid.ColumnCount = 3; for (int i = 0; i < stcommGrid.ColumnCount; i++) { com2Grid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize)); }
                com2Grid.Padding = new Padding(10); com2Grid.Location = new Point(0, 0);
                com2Grid.RowCount = 7 + 4; for (int i = 0; i < stcommGrid.RowCount; i++) { com2Grid.RowStyles.Add(new RowStyle(SizeType.AutoSize)); }

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("User Baudrate"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; com2Grid.Controls.Add(lbl, 0, 1);
                TextBox baudrate2 = new Widgets.Components.BackColorChangingTextBox(); baudrate2.AutoSize = true; baudrate2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                baudrate2.Name = string.Format("baudrate2"); baudrate2.Text = "0";
                // Same times-ten rate label as COM1, here writing baudrateLbl2.
                baudrate2.TextChanged += (s, e) => {
                    try {
                        ((Label)GetControls().Controls.Find("baudrateLbl2", true)[0]).Text = string.Format("{0} baud", Convert.ToUInt32(((TextBox)s).Text) * 10);
                    } catch { }
                };
                baudrate2.Enter += (s, e) => { Reg r = registers[string.Format("BOUD_RATE2")]; r.status = RegisterStatus.Blocked; registers["BOUD_RATE2"] = r; };
                // As on COM1, a bad entry puts the previous register value back into the box.
                baudrate2.Leave += (s, e) => { Reg r = registers[string.Format("BOUD_RATE2")]; r.status = RegisterStatus.Changed; ushort val = 0; if (ushort.TryParse(((TextBox)s).Text,
                        out val)) r.value = val; else ((TextBox)s).Text = Convert.ToString(r.value); registers["BOUD_RATE2"] = r; };
                com2Grid.Controls.Add(baudrate2, 1, 1);

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Name = "baudrateLbl2"; lbl.Text = string.Format("0 baud"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; com2Grid.Controls.Add(lbl, 2, 1);

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Stop bits"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; com2Grid.Controls.Add(lbl, 0, 2);
                ComboBox stopBits2 = new ComboBox(); stopBits2.Items.Add("1"); stopBits2.Items.Add("2"); stopBits2.AutoSize = true; stopBits2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                stopBits2.SelectedIndex = 0; stopBits2.Name = string.Format("stopbits2");
                stopBits2.Enter += (s, e) => { Reg r = registers[string.Format("STOP_BITS2")]; r.status = RegisterStatus.Blocked; registers["STOP_BITS2"] = r; };
                stopBits2.SelectedIndexChanged += (s, e) => {
                    if (silentUpdate) return;
                    // The combo encodings match COM1: stop bits are index + 1, data bits index +
                    // 7, and parity and Modbus type the raw index.
                    Reg r = registers[string.Format("STOP_BITS2")]; r.status = RegisterStatus.Changed; ushort val = (ushort)(((ComboBox)s).SelectedIndex + 1); r.value = val; registers["STOP_BITS2"] = r;
                };
                com2Grid.Controls.Add(stopBits2, 1, 2);

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Data bits"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; com2Grid.Controls.Add(lbl, 0, 3);
                ComboBox dataBits2 = new ComboBox(); dataBits2.Items.Add("7"); dataBits2.Items.Add("8"); dataBits2.AutoSize = true; dataBits2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                dataBits2.SelectedIndex = 1; dataBits2.Name = string.Format("databits2");
                dataBits2.Enter += (s, e) => { Reg r = registers[string.Format("DATA_BITS2")]; r.status = RegisterStatus.Blocked; registers["DATA_BITS2"] = r; };
                dataBits2.SelectedIndexChanged += (s, e) => {
                    if (silentUpdate) return;
                    Reg r = registers[string.Format("DATA_BITS2")]; r.status = RegisterStatus.Changed; ushort val = (ushort)(((ComboBox)s).SelectedIndex + 7); r.value = val; registers["DATA_BITS2"] = r;
                };
                com2Grid.Controls.Add(dataBits2, 1, 3);

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Parity bits"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; com2Grid.Controls.Add(lbl, 0, 4);
                ComboBox parity2 = new ComboBox(); parity2.Items.Add("None"); parity2.Items.Add("Odd"); parity2.Items.Add("Even"); parity2.Items.Add("Allways 1"); parity2.Items.Add("Allways 0"); parity2.AutoSize = true; parity2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                parity2.SelectedIndex = 0; parity2.Name = string.Format("parity2");
                parity2.Enter += (s, e) => { Reg r = registers[string.Format("PARITY_BITS2")]; r.status = RegisterStatus.Blocked; registers["PARITY_BITS2"] = r; };
                parity2.SelectedIndexChanged += (s, e) => {
                    if (silentUpdate) return;
                    Reg r = registers[string.Format("PARITY_BITS2")]; r.status = RegisterStatus.Changed; ushort val = (ushort)(((ComboBox)s).SelectedIndex); r.value = val; registers["PARITY_BITS2"] = r;
                };
                com2Grid.Controls.Add(parity2, 1, 4);

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Modbus type"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; com2Grid.Controls.Add(lbl, 0, 5);
                ComboBox modbusType2 = new ComboBox(); modbusType2.Items.Add("RTU"); modbusType2.Items.Add("ASCII"); modbusType2.AutoSize = true; modbusType2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                modbusType2.SelectedIndex = 0; modbusType2.Name = "MODBUS_TYPE2";
                modbusType2.Enter += (s, e) => { Reg r = registers[string.Format("MODBUS_TYPE2")]; r.status = RegisterStatus.Blocked; registers["MODBUS_TYPE2"] = r; };
                modbusType2.SelectedIndexChanged += (s, e) => {
                    if (silentUpdate) return;
                    Reg r = registers[string.Format("MODBUS_TYPE2")]; r.status = RegisterStatus.Changed; ushort val = (ushort)(((ComboBox)s).SelectedIndex); r.value = val; registers["MODBUS_TYPE2"] = r;
                };
                com2Grid.Controls.Add(modbusType2, 1, 5);

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Response delay [ms]"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; com2Grid.Controls.Add(lbl, 0, 6);
                TextBox responseDelay2 = new Widgets.Components.BackColorChangingTextBox(); responseDelay2.AutoSize = true; responseDelay2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                responseDelay2.Name = string.Format("response2"); responseDelay2.Text = "0";
                responseDelay2.Enter += (s, e) => { Reg r = registers[string.Format("RESPONSE_DELAY2")]; r.status = RegisterStatus.Blocked; registers["RESPONSE_DELAY2"] = r; };
                responseDelay2.Leave += (s, e) => { Reg r = registers[string.Format("RESPONSE_DELAY2")]; r.status = RegisterStatus.Changed; ushort val = 0; ushort.TryParse(((TextBox)s).Text, out val); r.value = val; registers["RESPONSE_DELAY2"] = r; };
                com2Grid.Controls.Add(responseDelay2, 1, 6);
                
                tpCOMM2.Controls.Add(com2Grid);
                //COM2

                //INFO
                TabPage tpInfo = new Widgets.Components.FocusableTabPage();
                tpInfo.Name = "tpInfo"; tpInfo.Text = "Information";
                tc.TabPages.Add(tpInfo);

                TableLayoutPanel stinfoGrid = new Widgets.Components.FocusableTableLayoutPanel();
                // Information page with uptime, firmware version and hardware version labels,
                // filled only by the page 6 refresh.
                stinfoGrid.Name = "tlpInfo"; stinfoGrid.AutoSize = true; stinfoGrid.ColumnCount = 3; for (int i = 0; i < stinfoGrid.ColumnCount; i++) { stinfoGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize)); }
                stinfoGrid.Padding = new Padding(10); stinfoGrid.Location = new Point(0, 0);
                stinfoGrid.RowCount = 7 + 4; for (int i = 0; i < stinfoGrid.RowCount; i++) { stinfoGrid.RowStyles.Add(new RowStyle(SizeType.AutoSize)); }

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Uptime"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 0, 1);
                // The labels named Uptime, FirmwareVersion and HardwareVersion are found by these
                // exact names during refresh.
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("0d, 00:00:00"); lbl.Name = "Uptime"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 1, 1);

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Firmware Version"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 0, 2);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("?.?"); lbl.Name = "FirmwareVersion"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 1, 2);

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Hardware Version"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 0, 3);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("?.?"); lbl.Name = "HardwareVersion"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 1, 3);

                tpInfo.Controls.Add(stinfoGrid);
            } else {
                TabPage bacInfo = new Widgets.Components.FocusableTabPage();
                // Inside this branch isBacnetModule is true, so the tab is titled Device
                // Information.
                bacInfo.Name = "tpCOMM"; bacInfo.Text = isBacnetModule ? "Device Information" : "RS485 Configuration";
                tc.TabPages.Add(bacInfo);

                TableLayoutPanel stinfoGrid = new Widgets.Components.FocusableTableLayoutPanel();
                stinfoGrid.Name = "tlpCOMM"; stinfoGrid.AutoSize = true; stinfoGrid.Width = DeviceInformationWidth; stinfoGrid.ColumnCount = 3; for (int i = 0; i < stinfoGrid.ColumnCount; i++) { stinfoGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize)); }
                stinfoGrid.Padding = new Padding(10); stinfoGrid.Location = new Point(0, 0);
                // Twenty auto-sized rows. rowCtr places each label/value pair and advances only
                // after the value column, so both share a row.
                stinfoGrid.RowCount = 20; for (int i = 0; i < stinfoGrid.RowCount; i++) { stinfoGrid.RowStyles.Add(new RowStyle(SizeType.AutoSize)); }
                int rowCtr = 0;

                Label lbl = new Label();
                // Section headings span both columns through SetColumnSpan.
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Network Information"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.SetColumnSpan(lbl, 2); stinfoGrid.Controls.Add(lbl, 0, rowCtr++);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Ip Address"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 0, rowCtr);
                // Every field on this tab is a read-only text box.
                TextBox tb = new TextBox(); tb.AutoSize = true; tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; tb.ReadOnly = true;
                tb.Name = string.Format("IP"); tb.Text = "192.168.1.123"; tb.MaxLength = 15;
                // When the node's address is known, its first four bytes are joined with dots into
                // the displayed IP text, with no dot after the fourth byte; otherwise the initial
                // text stays.
                if (isBacnetModule && bacDevice.adr != null) {
                    string ip = string.Empty;
                    for (int i = 0; i < 4; ++i) {
                        ip += bacDevice.adr.adr[i].ToString();
                        if (i != 3) ip += ".";
                    }
                    tb.Text = ip;
                }
                stinfoGrid.Controls.Add(tb, 1, rowCtr++);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Protocol Type"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 0, rowCtr);
                tb = new TextBox(); tb.AutoSize = true; tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Combines 'BACnet' with the Type value of the client's transport.
                tb.Name = "ProtocolType"; tb.Text = string.Format("BACnet {0}", bacnetClient.Transport.Type);
                tb.ReadOnly = true;
                stinfoGrid.Controls.Add(tb, 1, rowCtr++);

                // Empty label that acts as a spacer row.
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 0, rowCtr++);

                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("BACnet Information"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.SetColumnSpan(lbl, 2); stinfoGrid.Controls.Add(lbl, 0, rowCtr++);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("BACnet Id"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 0, rowCtr);
                tb = new TextBox(); tb.AutoSize = true; tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; tb.Name = "BacnetId"; tb.ReadOnly = true;
                // The device id comes from the inherited bacDevice.
                tb.Text = bacDevice.device_id.ToString();
                stinfoGrid.Controls.Add(tb, 1, rowCtr++);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Baudrate"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 0, rowCtr);
                tb = new TextBox(); tb.AutoSize = true; tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; tb.Name = "baudrateBacnet"; tb.ReadOnly = true;
                tb.Text = "Unknown";
                stinfoGrid.Controls.Add(tb, 1, rowCtr++);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("BACnet UDP Port"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 0, rowCtr);
                tb = new TextBox(); tb.AutoSize = true; tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; tb.Name = "BP"; tb.ReadOnly = true;
                tb.Text = "47808"; tb.MaxLength = 10;
                if (isBacnetModule && bacDevice.adr != null) {
                    // The port is read big-endian from address bytes 4 and 5 and shown as hex,
                    // then decimal: bytes 0x12 and 0x34 give 0x1234, displayed as '1234 (4660)'.
                    int port = bacDevice.adr.adr[4] << 8 | bacDevice.adr.adr[5];
                    string hexVal = port.ToString("X");
                    tb.Text = string.Format("{0} ({1})", hexVal, port.ToString());
                }
                stinfoGrid.Controls.Add(tb, 1, rowCtr++);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Vendor ID"); lbl.Name = "vendorId"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 0, rowCtr);
                tb = new TextBox(); tb.AutoSize = true; tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; tb.Name = "deviceVendorId";
                tb.Text = "826"; tb.ReadOnly = true;
                stinfoGrid.Controls.Add(tb, 1, rowCtr++);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Vendor Name"); lbl.Name = "vendorName"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 0, rowCtr);
                tb = new TextBox(); tb.AutoSize = true; tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; tb.Name = "deviceVendorName";
                // The vendor name comes from the inherited DeviceVendorName.
                tb.Text = DeviceVendorName; tb.ReadOnly = true;
                stinfoGrid.Controls.Add(tb, 1, rowCtr++);

                // Spacer row spanning both columns.
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                stinfoGrid.Controls.Add(lbl, 0, rowCtr++); stinfoGrid.SetColumnSpan(lbl, 2);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Information"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 0, rowCtr++); stinfoGrid.SetColumnSpan(lbl, 2);
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("Firmware Version"); lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 0, rowCtr);
                // Named FirmwareVersion like the Modbus label, so the BACnet refresh finds it with
                // the same lookup. Only page 0 updates it.
                lbl = new Label(); lbl.AutoSize = true; lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right; lbl.Text = string.Format("?.?"); lbl.Name = "FirmwareVersion"; lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter; stinfoGrid.Controls.Add(lbl, 1, rowCtr++);

                bacInfo.Controls.Add(stinfoGrid);
            }
            //INFO

            AddControl(tc);
        }

        /// <summary>
        /// Refreshes one page without checking status: every control whose register holds a value
        /// is overwritten, even one being edited. silentUpdate stays true for the whole method, so
        /// the change handlers only update captions and never mark registers Changed. Page numbers
        /// follow tab order, and the BACnet build has only page 0.
        /// </summary>
        protected override void updateControlsPageByPage(int page) {
            silentUpdate = true;
            // The inherited panel's controls, searched recursively by name for each field.
            Control.ControlCollection controls = GetControls().Controls;

            if (!isBacnetModule) {
                switch (page) {
                    case 0:
                        for (byte i = 0; i < noOfDI; ++i) {
                            // Each LED reads bit i of DIGITAL_INPUT. With value 6 (binary 110),
                            // DI1 and DI2 are lit and DI0 and DI3 are dark.
                            if (registers["DIGITAL_INPUT"].value != null) ((SFAR.LED.LED)controls.Find(string.Format("DI{0}State", i), true)[0]).Active = Convert.ToBoolean((ushort)(registers["DIGITAL_INPUT"].value ?? (ushort)0) & (1 << i));
                            if (registers[string.Format("DI{0}_COUNTER", i)].value != null) ((TextBox)controls.Find(string.Format("DI{0}Counter", i), true)[0]).Text = ((uint)registers[string.Format("DI{0}_COUNTER", i)].value).ToString();
                            // Setting Checked fires CheckedChanged, which updates the ON/OFF
                            // caption and then returns early because silentUpdate is true.
                            if (registers["COUNTER_RESET_FLAG"].value != null) ((CheckBox)controls.Find(string.Format("DI{0}Reset", i), true)[0]).Checked = Convert.ToBoolean((ushort)registers["COUNTER_RESET_FLAG"].value & (1 << i));
                        }
                        break;
                    case 1:
                        for (byte i = 0; i < noOfDO; ++i) {
                            if (registers["DIGITAL_OUTPUT"].value != null) ((CheckBox)controls.Find(string.Format("DO{0}State", i), true)[0]).Checked = Convert.ToBoolean((ushort)registers["DIGITAL_OUTPUT"].value & (1 << i));
                            if (registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value != null) ((CheckBox)controls.Find(string.Format("DO{0}DefState", i), true)[0]).Checked = Convert.ToBoolean((ushort)registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value & (1 << i));
                        }
                        // The watchdog is refreshed once, outside the per-output loop.
                        if (registers["WATCHDOG_TIME_CFG_DO"].value != null) ((TextBox)controls.Find(string.Format("watchdog_do"), true)[0]).Text = ((ushort)registers[string.Format("WATCHDOG_TIME_CFG_DO")].value).ToString();
                        break;
                    case 2:
                        // Sensor-type names, indexed by the code with bit 7 removed. Only 0–12,
                        // 126 and 127 have names; every other slot is null.
                        String[] uiType = new String[128];
                        uiType[0] = "DISABLE  RESISTANCE INPUT";
                        uiType[1] = "10K3A1 NTC B=3975K"; uiType[2] = "10K4A1 NTC B=3695K"; uiType[3] = "10K NTC B=3435K Carel"; uiType[4] = "20K6A1 NTC B=4262K";
                        uiType[5] = "2.2K3A1 NTC B=3975K"; uiType[6] = "3K3A1 NTC B=3975K"; uiType[7] = "30K6A1 NTC B=4262K"; uiType[8] = "SIE1"; uiType[9] = "TAC1"; uiType[10] = "SAT1";
                        uiType[11] = "PT1000"; uiType[12] = "NI1000"; uiType[126] = "Resistance Input"; uiType[127] = "Dry Contact Input";
                        for (byte i = 0; i < noOfUI; ++i) {
                            if (registers["UNIVERSAL_INPUT_FLAG"].value != null) ((SFAR.LED.LED)controls.Find(string.Format("UI{0}State", i), true)[0]).Active = Convert.ToBoolean((ushort)(registers["UNIVERSAL_INPUT_FLAG"].value ?? (ushort)0) & (1 << i));
                            // The voltage label gets the bare number.
                            if (registers[string.Format("UI{0}_VOLTAGE", i)].value != null) ((Label)controls.Find(string.Format("UI{0}Voltage", i), true)[0]).Text = ((ushort)(registers[string.Format("UI{0}_VOLTAGE", i)].value ?? (ushort)0)).ToString();
                            // Temperature is a signed value in tenths of a degree: raw 235 shows
                            // '23.5 °C' and raw -50 shows '-5 °C'.
                            if (registers[string.Format("UI{0}_TEMP", i)].value != null) ((Label)controls.Find(string.Format("UI{0}Temperature", i), true)[0]).Text = string.Format("{0} °C", (short)(registers[string.Format("UI{0}_TEMP", i)].value ?? (short)0) / (double)10);
                            // Resistance is shown unscaled with an ohm sign.
                            if (registers[string.Format("UI{0}_RESISTANCE", i)].value != null) ((Label)controls.Find(string.Format("UI{0}Resistance", i), true)[0]).Text = string.Format("{0} Ω", (uint)(registers[string.Format("UI{0}_RESISTANCE", i)].value ?? (uint)0));
                            // Masking with 0b01111111 drops the option bit set by the Configure
                            // dialog, so 129 shows the name for 1, and 254 masks to 126 and shows
                            // 'Resistance Input'.
                            if (registers[string.Format("UI{0}_TEMP_CFG", i)].value != null) ((Label)controls.Find(string.Format("UI{0}CfgLbl", i), true)[0]).Text = uiType[(short)registers[string.Format("UI{0}_TEMP_CFG", i)].value & (0b01111111)];
                            if (registers[string.Format("UI{0}_FILTER_CFG", i)].value != null) ((TextBox)controls.Find(string.Format("UI{0}Filter", i), true)[0]).Text = ((ushort)registers[string.Format("UI{0}_FILTER_CFG", i)].value).ToString();

                            // The resolution flag falls back to 0 when null, which selects 12 bit
                            // for every input.
                            if (Convert.ToBoolean((ushort)(registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value ?? (ushort)0) & (1 << i))) {
                                ((RadioButton)controls.Find(string.Format("UI{0}Resolution12", i), true)[0]).Checked = false;
                                ((RadioButton)controls.Find(string.Format("UI{0}Resolution16", i), true)[0]).Checked = true;
                            } else {
                                ((RadioButton)controls.Find(string.Format("UI{0}Resolution12", i), true)[0]).Checked = true;
                                ((RadioButton)controls.Find(string.Format("UI{0}Resolution16", i), true)[0]).Checked = false;
                            }
                        }
                        break;
                    case 3:
                        // Output type names, indexed by the low three bits of AO{n}_CFG.
                        String[] aoType = new String[] { "0-10V", "PWM 1Hz", "PWM 10Hz", "PWM 100Hz", "PWM 0.1Hz", "PWM 0.01Hz" };
                        for (byte i = 0; i < noOfAO; ++i) {
                            if (registers["ANALOG_OUTPUT_FLAG"].value != null) ((CheckBox)controls.Find(string.Format("AO{0}State", i), true)[0]).Checked = Convert.ToBoolean((ushort)registers["ANALOG_OUTPUT_FLAG"].value & (1 << i));
                            if (registers[string.Format("AO{0}_VALUE", i)].value != null) ((TextBox)controls.Find(string.Format("AO{0}Value", i), true)[0]).Text = ((ushort)registers[string.Format("AO{0}_VALUE", i)].value).ToString();
                            if (registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"].value != null) ((CheckBox)controls.Find(string.Format("AO{0}DefState", i), true)[0]).Checked = Convert.ToBoolean((ushort)registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"].value & (1 << i));
                            if (registers[string.Format("AO{0}_VALUE_ONPOWERUP", i)].value != null) ((TextBox)controls.Find(string.Format("AO{0}DefValue", i), true)[0]).Text = ((ushort)registers[string.Format("AO{0}_VALUE_ONPOWERUP", i)].value).ToString();
                            // A stored 9 masks to 1 and shows PWM 1Hz.
                            if (registers[string.Format("AO{0}_CFG", i)].value != null) ((Label)controls.Find(string.Format("AO{0}CfgLbl", i), true)[0]).Text = aoType[(ushort)registers[string.Format("AO{0}_CFG", i)].value & (0b00000111)];
                        }
                        if (registers[string.Format("WATCHDOG_TIME_CFG_AO")].value != null) ((TextBox)controls.Find(string.Format("watchdog_ao"), true)[0]).Text = ((ushort)registers[string.Format("WATCHDOG_TIME_CFG_AO")].value).ToString();
                        break;
                    case 4:
                        if (registers["BOUD_RATE"].value != null) ((TextBox)controls.Find(string.Format("baudrate"), true)[0]).Text = ((ushort)registers[string.Format("BOUD_RATE")].value).ToString();
                        // Reverses the combo encodings: stop bits 2 selects index 1, data bits 8
                        // selects index 1, and parity selects its raw index. SelectedIndex accepts
                        // only -1 or a valid item index, so stored values must stay within these
                        // ranges.
                        if (registers["STOP_BITS"].value != null) ((ComboBox)controls.Find(string.Format("stopbits"), true)[0]).SelectedIndex = (ushort)registers[string.Format("STOP_BITS")].value - 1;
                        if (registers["DATA_BITS"].value != null) ((ComboBox)controls.Find(string.Format("databits"), true)[0]).SelectedIndex = (ushort)registers[string.Format("DATA_BITS")].value - 7;
                        if (registers["PARITY_BITS"].value != null) ((ComboBox)controls.Find(string.Format("parity"), true)[0]).SelectedIndex = (ushort)registers[string.Format("PARITY_BITS")].value;
                        if (registers["RESPONSE_DELAY"].value != null) ((TextBox)controls.Find(string.Format("response"), true)[0]).Text = ((ushort)registers[string.Format("RESPONSE_DELAY")].value).ToString();
                        break;
                    // COM2 fields are restored with the same offsets, from the registers ending in
                    // 2.
                    case 5:
                        if (registers["BOUD_RATE2"].value != null) ((TextBox)controls.Find(string.Format("baudrate2"), true)[0]).Text = ((ushort)registers[string.Format("BOUD_RATE2")].value).ToString();
                        if (registers["STOP_BITS2"].value != null) ((ComboBox)controls.Find(string.Format("stopbits2"), true)[0]).SelectedIndex = (ushort)registers[string.Format("STOP_BITS2")].value - 1;
                        if (registers["DATA_BITS2"].value != null) ((ComboBox)controls.Find(string.Format("databits2"), true)[0]).SelectedIndex = (ushort)registers[string.Format("DATA_BITS2")].value - 7;
                        if (registers["PARITY_BITS2"].value != null) ((ComboBox)controls.Find(string.Format("parity2"), true)[0]).SelectedIndex = (ushort)registers[string.Format("PARITY_BITS2")].value;
                        if (registers["RESPONSE_DELAY2"].value != null) ((TextBox)controls.Find(string.Format("response2"), true)[0]).Text = ((ushort)registers[string.Format("RESPONSE_DELAY2")].value).ToString();
                        break;
                    case 6:
                        // Uptime is in seconds. Convert.ToUInt32 turns a null value into 0, which
                        // gives a zero span; the span is then formatted by the CustomTimeSpan
                        // extension.
                        TimeSpan ts = TimeSpan.FromSeconds((double)Convert.ToUInt32(registers["UPTIME"].value));
                        ((Label)controls.Find(string.Format("Uptime"), true)[0]).Text = ts.CustomTimeSpan();
                        // Firmware version is the high byte split into tens and units: 0x0F00
                        // gives 15, shown as '1.5'.
                        int version = (((ushort)registers[string.Format("MODULE_TYPE_VERSION")].value) & 0xFF00) >> 8;
                        ((Label)controls.Find(string.Format("FirmwareVersion"), true)[0]).Text = string.Format("{0}.{1}", version / 10, version % 10);
                        // Hardware version is the whole word, split the same way: 23 shows as
                        // '2.3'.
                        int hardVersion = ((ushort)registers[string.Format("HARDWARE_VERSION")].value);
                        ((Label)controls.Find(string.Format("HardwareVersion"), true)[0]).Text = string.Format("{0}.{1}", hardVersion / 10, hardVersion % 10);
                        break;
                }
            } else if (page == 0 && registers["FIRMWARE-VERSION"].value != null)
                    ((Label)controls.Find("FirmwareVersion", true)[0]).Text = registers["FIRMWARE-VERSION"].value.ToString();

            // Cleared at the end so later user edits run their handlers in full.
            silentUpdate = false;
        }

        /// <summary>
        /// Status-aware refresh of one page. Writable fields are overwritten only while their
        /// register is Unblocked, so fields whose register is Blocked by focus or marked Changed
        /// keep the user's value. Display-only controls such as LEDs, voltages and temperatures are
        /// refreshed regardless. silentUpdate is held as in the unconditional refresh.
        /// </summary>
        protected override void updateControls(int pageId) {
            silentUpdate = true;
            Control.ControlCollection controls = GetControls().Controls;

            if (!isBacnetModule) {
                switch (pageId) {
                    //Page 0
                    //DI
                    case 0:
                        for (byte i = 0; i < noOfDI; ++i) {
                            // Input LEDs are display-only, so only the null check applies.
                            if (registers["DIGITAL_INPUT"].value != null) ((SFAR.LED.LED)controls.Find(string.Format("DI{0}State", i), true)[0]).Active = Convert.ToBoolean(((ushort)(registers["DIGITAL_INPUT"].value ?? (ushort)0)) & (1 << i));
                            // Counter text is replaced only while DI{n}_COUNTER is Unblocked, so
                            // polling cannot wipe a number being typed.
                            if (registers[string.Format("DI{0}_COUNTER", i)].status == RegisterStatus.Unblocked && registers[string.Format("DI{0}_COUNTER", i)].value != null)
                                ((TextBox)controls.Find(string.Format("DI{0}Counter", i), true)[0]).Text = ((uint)registers[string.Format("DI{0}_COUNTER", i)].value).ToString();
                            if (registers["COUNTER_RESET_FLAG"].status == RegisterStatus.Unblocked && registers["COUNTER_RESET_FLAG"].value != null)
                                ((CheckBox)controls.Find(string.Format("DI{0}Reset", i), true)[0]).Checked = Convert.ToBoolean((ushort)registers["COUNTER_RESET_FLAG"].value & (1 << i));
                        }
                        break;
                    //DO
                    case 1:
                        for (byte i = 0; i < noOfDO; ++i) {
                            // Output toggles follow the device only while their packed register is
                            // Unblocked. All toggles share one register, so clicking any one of
                            // them holds back refresh of all of them until the status returns to
                            // Unblocked.
                            if (registers["DIGITAL_OUTPUT"].status == RegisterStatus.Unblocked && registers["DIGITAL_OUTPUT"].value != null)
                                ((CheckBox)controls.Find(string.Format("DO{0}State", i), true)[0]).Checked = Convert.ToBoolean((ushort)registers["DIGITAL_OUTPUT"].value & (1 << i));
                            if (registers["DIGITAL_OUTPUT_STATEONPOWERUP"].status == RegisterStatus.Unblocked && registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value != null)
                                ((CheckBox)controls.Find(string.Format("DO{0}DefState", i), true)[0]).Checked = Convert.ToBoolean((ushort)registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value & (1 << i));
                        }
                        if (registers["WATCHDOG_TIME_CFG_DO"].status == RegisterStatus.Unblocked && registers["WATCHDOG_TIME_CFG_DO"].value != null)
                            ((TextBox)controls.Find(string.Format("watchdog_do"), true)[0]).Text = ((ushort)registers[string.Format("WATCHDOG_TIME_CFG_DO")].value).ToString();
                        break;
                    //UI
                    case 2:
                        String[] uiType = new String[128];
                        uiType[0] = "DISABLE  RESISTANCE INPUT";
                        uiType[1] = "10K3A1 NTC B=3975K"; uiType[2] = "10K4A1 NTC B=3695K"; uiType[3] = "10K NTC B=3435K Carel"; uiType[4] = "20K6A1 NTC B=4262K";
                        uiType[5] = "2.2K3A1 NTC B=3975K"; uiType[6] = "3K3A1 NTC B=3975K"; uiType[7] = "30K6A1 NTC B=4262K"; uiType[8] = "SIE1"; uiType[9] = "TAC1"; uiType[10] = "SAT1";
                        uiType[11] = "PT1000"; uiType[12] = "NI1000"; uiType[126] = "Resistance Input"; uiType[127] = "Dry Contact Input";
                        // The display labels on this page are written without status checks, and
                        // the ?? fallbacks show 0 for a null reading. The type label reads
                        // UI{n}_TEMP_CFG directly and masks off bit 7 as in the unconditional
                        // refresh.
                        for (byte i = 0; i < noOfUI; ++i) {
                            ((SFAR.LED.LED)controls.Find(string.Format("UI{0}State", i), true)[0]).Active = Convert.ToBoolean((ushort)(registers["UNIVERSAL_INPUT_FLAG"].value ?? (ushort)0) & (1 << i));
                            ((Label)controls.Find(string.Format("UI{0}Voltage", i), true)[0]).Text = ((ushort)(registers[string.Format("UI{0}_VOLTAGE", i)].value ?? (ushort)0)).ToString();
                            ((Label)controls.Find(string.Format("UI{0}Temperature", i), true)[0]).Text = string.Format("{0} °C", (short)(registers[string.Format("UI{0}_TEMP", i)].value ?? (short)0) / (double)10);
                            ((Label)controls.Find(string.Format("UI{0}Resistance", i), true)[0]).Text = string.Format("{0} Ω", (uint)(registers[string.Format("UI{0}_RESISTANCE", i)].value ?? (uint)0));
                            ((Label)controls.Find(string.Format("UI{0}CfgLbl", i), true)[0]).Text = uiType[(short)registers[string.Format("UI{0}_TEMP_CFG", i)].value & (0b01111111)];
                            // Filter boxes and resolution buttons are editable, so they keep the
                            // status guard.
                            if (registers[string.Format("UI{0}_FILTER_CFG", i)].status == RegisterStatus.Unblocked &&
                                registers[string.Format("UI{0}_FILTER_CFG", i)].value != null)
                                ((TextBox)controls.Find(string.Format("UI{0}Filter", i), true)[0]).Text = ((ushort)registers[string.Format("UI{0}_FILTER_CFG", i)].value).ToString();

                            // One shared register guards the radio pairs of all inputs.
                            if (registers[string.Format("UNIVERSAL_INPUT_RESOLUTION_FLAG", i)].status == RegisterStatus.Unblocked &&
                                registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value != null) {
                                if (Convert.ToBoolean((ushort)registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value & (1 << i))) {
                                    ((RadioButton)controls.Find(string.Format("UI{0}Resolution12", i), true)[0]).Checked = false;
                                    ((RadioButton)controls.Find(string.Format("UI{0}Resolution16", i), true)[0]).Checked = true;
                                } else {
                                    ((RadioButton)controls.Find(string.Format("UI{0}Resolution12", i), true)[0]).Checked = true;
                                    ((RadioButton)controls.Find(string.Format("UI{0}Resolution16", i), true)[0]).Checked = false;
                                }
                            }
                        }
                        break;
                    //AO
                    case 3:
                        String[] aoType = new String[] { "0-10V", "PWM 1Hz", "PWM 10Hz", "PWM 100Hz", "PWM 0.1Hz", "PWM 0.01Hz" };
                        for (byte i = 0; i < noOfAO; ++i) {
                            if (registers["ANALOG_OUTPUT_FLAG"].status == RegisterStatus.Unblocked && registers["ANALOG_OUTPUT_FLAG"].value != null)
                                ((CheckBox)controls.Find(string.Format("AO{0}State", i), true)[0]).Checked = Convert.ToBoolean((ushort)registers["ANALOG_OUTPUT_FLAG"].value & (1 << i));
                            if (registers[string.Format("AO{0}_VALUE", i)].status == RegisterStatus.Unblocked && registers[string.Format("AO{0}_VALUE", i)].value != null)
                                ((TextBox)controls.Find(string.Format("AO{0}Value", i), true)[0]).Text = ((ushort)registers[string.Format("AO{0}_VALUE", i)].value).ToString();
                            if (registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"].status == RegisterStatus.Unblocked && registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"].value != null)
                                ((CheckBox)controls.Find(string.Format("AO{0}DefState", i), true)[0]).Checked = Convert.ToBoolean((ushort)registers["ANALOG_OUTPUT_FLAG_STATEONPOWERUP"].value & (1 << i));
                            if (registers[string.Format("AO{0}_VALUE_ONPOWERUP", i)].status == RegisterStatus.Unblocked && registers[string.Format("AO{0}_VALUE_ONPOWERUP", i)].value != null)
                                ((TextBox)controls.Find(string.Format("AO{0}DefValue", i), true)[0]).Text = ((ushort)registers[string.Format("AO{0}_VALUE_ONPOWERUP", i)].value).ToString();
                            // The type label has no status guard, so it tracks the register even
                            // while the Configure dialog holds it Blocked.
                            if (registers[string.Format("AO{0}_CFG", i)].value != null)
                                ((Label)controls.Find(string.Format("AO{0}CfgLbl", i), true)[0]).Text = aoType[(ushort)registers[string.Format("AO{0}_CFG", i)].value & (0b00000111)];
                        }
                        if (registers[string.Format("WATCHDOG_TIME_CFG_AO")].status == RegisterStatus.Unblocked && registers[string.Format("WATCHDOG_TIME_CFG_AO")].value != null)
                            ((TextBox)controls.Find(string.Format("watchdog_ao"), true)[0]).Text = ((ushort)registers[string.Format("WATCHDOG_TIME_CFG_AO")].value).ToString();
                        break;
                    //COM1
                    case 4:
                        // Same encodings as the unconditional refresh, each behind an Unblocked
                        // check.
                        if (registers["BOUD_RATE"].status == RegisterStatus.Unblocked && registers["BOUD_RATE"].value != null)
                            ((TextBox)controls.Find(string.Format("baudrate"), true)[0]).Text = ((ushort)registers[string.Format("BOUD_RATE")].value).ToString();
                        if (registers["STOP_BITS"].status == RegisterStatus.Unblocked && registers["STOP_BITS"].value != null)
                            ((ComboBox)controls.Find(string.Format("stopbits"), true)[0]).SelectedIndex = (ushort)registers[string.Format("STOP_BITS")].value - 1;
                        if (registers["DATA_BITS"].status == RegisterStatus.Unblocked && registers["DATA_BITS"].value != null)
                            ((ComboBox)controls.Find(string.Format("databits"), true)[0]).SelectedIndex = (ushort)registers[string.Format("DATA_BITS")].value - 7;
                        if (registers["PARITY_BITS"].status == RegisterStatus.Unblocked && registers["PARITY_BITS"].value != null)
                            ((ComboBox)controls.Find(string.Format("parity"), true)[0]).SelectedIndex = (ushort)registers[string.Format("PARITY_BITS")].value;
                        if (registers["RESPONSE_DELAY"].status == RegisterStatus.Unblocked && registers["RESPONSE_DELAY"].value != null)
                            ((TextBox)controls.Find(string.Format("response"), true)[0]).Text = ((ushort)registers[string.Format("RESPONSE_DELAY")].value).ToString();
                        break;
                    //COM2
                    case 5:
                        // COM2 fields mirror COM1 against the registers ending in 2.
                        if (registers["BOUD_RATE2"].status == RegisterStatus.Unblocked && registers["BOUD_RATE2"].value != null)
                            ((TextBox)controls.Find(string.Format("baudrate2"), true)[0]).Text = ((ushort)registers[string.Format("BOUD_RATE2")].value).ToString();
                        if (registers["STOP_BITS2"].status == RegisterStatus.Unblocked && registers["STOP_BITS2"].value != null)
                            ((ComboBox)controls.Find(string.Format("stopbits2"), true)[0]).SelectedIndex = (ushort)registers[string.Format("STOP_BITS2")].value - 1;
                        if (registers["DATA_BITS2"].status == RegisterStatus.Unblocked && registers["DATA_BITS2"].value != null)
                            ((ComboBox)controls.Find(string.Format("databits2"), true)[0]).SelectedIndex = (ushort)registers[string.Format("DATA_BITS2")].value - 7;
                        if (registers["PARITY_BITS2"].status == RegisterStatus.Unblocked && registers["PARITY_BITS2"].value != null)
                            ((ComboBox)controls.Find(string.Format("parity2"), true)[0]).SelectedIndex = (ushort)registers[string.Format("PARITY_BITS2")].value;
                        if (registers["RESPONSE_DELAY2"].status == RegisterStatus.Unblocked && registers["RESPONSE_DELAY2"].value != null) {
                            ((TextBox)controls.Find(string.Format("response2"), true)[0]).Text = ((ushort)registers[string.Format("RESPONSE_DELAY2")].value).ToString();
                        }
                        break;
                    //Information
                    case 6:
                        // Uptime is display-only and refreshed without a guard; a null value
                        // converts to 0.
                        TimeSpan ts = TimeSpan.FromSeconds((double)Convert.ToUInt32(registers["UPTIME"].value));
                        ((Label)controls.Find(string.Format("Uptime"), true)[0]).Text = ts.CustomTimeSpan();
                        // Hardware version is refreshed only inside the firmware check, so both
                        // registers must hold values before it changes.
                        if (registers["MODULE_TYPE_VERSION"].value != null) {
                            int version = (((ushort)registers[string.Format("MODULE_TYPE_VERSION")].value) & 0xFF00) >> 8;
                            ((Label)controls.Find(string.Format("FirmwareVersion"), true)[0]).Text = string.Format("{0}.{1}", version / 10, version % 10);
                            if (registers["HARDWARE_VERSION"].value != null) {
                                int hardVersion = ((ushort)registers[string.Format("HARDWARE_VERSION")].value);
                                ((Label)controls.Find(string.Format("HardwareVersion"), true)[0]).Text = string.Format("{0}.{1}", hardVersion / 10, hardVersion % 10);
                            }
                        }
                        break;
                }
            } else if (pageId == 0 && registers["FIRMWARE-VERSION"].value != null)
                    ((Label)controls.Find("FirmwareVersion", true)[0]).Text = registers["FIRMWARE-VERSION"].value.ToString();


            // Cleared so that user edits after the refresh run their handlers in full again.
            silentUpdate = false;
        }

        /// <summary>
        /// Copies every editable control back into register values in one pass, without changing
        /// any status. Text that fails to parse stores 0. Nothing is read for a BACnet module. The
        /// sensor-type, output-type and Modbus-type registers are not read here; they change only
        /// through their dialogs and combo handlers.
        /// </summary>
        protected override void readControls() {
            if (!isBacnetModule) {
                Control.ControlCollection controls = GetControls().Controls;

                //Registers
                //DI
                ushort counterReset = 0;
                // Counters are parsed as uint, and the reset toggles are packed as in their
                // handlers.
                for (byte i = 0; i < noOfDI; i++) {
                    Reg reg = registers[string.Format("DI{0}_COUNTER", i)];
                    uint val = 0;
                    uint.TryParse(((TextBox)controls.Find(string.Format("DI{0}Counter", i), true)[0]).Text, out val);
                    reg.value = val; registers[string.Format("DI{0}_COUNTER", i)] = reg;
                    if (((CheckBox)controls.Find(string.Format("DI{0}Reset", i), true)[0]).Checked) counterReset |= (ushort)(1 << i);
                }
                // The reset mask is stored after the loop, so all four toggles contribute to it.
                Reg regi = registers[string.Format("COUNTER_RESET_FLAG")];
                regi.value = counterReset; registers[string.Format("COUNTER_RESET_FLAG")] = regi;

                //DO
                ushort output = 0, powerup = 0;
                // The live and power-up output masks are built in the same loop.
                for (byte i = 0; i < noOfDO; i++) {
                    if (((CheckBox)controls.Find(string.Format("DO{0}State", i), true)[0]).Checked) output |= (ushort)(1 << i);
                    if (((CheckBox)controls.Find(string.Format("DO{0}DefState", i), true)[0]).Checked) powerup |= (ushort)(1 << i);
                }
                regi = registers[string.Format("DIGITAL_OUTPUT")]; regi.value = output; registers[string.Format("DIGITAL_OUTPUT")] = regi;
                regi = registers[string.Format("DIGITAL_OUTPUT_STATEONPOWERUP")]; regi.value = powerup; registers[string.Format("DIGITAL_OUTPUT_STATEONPOWERUP")] = regi;

                //UI
                ushort resolution = 0;
                for (byte i = 0; i < noOfUI; i++) {
                    Reg reg = registers[string.Format("UI{0}_FILTER_CFG", i)];
                    ushort val = 0;
                    ushort.TryParse(((TextBox)controls.Find(string.Format("UI{0}Filter", i), true)[0]).Text, out val);
                    reg.value = val; registers[string.Format("UI{0}_FILTER_CFG", i)] = reg;
                    // A checked 16-bit button sets bit i; only UI7 at 16 bit gives 128.
                    if (((RadioButton)controls.Find(string.Format("UI{0}Resolution16", i), true)[0]).Checked) resolution |= (ushort)(1 << i);
                }
                regi = registers[string.Format("UNIVERSAL_INPUT_RESOLUTION_FLAG")]; regi.value = resolution; registers[string.Format("UNIVERSAL_INPUT_RESOLUTION_FLAG")] = regi;

                //AO
                ushort _out = 0, _pwr = 0;
                // One loop builds both AO masks and parses both value boxes for each output.
                for (byte i = 0; i < noOfAO; i++) {
                    if (((CheckBox)controls.Find(string.Format("AO{0}State", i), true)[0]).Checked) _out |= (ushort)(1 << i);
                    Reg reg = registers[string.Format("AO{0}_VALUE", i)];
                    ushort val = 0;
                    ushort.TryParse(((TextBox)controls.Find(string.Format("AO{0}Value", i), true)[0]).Text, out val);
                    reg.value = val; registers[string.Format("AO{0}_VALUE", i)] = reg;
                    if (((CheckBox)controls.Find(string.Format("AO{0}DefState", i), true)[0]).Checked) _pwr |= (ushort)(1 << i);
                    reg = registers[string.Format("AO{0}_VALUE_ONPOWERUP", i)];
                    // val is reused, but TryParse overwrites it, with 0 on failure, so no value
                    // carries over from the live box.
                    ushort.TryParse( ((TextBox)controls.Find(string.Format("AO{0}DefValue", i), true)[0]).Text, out val);
                    reg.value = val; registers[string.Format("AO{0}_VALUE_ONPOWERUP", i)] = reg;
                }
                regi = registers[string.Format("ANALOG_OUTPUT_FLAG")]; regi.value = _out; registers[string.Format("ANALOG_OUTPUT_FLAG")] = regi;
                regi = registers[string.Format("ANALOG_OUTPUT_FLAG_STATEONPOWERUP")]; regi.value = _pwr; registers[string.Format("ANALOG_OUTPUT_FLAG_STATEONPOWERUP")] = regi;

                //COMM1
                regi = registers[string.Format("BOUD_RATE")]; ushort val1 = 0;
                ushort.TryParse(((TextBox)controls.Find(string.Format("baudrate"), true)[0]).Text, out val1);
                regi.value = val1; registers[string.Format("BOUD_RATE")] = regi;

                regi = registers[string.Format("STOP_BITS")];
                // Combo indices are converted with the same offsets as the handlers: +1 for stop
                // bits, +7 for data bits, and the raw index for parity.
                regi.value = ((ComboBox)controls.Find(string.Format("stopbits"), true)[0]).SelectedIndex + 1; registers[string.Format("STOP_BITS")] = regi;
                regi = registers[string.Format("DATA_BITS")];
                regi.value = ((ComboBox)controls.Find(string.Format("databits"), true)[0]).SelectedIndex + 7; registers[string.Format("DATA_BITS")] = regi;
                regi = registers[string.Format("PARITY_BITS")];
                regi.value = ((ComboBox)controls.Find(string.Format("parity"), true)[0]).SelectedIndex; registers[string.Format("PARITY_BITS")] = regi;
                
                regi = registers[string.Format("RESPONSE_DELAY")]; val1 = 0;
                ushort.TryParse(((TextBox)controls.Find(string.Format("response"), true)[0]).Text, out val1);
                regi.value = val1; registers[string.Format("RESPONSE_DELAY")] = regi;

                // Both watchdog boxes are read here with the COM1 settings, although they sit on
                // the DO and AO pages.
                regi = registers["WATCHDOG_TIME_CFG_DO"]; val1 = 0;
                ushort.TryParse(((TextBox)controls.Find(string.Format("watchdog_do"), true)[0]).Text, out val1);
                regi.value = val1; registers["WATCHDOG_TIME_CFG_DO"] = regi;
                regi = registers["WATCHDOG_TIME_CFG_AO"]; val1 = 0;
                ushort.TryParse(((TextBox)controls.Find(string.Format("watchdog_ao"), true)[0]).Text, out val1);
                regi.value = val1; registers["WATCHDOG_TIME_CFG_AO"] = regi;

                //COM2
                regi = registers[string.Format("BOUD_RATE2")]; val1 = 0;
                ushort.TryParse(((TextBox)controls.Find(string.Format("baudrate2"), true)[0]).Text, out val1);
                regi.value = val1; registers[string.Format("BOUD_RATE2")] = regi;

                regi = registers[string.Format("STOP_BITS2")];
                // COM2 uses the same conversions against the registers ending in 2.
                regi.value = ((ComboBox)controls.Find(string.Format("stopbits2"), true)[0]).SelectedIndex + 1; registers[string.Format("STOP_BITS2")] = regi;
                regi = registers[string.Format("DATA_BITS2")];
                regi.value = ((ComboBox)controls.Find(string.Format("databits2"), true)[0]).SelectedIndex + 7; registers[string.Format("DATA_BITS2")] = regi;
                regi = registers[string.Format("PARITY_BITS2")];
                regi.value = ((ComboBox)controls.Find(string.Format("parity2"), true)[0]).SelectedIndex; registers[string.Format("PARITY_BITS2")] = regi;

                regi = registers[string.Format("RESPONSE_DELAY2")]; val1 = 0;
                ushort.TryParse(((TextBox)controls.Find(string.Format("response2"), true)[0]).Text, out val1);
                regi.value = val1; registers[string.Format("RESPONSE_DELAY2")] = regi;
            }
        }
    }
}
