/*
 * Models an eight-input device in a WinForms configurator. The device is reached either through
 * Modbus registers, built by createRegisters, or through BACnet objects, built by
 * createBacnetObjects; the constructor used decides which. CreateControls then builds two tabs.
 * One shows the universal inputs and the other shows communication and device information. Many
 * control names equal register keys or embed an input index that the handlers parse back out. Edit
 * handlers mark a register Blocked when its control gains focus and Changed when a value is
 * entered. updateControls and updateControlsPageByPage copy register values back into the controls
 * with silentUpdate raised so those handlers stay quiet. readControls and
 * updateControlsWithDataFromFile move values the other way and convert between Modbus and BACnet
 * encodings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.BACnet;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MixConfigurator.Classes;
using MixConfigurator.Widgets.Components;
using static System.Convert;

namespace MixConfigurator.Modules
{
    // Module 8U.
    public class Module8U : Module
    {
        /// <summary>
        /// Set only by the page-1 update methods when the protocol bits of CFG_DIP_SWITCH equal 3,
        /// and reset to false just before each decode. The BACnet Id Leave handler and the
        /// default-id logic read it, so it stays false until page 1 has been refreshed at least
        /// once.
        /// </summary>
        protected bool isBacNetSlave;
        /// <summary>
        /// Assigned only by the constructors that take an ipModule argument, and always before
        /// createRegisters or createBacnetObjects run, because both methods read it. It chooses
        /// register bank 2 instead of 1 for the BACnet-related Modbus registers and adds or removes
        /// the IP-specific controls.
        /// </summary>
        protected bool isIpModule;
        /// <summary>
        /// True only when the BacNode constructor is used. Every method branches on it, choosing
        /// between the BACnet object keys and the Modbus register keys, which differ in name and in
        /// index base.
        /// </summary>
        protected bool isBacnetModule;
        /// <summary>
        /// Copied from the BacNode device id before createBacnetObjects runs. It becomes the
        /// instance number of every OBJECT_DEVICE object id that method builds.
        /// </summary>
        protected uint bacnetId;
        /// <summary>
        /// Sizes the unit array, the table rows and every per-input loop. Control names carry the
        /// input index as a single character that handlers read with Substring, so values above 10
        /// would break that name parsing.
        /// </summary>
        protected int noOfUI = 8;

        /// <summary>
        /// Shared by the user baudrate box and the three RS485 combo boxes. Each Enter handler
        /// stores the control's text here, and the matching change handler returns early when the
        /// text still equals it. Because there is one field for all four controls, it only holds
        /// the value of the control most recently entered.
        /// </summary>
        internal string oldValue = string.Empty;

        // Create single device object via slave address on RS485 and Modbus RTU protocol using RS485 port.
        // <param name="addr"> Address of device (between 1 and 247). </param>
        // <param name="mb"> Object Modbus.</param>
        public Module8U(byte addr, Communication.Modbus mb) : base(addr, mb)
        {
            // Registers must exist before CreateControls, because its handlers and the update
            // methods index the registers dictionary by key and throw on missing keys.
            createRegisters();
            CreateControls();
        }

        // Create single device object via RS485 communication using Modbus RTU protocol via USB / RS232 port through USB / RS232 converter.
        // <param name="usb"> Object USB.</param>

        public Module8U(Communication.USB usb) : base(usb)
        {
            // isIpModule keeps its default of false here, so createRegisters places the
            // BACnet-related registers in bank 1.
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// Same order as the other constructors: registers first, then the controls whose handlers
        /// look them up.
        /// </summary>
        public Module8U(byte addr, Communication.TCP tcp) : base(addr, tcp)
        {
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// A call that passes only usb binds to the single-argument constructor above, because C#
        /// prefers the overload that needs no default argument. This constructor is reached only
        /// when ipModule is passed explicitly.
        /// </summary>
        public Module8U(Communication.USB usb, bool ipModule = false) : base(usb)
        {
            // Must be assigned before createRegisters, which reads it to pick bank 2 or bank 1 for
            // the BACnet-related registers.
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// As with the USB pair, a call without ipModule resolves to the two-argument TCP
        /// constructor, so this one runs only when ipModule is given.
        /// </summary>
        public Module8U( byte addr, Communication.TCP tcp, bool ipModule = false) : base(addr, tcp)
        {
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// The only constructor that sets isBacnetModule. isIpModule, isBacnetModule and bacnetId
        /// are all assigned before createBacnetObjects, because that method reads all three while
        /// building object ids and the special registers.
        /// </summary>
        public Module8U(BacNode type, BacnetClient comm, bool ipModule = false) : base(type, comm)
        {
            isIpModule = ipModule;
            isBacnetModule = true;
            bacnetId = type.device_id;
            createBacnetObjects();
            CreateControls();
            // Runs after CreateControls because it is given the names of the reload button and the
            // info label that CreateControls creates.
            if(isIpModule)
            {
                CreateDHCPModule(bacnetId,"reloadSettings", "reloadSettingsInfoLabel", 2, "2");
            }
        }

        /// <summary>
        /// Gets device ID.
        /// </summary>
        /// <returns>Device ID.</returns>
        public static byte getId()
        {
            // The leading zero does not make this octal in C#, so the returned byte is decimal 84.
            return 084;
        }

        /// <summary>
        /// Gets device name.
        /// </summary>
        /// <returns>Device name.</returns>
        public override string getName()
        {
            return "8U";
        }

        /// <summary>
        /// Gets device name as static method.
        /// </summary>
        /// <returns>Device info as string.</returns>
        public static string getStaticString()
        {
            // Returns the same text as getName, but callers need no instance to use it.
            return "8U";
        }

        /// <summary>
        /// Creates registers for Modbus module (via RS485).
        /// </summary>
        protected void createRegisters()
        {
            // Allocated per instance. The loop below sets every entry to "°C", and the
            // sensor-configuration and update paths later replace entries with the unit that
            // matches the chosen sensor.
            universalInputTemperatureUnits = new string[noOfUI];
            // The update methods read the firmware version from the high byte of this register and
            // split it into tens and units. For example, 0x3B00 gives 59, which becomes version
            // 5.9.
            registers.Add("MODULE_TYPE_VERSION", new Reg(1, 0x00, RegisterSize.u16, RegisterType.RO, (ushort)0x0000));
            // Shown on page 1 only when the firmware is 5.6 or newer, formatted as tens.units; a
            // raw 12 displays as "1.2".
            registers.Add("HARDWARE_VERSION", new Reg(1, (ushort)129, RegisterSize.u16, RegisterType.RO));
            registers.Add("ADDR_DIP_SWITCH", new Reg(1, 0x01, RegisterSize.u16, RegisterType.RO));
            registers.Add("CFG_DIP_SWITCH", new Reg(1, 0x02, RegisterSize.u16, RegisterType.RO));
            // Each u32 counter spans two 16-bit addresses, which is why the three counters start
            // at 0x03, 0x05 and 0x07.
            registers.Add("RECEIVED_FRAMES_COUNTER", new Reg(1, 0x03, RegisterSize.u32, RegisterType.RO));
            registers.Add("ERROR_FRAMES_COUNTER", new Reg(1, 0x05, RegisterSize.u32, RegisterType.RO));
            registers.Add("TRANSMITTED_FRAME_COUNTER", new Reg(1, 0x07, RegisterSize.u32, RegisterType.RO));

            // Builds the per-input registers. Measurement keys use a 0-based index (UI0_VOLTAGE),
            // while configuration keys use a 1-based index (UI1_TEMP_CFG). For x = 3 the addresses
            // are voltage 0x59, temperature 0x61, resistance 0x6C, temperature config 0x99 and
            // filter 0xA1.
            for (int x = 0; x < noOfUI; x++)
            {
                universalInputTemperatureUnits[x] = "°C";
                registers.Add($"UI{x}_VOLTAGE", new Reg(0, (ushort)(0x56 + x), RegisterSize.u16, RegisterType.RO));
                registers.Add($"UI{x}_TEMP", new Reg(0, (ushort)(0x5e + x), RegisterSize.s16, RegisterType.RO));
                // Resistance is u32, so the stride is two addresses. The block runs from 0x66 for
                // input 0 to 0x74–0x75 for input 7 and does not overlap the voltage and
                // temperature blocks before it.
                registers.Add($"UI{x}_RESISTANCE", new Reg(0, (ushort)(0x66 + (x * 2)), RegisterSize.u32, RegisterType.RO));
                // The initial value is 1. Later the config dialog may store a value with 0x80
                // added, and the update methods mask it with 0x7F before looking up the sensor
                // name.
                registers.Add($"UI{x + 1}_TEMP_CFG", new Reg(0, (ushort)(0x96 + x), RegisterSize.s16, RegisterType.RW, 1U));
                registers.Add($"UI{x + 1}_FILTER_CFG", new Reg(0, (ushort)(0x9E + x), RegisterSize.u16, RegisterType.RW));
                // The key matches the name of the COV increment TextBox. The page-0 loops can
                // therefore find each control with v.Find(key) and copy the value across.
                specialRegisters.Add($"UCI{x+1}", new SpecialReg(0, null));
                // Built with Reg(true) instead of an address. updateControlsWithDataFromFile uses
                // it to hold a per-input resolution of 1 or 2 and packs those values into
                // UNIVERSAL_INPUT_RESOLUTION_FLAG.
                registers.Add($"UI{x + 1}_RESOLUTION", new Reg(true));
            }

            // Bit x drives the state LED of input x. A flag of 0x06 lights UI 2 and UI 3, which
            // are indexes 1 and 2.
            registers.Add("UNIVERSAL_INPUT_FLAG", new Reg(0, 0x10, RegisterSize.u16, RegisterType.RO));
            registers.Add(("USER_BAUDRATE"), new Reg(1, 0x87, RegisterSize.u16, RegisterType.RW));
            registers.Add(("STOP_BITS"), new Reg(1, 0x88, RegisterSize.u16, RegisterType.RW));
            registers.Add(("DATA_BITS"), new Reg(1, 0x89, RegisterSize.u16, RegisterType.RW));
            registers.Add(("PARITY_BITS"), new Reg(1, 0x8A, RegisterSize.u16, RegisterType.RW));
            registers.Add("RESPONSE_DELAY", new Reg(1, 0x8B, RegisterSize.u16, RegisterType.RW));
            registers.Add("FREE_MODBUS_TCP_SOCKETS_COUNTER", new Reg(2, 0x124, RegisterSize.u16, RegisterType.RO));
            // Bit x set means input x uses 16-bit resolution. A value of 0x05 puts inputs 0 and 2
            // at 16 bit and the rest at 12 bit.
            registers.Add("UNIVERSAL_INPUT_RESOLUTION_FLAG", new Reg(0, 0xA6, RegisterSize.u16, RegisterType.RW));
            specialRegisters.Add("CF", new SpecialReg(1, null));
            // LIVE_TIME_HI and LIVE_TIME_LO are combined as hi << 16 + lo seconds. With hi 1 and
            // lo 10 that is 65546 s.
            registers.Add(("LIVE_TIME_LO"), new Reg(1, (ushort)0x0B, RegisterSize.u16, RegisterType.RO));
            registers.Add(("LIVE_TIME_HI"), new Reg(1, (ushort)0x0C, RegisterSize.u16, RegisterType.RO));

            //registry for bacnet
            registers.Add("ADDR_DIP_BACNET", new Reg(isIpModule?2:1, (ushort)(0x01), RegisterSize.u16, RegisterType.RO));
            registers.Add(("CFG_PROTOCOL_TYPE"), new Reg(isIpModule ? 2 : 1, (ushort)(0x02), RegisterSize.u16, RegisterType.RO));
            // The BACnet device id is split across two registers: LO holds the low 16 bits and HI
            // the high 16 bits. When both are 0xFFFF, the update methods display a computed
            // default id instead.
            registers.Add("BACNET_DEVICE_ID_LO", new Reg(isIpModule?2:1, (ushort)(0x85), RegisterSize.u16, RegisterType.RW));
            registers.Add("BACNET_DEVICE_ID_HI", new Reg(isIpModule ? 2 : 1, (ushort)(0x86), RegisterSize.u16, RegisterType.RW));
        }

        /// <summary>
        /// Creates registers for BACnet Object (via BACnet IP or MSTP).
        /// </summary>
        protected void createBacnetObjects()
        {
            universalInputTemperatureUnits = new string[noOfUI];
            // Uptime in seconds, taken from the present value of analog value 0. Page 1 formats it
            // into LIVE_TIME.
            registers.Add($"UP-TIME", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, 0), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
            // The update methods pass this value to new Version(...), so it must hold a dotted
            // version string such as "5.6".
            registers.Add($"FIRMWARE-VERSION", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.PROP_FIRMWARE_REVISION, RegisterType.RO, RegisterSize.u16));
            registers.Add($"HARDWARE_VERSION", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_HARDWARE_VERSION, RegisterType.RO, RegisterSize.u16));
            registers.Add($"BAUDRATE", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_BAUDRATE, RegisterType.RO, RegisterSize.u32));
            registers.Add($"USER_BAUDRATE", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_USER_BAUDRATE, RegisterType.RW, RegisterSize.u32));
            // Placeholder without an object id, so files loaded from a Modbus device can still
            // read the packed resolution flag under this key.
            registers.Add("UNIVERSAL_INPUT_RESOLUTION_FLAG", new Reg(true));
            //If it's not a IP Module
            if (!isIpModule)
            {
                registers.Add($"VALID_FRAMES", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_VALID_FRAMES, RegisterType.RO, RegisterSize.u32));
                registers.Add($"VALID_FRAMES_NOT_FOR_US", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_VALID_FRAMES_NOT_FOR_US, RegisterType.RO, RegisterSize.u32));
                registers.Add($"ERROR_FRAMES", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_ERROR_FRAMES, RegisterType.RO, RegisterSize.u32));
                registers.Add($"TRANSMITTED_FRAMES", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_TRANSMITTED_FRAMES, RegisterType.RO, RegisterSize.u32));
            }
            else
            {
                registers.Add($"IP", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_IP, RegisterType.RW, RegisterSize.str));
                registers.Add($"MASK", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_SUBNET, RegisterType.RW, RegisterSize.str));
                registers.Add($"GATEWAY", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_GATEWAY, RegisterType.RW, RegisterSize.str));
                registers.Add($"HTTP_PORT", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_HTTPPORT, RegisterType.RW, RegisterSize.u16));
                registers.Add($"UDP_PORT", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_UDPPORT, RegisterType.RW, RegisterSize.u16));
                registers.Add($"RS485_BIASING", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_RS485BIASING, RegisterType.RW, RegisterSize.u16));
            }
            // 1-based loop. Object instances per input x are: analog input x-1 for value, COV
            // increment and units; analog value 13+x for the filter (14 to 21); binary value x-1
            // for the contact state; multi-state value x for the sensor type (1 to 8); and
            // multi-state value 8+x for the resolution (9 to 16).
            for (int x = 1; x <= noOfUI; x++)
            {
                universalInputTemperatureUnits[x - 1] = "°C";
                registers.Add($"UI{x}", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)(x - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
                registers.Add($"UCI{x}", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)(x - 1)), BacnetPropertyIds.PROP_COV_INCREMENT, RegisterType.RW, RegisterSize.u16));
                registers.Add($"UI{x}_UNITS", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)(x - 1)), BacnetPropertyIds.PROP_UNITS, RegisterType.RO, RegisterSize.u16));
                // For example, input 1 reads its filter from analog value 14 and input 8 from
                // analog value 21.
                registers.Add($"UI{x}_FILTER_CFG", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)(13+x)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
                registers.Add($"UI{x}_DRY_CONTACT", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_VALUE, (uint)(x - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16));
                registers.Add($"UI{x}_TEMP_CFG", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)(x)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
                registers.Add($"UI{x}_RESOLUTION", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)(8+x)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16));
            }

            // isBacnetModule is always true here, because only the BACnet constructor calls this
            // method. In effect only isIpModule decides. The page-1 updates fill these entries
            // from the network textboxes, and file loading copies them back into registers.
            if (isIpModule && isBacnetModule)
            {
                bacnetSpecialRegisters.Add("IP", new Reg(true));
                bacnetSpecialRegisters.Add("SN", new Reg(true));
                bacnetSpecialRegisters.Add("GW", new Reg(true));
                bacnetSpecialRegisters.Add("MAC", new Reg(true));
                bacnetSpecialRegisters.Add("HP", new Reg(true));
                bacnetSpecialRegisters.Add("BP", new Reg(true));
            }
        }

        /// <summary>
        /// Creates controls for each register by standard.
        /// </summary>
        protected void CreateControls()
		{
			// The panel is created before any control; the finished TabControl is handed to
			// AddControl as the last step.
			CreatePanel();

            TabControl tc = new TabControl();
            tc.Name = "TabControl";
            tc.Dock = DockStyle.Fill;

            // Records the visible tab in currentPage. Tab 0 holds the inputs and tab 1 holds
            // communication, matching the page numbers the update methods switch on.
            tc.SelectedIndexChanged += new EventHandler((a, b) =>
            {
                currentPage = tc.SelectedIndex;
            });

            TabPage tp = new FocusableTabPage();
            tp.Name = "tpUI";
            tp.Text = "Universal Inputs";
            tc.TabPages.Add(tp);

            TableLayoutPanel tlp = new FocusableTableLayoutPanel();
            tlp.Name = "tlpUI";
            tlp.AutoSize = true;
            // Ten columns, one for each header placed in row 0. Every input row puts its controls
            // into the same column numbers.
            tlp.ColumnCount = 10;
            for (int i = 0; i < tlp.ColumnCount; i++)
            {
                tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tlp.Padding = new Padding(10);
            tlp.Location = new Point(0, 0);
            // One header row plus one row per input, so the input with index i sits in row i + 1.
            tlp.RowCount = 1 + noOfUI;
            for (int i = 0; i < tlp.RowCount; i++)
            {
                tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            // 1. Row - Headers
            Label lbl = new Label();
            // Row 0 holds the column headers, left to right: name, state, voltage, temperature,
            // resistance, sensor type, configure button, filter, resolution and COV increment.
            lbl.AutoSize = true;
            lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lbl.Text = "Input Name";
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(lbl, 0, 0);

            lbl = new Label();
            lbl.AutoSize = true;
            lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lbl.Text = "Input\nState";
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(lbl, 1, 0);

            lbl = new Label();
            lbl.AutoSize = true;
            lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lbl.Text = "Voltage";
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(lbl, 2, 0);

            lbl = new Label();
            lbl.AutoSize = true;
            lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lbl.Text = "Temperature";
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(lbl, 3, 0);

            lbl = new Label();
            lbl.AutoSize = true;
            lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lbl.Text = "Resistance";
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(lbl, 4, 0);

            lbl = new Label();
            lbl.AutoSize = true;
            lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lbl.Text = "Actual Type";
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(lbl, 5, 0);

            lbl = new Label();
            lbl.AutoSize = true;
            lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lbl.Text = "Configuration";
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(lbl, 6, 0);

            lbl = new Label();
            lbl.AutoSize = true;
            lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lbl.Text = "Filter [s]";
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(lbl, 7, 0);

            lbl = new Label();
            lbl.AutoSize = true;
            lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lbl.Text = "Resolution";
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(lbl, 8, 0);

            lbl = new Label();
            lbl.AutoSize = true;
            lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lbl.Text = "BACnet COV \nIncrement";
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            tlp.Controls.Add(lbl, 9, 0);
            // Next rows
            for (int i = 0; i < noOfUI; i++)
            {
                // Name
                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                // This name label is 1-based. The other controls in the row are 0-based
                // (UI{i}...), except the COV box, which is 1-based (UCI{i+1}).
                lbl.Name = $"UIName{i+1}";
                lbl.Text = $"UI {i + 1}";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlp.Controls.Add(lbl, 0, i + 1);

                // LED
                SFAR.LED.LED led = new SFAR.LED.LED();
                // The update methods find the LED by this 0-based name and switch it from bit i of
                // the input flag, or from the BACnet dry-contact value.
                led.Name = $"UI{i}State";
                led.ColorOn = Color.LimeGreen;
                led.Anchor = AnchorStyles.None;
                tlp.Controls.Add(led, 1, i + 1);

                // Voltage
                lbl = new Label();
                lbl.AutoSize = true;
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                // Keys such as UI0_VOLTAGE use the same 0-based index as this label, so the update
                // loops can pair them directly.
                lbl.Name = $"UI{i}Voltage";
                lbl.Text = $"0 mV";
                tlp.Controls.Add(lbl, 2, i + 1);

                // Temperature
                lbl = new Label();
                lbl.AutoSize = true;
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Name = $"UI{i}Temperature";
                lbl.Text = "0 °C";
                tlp.Controls.Add(lbl, 3, i + 1);

                // Resistance
                lbl = new Label();
                lbl.AutoSize = true;
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Name = $"UI{i}Resistance";
                lbl.Text = $"0 Ω";
                lbl.Width = 20;
                tlp.Controls.Add(lbl, 4, i + 1);

                // Config Label
                lbl = new Label();
                lbl.AutoSize = true;
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Name = $"UI{i}CfgLbl";
                // Placeholder text until an update or the config dialog writes the sensor name.
                lbl.Text = UIConfig.SensorTypes.DefaultSensorName;
                tlp.Controls.Add(lbl, 5, i + 1);

                // Configure button
                Button btn = new Button();
                btn.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                // The handler recovers the input index from the character at position 2 of this
                // name.
                btn.Name = $"UI{i}Cfg";
                btn.Text = "Configure";
                btn.Click += new EventHandler((s, e) =>
                {
                    // For "UI3Cfg", Substring(2, 1) gives "3", and the register used is
                    // UI4_TEMP_CFG because configuration keys are 1-based. Labels are still found
                    // with the 0-based regNo.
                    long regNo = Convert.ToInt64((s as Button).Name.Substring(2, 1));
                    Reg reg = registers[$"UI{regNo + 1}_TEMP_CFG"];

                    // Modbus path. The dialog opens with the current raw register value. On OK,
                    // the combo box index is mapped to a Modbus value, with 0x80 optionally added.
                    if (!isBacnetModule)
                    {
                        UIConfig configModal =
                            new UIConfig(false, Convert.ToUInt16(reg.value), firmwareVersion);
                        if (configModal.ShowDialog() == DialogResult.OK)
                        {
                            // The helper turns the combo box index into the raw Modbus code that
                            // the device expects.
                            reg.value = (short)UIConfig.SensorTypes.GetModbusRegisterValueFromComboBoxSelectedIndex(configModal.comboBox1.SelectedIndex);
                            // 0x80 is added only when the check box is ticked and the code does
                            // not already include it. A code of 5 becomes 0x85. The update methods
                            // strip it again with & 0x7F to look up the sensor name.
                            if (Convert.ToUInt16(reg.value) < 0x80 && configModal.checkBox1.Checked)
                            {
                                reg.value = (short)(Convert.ToUInt16(reg.value) + 0x80);
                            }

                            // The modified reg is stored back under the same key. This
                            // read-modify-store pattern appears in every handler in this class.
                            reg.status = RegisterStatus.Changed;
                            registers[$"UI{regNo + 1}_TEMP_CFG"] = reg;

                            // Change label that shows configured element: 
                            (GetControls().Controls.Find($"UI{regNo}CfgLbl", true)[0] as Label).Text = configModal.comboBox1.SelectedItem.ToString();

                            // The unit is recomputed from the new code, with the old unit passed
                            // as the fallback. The temperature label is rebuilt at once from the
                            // stored raw value: a raw 235 shows "23.5 °C", and a missing value
                            // shows 0.
                            universalInputTemperatureUnits[regNo] = UIConfig.SensorTypes.GetTemperatureUnitForModbus(Convert.ToUInt16(reg.value), universalInputTemperatureUnits[regNo]);
                            (GetControls().Controls.Find($"UI{regNo}Temperature", true)[0] as Label).Text = $"{(Convert.ToInt64(registers[$"UI{regNo}_TEMP"].value ?? 0) / 10.0d)} {universalInputTemperatureUnits[regNo]}";
                        }
                    }
                    else
                    {
                        // BACnet path. When the sensor type has not been read yet, the dialog
                        // starts from 0x7F instead of a register value.
                        UIConfig configModal = reg.value != null ? new UIConfig(true, Convert.ToUInt16(reg.value), firmwareVersion) : new UIConfig(true, 0x7F, firmwareVersion);
                        if (configModal.ShowDialog() == DialogResult.OK)
                        {
                            //multiState starts 1 up
                            reg.value = (int)(configModal.comboBox1.SelectedIndex + 1);
                            reg.status = RegisterStatus.Changed;
                            registers[$"UI{regNo + 1}_TEMP_CFG"] = reg;

                            // Change label that shows configured element: 
                            (GetControls().Controls.Find($"UI{regNo}CfgLbl", true)[0] as Label).Text = configModal.comboBox1.SelectedItem.ToString();

                            universalInputTemperatureUnits[regNo] = UIConfig.SensorTypes.GetTemperatureUnitForBacnetFromRegisterValue(Convert.ToUInt16(reg.value), universalInputTemperatureUnits[regNo]);
                            (GetControls().Controls.Find($"UI{regNo}Temperature", true)[0] as Label).Text = $"{registers[$"UI{regNo + 1}"].value ?? "0"} {universalInputTemperatureUnits[regNo]}";
                        }
                    }
                });
                tlp.Controls.Add(btn, 6, i + 1);

                // Filter textbox
                TextBox txb = new BackColorChangingTextBox();
                txb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                txb.Name = $"UI{i}Filter";
                txb.Text = "0";
                txb.Width = 20;
                tlp.Controls.Add(txb, 7, i + 1);
                // Blocking the filter register makes updateControls skip this box while it has
                // focus, because that method only refreshes registers whose status is Normal.
                txb.Enter += new EventHandler((a, b) =>
                {
                    long regNo = Convert.ToInt64((a as TextBox).Name.Substring(2, 1));

                    Reg reg = registers[$"UI{regNo + 1}_FILTER_CFG"];
                    reg.status = RegisterStatus.Blocked;
                    registers[$"UI{regNo + 1}_FILTER_CFG"] = reg;
                });
                // No silentUpdate or oldValue check here, so every focus loss marks the filter
                // Changed. Text that does not parse, including values above 65535, stores 0
                // because TryParse leaves the out value at 0.
                txb.Leave += new EventHandler((a, b) =>
                {
                    long regNo = Convert.ToInt64((a as TextBox).Name.Substring(2, 1));
                    Reg reg = registers[$"UI{regNo + 1}_FILTER_CFG"];
                    reg.status = RegisterStatus.Changed;

                    UInt16 tmp = 0;
                    UInt16.TryParse((a as TextBox).Text, out tmp);
                    reg.value = tmp;

                    registers[$"UI{regNo + 1}_FILTER_CFG"] = reg;
                });
                // 9. Resolution
                TableLayoutPanel tlpRadios = new TableLayoutPanel();
                tlpRadios.AutoSize = true;
                tlpRadios.ColumnCount = 2;
                tlpRadios.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                tlpRadios.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                tlpRadios.Padding = new Padding(1);
                tlpRadios.Location = new Point(0, 0);
                tlpRadios.RowCount = 1;
                tlpRadios.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                RadioButton rdo = new RadioButton();
                rdo.AutoSize = true;
                rdo.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                rdo.Name = $"UI{i}Resolution12";
                rdo.Checked = true;
                rdo.Text = "12 bit";
                // Only the 12-bit radio has a handler. Checking either radio in the pair flips
                // this one, so CheckedChanged fires for every user choice.
                rdo.CheckedChanged += new EventHandler((s, e) =>
                {
                    // The update methods set Checked programmatically while silentUpdate is true.
                    // Without this return, each refresh would mark the resolution registers
                    // Changed.
                    if (silentUpdate)
                    {
                        return;
                    }

                    var v = GetControls().Controls;
                    
                    if (!isBacnetModule)
                    {
                        // The Modbus flag is rebuilt from all eight rows, not just the one
                        // clicked. If 16 bit is chosen on inputs 0 and 3, the value is 0b1001 = 9.
                        ushort value = 0;
                        for (byte x = 0; x < noOfUI; x++)
                        {
                            if ((v.Find($"UI{x}Resolution16", true)[0] as RadioButton).Checked)
                            {
                                value |= (ushort)((1U) << (x));
                            }
                        }

                        Reg reg = registers[$"UNIVERSAL_INPUT_RESOLUTION_FLAG"];
                        reg.value = value;
                        reg.status = RegisterStatus.Changed;
                        registers[$"UNIVERSAL_INPUT_RESOLUTION_FLAG"] = reg;
                    }
                    else
                    {
                        // BACnet keeps one register per input. The 0-based digit from the name is
                        // shifted to the 1-based key, and 12 bit is stored as 1 and 16 bit as 2.
                        var n = (s as RadioButton).Name.Substring(2, 1);
                        Reg reg = registers[$"UI{Convert.ToByte(n) + 1}_RESOLUTION"];
                        reg.value = (v.Find($"UI{n}Resolution12", true)[0] as RadioButton).Checked ? 1 : 2;
                        reg.status = RegisterStatus.Changed;
                        registers[$"UI{Convert.ToByte(n) + 1}_RESOLUTION"] = reg;
                    }
                });
                tlpRadios.Controls.Add(rdo, 0, 0);

                rdo = new RadioButton();
                rdo.AutoSize = true;
                rdo.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                rdo.Name = $"UI{i}Resolution16";
                rdo.Text = "16 bit";
                tlpRadios.Controls.Add(rdo, 1, 0);

                // Add TableLayout to paren control.
                tlp.Controls.Add(tlpRadios, 8, i + 1);

                // 10. BACnet Cov Increment
                txb = new BackColorChangingTextBox();
                txb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                // This name is 1-based, so the handlers use the digit at position 3 directly as
                // the key index. The box stays read-only until an update confirms firmware 5.0 or
                // newer.
                txb.Name = $"UCI{i + 1}";
                txb.ReadOnly = true;
                txb.Text = "0";
                txb.Width = 20;
                tlp.Controls.Add(txb, 9, i + 1);
                txb.Enter += new EventHandler((a, b) =>
                {
                    // "UCI4" gives 4, which selects specialRegisters["UCI4"] on Modbus modules or
                    // registers["UCI4"] on BACnet modules.
                    long regNo = Convert.ToInt64((a as TextBox).Name.Substring(3, 1));

                    if (!isBacnetModule)
                    {
                        SpecialReg reg = specialRegisters[$"UCI{regNo}"];
                        reg.status = RegisterStatus.Blocked;
                        specialRegisters[$"UCI{regNo}"] = reg;
                    }
                    else
                    {
                        Reg reg = registers[$"UCI{regNo}"];
                        reg.status = RegisterStatus.Blocked;
                        registers[$"UCI{regNo}"] = reg;
                    }

                });
                // The value is kept as the raw text. The BACnet update path later parses it with
                // Convert.ToSingle when it refreshes the box.
                txb.Leave += new EventHandler((a, b) =>
                {
                    if (silentUpdate)
                    {
                        return;
                    }

                    long regNo = Convert.ToInt64((a as TextBox).Name.Substring(3, 1));

                    if (!isBacnetModule)
                    {
                        SpecialReg reg = specialRegisters[$"UCI{regNo}"];
                        reg.status = RegisterStatus.Changed;
                        reg.value = (a as TextBox).Text;
                        specialRegisters[$"UCI{regNo}"] = reg;
                    }
                    else
                    {
                        Reg reg = registers[$"UCI{regNo}"];
                        reg.status = RegisterStatus.Changed;
                        reg.value = (a as TextBox).Text;
                        registers[$"UCI{regNo}"] = reg;
                    }
                });
            }

            tp.Controls.Add(tlp);


            // COMM Tab - Configuration
            TabPage tp2 = new FocusableTabPage();
            tp2.Name = "tpCOMM";
            // The same tab holds RS485 settings on Modbus modules and device and network
            // information on BACnet modules.
            tp2.Text = isBacnetModule? "Device Information":"RS485 Configuration";

            tc.TabPages.Add(tp2);

            TableLayoutPanel tlpCOMM = new FocusableTableLayoutPanel();
            tlpCOMM.Name = "tlpCOMM";
            tlpCOMM.AutoSize = true;
            tlpCOMM.Width = DeviceInformationWidth;  
            tlpCOMM.ColumnCount = 3;
            for (int i = 0; i < tlpCOMM.ColumnCount; i++)
            {
                tlpCOMM.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tlpCOMM.Padding = new Padding(10);
            tlpCOMM.Location = new Point(0, 0);
            // Twenty rows are preallocated. rowNo tracks the next free row and is incremented when
            // the last control of a row is added.
            tlpCOMM.RowCount = 20;
            for (int i = 0; i < tlpCOMM.RowCount; i++)
            {
                tlpCOMM.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            int rowNo = 0;
            // Modbus branch. It builds the RS485 parameters, the biasing option on IP modules,
            // and, on RS485-only modules, the address, BACnet Id and protocol rows.
            if (!isBacnetModule)
            {
                // 2nd tab - General
                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Text = $"Communication Configuration";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 0, rowNo++);
                tlpCOMM.SetColumnSpan(lbl, 2);

                // - Actual
                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Text = $"Actual baud rate";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 0, rowNo);


                // Read-only. Page 1 fills it from the baud-rate bits of CFG_DIP_SWITCH, or from
                // USER_BAUDRATE × 10 when those bits are 0.
                TextBox txb2 = new TextBox();
                txb2.AutoSize = true;
                txb2.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                txb2.Name = $"actualBaudrate";
                txb2.Text = "0 baud";
                txb2.ReadOnly = true;
                tlpCOMM.Controls.Add(txb2, 1, rowNo++);

                // - Baudrate
                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Text = $"User baudrate";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 0, rowNo);

                TextBox txb = new BackColorChangingTextBox();
                txb.AutoSize = true;
                txb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                txb.Name = $"baudrate";
                txb.Text = "0";
                // Mirrors the entry as value × 10 in baudrateLbl, so "960" shows "9600 baud".
                // Non-numeric text makes Convert throw, the exception is swallowed and the label
                // keeps its last text. The initial Text is set before this handler is attached, so
                // construction does not hit the label before it exists.
                txb.TextChanged += new EventHandler((q, w) =>
                {
                    try
                    {
                        (GetControls().Controls.Find($"baudrateLbl", true)[0] as Label).Text = $"{Convert.ToUInt32((q as TextBox).Text) * 10} baud";
                    }
                    catch { }
                });
                // Blocks USER_BAUDRATE so refreshes leave the box alone, and saves the text so
                // Leave can tell whether anything changed.
                txb.Enter += new EventHandler((q, w) =>
                {
                    Reg reg;
                    reg = registers[$"USER_BAUDRATE"];
                    reg.status = RegisterStatus.Blocked;
                    registers[$"USER_BAUDRATE"] = reg;

                    oldValue = (q as TextBox).Text;
                });
                // Returns early during programmatic updates and when the text equals the value
                // saved on Enter, so merely focusing the box does not flag a change.
                txb.Leave += new EventHandler((q, w) =>
                {
                    if (silentUpdate)
                    {
                        return;
                    }

                    var t = q as TextBox;
                    if (t.Text.Equals(oldValue))
                        return;

                    Reg reg = registers[$"USER_BAUDRATE"];
                    reg.status = RegisterStatus.Changed;
                    long val = 0;
                    // Text that cannot parse is reset to "0" and stores 0. The cast to ushort
                    // keeps only the low 16 bits, so 70000 is stored as 4464.
                    if (!Int64.TryParse(t.Text, out val))
                    {
                        t.Text = "0";
                    }
                    reg.value = (ushort)val;
                    registers[$"USER_BAUDRATE"] = reg;

                    // Flags the edit in red on the box and on the reload button, and shows the
                    // reload notice. The reload handler sets these colours and texts back.
                    t.ForeColor = Color.Red;
                    var v = GetControls().Controls;
                    (v.Find($"reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                    (v.Find($"reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                    (GetControls().Controls.Find($"reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                });
                tlpCOMM.Controls.Add(txb, 1, rowNo);

                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = AnchorStyles.Left;
                lbl.Name = $"baudrateLbl";
                lbl.Text = $"0 baud";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 2, rowNo++);

                // - Stopbits
                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Text = $"Stop bits";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 0, rowNo);

                // The stop-bits register holds SelectedIndex + 1, so "1" is 1 and "2" is 2. Bit 8
                // may also be set when biasing is on.
                ComboBox cmb = new ComboBox();
                cmb.Items.Add("1");
                cmb.Items.Add("2");
                cmb.AutoSize = true;
                cmb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                // Set before the handlers are attached, so choosing the initial item does not
                // touch STOP_BITS.
                cmb.SelectedIndex = 0;
                cmb.Name = "stopbits";
                cmb.Enter += new EventHandler((q, w) =>
                {
                    Reg reg;
                    reg = registers[$"STOP_BITS"];
                    reg.status = RegisterStatus.Blocked;
                    registers[$"STOP_BITS"] = reg;

                    oldValue = (q as ComboBox).Text;
                });
                cmb.SelectedIndexChanged += new EventHandler((q, w) =>
                {
                    if (silentUpdate)
                        return;

                    var cb = q as ComboBox;
                    if (cb.Text.Equals(oldValue))
                        return;

                    Reg reg = registers[$"STOP_BITS"];
                    reg.status = RegisterStatus.Changed;
                    uint val = 0;
                    if (!UInt32.TryParse(cb.Text, out val))
                    {
                        cb.Text = "0";
                        return;
                    }

                    // Bit 8 (0x100) of the current register is combined with the parsed stop bits
                    // so the biasing setting survives. If the register holds 0x101 and the user
                    // picks "2", the switch sees 258 and stores 2 + 256 = 0x102. A missing value
                    // counts as 0.
                    switch (val | (uint)(Convert.ToUInt16(reg.value ?? 0) & 0x100))
                    {
                        case 1:
                        case 2:
                            reg.value = (ushort)((q as ComboBox).SelectedIndex + 1);
                            break;
                        case 257:
                        case 258:
                            reg.value = (ushort)((q as ComboBox).SelectedIndex + 1 + 256);
                            break;
                    }

                    registers[$"STOP_BITS"] = reg;

                    cb.ForeColor = Color.Red;
                    var v = GetControls().Controls;
                    (v.Find($"reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                    (v.Find($"reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                    (GetControls().Controls.Find($"reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                });
                tlpCOMM.Controls.Add(cmb, 1, rowNo++);

                // - Databits
                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Text = $"Data bits";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 0, rowNo);

                cmb = new ComboBox();
                cmb.Items.Add("7");
                cmb.Items.Add("8");
                cmb.AutoSize = true;
                cmb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                // Index 1 ("8") is the initial choice; the register value is SelectedIndex + 7.
                cmb.SelectedIndex = 1;
                cmb.Name = "databits";
                cmb.Enter += new EventHandler((q, w) =>
                {
                    Reg reg;
                    reg = registers[$"DATA_BITS"];
                    reg.status = RegisterStatus.Blocked;
                    registers[$"DATA_BITS"] = reg;

                    oldValue = (q as ComboBox).Text;
                });
                cmb.SelectedIndexChanged += new EventHandler((q, w) =>
                {
                    if (silentUpdate)
                        return;

                    var cb = q as ComboBox;
                    if (cb.Text.Equals(oldValue))
                        return;

                    Reg reg = registers[$"DATA_BITS"];
                    reg.status = RegisterStatus.Changed;
                    byte val = 0;
                    if (!Byte.TryParse(cb.Text, out val))
                    {
                        cb.Text = "0";
                    }
                    // The stored value comes from SelectedIndex, not the parsed text: index 0
                    // gives 7 and index 1 gives 8.
                    ushort tmp = (ushort)((q as ComboBox).SelectedIndex + 7);
                    reg.value = tmp;
                    registers[$"DATA_BITS"] = reg;

                    cb.ForeColor = Color.Red;
                    var v = GetControls().Controls;
                    (v.Find($"reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                    (v.Find($"reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                    (GetControls().Controls.Find($"reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                });
                tlpCOMM.Controls.Add(cmb, 1, rowNo++);

                // - Parity
                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Text = $"Parity bits";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 0, rowNo);

                // The parity register holds the list index directly, from 0 for "None" to 4 for
                // "Force 0". Updates set SelectedIndex from that number, so the list order must
                // match the device values.
                cmb = new ComboBox();
                cmb.Items.Add("None");
                cmb.Items.Add("Odd");
                cmb.Items.Add("Even");
                cmb.Items.Add("Force 1");
                cmb.Items.Add("Force 0");
                cmb.AutoSize = true;
                cmb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                cmb.SelectedIndex = 0;
                cmb.Name = $"parity";
                cmb.Enter += new EventHandler((q, w) =>
                {
                    Reg reg;
                    reg = registers[$"PARITY_BITS"];
                    reg.status = RegisterStatus.Blocked;
                    registers[$"PARITY_BITS"] = reg;

                    oldValue = (q as ComboBox).Text;
                });
                cmb.SelectedIndexChanged += new EventHandler((q, w) =>
                {
                    if (silentUpdate)
                        return;

                    var cb = q as ComboBox;
                    if (cb.Text.Equals(oldValue))
                        return;

                    Reg reg = registers[$"PARITY_BITS"];
                    reg.status = RegisterStatus.Changed;
                    ushort tmp = (ushort)((q as ComboBox).SelectedIndex);
                    reg.value = tmp;
                    registers[$"PARITY_BITS"] = reg;

                    cb.ForeColor = Color.Red;
                    var v = GetControls().Controls;
                    (v.Find($"reloadSettings", true)[0] as Button).ForeColor = Color.Red;
                    (v.Find($"reloadSettings", true)[0] as Button).Text = "! Reload Settings !";
                    (GetControls().Controls.Find($"reloadSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                });
                tlpCOMM.Controls.Add(cmb, 1, rowNo++);

                // - Only for IpModule - Biasing Resistors
                if (isIpModule)
                {
                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    lbl.Text = $"RS485 Biasing Resistors";
                    lbl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(lbl, 0, rowNo);

                    // Disabled until a page-1 update sees firmware 6.0 or newer. Biasing has no
                    // register of its own here and is stored as bit 8 of STOP_BITS.
                    CheckBox chb = new CheckBox();
                    chb.AutoSize = true;
                    chb.Enabled = false;
                    chb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    chb.Name = "RS485_BIASING";
                    chb.CheckedChanged += new EventHandler((s, e) =>
                    {
                        if (silentUpdate)
                            return;

                        CheckBox send = s as CheckBox;
                        Reg reg = registers["STOP_BITS"];
                        if (send.Checked)
                        {
                            // Setting bit 8 turns a STOP_BITS value of 1 into 0x101, which is 257.
                            reg.value = (ushort)(Convert.ToUInt16(reg.value) | (1 << 8));
                        }
                        else
                        {
                            // Clearing bit 8 turns 0x102 back into 2, leaving the stop-bit count
                            // in the low bits untouched.
                            reg.value = (ushort)(Convert.ToUInt16(reg.value) & (~(1 << 8)));
                        }

                        reg.status = RegisterStatus.Changed;
                        registers["STOP_BITS"] = reg;
                    });
                    tlpCOMM.Controls.Add(chb, 1, rowNo++);
                }

                // - Response delay
                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                // Only the caption changes; both variants are backed by RESPONSE_DELAY.
                if(isIpModule)
                    lbl.Text = $"Intermessage delay [ms]";
                else
                    lbl.Text = $"Response delay [ms]";

                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 0, rowNo);

                txb = new BackColorChangingTextBox();
                txb.AutoSize = true;
                txb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                txb.Name = $"response";
                txb.Text = "0";
                txb.Enter += new EventHandler((q, w) =>
                {
                    Reg reg = registers[$"RESPONSE_DELAY"];
                    reg.status = RegisterStatus.Blocked;
                    registers[$"RESPONSE_DELAY"] = reg;

                    return;
                });
                // Like the filter box, this parses on every focus loss with no silentUpdate or
                // oldValue check. Unparsable text stores 0.
                txb.Leave += new EventHandler((q, w) =>
                {
                    Reg reg = registers[$"RESPONSE_DELAY"];
                    reg.status = RegisterStatus.Changed;
                    UInt16 tmp = 0;
                    UInt16.TryParse((q as TextBox).Text, out tmp);
                    reg.value = tmp;
                    registers[$"RESPONSE_DELAY"] = reg;
                });
                tlpCOMM.Controls.Add(txb, 1, rowNo++);

                // RS485-only modules also show the DIP address, an editable BACnet Id and the
                // protocol decoded from the DIP configuration bits.
                if (!isIpModule)
                {
                    // - Device configuration
                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    tlpCOMM.Controls.Add(lbl, 0, rowNo++);
                    tlpCOMM.SetColumnSpan(lbl, 2);

                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    lbl.Text = $"Device Configuration";
                    lbl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(lbl, 0, rowNo++);
                    tlpCOMM.SetColumnSpan(lbl, 2);

                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    lbl.Text = $"MAC Address";
                    lbl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(lbl, 0, rowNo);

                    txb = new TextBox();
                    txb.AutoSize = true;
                    txb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    // Read-only. The update methods fill it from ADDR_DIP_SWITCH.
                    txb.Name = $"ModbusAddress";
                    txb.Text = "0";
                    txb.ReadOnly = true;
                    tlpCOMM.Controls.Add(txb, 1, rowNo++);
                    
                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    lbl.Text = $"BACnet Id";
                    lbl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(lbl, 0, rowNo);

                    txb = new BackColorChangingTextBox();
                    txb.AutoSize = true;
                    txb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    txb.Name = $"BacnetId";
                    txb.Text = "0";
                    // Both halves of the device id are blocked together, so a refresh cannot
                    // rewrite the box from stale halves while the user types.
                    txb.Enter += new EventHandler((q, w) =>
                    {
                        Reg reg = registers[$"BACNET_DEVICE_ID_LO"];
                        reg.status = RegisterStatus.Blocked;
                        registers[$"BACNET_DEVICE_ID_LO"] = reg;
                        reg = registers[$"BACNET_DEVICE_ID_HI"];
                        reg.status = RegisterStatus.Blocked;
                        registers[$"BACNET_DEVICE_ID_HI"] = reg;
                    });

                    // Typing the computed default id, or unparsable text, stores 0xFFFF in both
                    // halves. Updates read that pair as "show the default". Any other number is
                    // split into halves: 100000 (0x186A0) becomes LO 34464 (0x86A0) and HI 1.
                    txb.Leave += new EventHandler((q, w) =>
                    {
                        Reg resLo = registers[$"BACNET_DEVICE_ID_LO"];
                        resLo.status = RegisterStatus.Changed;
                        Reg resHi = registers[$"BACNET_DEVICE_ID_HI"];
                        resHi.status = RegisterStatus.Changed;

                        uint tmp = 0;
                        bool success = UInt32.TryParse((q as TextBox).Text, out tmp);
                        try
                        {
                            // The default compared against is 826128 + ADDR_DIP_BACNET for a
                            // non-IP BACnet slave and 826000 + ADDR_DIP_BACNET otherwise. With DIP
                            // 5 on a non-slave, typing 826005 stores 0xFFFF. If the DIP register
                            // has not been read, unboxing its null value throws and the catch also
                            // stores 0xFFFF.
                            if (tmp == (isBacNetSlave && !isIpModule ? 826128 : 826000) + (ushort)(registers["ADDR_DIP_BACNET"].value) || !success)
                            {
                                resLo.value = (ushort)0xFFFF;
                                resHi.value = (ushort)0xFFFF;
                            }
                            else
                            {
                                resLo.value = (UInt16)(tmp & 0xFFFF);
                                resHi.value = (UInt16)((tmp >> 16) & 0xFFFF);
                            }
                        }
                        catch
                        {
                            resLo.value = (ushort)0xFFFF;
                            resHi.value = (ushort)0xFFFF;
                        }

                        registers[$"BACNET_DEVICE_ID_LO"] = resLo;
                        registers[$"BACNET_DEVICE_ID_HI"] = resHi;
                    });
                    tlpCOMM.Controls.Add(txb, 1, rowNo++);

                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    lbl.Text = $"Protocol Type";
                    lbl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(lbl, 0, rowNo);

                    txb = new TextBox();
                    txb.AutoSize = true;
                    txb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    txb.Name = $"ProtocolType";
                    txb.Text = "Unknown";
                    txb.ReadOnly = true;
                    tlpCOMM.Controls.Add(txb, 1, rowNo++);

                    // Adds the Modbus error option rows and returns the next free row, which
                    // layout continues from.
                    rowNo = CreateModbusErrorCheckbox(tlpCOMM, rowNo);

                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    tlpCOMM.Controls.Add(lbl, 0, rowNo++);
                    tlpCOMM.SetColumnSpan(lbl, 2);
                }
            }
            else
            {
                // BACnet module part

                // Only for IP Module
                if (isIpModule)
                {
                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    lbl.Text = $"Network Information";
                    lbl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.SetColumnSpan(lbl, 2);
                    tlpCOMM.Controls.Add(lbl, 0, rowNo++);
                    
                    // Inserts the DHCP rows and advances rowNo through the ref parameter.
                    CreateDHCPControls(tlpCOMM, ref rowNo);

                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    lbl.Text = $"Ip Address";
                    lbl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(lbl, 0, rowNo);

                    var txb2 = new BackColorChangingTextBox();
                    txb2.AutoSize = true;
                    txb2.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    // The name must equal the register key "IP", because the shared handlers index
                    // registers with it.
                    txb2.Name = "IP";
                    txb2.Text = "192.168.1.123";
                    txb2.MaxLength = 15;
                    txb2.Enter += textBoxEnter;
                    txb2.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(txb2, 1, rowNo++);

                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    lbl.Text = $"BACnet UDP Port";
                    lbl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(lbl, 0, rowNo);

                    txb2 = new BackColorChangingTextBox();
                    txb2.AutoSize = true;
                    txb2.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    txb2.Name = "UDP_PORT";
                    txb2.Text = "Unknown";
                    txb2.Enter += textBoxEnter;
                    txb2.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(txb2, 1, rowNo++);

                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    lbl.Text = $"Mask";
                    lbl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(lbl, 0, rowNo);

                    txb2 = new BackColorChangingTextBox();
                    txb2.AutoSize = true;
                    txb2.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    txb2.Name = "MASK";
                    txb2.Text = "Unknown";
                    txb2.Enter += textBoxEnter;
                    txb2.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(txb2, 1, rowNo++);

                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    lbl.Text = $"Gateway";
                    lbl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(lbl, 0, rowNo);

                    txb2 = new BackColorChangingTextBox();
                    txb2.AutoSize = true;
                    txb2.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    txb2.Name = "GATEWAY";
                    txb2.Text = "Unknown";
                    txb2.Enter += textBoxEnter;
                    txb2.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(txb2, 1, rowNo++);

                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    lbl.Text = $"HTTP Port";
                    lbl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(lbl, 0, rowNo);

                    txb2 = new BackColorChangingTextBox();
                    txb2.AutoSize = true;
                    txb2.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    txb2.Name = "HTTP_PORT";
                    txb2.Text = "Unknown";
                    txb2.Enter += textBoxEnter;
                    txb2.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(txb2, 1, rowNo++);

                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    lbl.Text = $"Protocol Type";
                    lbl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(lbl, 0, rowNo);

                    var txb3 = new TextBox();
                    txb3.AutoSize = true;
                    txb3.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    txb3.Name = "ProtocolType";
                    // Shows the transport type reported by the BACnet client, prefixed with
                    // "BACnet".
                    txb3.Text = $"BACnet {bacnetClient.Transport.Type}";
                    txb3.ReadOnly = true;
                    tlpCOMM.Controls.Add(txb3, 1, rowNo++);

                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    lbl.Text = $"RS485 Biasing Resistors";
                    lbl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(lbl, 0, rowNo);

                    CheckBox chb2 = new CheckBox();
                    chb2.AutoSize = true;
                    chb2.Enabled = false;
                    chb2.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    chb2.Name = "RS485_BIASING";
                    // On BACnet IP modules, biasing is a boolean register named like the check
                    // box, not a bit of STOP_BITS as on the Modbus side.
                    chb2.CheckedChanged += new EventHandler((s, e) =>
                    {
                        if (silentUpdate)
                            return;

                        CheckBox send = s as CheckBox;
                        Reg reg;
                        if (send.Checked)
                        {
                            reg = registers[send.Name];
                            reg.value = true;
                            reg.status = RegisterStatus.Changed;
                            registers[send.Name] = reg;
                        }
                        else
                        {
                            reg = registers[send.Name];
                            reg.value = false;
                            reg.status = RegisterStatus.Changed;
                            registers[send.Name] = reg;
                        }
                    });
                    tlpCOMM.Controls.Add(chb2, 1, rowNo++);

                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    lbl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(lbl, 0, rowNo++);
                }

                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Text = $"BACnet Information";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.SetColumnSpan(lbl, 2);
                tlpCOMM.Controls.Add(lbl, 0, rowNo++);

                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Text = $"BACnet Id";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 0, rowNo);

                TextBox txb = new TextBox();
                txb.AutoSize = true;
                txb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                txb.Name = $"BacnetId";
                txb.ReadOnly = true;
                // Filled once from the discovered device id; the Change BACnet ID button is the
                // route for changing it.
                txb.Text = bacDevice.device_id.ToString();
                tlpCOMM.Controls.Add(txb, 1, rowNo++);
                Button btn2 = new Button();
                btn2.AutoSize = true;
                btn2.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                btn2.Name = $"changeBacnetId";
                btn2.Text = "Change BACnet ID";
                btn2.Click += new EventHandler((s, e) =>
                {
                    changeBacnetID(s, e);
                });
                tlpCOMM.Controls.Add(btn2, 1, rowNo++);

                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Text = $"Baudrate";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 0, rowNo);

                txb = new TextBox();
                txb.AutoSize = true;
                txb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                txb.Name = $"baudrateBacnet";
                txb.ReadOnly = true;
                txb.Text = "Unknown";
                tlpCOMM.Controls.Add(txb, 1, rowNo++);

                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Text = $"User Baudrate";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 0, rowNo);

                txb = new BackColorChangingTextBox();
                txb.AutoSize = true;
                txb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                // Named after the register key so the shared Enter and Leave handlers apply. Edits
                // are stored as text.
                txb.Name = $"USER_BAUDRATE";
                txb.Text = "Unknown";
                txb.Enter += textBoxEnter;
                txb.Leave += textBoxLeave;
                tlpCOMM.Controls.Add(txb, 1, rowNo++);

                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Text = $"Vendor ID";
                lbl.Name = $"vendorId";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 0, rowNo);

                txb = new TextBox();
                txb.AutoSize = true;
                txb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                txb.Name = $"deviceVendorId";
                txb.Text = "826";
                txb.ReadOnly = true;
                tlpCOMM.Controls.Add(txb, 1, rowNo++);

                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Text = $"Vendor Name";
                lbl.Name = $"vendorName";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 0, rowNo);

                txb = new TextBox();
                txb.AutoSize = true;
                txb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                txb.Name = $"deviceVendorName";
                txb.Text = DeviceVendorName;
                txb.ReadOnly = true;
                tlpCOMM.Controls.Add(txb, 1, rowNo++);

                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                tlpCOMM.Controls.Add(lbl, 0, rowNo++);
                tlpCOMM.SetColumnSpan(lbl, 2);
            }

            // Statistics are shown for Modbus modules and for RS485 BACnet modules, but not for
            // BACnet IP modules, which have no frame-counter objects.
            if (!isIpModule || !isBacnetModule)
            {
                // - Statistic information
                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Text = $"Statistics";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 0, rowNo++);
                tlpCOMM.SetColumnSpan(lbl, 2);

                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Text = $"Received Frames";
                lbl.Name = "ReceivedFrames";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 0, rowNo);

                TextBox txb = new TextBox();
                txb.AutoSize = true;
                txb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                // The names match the Modbus counter keys. The BACnet update fills the same boxes
                // from VALID_FRAMES, ERROR_FRAMES and TRANSMITTED_FRAMES.
                txb.Name = $"RECEIVED_FRAMES_COUNTER";
                txb.Text = "0";
                txb.ReadOnly = true;
                tlpCOMM.Controls.Add(txb, 1, rowNo++);

                // An extra row that only the BACnet update fills, from VALID_FRAMES_NOT_FOR_US.
                if (isBacnetModule)
                {

                    lbl = new Label();
                    lbl.AutoSize = true;
                    lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    lbl.Text = $"Received Frames Not For Us";
                    lbl.Name = "receivedFramesNotForUs";
                     lbl.TextAlign = ContentAlignment.MiddleCenter;
                    tlpCOMM.Controls.Add(lbl, 0, rowNo);

                    txb = new TextBox();
                    txb.AutoSize = true;
                    txb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    txb.Name = $"VALID_FRAMES_NOT_FOR_US";
                    txb.Text = "0";
                    txb.ReadOnly = true;
                    tlpCOMM.Controls.Add(txb, 1, rowNo++);
                }

                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Text = $"Error Frames";
                lbl.Name = "ErrorFrames";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 0, rowNo);

                txb = new TextBox();
                txb.AutoSize = true;
                txb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                txb.Name = $"ERROR_FRAMES_COUNTER";
                txb.Text = "0";
                txb.ReadOnly = true;
                tlpCOMM.Controls.Add(txb, 1, rowNo++);

                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                lbl.Text = $"Transmitted Frames";
                lbl.Name = "TransmittedFrames";
                lbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpCOMM.Controls.Add(lbl, 0, rowNo);

                txb = new TextBox();
                txb.AutoSize = true;
                txb.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                txb.Name = $"TRANSMITTED_FRAME_COUNTER";
                txb.Text = "0";
                txb.ReadOnly = true;
                tlpCOMM.Controls.Add(txb, 1, rowNo++);

                lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                tlpCOMM.Controls.Add(lbl, 0, rowNo++);
                tlpCOMM.SetColumnSpan(lbl, 2);
            }

            // - Live Time
            lbl = new Label();
            lbl.AutoSize = true;
            lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lbl.Text = $"Information";
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(lbl, 0, rowNo++);
            tlpCOMM.SetColumnSpan(lbl, 2);

            lbl = new Label();
            lbl.AutoSize = true;
            lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lbl.Text = $"Uptime";
            lbl.Name = "LiveTime";
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(lbl, 0, rowNo);

            TextBox txb5 = new TextBox();
            txb5.AutoSize = true;
            txb5.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            // Page 1 writes the uptime here. Modbus modules combine the LIVE_TIME halves, and
            // BACnet modules use UP-TIME.
            txb5.Name = $"LIVE_TIME";
            txb5.Text = "0";
            txb5.ReadOnly = true;
            tlpCOMM.Controls.Add(txb5, 1, rowNo++);

            // - Firmware version
            lbl = new Label();
            lbl.AutoSize = true;
            lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lbl.Text = $"Firmware Version";
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(lbl, 0, rowNo);

            lbl = new Label();
            lbl.AutoSize = true;
            lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            // Placeholder until page 1 writes the decoded firmware version.
            lbl.Text = $"?.?";
            lbl.Name = "FirmwareVersion";
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(lbl, 1, rowNo++);


            // - Hardware version
            lbl = new Label();
            lbl.AutoSize = true;
            lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lbl.Text = $"Hardware Version";
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(lbl, 0, rowNo);

            lbl = new Label();
            lbl.AutoSize = true;
            lbl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lbl.Text = $"?.?";
            // The label name equals the register key "HARDWARE_VERSION", which both update paths
            // use to find it.
            lbl.Name = "HARDWARE_VERSION";
            lbl.TextAlign = ContentAlignment.MiddleCenter;
            tlpCOMM.Controls.Add(lbl, 1, rowNo++);


            // - Reload settings
            Button btn3 = new Button();
            btn3.AutoSize = true;
            btn3.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            btn3.Name = "reloadSettings";
            btn3.Text = "Reload Settings";
            // When online mode is off and the user agrees, a full read/write is started on the
            // worker first. A busy worker or a refusal cancels the reload. In every path that
            // reaches reloadModule, the red highlights and the notice are cleared afterwards.
            btn3.Click += new EventHandler((s, e) =>
            {
                if(!onlineSwitch.Checked)
                {
                    if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        if (!readWriteWorker.IsBusy)
                        {                            
                            readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                            // The worker runs in the background and is not awaited. reloadModule
                            // follows after a fixed 1500 ms pause on the UI thread, regardless of
                            // how far the write has got.
                            Thread.Sleep(1500);
                        }
                        else
                        {
                            MessageBox.Show("Another read/write operation in progress. Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Reload module action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }

                reloadModule();

                // Only direct children of tlpCOMM are reset, so controls nested inside other
                // containers keep their colour.
                foreach(var v in tlpCOMM.Controls)
                {
                    if(v is TextBox)
                    {
                        (v as TextBox).ForeColor = Color.Black;
                    }
                    if(v is ComboBox)
                    {
                        (v as ComboBox).ForeColor = Color.Black;
                    }
                }

                (s as Button).Text = $"Reload Settings";
                (s as Button).ForeColor = Color.Black;
                (GetControls().Controls.Find($"reloadSettingsInfoLabel", true)[0] as Label).Text = string.Empty;
            });
            tlpCOMM.Controls.Add(btn3, 1, rowNo);

            Label ll = new Label();
            ll.AutoSize = true;
            ll.Anchor = (AnchorStyles.Left);
            // The edit handlers and CreateDHCPModule locate this label by name to show and clear
            // the reload notice.
            ll.Name = "reloadSettingsInfoLabel";
            ll.Text = string.Empty;
            ll.ForeColor = Color.Red;
            tlpCOMM.Controls.Add(ll, 2, rowNo++);

            tp2.Controls.Add(tlpCOMM);

            AddControl(tc);
        }
        /// <summary>
        /// Shared Enter handler for boxes whose Name equals a register key. It marks that register
        /// Blocked so updateControls, which only writes Normal registers, leaves the box alone. A
        /// name that is not a key throws KeyNotFoundException.
        /// </summary>
        private void textBoxEnter(object sender, EventArgs e)
        {
            TextBox txb = sender as TextBox;
            Reg reg = registers[txb.Name];
            reg.status = RegisterStatus.Blocked;
            registers[txb.Name] = reg;

            return;
        }

        /// <summary>
        /// Shared Leave handler. It stores the box's raw text as the register value, whatever the
        /// register size is, and marks it Changed. A "80" typed into HTTP_PORT is kept as the
        /// string "80".
        /// </summary>
        private void textBoxLeave(object sender, EventArgs e)
        {
            if (silentUpdate)
            {
                return;
            }

            TextBox txb = sender as TextBox;
            Reg reg = registers[txb.Name];
            reg.status = RegisterStatus.Changed;
            reg.value = txb.Text;
            registers[txb.Name] = reg;
        }
        /// <summary>
        /// Updates controls page by page.
        /// </summary>
        /// <param name="page">Controls page.</param>
        protected override void updateControlsPageByPage(int page)
        {
            // Raised for the whole refresh so the CheckedChanged, SelectedIndexChanged and Leave
            // handlers fired by programmatic updates return without touching registers. It is
            // lowered at the end.
            silentUpdate = true;

            var v = GetControls().Controls;

            if (!isBacnetModule)
            {
                // The firmware version comes from the high byte of MODULE_TYPE_VERSION. For 0x3800
                // that is 56, giving Version 5.6. The register must have been read, since unboxing
                // null throws. Unlike updateControls, this method does not check for that first.
                int firmwareVersionAsInt = ((ushort)registers[$"MODULE_TYPE_VERSION"].value & 0xFF00) >> 8;
                Version firmwareVersionAsVersion = new Version((firmwareVersionAsInt / 10) + "." + (firmwareVersionAsInt % 10));

                // COV increment boxes become editable only from firmware 5.0.
                for (byte x = 1; x <= noOfUI; x++)
                {
                    (v.Find($"UCI{x}", true)[0] as TextBox).ReadOnly = firmwareVersionAsVersion >= new Version("5.0") ? false : true;
            
                }

                switch (page)
                {
                    case 0:
                        // Special registers that have a value are copied into the TextBox with the
                        // same name. This includes the UCI entries, whose names match their keys.
                        if (firmwareVersionAsVersion >= new Version("5.0"))
                        {
                            foreach (string key in new List<string>(specialRegisters.Keys))
                            {
                                if (specialRegisters[key].value != null)
                                {
                                    if (v.Find(key, true)[0] is TextBox)
                                    {
                                        (v.Find(key, true)[0] as TextBox).Text = specialRegisters[key].value.ToString();
                                    }
                                }
                            }
                        }

                        // Unlike updateControls, this refresh ignores register status and
                        // overwrites every control, including ones the user is editing.
                        for (byte x = 0; x < noOfUI; x++)
                        {
                            (v.Find($"UI{x}State", true)[0] as SFAR.LED.LED).Active =
                                Convert.ToBoolean(((ushort)(registers["UNIVERSAL_INPUT_FLAG"].value ?? (ushort)0)) & (1 << x));

                            (v.Find($"UI{x}Voltage", true)[0] as Label).Text =
                                $"{((ushort)(registers[$"UI{x}_VOLTAGE"].value ?? (ushort)0)).ToString()} mV";

                            // Masking with 0x7F drops the bit the config dialog may add, so 0x85
                            // looks up sensor 5. A code missing from the table shows the
                            // unknown-sensor text.
                            int value = ((short)registers[$"UI{x + 1}_TEMP_CFG"].value) & 0x7F;
                            (v.Find($"UI{x}CfgLbl", true)[0] as Label).Text =
                                UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames.ContainsKey(value)
                                    ? UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames[value]
                                    : UIConfig.SensorTypes.UnknownSensor;
                            // The previous unit is passed in as the fallback for codes that do not
                            // imply a unit. The temperature label then shows the raw value / 10,
                            // so -15 becomes "-1.5".
                            universalInputTemperatureUnits[x] =
                                UIConfig.SensorTypes.GetTemperatureUnitForModbus(value, universalInputTemperatureUnits[x]);
                            (v.Find($"UI{x}Temperature", true)[0] as Label).Text =
                                $"{((short)(registers[$"UI{x}_TEMP"].value ?? (short)0) / 10.0d)} {universalInputTemperatureUnits[x]}";

                            // Sensors listed as 16-bit-capable show resistance / 10 with one
                            // decimal on firmware 4.0 and newer (12345 → "1234.5 Ω") and the raw
                            // value on older firmware. All other sensors always show the raw
                            // value.
                            if (UIConfig.SensorTypes.SensorsWith16BitAccuracy.Contains(value))
                            {
                                if (registers[$"MODULE_TYPE_VERSION"].value != null)
                                {
                                    int moduleTypeVersionInt = ((ushort)registers["MODULE_TYPE_VERSION"].value & 0xFF00) >> 8;
                                    Version moduleTypeVersion = new Version((moduleTypeVersionInt / 10) + "." + (moduleTypeVersionInt % 10));
                                    if (registers[$"UI{x}_RESISTANCE"].value != null)
                                    {
                                        if (moduleTypeVersion >= new Version("4.0"))
                                        {
                                            (v.Find($"UI{x}Resistance", true)[0] as Label).Text =
                                                $"{(((uint)(registers[$"UI{x}_RESISTANCE"].value ?? 0)) / 10.0d):0.0} Ω";
                                        }
                                        else
                                        {
                                            (v.Find($"UI{x}Resistance", true)[0] as Label).Text =
                                                $"{((uint)(registers[$"UI{x}_RESISTANCE"].value ?? 0))} Ω";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                (v.Find($"UI{x}Resistance", true)[0] as Label).Text =
                                        $"{((uint)(registers[$"UI{x}_RESISTANCE"].value ?? 0))} Ω";
                            }

                            if (registers[$"UI{x + 1}_FILTER_CFG"].value != null)
                            {
                                (v.Find($"UI{x}Filter", true)[0] as TextBox).Text =
                                    ((UInt16)(registers[$"UI{x + 1}_FILTER_CFG"].value)).ToString();
                            }

                            // Bit x of the resolution flag selects the 16-bit radio for input x
                            // and the 12-bit radio when the bit is clear.
                            if (Convert.ToBoolean(((ushort)registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value) & (1 << x)))
                            {
                                (v.Find($"UI{x}Resolution12", true)[0] as RadioButton).Checked = false;
                                (v.Find($"UI{x}Resolution16", true)[0] as RadioButton).Checked = true;
                            }
                            else
                            {
                                (v.Find($"UI{x}Resolution12", true)[0] as RadioButton).Checked = true;
                                (v.Find($"UI{x}Resolution16", true)[0] as RadioButton).Checked = false;
                            }
                        }
                        break;

                    case 1:
                        if (registers[$"CFG_DIP_SWITCH"].value != null)
                        {
                            ushort cfgFlag = (ushort)registers[$"CFG_DIP_SWITCH"].value;
                            // The low three DIP bits choose a fixed baud rate. A value of 0 falls
                            // to the default branch, which shows USER_BAUDRATE × 10, so 960 reads
                            // "9600 baud".
                            switch ((int)(cfgFlag & 0x0007))
                            {
                                case 1:
                                    (v.Find($"actualBaudrate", true)[0] as TextBox).Text = "19200 baud";
                                    break;
                                case 2:
                                    (v.Find($"actualBaudrate", true)[0] as TextBox).Text = "4800 baud";
                                    break;
                                case 3:
                                    (v.Find($"actualBaudrate", true)[0] as TextBox).Text = "57600 baud";
                                    break;
                                case 4:
                                    (v.Find($"actualBaudrate", true)[0] as TextBox).Text = "76800 baud";
                                    break;
                                case 5:
                                    (v.Find($"actualBaudrate", true)[0] as TextBox).Text = "38400 baud";
                                    break;
                                case 6:
                                    (v.Find($"actualBaudrate", true)[0] as TextBox).Text = "9600 baud";
                                    break;
                                case 7:
                                    (v.Find($"actualBaudrate", true)[0] as TextBox).Text = "115200 baud";
                                    break;
                                default:
                                    if (registers["USER_BAUDRATE"].value != null)
                                    {
                                        (v.Find($"actualBaudrate", true)[0] as TextBox).Text =
                                            (((ushort)registers["USER_BAUDRATE"].value * 10) + " baud");

                                    }
                                    break;
                            }

                            isBacNetSlave = false;
                            string cfgProt = "";
                            // Bits 3 and 4 choose the protocol. For cfgFlag 0x19, the low bits
                            // give 1 (19200 baud) and (0x19 & 0x18) >> 3 gives 3, the slave
                            // protocol.
                            switch ((int)((cfgFlag & 0x0018) >> 3))
                            {
                                case 0:
                                    cfgProt = "Modbus RTU";
                                    break;
                                case 1:
                                    cfgProt = "BACnet";
                                    break;
                                case 2:
                                    cfgProt = "Modbus ASCII";
                                    break;
                                case 3:
                                    // IP modules show plain "BACnet" for value 3, but
                                    // isBacNetSlave is still set, which changes the default id
                                    // offset used below.
                                    cfgProt = isIpModule ? "BACnet" : "BACnet SLAVE";
                                    isBacNetSlave = true;
                                    break;
                                default:
                                    cfgProt = "Unknown";
                                    break;
                            }
                            (v.Find($"ProtocolType", true)[0] as TextBox).Text = cfgProt;

                            // The biasing box is enabled and set from bit 8 of STOP_BITS only on
                            // firmware 6.0 and newer. Older firmware forces it off and disabled.
                            if (isIpModule)
                            {
                                // Check if the firmware version is at least 6.0 and biasing resistors can be set.
                                if (firmwareVersionAsVersion >= new Version("6.0"))
                                {
                                    (v.Find($"RS485_BIASING", true)[0] as CheckBox).Enabled = true;
                                    if (registers["STOP_BITS"].value != null)
                                    {
                                        (v.Find($"RS485_BIASING", true)[0] as CheckBox).Checked = ((ushort)registers["STOP_BITS"].value & (1 << 8)) == (1 << 8) ? true : false;
                                    }
                                }
                                else
                                {
                                    (v.Find($"RS485_BIASING", true)[0] as CheckBox).Checked = false;
                                    (v.Find($"RS485_BIASING", true)[0] as CheckBox).Enabled = false;
                                }
                            }

                            // RS485 framing is editable only under a Modbus protocol. Otherwise
                            // the four controls are disabled and reset to 1 stop bit, 8 data bits,
                            // no parity and 0 ms.
                            if (cfgProt.Contains("Modbus"))
                            {
                                (v.Find($"stopbits", true)[0] as ComboBox).Enabled = true;
                                (v.Find($"databits", true)[0] as ComboBox).Enabled = true;
                                (v.Find($"parity", true)[0] as ComboBox).Enabled = true;
                                (v.Find($"response", true)[0] as TextBox).Enabled = true;
                                if (registers["STOP_BITS"].value != null)
                                {
                                    // Subtracting 1 maps raw 1 and 2 to indexes 0 and 1. With bit
                                    // 8 set, 257 and 258 become 256 and 257, which are mapped to
                                    // the same two indexes. Any other value leaves the combo
                                    // unchanged.
                                    var atmp = (ushort)registers["STOP_BITS"].value - 1;
                                    switch (atmp)
                                    {
                                        case 0:
                                        case 1:
                                            (v.Find($"stopbits", true)[0] as ComboBox).SelectedIndex =
                                                (ushort)(registers[$"STOP_BITS"].value ?? 0) - 1;
                                            break;
                                        case 256:
                                            (v.Find($"stopbits", true)[0] as ComboBox).SelectedIndex = 0;
                                            break;
                                        case 257:
                                            (v.Find($"stopbits", true)[0] as ComboBox).SelectedIndex = 1;
                                            break;


                                    }
                                }
                                if (registers[$"DATA_BITS"].value != null)
                                {
                                    (v.Find($"databits", true)[0] as ComboBox).SelectedIndex =
                                        (ushort)(registers[$"DATA_BITS"].value ?? 0) - 7;
                                }
                                if (registers[$"PARITY_BITS"].value != null)
                                {
                                    (v.Find($"parity", true)[0] as ComboBox).SelectedIndex =
                                        (ushort)(registers[$"PARITY_BITS"].value ?? 0);
                                }

                                if (registers[$"RESPONSE_DELAY"].value != null)
                                {
                                    (v.Find($"response", true)[0] as TextBox).Text =
                                        ((UInt16)(registers[$"RESPONSE_DELAY"].value)).ToString();
                                }
                            }
                            else
                            {
                                (v.Find($"stopbits", true)[0] as ComboBox).Enabled = false;
                                (v.Find($"databits", true)[0] as ComboBox).Enabled = false;
                                (v.Find($"parity", true)[0] as ComboBox).Enabled = false;
                                (v.Find($"response", true)[0] as TextBox).Enabled = false;
                                (v.Find($"stopbits", true)[0] as ComboBox).Text = "1";
                                (v.Find($"databits", true)[0] as ComboBox).Text = "8";
                                (v.Find($"parity", true)[0] as ComboBox).Text = "None";
                                (v.Find($"response", true)[0] as TextBox).Text = "0";
                            }
                        }
                        else
                        {
                            if (registers["USER_BAUDRATE"].value != null)
                            {
                                (v.Find($"actualBaudrate", true)[0] as TextBox).Text =
                                    (((ushort)(registers["USER_BAUDRATE"].value)) * 10) + " baud";

                            }
                        }

                        if (registers[$"BACNET_DEVICE_ID_HI"].value != null &&
                            registers[$"BACNET_DEVICE_ID_LO"].value != null)
                        {
                            // HI and LO are joined into one id. An all-ones result means no id was
                            // set, and the box shows a default built from the DIP address.
                            uint tmp = (((uint)(UInt16)registers[$"BACNET_DEVICE_ID_HI"].value) << 16) + (UInt16)registers[$"BACNET_DEVICE_ID_LO"].value;
                            if (tmp == 0xFFFFFFFF)
                            {
                                if (registers[$"ADDR_DIP_SWITCH"].value != null)
                                {
                                    if (isBacNetSlave && !isIpModule)
                                    {
                                        // Default BACnet Id for BACnet Slave: 826128 + DIP address.
                                        (v.Find($"BacnetId", true)[0] as TextBox).Text = ((826128 + (ushort)registers["ADDR_DIP_SWITCH"].value)).ToString();
                                    }
                                    else
                                    {
                                        // Default BACnet Id: 826000 + DIP address.
                                        (v.Find($"BacnetId", true)[0] as TextBox).Text = (((isBacNetSlave ? 826126 : 826000) + (ushort)registers["ADDR_DIP_SWITCH"].value)).ToString();
                                    }
                                }
                            }
                            else
                            {
                                (v.Find($"BacnetId", true)[0] as TextBox).Text = tmp.ToString();
                            }
                        }
                        // The DIP address box exists only on RS485-only modules.
                        if (!isIpModule && registers[$"ADDR_DIP_SWITCH"].value != null)
                        {
                            (v.Find($"ModbusAddress", true)[0] as TextBox).Text =
                                ((UInt16)(registers[$"ADDR_DIP_SWITCH"].value)).ToString();
                        }
                        if (registers["USER_BAUDRATE"].value != null)
                        {
                            (v.Find($"baudrate", true)[0] as TextBox).Text =
                                ((UInt16)(registers["USER_BAUDRATE"].value)).ToString();
                        }

                        if (registers[$"MODULE_TYPE_VERSION"].value != null)
                        {
                            // The same high-byte decode as above: 56 becomes "5.6".
                            int firmwareVersion = ((ushort)registers[$"MODULE_TYPE_VERSION"].value & 0xFF00) >> 8;
                            (v.Find($"FirmwareVersion", true)[0] as Label).Text =
                                ((firmwareVersion / 10) + "." + (firmwareVersion % 10));

                            if (firmwareVersionAsVersion >= new Version("5.6"))
                            {
                                // The hardware version is shown as tens.units and needs firmware
                                // 5.6; older firmware gets a notice instead.
                                int hardwareVersion = (ushort)registers["HARDWARE_VERSION"].value;
                                (v.Find($"HARDWARE_VERSION", true)[0] as Label).Text = ((hardwareVersion / 10) + "." + (hardwareVersion % 10));
                            }
                            else
                            {
                                (v.Find($"HARDWARE_VERSION", true)[0] as Label).Text = ($"Not supported by this firmware");
                            }
                        }

                        if (registers[$"RECEIVED_FRAMES_COUNTER"].value != null)
                        {
                            (v.Find($"RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text =
                                ((uint)registers[$"RECEIVED_FRAMES_COUNTER"].value).ToString();

                        }
                        if (registers[$"ERROR_FRAMES_COUNTER"].value != null)
                        {
                            (v.Find($"ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text =
                                ((uint)registers[$"ERROR_FRAMES_COUNTER"].value).ToString();
                        }
                        if (registers[$"TRANSMITTED_FRAME_COUNTER"].value != null)
                        {
                            (v.Find($"TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text =
                                ((uint)registers[$"TRANSMITTED_FRAME_COUNTER"].value).ToString();
                        }

                        if (registers[$"LIVE_TIME_HI"].value != null && registers[$"LIVE_TIME_LO"].value != null)
                        {
                            // The two 16-bit halves form a seconds count. CustomTimeSpan formats
                            // the resulting TimeSpan for display.
                            TimeSpan t = TimeSpan.FromSeconds((uint)((((UInt16)registers[$"LIVE_TIME_HI"].value) << 16) +
                                                               ((UInt16)registers[$"LIVE_TIME_LO"].value)));

                            (v.Find($"LIVE_TIME", true)[0] as TextBox).Text = t.CustomTimeSpan();

                        }
                        // Check modbus errors
                        this.CheckIfModbusErrorsEnabled(firmwareVersionAsVersion, "5.0", v);
                        break;
                }
            }
            else
            {
                // BACnet.
                ReadDHCPControls();
                // FIRMWARE-VERSION must already hold a dotted version string. A null value makes
                // ToString throw, and a malformed string makes the Version constructor throw.
                string firmware = registers["FIRMWARE-VERSION"].value.ToString();
                Version firmwareVersionAsVersion = new Version(firmware);
                
                switch (page)
                {
                    case 0:
                        for (byte x = 0; x < noOfUI; x++)
                        {
                            (v.Find($"UCI{x + 1}", true)[0] as TextBox).ReadOnly = firmwareVersionAsVersion >= new Version("5.0") ? false : true;
                            // From firmware 5.0, the COV increment is shown with one decimal: 0.5
                            // reads "0.5" and 2 reads "2.0".
                            if (firmwareVersionAsVersion >= new Version("5.0"))
                            {
                                float asTemp = Convert.ToSingle(registers[$"UCI{x + 1}"].value);
                                (v.Find($"UCI{x + 1}", true)[0] as TextBox).Text = $"{asTemp:0.0}";
                            }
                            (v.Find($"UI{x}State", true)[0] as SFAR.LED.LED).Active =
                                !(registers[$"UI{x + 1}_DRY_CONTACT"].value.ToString() == "0");
                            
                            // BACnet sensor codes are the multi-state values and are looked up
                            // without masking, unlike the Modbus codes.
                            UInt16 valueObject = UInt16.Parse(((registers[$"UI{x+1}_TEMP_CFG"]).value.ToString()));
                            (v.Find($"UI{x}CfgLbl", true)[0] as Label).Text =
                                UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames.ContainsKey(valueObject)
                                    ? UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames[valueObject]
                                    : UIConfig.SensorTypes.UnknownSensor;

                            string value = (registers[$"UI{x + 1}"].value.ToString());
                            UInt16 u = UInt16.Parse((registers[$"UI{x + 1}_UNITS"].value.ToString()));
                            // The units code decides which column gets the value. The code treats
                            // 4 as resistance, 62 and 64 as temperature (unit text from the
                            // helper) and 124 as voltage; the other two columns show N/A. Any
                            // other code leaves all three labels as they were.
                            switch (u)
                            {
                                case 4:
                                    (v.Find($"UI{x}Resistance", true)[0] as Label).Text = $"{value} Ω";
                                    (v.Find($"UI{x}Temperature", true)[0] as Label).Text = $"N/A";
                                    (v.Find($"UI{x}Voltage", true)[0] as Label).Text = $"N/A";
                                    break;
                                case 62:
                                case 64:
                                    string temp = UIConfig.SensorTypes.GetTemperatureUnitForBacnetFromUnits(u);
                                    (v.Find($"UI{x}Temperature", true)[0] as Label).Text = $"{value} {temp}";
                                    (v.Find($"UI{x}Resistance", true)[0] as Label).Text = $"N/A";
                                    (v.Find($"UI{x}Voltage", true)[0] as Label).Text = $"N/A";
                                    break;
                                case 124:
                                    (v.Find($"UI{x}Voltage", true)[0] as Label).Text = $"{value} mV";
                                    (v.Find($"UI{x}Resistance", true)[0] as Label).Text = $"N/A";
                                    (v.Find($"UI{x}Temperature", true)[0] as Label).Text = $"N/A";
                                    break;
                            }


                            (v.Find($"UI{x}Filter", true)[0] as TextBox).Text =
                                (registers[$"UI{x + 1}_FILTER_CFG"].value.ToString());

                            // A resolution of "1" selects 12 bit. Every other value, including 2,
                            // selects 16 bit.
                            if (registers[$"UI{x + 1}_RESOLUTION"].value.ToString() == "1")
                            {
                                (v.Find($"UI{x}Resolution12", true)[0] as RadioButton).Checked = true;
                                (v.Find($"UI{x}Resolution16", true)[0] as RadioButton).Checked = false;
                            }
                            else
                            {
                                (v.Find($"UI{x}Resolution12", true)[0] as RadioButton).Checked = false;
                                (v.Find($"UI{x}Resolution16", true)[0] as RadioButton).Checked = true;
                            }
                        }
                        break;
                    case 1:                        
                        // Check access to USER_BAUDRATE and Reception/Error/Transmitted frames info

                        ReadDHCPControls();

                        // From firmware 5.6, baud rates, hardware version and statistics or
                        // network settings are readable. Older firmware shows the "not supported"
                        // text and makes the editable fields read-only.
                        if (firmwareVersionAsVersion >= new Version("5.6"))
                        {
                            // Hardware Version and USER_BAUDRATE supported
                            (v.Find($"USER_BAUDRATE", true)[0] as TextBox).ReadOnly = false;
                            (v.Find($"baudrateBacnet", true)[0] as TextBox).Text = (registers[$"BAUDRATE"].value.ToString());                            
                            (v.Find($"USER_BAUDRATE", true)[0] as TextBox).Text = (registers[$"USER_BAUDRATE"].value.ToString());                          
                            (v.Find($"HARDWARE_VERSION", true)[0] as Label).Text = Convert.ToDouble(registers[$"HARDWARE_VERSION"].value).ToString("0.0").Replace(',','.');

                            if (!isIpModule)
                            {
                                (v.Find($"RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = (registers["VALID_FRAMES"].value.ToString());
                                (v.Find($"VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = (registers["VALID_FRAMES_NOT_FOR_US"].value.ToString());
                                (v.Find($"ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = (registers["ERROR_FRAMES"].value.ToString());
                                (v.Find($"TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = (registers["TRANSMITTED_FRAMES"].value.ToString());
                            }
                            else
                            {
                                // Set flags for Ip module to read/write support for Mask, IP and etc. options.
                                (v.Find($"IP", true)[0] as TextBox).ReadOnly = false;
                                (v.Find($"MASK", true)[0] as TextBox).ReadOnly = false;
                                (v.Find($"GATEWAY", true)[0] as TextBox).ReadOnly = false;
                                (v.Find($"HTTP_PORT", true)[0] as TextBox).ReadOnly = false;
                                (v.Find($"UDP_PORT", true)[0] as TextBox).ReadOnly = false;
                                (v.Find($"RS485_BIASING", true)[0] as CheckBox).Enabled = true;

                                (v.Find($"IP", true)[0] as TextBox).Text = (registers["IP"].value.ToString());
                                (v.Find($"MASK", true)[0] as TextBox).Text = (registers["MASK"].value.ToString());
                                (v.Find($"GATEWAY", true)[0] as TextBox).Text = (registers["GATEWAY"].value.ToString());
                                (v.Find($"HTTP_PORT", true)[0] as TextBox).Text = (registers["HTTP_PORT"].value.ToString());
                                (v.Find($"UDP_PORT", true)[0] as TextBox).Text = (registers["UDP_PORT"].value.ToString());
                                (v.Find($"RS485_BIASING", true)[0] as CheckBox).Checked = registers["RS485_BIASING"].value.ToString().ToLower().Equals("true") ? true : false;

                                // On BACnet/IP, the DHCP check box is copied into DHCP_SERVICE:
                                // "2" when checked and "0" when not.
                                if (devInterface == DeviceInterface.BACnetIP)
                                {
                                    if ((v.Find($"DHCP", true)[0] is CheckBox))
                                    {
                                        ReadDHCPControls();
                                    }

                                    Reg reg = registers["DHCP_SERVICE"];
                                    reg.value = (v.Find($"DHCP", true)[0] as CheckBox).Checked ? "2" : "0";
                                    registers["DHCP_SERVICE"] = reg;
                                }

                                // The special registers mirror the network textboxes as text.
                                // updateControlsWithDataFromFile later copies them back into the
                                // IP, MASK, GATEWAY, HTTP_PORT and UDP_PORT registers.
                                Reg r = bacnetSpecialRegisters["IP"];
                                r.value = ((v.Find($"IP", true)[0] as TextBox).Text);
                                bacnetSpecialRegisters["IP"] = r;
                                r = bacnetSpecialRegisters["SN"];
                                r.value = ((v.Find($"MASK", true)[0] as TextBox).Text);
                                bacnetSpecialRegisters["SN"] = r;
                                r = bacnetSpecialRegisters["GW"];
                                r.value = ((v.Find($"GATEWAY", true)[0] as TextBox).Text);
                                bacnetSpecialRegisters["GW"] = r;
                                r = bacnetSpecialRegisters["HP"];
                                r.value = ((v.Find($"HTTP_PORT", true)[0] as TextBox).Text);
                                bacnetSpecialRegisters["HP"] = r;
                                r = bacnetSpecialRegisters["BP"];
                                r.value = ((v.Find($"UDP_PORT", true)[0] as TextBox).Text);
                                bacnetSpecialRegisters["BP"] = r;

                                r = bacnetSpecialRegisters["IP"];
                                r.value = (v.Find($"IP", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["IP"] = r;
                            }
                        }
                        else
                        {
                            // Hardware Version and USER_BAUDRATE not supported
                            (v.Find($"USER_BAUDRATE", true)[0] as TextBox).ReadOnly = true;
                            (v.Find($"HARDWARE_VERSION", true)[0] as Label).Text = "Not supported by this firmware";

                            (v.Find($"baudrateBacnet", true)[0] as TextBox).Text = "Not supported by this firmware";

                            (v.Find($"USER_BAUDRATE", true)[0] as TextBox).Text = "Not supported by this firmware";

                            if (!isIpModule)
                            {
                                (v.Find($"RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = ($"Not supported by this firmware");
                                (v.Find($"VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = ($"Not supported by this firmware");
                                (v.Find($"ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = ($"Not supported by this firmware");
                                (v.Find($"TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = ($"Not supported by this firmware");
                            }
                            else
                            {
                                (v.Find($"IP", true)[0] as TextBox).ReadOnly = true;
                                (v.Find($"MASK", true)[0] as TextBox).ReadOnly = true;
                                (v.Find($"GATEWAY", true)[0] as TextBox).ReadOnly = true;
                                (v.Find($"HTTP_PORT", true)[0] as TextBox).ReadOnly = true;
                                (v.Find($"UDP_PORT", true)[0] as TextBox).ReadOnly = true;
                                (v.Find($"RS485_BIASING", true)[0] as CheckBox).Enabled = false;

                                (v.Find($"IP", true)[0] as TextBox).Text = ("Not supported by this firmware");
                                (v.Find($"MASK", true)[0] as TextBox).Text = ("Not supported by this firmware");
                                (v.Find($"GATEWAY", true)[0] as TextBox).Text = ("Not supported by this firmware");
                                (v.Find($"HTTP_PORT", true)[0] as TextBox).Text = ("Not supported by this firmware");
                                (v.Find($"UDP_PORT", true)[0] as TextBox).Text = ("Not supported by this firmware");
                                (v.Find($"RS485_BIASING", true)[0] as CheckBox).Checked = false;
                            }
                        }

                        {
                            // UP-TIME is a number of seconds, converted through double into a
                            // TimeSpan for display.
                            TimeSpan t = TimeSpan.FromSeconds((Convert.ToDouble(registers["UP-TIME"].value)));
                            (v.Find($"LIVE_TIME", true)[0] as TextBox).Text = t.CustomTimeSpan();
                            (v.Find($"FirmwareVersion", true)[0] as Label).Text = firmware;
                        }
                        break;
                }
            }
            silentUpdate = false;
        }

        /// <summary>
        /// Updates controls.
        /// </summary>
        /// <param name="pageId">Tab page id.</param>
        protected override void updateControls(int pageId)
        {
            // The periodic refresh. It differs from updateControlsPageByPage mainly in skipping
            // any control whose register status is not Normal, so values being edited or awaiting
            // a write are not overwritten.
            silentUpdate = true;
            var v = GetControls().Controls;

            if (!isBacnetModule)
            {
                // Until the firmware version has been read, nothing can be decoded. silentUpdate
                // is lowered before returning so user edits are not suppressed.
                if (registers[$"MODULE_TYPE_VERSION"].value == null)
                {
                    silentUpdate = false;
                    return;
                }

                int firmwareVersionAsInt = ((ushort)registers[$"MODULE_TYPE_VERSION"].value & 0xFF00) >> 8;
                Version firmwareVersionAsVersion = new Version((firmwareVersionAsInt / 10) + "." + (firmwareVersionAsInt % 10));

                switch (pageId)
                {
                    case 0:
                        for (byte x = 0; x < noOfUI; x++)
                        {
                            (v.Find($"UCI{x + 1}", true)[0] as TextBox).ReadOnly = firmwareVersionAsVersion >= new Version("5.0") ? false : true;
                            // COV increments are refreshed only when their special register is
                            // Normal and the firmware is 5.0 or newer.
                            if (specialRegisters[$"UCI{x + 1}"].status == RegisterStatus.Normal && firmwareVersionAsVersion >= new Version("5.0"))
                            {
                                (v.Find($"UCI{x + 1}", true)[0] as TextBox).Text = specialRegisters[$"UCI{x + 1}"].value.ToString();
                            }

                            (v.Find($"UI{x}State", true)[0] as SFAR.LED.LED).Active =
                                Convert.ToBoolean(((ushort)(registers["UNIVERSAL_INPUT_FLAG"].value ?? (ushort)0)) & (1 << x));

                            (v.Find($"UI{x}Voltage", true)[0] as Label).Text =
                                $"{((registers[$"UI{x}_VOLTAGE"].value ?? (ushort)0)).ToString()} mV";

                            // Same 0x7F masking as above, so a code of 0x85 still names sensor 5.
                            int value = ((short)registers[$"UI{x + 1}_TEMP_CFG"].value) & 0x7F;
                            (v.Find($"UI{x}CfgLbl", true)[0] as Label).Text =
                                UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames.ContainsKey(value)
                                    ? UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames[value]
                                    : UIConfig.SensorTypes.UnknownSensor;
                            universalInputTemperatureUnits[x] =
                                UIConfig.SensorTypes.GetTemperatureUnitForModbus(value, universalInputTemperatureUnits[x]);
                            (v.Find($"UI{x}Temperature", true)[0] as Label).Text =
                                $"{((short)(registers[$"UI{x}_TEMP"].value ?? (short)0) / 10.0d)} {universalInputTemperatureUnits[x]}";

                            // Same resistance rule as the page-by-page refresh. The non-16-bit
                            // branch here also requires a read value before it writes the label.
                            if (UIConfig.SensorTypes.SensorsWith16BitAccuracy.Contains(value))
                            {
                                if (registers[$"MODULE_TYPE_VERSION"].value != null)
                                {
                                    int tmpi = ((ushort)registers[$"MODULE_TYPE_VERSION"].value & 0xFF00) >> 8;
                                    Version tmp = new Version((tmpi / 10) + "." + (tmpi % 10));
                                    if (registers[$"UI{x}_RESISTANCE"].value != null)
                                    {
                                        if (tmp >= new Version("4.0"))
                                        {
                                            (v.Find($"UI{x}Resistance", true)[0] as Label).Text =
                                                $"{(((uint)(registers[$"UI{x}_RESISTANCE"].value ?? 0)) / 10.0d):0.0} Ω";
                                        }
                                        else
                                        {
                                            (v.Find($"UI{x}Resistance", true)[0] as Label).Text =
                                                $"{((uint)(registers[$"UI{x}_RESISTANCE"].value ?? 0))} Ω";
                                        }
                                    }
                                }
                            }
                            else if (registers[$"UI{x}_RESISTANCE"].value != null)
                            {
                                (v.Find($"UI{x}Resistance", true)[0] as Label).Text =
                                    $"{((uint)(registers[$"UI{x}_RESISTANCE"].value ?? 0))} Ω";
                            }

                            // The filter box is rewritten only while its register is Normal. A box
                            // the user has entered (Blocked) or left (Changed) keeps the typed
                            // value.
                            if (registers[$"UI{x + 1}_FILTER_CFG"].status == RegisterStatus.Normal && registers[$"UI{x + 1}_FILTER_CFG"].value != null)
                            {
                                (v.Find($"UI{x}Filter", true)[0] as TextBox).Text =
                                    ((UInt16)(registers[$"UI{x + 1}_FILTER_CFG"].value)).ToString();
                            }

                            // The radios follow the flag only while it is Normal. After a user
                            // click marks it Changed, the refresh stops resetting them.
                            if (registers[$"UNIVERSAL_INPUT_RESOLUTION_FLAG"].status == RegisterStatus.Normal && registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value != null)
                            {
                                if (Convert.ToBoolean(((ushort)registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value) & (1 << x)))
                                {
                                    (v.Find($"UI{x}Resolution12", true)[0] as RadioButton).Checked = false;
                                    (v.Find($"UI{x}Resolution16", true)[0] as RadioButton).Checked = true;
                                }
                                else
                                {
                                    (v.Find($"UI{x}Resolution12", true)[0] as RadioButton).Checked = true;
                                    (v.Find($"UI{x}Resolution16", true)[0] as RadioButton).Checked = false;
                                }
                            }
                        }
                        break;

                    case 1:
                        if (registers[$"CFG_DIP_SWITCH"].value != null)
                        {
                            ushort cfgFlag = (ushort)registers[$"CFG_DIP_SWITCH"].value;
                            switch ((int)(cfgFlag & 0x0007))
                            {
                                case 1:
                                    (v.Find($"actualBaudrate", true)[0] as TextBox).Text = "19200 baud";
                                    break;
                                case 2:
                                    (v.Find($"actualBaudrate", true)[0] as TextBox).Text = "4800 baud";
                                    break;
                                case 3:
                                    (v.Find($"actualBaudrate", true)[0] as TextBox).Text = "57600 baud";
                                    break;
                                case 4:
                                    (v.Find($"actualBaudrate", true)[0] as TextBox).Text = "76800 baud";
                                    break;
                                case 5:
                                    (v.Find($"actualBaudrate", true)[0] as TextBox).Text = "38400 baud";
                                    break;
                                case 6:
                                    (v.Find($"actualBaudrate", true)[0] as TextBox).Text = "9600 baud";
                                    break;
                                case 7:
                                    (v.Find($"actualBaudrate", true)[0] as TextBox).Text = "115200 baud";
                                    break;
                                default:
                                    (v.Find($"actualBaudrate", true)[0] as TextBox).Text = 
                                        (((ushort)registers["USER_BAUDRATE"].value * 10) + " baud");
                                    break;
                            }

                            isBacNetSlave = false;
                            string cfgProt = "";
                            // The same protocol decode as the page-by-page refresh, but value 3
                            // always reads "BACnet SLAVE", including on IP modules.
                            switch ((int)((cfgFlag & 0x0018) >> 3))
                            {
                                case 0:
                                    cfgProt = "Modbus RTU";
                                    break;
                                case 1:
                                    cfgProt = "BACnet";
                                    break;
                                case 2:
                                    cfgProt = "Modbus ASCII";
                                    break;
                                case 3:
                                    cfgProt = "BACnet SLAVE";
                                    isBacNetSlave = true;
                                    break;
                                default:
                                    cfgProt = "Unknown";
                                    break;
                            }
                            (v.Find($"ProtocolType", true)[0] as TextBox).Text = cfgProt;

                            // Check if the firmware version is at least 6.0 and biasing resistors can be set.
                            if (isIpModule && registers["STOP_BITS"].status == RegisterStatus.Normal)
                            {
                                // Biasing is refreshed only while STOP_BITS is Normal, with the
                                // same 6.0 firmware threshold.
                                if (firmwareVersionAsVersion >= new Version("6.0"))
                                {
                                    (v.Find($"RS485_BIASING", true)[0] as CheckBox).Enabled = true;
                                    (v.Find($"RS485_BIASING", true)[0] as CheckBox).Checked = ((ushort)registers["STOP_BITS"].value & (1 << 8)) == (1 << 8) ? true : false;
                                }
                                else
                                {
                                    (v.Find($"RS485_BIASING", true)[0] as CheckBox).Checked = false;
                                    (v.Find($"RS485_BIASING", true)[0] as CheckBox).Enabled = false;
                                }
                            }

                            if (cfgProt.Contains("Modbus"))
                            {
                                (v.Find($"stopbits", true)[0] as ComboBox).Enabled = true;
                                (v.Find($"databits", true)[0] as ComboBox).Enabled = true;
                                (v.Find($"parity", true)[0] as ComboBox).Enabled = true;
                                (v.Find($"response", true)[0] as TextBox).Enabled = true;

                                // The same stop-bit mapping as above: 1 and 2, or 257 and 258 with
                                // bit 8 set, map to indexes 0 and 1.
                                if (registers[$"STOP_BITS"].status == RegisterStatus.Normal && registers[$"STOP_BITS"].value != null)
                                {
                                    var atmp = (ushort)registers["STOP_BITS"].value - 1;
                                    switch (atmp)
                                    {
                                        case 0:
                                        case 1:
                                            (v.Find($"stopbits", true)[0] as ComboBox).SelectedIndex =
                                                (ushort)(registers[$"STOP_BITS"].value) - 1;
                                            break;
                                        case 256:
                                            (v.Find($"stopbits", true)[0] as ComboBox).SelectedIndex = 0;
                                            break;
                                        case 257:
                                            (v.Find($"stopbits", true)[0] as ComboBox).SelectedIndex = 1;
                                            break;
                                    }
                                }
                                if (registers[$"DATA_BITS"].status == RegisterStatus.Normal && registers[$"DATA_BITS"].value != null)
                                {
                                    (v.Find($"databits", true)[0] as ComboBox).SelectedIndex =
                                        (ushort)registers[$"DATA_BITS"].value - 7;
                                }
                                if (registers[$"PARITY_BITS"].status == RegisterStatus.Normal && registers[$"PARITY_BITS"].value != null)
                                {
                                    (v.Find($"parity", true)[0] as ComboBox).SelectedIndex =
                                        (ushort)registers[$"PARITY_BITS"].value;
                                }

                                if (registers[$"RESPONSE_DELAY"].status == RegisterStatus.Normal && registers[$"RESPONSE_DELAY"].value != null)
                                {
                                    (v.Find($"response", true)[0] as TextBox).Text =
                                        ((UInt16)(registers[$"RESPONSE_DELAY"].value)).ToString();
                                }
                            }
                            else
                            {
                                (v.Find($"stopbits", true)[0] as ComboBox).Enabled = false;
                                (v.Find($"databits", true)[0] as ComboBox).Enabled = false;
                                (v.Find($"parity", true)[0] as ComboBox).Enabled = false;
                                (v.Find($"response", true)[0] as TextBox).Enabled = false;
                                (v.Find($"stopbits", true)[0] as ComboBox).Text = "1";
                                (v.Find($"databits", true)[0] as ComboBox).Text = "8";
                                (v.Find($"parity", true)[0] as ComboBox).Text = "None";
                                (v.Find($"response", true)[0] as TextBox).Text = "0";
                            }
                        }
                        else
                        {
                            // Without DIP configuration bits, the actual rate falls back to
                            // USER_BAUDRATE × 10, but only while that register is not being
                            // edited.
                            if (registers["USER_BAUDRATE"].value != null && registers["USER_BAUDRATE"].status == RegisterStatus.Normal)
                            {
                                (v.Find($"actualBaudrate", true)[0] as TextBox).Text =
                                    (((ushort)(registers["USER_BAUDRATE"].value)) * 10) + " baud";
                            }
                        }


                        // The BACnet Id and DIP address are refreshed only on RS485-only modules,
                        // the only kind that has those boxes.
                        if (!isIpModule)
                        {
                            if (registers[$"BACNET_DEVICE_ID_LO"].status == RegisterStatus.Normal && registers[$"BACNET_DEVICE_ID_HI"].status == RegisterStatus.Normal && registers[$"BACNET_DEVICE_ID_HI"].value != null && registers[$"BACNET_DEVICE_ID_LO"].value != null)
                            {
                                uint tmp = (((uint)(UInt16)registers[$"BACNET_DEVICE_ID_HI"].value) << 16) + (UInt16)registers[$"BACNET_DEVICE_ID_LO"].value;
                                if (registers[$"ADDR_DIP_SWITCH"].value != null)
                                {
                                    // In this path, a slave always uses 826128 + DIP and a
                                    // non-slave 826000 + DIP. With DIP 12 on a slave, the box
                                    // shows 826140.
                                    if (tmp == 0xFFFFFFFF)
                                    {
                                        if (isBacNetSlave)
                                        {
                                            // Default BACnet Id for BACnet Slave: 826128 + DIP address.
                                            (v.Find($"BacnetId", true)[0] as TextBox).Text = ((826128 + (ushort)registers["ADDR_DIP_SWITCH"].value)).ToString();
                                        }
                                        else
                                        {
                                            // Default BACnet Id: 826000 + DIP address.
                                            (v.Find($"BacnetId", true)[0] as TextBox).Text = ((826000 + (ushort)registers["ADDR_DIP_SWITCH"].value)).ToString();
                                        }
                                    }
                                    else
                                    {
                                        (v.Find($"BacnetId", true)[0] as TextBox).Text = tmp.ToString();
                                    }
                                }
                            }
                            if (registers[$"ADDR_DIP_SWITCH"].value != null)
                            {
                                (v.Find($"ModbusAddress", true)[0] as TextBox).Text =
                                    ((UInt16)registers[$"ADDR_DIP_SWITCH"].value).ToString();
                            }
                        }
                        if (registers["USER_BAUDRATE"].status == RegisterStatus.Normal && registers["USER_BAUDRATE"].value != null)
                        {
                            (v.Find($"baudrate", true)[0] as TextBox).Text =
                                ((UInt16)(registers["USER_BAUDRATE"].value)).ToString();
                        }

                        if (registers[$"MODULE_TYPE_VERSION"].value != null)
                        {
                            int firmwareVersion = ((ushort)registers[$"MODULE_TYPE_VERSION"].value & 0xFF00) >> 8;
                            (v.Find($"FirmwareVersion", true)[0] as Label).Text =
                                ((firmwareVersion / 10) + "." + (firmwareVersion % 10));

                            // From firmware 5.6 the hardware version label is written, but only
                            // once that register holds a value.
                            if (firmwareVersionAsVersion >= new Version("5.6"))
                            {
                                if (registers["HARDWARE_VERSION"].value != null)
                                {
                                    int hardwareVersion = (ushort)registers["HARDWARE_VERSION"].value;
                                    (v.Find($"HARDWARE_VERSION", true)[0] as Label).Text = ((hardwareVersion / 10) + "." + (hardwareVersion % 10));
                                }

                            }
                            else
                            {
                                (v.Find($"HARDWARE_VERSION", true)[0] as Label).Text = ($"Not supported by this firmware");
                            }
                        }

                        if (registers[$"RECEIVED_FRAMES_COUNTER"].value != null)
                        {
                            (v.Find($"RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text =
                                ((uint)registers[$"RECEIVED_FRAMES_COUNTER"].value).ToString();

                        }
                        if (registers[$"ERROR_FRAMES_COUNTER"].value != null)
                        {
                            (v.Find($"ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text =
                                ((uint)registers[$"ERROR_FRAMES_COUNTER"].value).ToString();
                        }
                        if (registers[$"TRANSMITTED_FRAME_COUNTER"].value != null)
                        {
                            (v.Find($"TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text =
                                ((uint)registers[$"TRANSMITTED_FRAME_COUNTER"].value).ToString();
                        }

                        if (registers[$"LIVE_TIME_HI"].value != null && registers[$"LIVE_TIME_LO"].value != null)
                        {
                            // The same hi << 16 + lo seconds decode as the page-by-page refresh.
                            TimeSpan t = TimeSpan.FromSeconds((uint)((((UInt16)registers[$"LIVE_TIME_HI"].value) << 16) +
                                ((UInt16)registers[$"LIVE_TIME_LO"].value)));

                            (v.Find($"LIVE_TIME", true)[0] as TextBox).Text = t.CustomTimeSpan();
                        }

                        // Check modbus errors
                        this.CheckIfModbusErrorsEnabled(firmwareVersionAsVersion, "5.0", v);
                        break;
                }
            }
            else
            {
                // BACnet.
                Version firmware = new Version(registers["FIRMWARE-VERSION"].value.ToString());
                switch (pageId)
                {
                    case 0:
                        for (byte x = 0; x < noOfUI; x++)
                        {
                            (v.Find($"UCI{x + 1}", true)[0] as TextBox).ReadOnly = firmware >= new Version("5.0") ? false : true;
                            // COV increments are refreshed only from firmware 5.0 and only while
                            // their register is Normal, so typed text is kept.
                            if (firmware >= new Version("5.0") && registers[$"UCI{x + 1}"].status == RegisterStatus.Normal)
                            {
                                float tmp = Convert.ToSingle(registers[$"UCI{x + 1}"].value);
                                (v.Find($"UCI{x + 1}", true)[0] as TextBox).Text = $"{tmp:0.0}";
                            }
                            (v.Find($"UI{x}State", true)[0] as SFAR.LED.LED).Active =
                                !(registers[$"UI{x + 1}_DRY_CONTACT"].value.ToString() == "0");
                           
                            // After the config dialog marks the sensor type Changed, this label
                            // keeps the dialog's choice instead of the value last read.
                            if (registers[$"UI{x + 1}_TEMP_CFG"].status == RegisterStatus.Normal)
                            {
                                UInt16 value = UInt16.Parse(((registers[$"UI{x + 1}_TEMP_CFG"]).value.ToString()));
                                (v.Find($"UI{x}CfgLbl", true)[0] as Label).Text =
                                    UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames.ContainsKey(value)
                                        ? UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames[value]
                                        : UIConfig.SensorTypes.UnknownSensor;
                            }

                            string value2 = (registers[$"UI{x + 1}"].value.ToString());
                            UInt16 u = UInt16.Parse((registers[$"UI{x + 1}_UNITS"].value.ToString()));
                            // The same units dispatch as the page-by-page refresh: 4 fills
                            // resistance, 62 or 64 fills temperature and 124 fills voltage.
                            switch (u)
                            {
                                case 4:
                                    (v.Find($"UI{x}Resistance", true)[0] as Label).Text = $"{value2} Ω";
                                    (v.Find($"UI{x}Temperature", true)[0] as Label).Text = $"N/A";
                                    (v.Find($"UI{x}Voltage", true)[0] as Label).Text = $"N/A";
                                    break;
                                case 62:
                                case 64:
                                    string temp = UIConfig.SensorTypes.GetTemperatureUnitForBacnetFromUnits(u);
                                    (v.Find($"UI{x}Temperature", true)[0] as Label).Text = $"{value2} {temp}";
                                    (v.Find($"UI{x}Resistance", true)[0] as Label).Text = $"N/A";
                                    (v.Find($"UI{x}Voltage", true)[0] as Label).Text = $"N/A";
                                    break;
                                case 124:
                                    (v.Find($"UI{x}Voltage", true)[0] as Label).Text = $"{value2} mV";
                                    (v.Find($"UI{x}Resistance", true)[0] as Label).Text = $"N/A";
                                    (v.Find($"UI{x}Temperature", true)[0] as Label).Text = $"N/A";
                                    break;
                            }

                            if (registers[$"UI{x + 1}_FILTER_CFG"].status == RegisterStatus.Normal)
                            {
                                (v.Find($"UI{x}Filter", true)[0] as TextBox).Text =
                                    (registers[$"UI{x + 1}_FILTER_CFG"].value.ToString());
                            }

                            if (registers[$"UI{x + 1}_RESOLUTION"].status == RegisterStatus.Normal)
                            {
                                // "1" means 12 bit. Any other text selects 16 bit.
                                if (registers[$"UI{x + 1}_RESOLUTION"].value.ToString().Equals("1"))
                                {
                                    (v.Find($"UI{x}Resolution12", true)[0] as RadioButton).Checked = true;
                                    (v.Find($"UI{x}Resolution16", true)[0] as RadioButton).Checked = false;
                                }
                                else
                                {
                                    (v.Find($"UI{x}Resolution12", true)[0] as RadioButton).Checked = false;
                                    (v.Find($"UI{x}Resolution16", true)[0] as RadioButton).Checked = true;
                                }
                            }
                        }
                        break;
                    case 1:
                        // Check access to USER_BAUDRATE or Reception/Error/Transmitted frames info
                        if (firmware >= new Version("5.6"))
                        {
                            // Hardware Version and USER_BAUDRATE supported
                            (v.Find($"USER_BAUDRATE", true)[0] as TextBox).ReadOnly = false;

                            (v.Find($"baudrateBacnet", true)[0] as TextBox).Text = (registers[$"BAUDRATE"].value.ToString());

                            // The user baud rate is shown only while Normal. The read-only actual
                            // rate from BAUDRATE is always refreshed.
                            if (registers[$"USER_BAUDRATE"].status == RegisterStatus.Normal)
                            {
                                (v.Find($"USER_BAUDRATE", true)[0] as TextBox).Text = (registers[$"USER_BAUDRATE"].value.ToString());
                            }
                            
                            (v.Find($"HARDWARE_VERSION", true)[0] as Label).Text = Convert.ToDouble(registers[$"HARDWARE_VERSION"].value).ToString("0.0").Replace(',', '.');

                            if (!isIpModule)
                            {
                                (v.Find($"RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = (registers["VALID_FRAMES"].value.ToString());
                                (v.Find($"VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = (registers["VALID_FRAMES_NOT_FOR_US"].value.ToString());
                                (v.Find($"ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = (registers["ERROR_FRAMES"].value.ToString());
                                (v.Find($"TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = (registers["TRANSMITTED_FRAMES"].value.ToString());
                            }
                            else
                            {
                                // Set flags for Ip module to read/write support for Mask, IP and etc. options.
                                (v.Find($"IP", true)[0] as TextBox).ReadOnly = false;
                                (v.Find($"MASK", true)[0] as TextBox).ReadOnly = false;
                                (v.Find($"GATEWAY", true)[0] as TextBox).ReadOnly = false;
                                (v.Find($"HTTP_PORT", true)[0] as TextBox).ReadOnly = false;
                                (v.Find($"UDP_PORT", true)[0] as TextBox).ReadOnly = false;
                                (v.Find($"RS485_BIASING", true)[0] as CheckBox).Enabled = true;
                                // DHCP controls are read before the network fields, so the DHCP
                                // state is current when the addresses are shown.
                                ReadDHCPControls();

                                // Each network field is refreshed independently, only while its
                                // own register is Normal.
                                if (registers["IP"].status == RegisterStatus.Normal)
                                    (v.Find($"IP", true)[0] as TextBox).Text = (registers["IP"].value.ToString());
                                if (registers["MASK"].status == RegisterStatus.Normal)
                                    (v.Find($"MASK", true)[0] as TextBox).Text = (registers["MASK"].value.ToString());
                                if (registers["GATEWAY"].status == RegisterStatus.Normal)
                                    (v.Find($"GATEWAY", true)[0] as TextBox).Text = (registers["GATEWAY"].value.ToString());
                                if (registers["HTTP_PORT"].status == RegisterStatus.Normal)
                                    (v.Find($"HTTP_PORT", true)[0] as TextBox).Text = (registers["HTTP_PORT"].value.ToString());
                                if (registers["UDP_PORT"].status == RegisterStatus.Normal)
                                    (v.Find($"UDP_PORT", true)[0] as TextBox).Text = (registers["UDP_PORT"].value.ToString());
                                if (registers["RS485_BIASING"].status == RegisterStatus.Normal)
                                    (v.Find($"RS485_BIASING", true)[0] as CheckBox).Checked = registers["RS485_BIASING"].value.ToString().ToLower().Equals("true") ? true : false;

                                
                                // The mirror copies whatever the textboxes show, including text
                                // the user typed but has not written yet.
                                Reg r = bacnetSpecialRegisters["IP"];
                                r.value = (v.Find($"IP", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["IP"] = r;
                                r = bacnetSpecialRegisters["SN"];
                                r.value = (v.Find($"MASK", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["SN"] = r;
                                r = bacnetSpecialRegisters["GW"];
                                r.value = (v.Find($"GATEWAY", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["GW"] = r;
                                r = bacnetSpecialRegisters["HP"];
                                r.value = (v.Find($"HTTP_PORT", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["HP"] = r;
                                r = bacnetSpecialRegisters["BP"];
                                r.value = (v.Find($"UDP_PORT", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["BP"] = r;

                                r = bacnetSpecialRegisters["IP"];
                                r.value = (v.Find($"IP", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["IP"] = r;
                            }
                        }
                        else
                        {
                            // Hardware Version and USER_BAUDRATE not supported
                            
                            (v.Find($"USER_BAUDRATE", true)[0] as TextBox).ReadOnly = true;

                            (v.Find($"baudrateBacnet", true)[0] as TextBox).Text = ("Not supported by this firmware");
                            (v.Find($"USER_BAUDRATE", true)[0] as TextBox).Text = ("Not supported by this firmware");
                            (v.Find($"HARDWARE_VERSION", true)[0] as Label).Text = ("Not supported by this firmware");

                            if (!isIpModule)
                            {
                                (v.Find($"RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = ($"Not supported by this firmware");
                                (v.Find($"VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = ($"Not supported by this firmware");
                                (v.Find($"ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = ($"Not supported by this firmware");
                                (v.Find($"TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = ($"Not supported by this firmware");
                            }
                            else
                            {
                                (v.Find($"IP", true)[0] as TextBox).ReadOnly = true;
                                (v.Find($"MASK", true)[0] as TextBox).ReadOnly = true;
                                (v.Find($"GATEWAY", true)[0] as TextBox).ReadOnly = true;
                                (v.Find($"HTTP_PORT", true)[0] as TextBox).ReadOnly = true;
                                (v.Find($"UDP_PORT", true)[0] as TextBox).ReadOnly = true;
                                (v.Find($"RS485_BIASING", true)[0] as CheckBox).Enabled = false;

                                (v.Find($"IP", true)[0] as TextBox).Text = ("Not supported by this firmware");
                                (v.Find($"MASK", true)[0] as TextBox).Text = ("Not supported by this firmware");
                                (v.Find($"GATEWAY", true)[0] as TextBox).Text = ("Not supported by this firmware");
                                (v.Find($"HTTP_PORT", true)[0] as TextBox).Text = ("Not supported by this firmware");
                                (v.Find($"UDP_PORT", true)[0] as TextBox).Text = ("Not supported by this firmware");
                                (v.Find($"RS485_BIASING", true)[0] as CheckBox).Checked = false;
                            }
                        }

                        {
                            TimeSpan t = TimeSpan.FromSeconds((Convert.ToDouble(registers["UP-TIME"].value)));
                            (v.Find($"LIVE_TIME", true)[0] as TextBox).Text = t.CustomTimeSpan();
                            (v.Find($"FirmwareVersion", true)[0] as Label).Text = registers["FIRMWARE-VERSION"].value.ToString();
                        }
                        break;
                }
            }
            silentUpdate = false;
        }

        /// <summary>
        /// Reads all data and writes basic data to local registers.
        /// </summary>
        protected override void readControls()
        {
            // Only Modbus modules gather values here. For BACnet modules the method does nothing,
            // because their registers are updated by the edit handlers.
            if (!isBacnetModule)
            {
                var v = GetControls().Controls;

                ushort uniflag = 0;

                // UI
                for (byte x = 0; x < noOfUI; x++)
                {
                    // UI Filter
                    Reg reg = registers[$"UI{x + 1}_FILTER_CFG"];
                    // Unparsable filter text becomes 0.
                    UInt16 tmp = 0;
                    UInt16.TryParse((v.Find($"UI{x}Filter", true)[0] as TextBox).Text, out tmp);
                    reg.value = tmp;
                    registers[$"UI{x + 1}_FILTER_CFG"] = reg;

                    // The same packing as the radio handler: 16 bit on inputs 1 and 2 gives 0b110
                    // = 6.
                    if ((v.Find($"UI{x}Resolution16", true)[0] as RadioButton).Checked)
                    {
                        uniflag |= (ushort)((1U) << (x));
                    }
                }
                // UI Resolution
                Reg regflag = registers[$"UNIVERSAL_INPUT_RESOLUTION_FLAG"];
                regflag.value = uniflag;
                registers[$"UNIVERSAL_INPUT_RESOLUTION_FLAG"] = regflag;

                // USER_BAUDRATE
                Reg regbaudrate = registers["USER_BAUDRATE"];
                UInt16 tmpbaud = 0;
                UInt16.TryParse((v.Find($"baudrate", true)[0] as TextBox).Text, out tmpbaud);
                regbaudrate.value = tmpbaud;
                registers["USER_BAUDRATE"] = regbaudrate;

                // STOP_BITS is rebuilt from the combo index, plus bit 8 when biasing is checked on
                // an IP module. Index 1 with biasing gives 2 | 256 = 258.
                Reg rr = registers["STOP_BITS"];
                rr.value = ((ushort)((v.Find($"stopbits", true)[0] as ComboBox).SelectedIndex + 1));

                // Biasing
                if (isIpModule)
                {
                    if ((v.Find($"RS485_BIASING", true)[0] as CheckBox).Checked)
                    {
                        rr.value = (ushort)rr.value | (1 << 8);
                    }
                }
                registers["STOP_BITS"] = rr;

                Reg r = registers[$"DATA_BITS"];
                // Data bits are stored as index + 7 (7 or 8), and parity as the index itself.
                r.value = ((v.Find($"databits", true)[0] as ComboBox).SelectedIndex + 7);
                registers[$"DATA_BITS"] = r;

                r = registers[$"PARITY_BITS"];
                r.value = ((v.Find($"parity", true)[0] as ComboBox).SelectedIndex);
                registers[$"PARITY_BITS"] = r;

                r = registers[$"RESPONSE_DELAY"];
                UInt16 tmp2 = 0;
                UInt16.TryParse((v.Find($"response", true)[0] as TextBox).Text, out tmp2);
                r.value = tmp2;
                registers[$"RESPONSE_DELAY"] = r;
            }
        }

        /// <summary>
        /// Fills the controls from a loaded file. fileLoadedFromModbusDevice tells whether the
        /// file's values use the Modbus or the BACnet encoding. When that differs from this
        /// module's protocol, the values are converted and marked Changed so they differ from
        /// freshly read ones.
        /// </summary>
        protected override void updateControlsWithDataFromFile(bool fileLoadedFromModbusDevice, int page)
        {
            silentUpdate = true;
            var v = GetControls().Controls;
            if (!isBacnetModule)
            {
                switch (page)
                {
                    case 0:
                        // Assign Resolution register flag.
                        if (!fileLoadedFromModbusDevice)
                        {
                            ushort value = 0;

                            for (byte x = 1; x <= noOfUI; x++)
                            {
                                // Assign Voltage/Resistance "flag" settings into bits for registries.
                                if (Convert.ToUInt16(registers[$"UI{x}_RESOLUTION"].value) == 2)
                                {
                                    value |= (ushort)((1U) << (x - 1));
                                }
                            }

                            Reg reg = registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"];
                            reg.value = value;
                            reg.status = RegisterStatus.Changed;
                            registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"] = reg;
                        }

                        for (byte x = 0; x < noOfUI; x++)
                        {
                            // UI_TEMP_CFG
                            UInt16 value = UInt16.Parse(registers[$"UI{x + 1}_TEMP_CFG"].value.ToString());
                            Reg reg;
                            if (!fileLoadedFromModbusDevice)
                            {
                                reg = registers[$"UI{x + 1}_TEMP_CFG"];
                                // Converts the BACnet multi-state sensor code to the Modbus code,
                                // then stores it as Changed.
                                value = ConvertBacnetUICfgToModbus(value);
                                reg.value = value;
                                reg.status = RegisterStatus.Changed;
                                registers[$"UI{x + 1}_TEMP_CFG"] = reg;
                            }

                            // The 0x7F mask drops the extra bit the config dialog may add before
                            // the name lookup, as in the update methods.
                            int tmpFilter = ((UInt16.Parse(registers[$"UI{x + 1}_TEMP_CFG"].value.ToString()) & 0x7F));
                            (v.Find($"UI{x}CfgLbl", true)[0] as Label).Text =
                                UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames.ContainsKey(tmpFilter)
                                    ? UIConfig.SensorTypes.ModbusSensorsRegisterValuesAndNames[tmpFilter]
                                    : UIConfig.SensorTypes.UnknownSensor;
                            universalInputTemperatureUnits[x] =
                                UIConfig.SensorTypes.GetTemperatureUnitForModbus(tmpFilter, universalInputTemperatureUnits[x]);
                            (v.Find($"UI{x}Temperature", true)[0] as Label).Text =
                                $"{((short)(registers[$"UI{x}_TEMP"].value ?? (short)0) / 10.0d)} {universalInputTemperatureUnits[x]}";

                            (v.Find($"UI{x}Filter", true)[0] as TextBox).Text = registers[$"UI{x + 1}_FILTER_CFG"].value.ToString();

                            // The resolution flag, either converted above or taken from a Modbus
                            // file, drives the radios bit by bit.
                            if (Convert.ToBoolean(Convert.ToUInt16(registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value) & (1 << x)))
                            {
                                (v.Find($"UI{x}Resolution12", true)[0] as RadioButton).Checked = false;
                                (v.Find($"UI{x}Resolution16", true)[0] as RadioButton).Checked = true;
                            }
                            else
                            {
                                (v.Find($"UI{x}Resolution12", true)[0] as RadioButton).Checked = true;
                                (v.Find($"UI{x}Resolution16", true)[0] as RadioButton).Checked = false;
                            }
                        }

                        // Any special register that has a value, including the UCI entries, is
                        // shown in the TextBox with the same name.
                        foreach (string key in new List<string>(specialRegisters.Keys))
                        {
                            if (specialRegisters[key].value != null)
                            {
                                if (v.Find(key, true)[0] is TextBox)
                                {
                                    (v.Find(key, true)[0] as TextBox).Text = specialRegisters[key].value.ToString();
                                }
                            }
                        }
                        break;
                    // A Modbus file supplies RS485 framing directly. The low byte of STOP_BITS is
                    // used so bit 8 is ignored: 0x102 gives index 1.
                    case 1:
                        // Check if device uses RS485 properties:
                        if (fileLoadedFromModbusDevice)
                        {
                            (v.Find($"stopbits", true)[0] as ComboBox).Enabled = true;
                            (v.Find($"databits", true)[0] as ComboBox).Enabled = true;
                            (v.Find($"parity", true)[0] as ComboBox).Enabled = true;
                            (v.Find($"response", true)[0] as TextBox).Enabled = true;


                            (v.Find($"stopbits", true)[0] as ComboBox).SelectedIndex =
                                (Convert.ToUInt16(registers[$"STOP_BITS"].value) & 0xFF) - 1;
                            (v.Find($"databits", true)[0] as ComboBox).SelectedIndex =
                                Convert.ToUInt16(registers[$"DATA_BITS"].value) - 7;
                            (v.Find($"parity", true)[0] as ComboBox).SelectedIndex =
                                Convert.ToUInt16(registers[$"PARITY_BITS"].value);
                            (v.Find($"response", true)[0] as TextBox).Text =
                                registers[$"RESPONSE_DELAY"].value.ToString();

                            // BACnet Id
                            uint tmp = ((uint)Convert.ToUInt16(registers[$"BACNET_DEVICE_ID_HI"].value) << 16) +
                                Convert.ToUInt16(registers[$"BACNET_DEVICE_ID_LO"].value);
                            // An all-ones id means "use the default". The offsets follow the
                            // page-by-page refresh and depend on isBacNetSlave from the last
                            // device read. A BACnet file skips this and gets a fixed 826000 with
                            // the RS485 controls disabled.
                            if (tmp == 0xFFFFFFFF)
                            {
                                if (isBacNetSlave && !isIpModule)
                                {
                                    // Default BACnet Id for BACnet Slave: 826128 + DIP address.
                                    (v.Find($"BacnetId", true)[0] as TextBox).Text = ((826128 +
                                        Convert.ToUInt16(registers[$"ADDR_DIP_SWITCH"].value)).ToString());
                                }
                                else
                                {
                                    // Default BACnet Id: 826000 + DIP address.
                                    (v.Find($"BacnetId", true)[0] as TextBox).Text = (((isBacNetSlave ? 826126 : 826000) +
                                        Convert.ToUInt16(registers[$"ADDR_DIP_SWITCH"].value)).ToString());
                                }
                            }
                            else
                            {
                                (v.Find($"BacnetId", true)[0] as TextBox).Text = tmp.ToString();
                            }
                        }
                        else
                        {
                            (v.Find($"stopbits", true)[0] as ComboBox).Enabled = false;
                            (v.Find($"databits", true)[0] as ComboBox).Enabled = false;
                            (v.Find($"parity", true)[0] as ComboBox).Enabled = false;
                            (v.Find($"response", true)[0] as TextBox).Enabled = false;

                            (v.Find($"stopbits", true)[0] as ComboBox).Text = "1";
                            (v.Find($"databits", true)[0] as ComboBox).Text = "8";
                            (v.Find($"parity", true)[0] as ComboBox).Text = "None";
                            (v.Find($"response", true)[0] as TextBox).Text = "0";
                            (v.Find($"BacnetId", true)[0] as TextBox).Text = "826000";
                        }

                        // BACnet holds the full baud rate, while the Modbus register holds it
                        // divided by 10. A BACnet file's 9600 is stored as 960. Integer division
                        // drops any remainder, so 9605 also becomes 960.
                        int bu = Convert.ToInt32(registers["USER_BAUDRATE"].value);
                        if (!fileLoadedFromModbusDevice)
                        {
                            bu /= 10;
                            Reg regb = registers["USER_BAUDRATE"];
                            regb.value = bu;
                            regb.status = RegisterStatus.Changed;
                            registers["USER_BAUDRATE"] = regb;
                        }

                        (v.Find($"baudrate", true)[0] as TextBox).Text = registers["USER_BAUDRATE"].value.ToString();
                        break;
                    // Page 2 applies to IP modules only. COV entries are skipped because page 0
                    // already shows them. A check box is ticked when its value equals what
                    // SwitchOnValue returns for that key.
                    case 2:
                        if (isIpModule)
                        {
                            // Set control values
                            foreach (string key in new List<string>(specialRegisters.Keys))
                            {
                                if (specialRegisters[key].value != null && !key.StartsWith("UCI") && !key.StartsWith("ACI"))
                                {
                                    if (v.Find(key, true)[0] is TextBox)
                                    {
                                        (v.Find(key, true)[0] as TextBox).Text = specialRegisters[key].value.ToString();
                                    }
                                    else if (v.Find(key, true)[0] is CheckBox)
                                    {
                                        (v.Find(key, true)[0] as CheckBox).Checked = specialRegisters[key].value.ToString().Equals(SwitchOnValue(key)) ? true : false;
                                    }
                                }
                            }

                            // Assing fixed values.
                            if (!fileLoadedFromModbusDevice)
                            {
                                // When the file comes from a BACnet device, these three boxes
                                // receive fixed values, if they exist as TextBoxes.
                                if (v.Find($"MP", true)[0] is TextBox)
                                {
                                    (v.Find($"MP", true)[0] as TextBox).Text = "502";
                                }
                                if (v.Find($"CT", true)[0] is TextBox)
                                {
                                    (v.Find($"CT", true)[0] as TextBox).Text = "1000";
                                }
                                if (v.Find($"RT", true)[0] is TextBox)
                                {
                                    (v.Find($"RT", true)[0] as TextBox).Text = "1000";
                                }
                            }
                        }
                        break;
                }
            }
            else
            {
                // BACnet Module
                switch (page)
                {
                    case 0:
                        for (byte x = 0; x < noOfUI; x++)
                        {
                            // UI_TEMP_CFG
                            UInt16 value = ((UInt16.Parse(registers[$"UI{x + 1}_TEMP_CFG"].value.ToString())));
                            if (fileLoadedFromModbusDevice)
                            {
                                Reg reg = registers[$"UI{x + 1}_TEMP_CFG"];
                                // Converts the Modbus sensor code to the BACnet multi-state code
                                // and stores it as Changed.
                                value =  ConvertModbusUICfgToBacnet(value);
                                reg.value = value;
                                reg.status = RegisterStatus.Changed;
                                registers[$"UI{x + 1}_TEMP_CFG"] = reg;
                            }

                            (v.Find($"UI{x}CfgLbl", true)[0] as Label).Text =
                                UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames.ContainsKey(value)
                                    ? UIConfig.SensorTypes.BacnetSensorsRegisterValuesAndNames[value]
                                    : UIConfig.SensorTypes.UnknownSensor;
                            universalInputTemperatureUnits[x] =
                                UIConfig.SensorTypes.GetTemperatureUnitForBacnetFromRegisterValue(value, universalInputTemperatureUnits[x]);
                            (v.Find($"UI{x}Temperature", true)[0] as Label).Text = $"0 {universalInputTemperatureUnits[x]}";

                            (v.Find($"UI{x}Filter", true)[0] as TextBox).Text = registers[$"UI{x + 1}_FILTER_CFG"].value.ToString();
                            // Only a BACnet file carries COV increments in this form; they are
                            // shown with one decimal.
                            if (!fileLoadedFromModbusDevice)
                            {
                                float tmp = Convert.ToSingle(registers[$"UCI{x + 1}"].value);
                                (v.Find($"UCI{x + 1}", true)[0] as TextBox).Text = $"{tmp:0.0}";
                            }

                            // Handle resolution
                            if (fileLoadedFromModbusDevice)
                            {
                                Reg reg = registers[$"UI{x + 1}_RESOLUTION"];
                                // A Modbus file packs resolution into one flag. Bit x set gives 2
                                // (16 bit) and clear gives 1, so flag 0x04 gives input 3 a value
                                // of 2.
                                reg.value = (((int)registers["UNIVERSAL_INPUT_RESOLUTION_FLAG"].value & (1 << x)) == (1 << x)) ? 2 : 1;
                                reg.status = RegisterStatus.Changed;
                                registers[$"UI{x + 1}_RESOLUTION"] = reg;

                                if (registers[$"UI{x + 1}_RESOLUTION"].value.ToString().Equals("2"))
                                {
                                    (v.Find($"UI{x}Resolution12", true)[0] as RadioButton).Checked = false;
                                    (v.Find($"UI{x}Resolution16", true)[0] as RadioButton).Checked = true;
                                }
                                else
                                {
                                    (v.Find($"UI{x}Resolution12", true)[0] as RadioButton).Checked = true;
                                    (v.Find($"UI{x}Resolution16", true)[0] as RadioButton).Checked = false;
                                }

                            }
                            else if (registers[$"UI{x + 1}_RESOLUTION"].value.ToString() == "1")
                            {
                                (v.Find($"UI{x}Resolution12", true)[0] as RadioButton).Checked = true;
                                (v.Find($"UI{x}Resolution16", true)[0] as RadioButton).Checked = false;
                            }
                            else
                            {
                                (v.Find($"UI{x}Resolution12", true)[0] as RadioButton).Checked = false;
                                (v.Find($"UI{x}Resolution16", true)[0] as RadioButton).Checked = true;
                            }
                        }

                        break;
                    case 1:
                        // The reverse of the Modbus case: a Modbus file's 960 becomes 9600 for the
                        // BACnet register.
                        int bu = Convert.ToInt32(registers["USER_BAUDRATE"].value);
                        if (fileLoadedFromModbusDevice)
                        {
                            bu *= 10;
                            Reg regb = registers["USER_BAUDRATE"];
                            regb.value = bu;
                            regb.status = RegisterStatus.Changed;
                            registers["USER_BAUDRATE"] = regb;
                        }

                        (v.Find($"USER_BAUDRATE", true)[0] as TextBox).Text = bu.ToString();

                        // Set Ip module parameters without listening on events for checked/unchecked action - we want to read current settings.
                        if (isIpModule)
                        {
                            // Use bacnetSpecialRegisters to copy information.
                            // IP
                            Reg r = registers["IP"];
                            // The network registers are taken from the special-register mirror,
                            // not from the textboxes, so every mirror entry needs a value. A null
                            // entry makes ToString throw.
                            r.value = bacnetSpecialRegisters["IP"].value.ToString();
                            r.status = RegisterStatus.Changed;
                            registers["IP"] = r;
                            r = registers["MASK"];
                            r.value = bacnetSpecialRegisters["SN"].value.ToString();
                            r.status = RegisterStatus.Changed;
                            registers["MASK"] = r;
                            r = registers["GATEWAY"];
                            r.value = bacnetSpecialRegisters["GW"].value.ToString();
                            r.status = RegisterStatus.Changed;
                            registers["GATEWAY"] = r;
                            r = registers["HTTP_PORT"];
                            r.value = bacnetSpecialRegisters["HP"].value.ToString();
                            r.status = RegisterStatus.Changed;
                            registers["HTTP_PORT"] = r;
                            r = registers["UDP_PORT"];
                            r.value = bacnetSpecialRegisters["BP"].value.ToString();
                            r.status = RegisterStatus.Changed;
                            registers["UDP_PORT"] = r;

                            (v.Find($"IP", true)[0] as TextBox).Text = bacnetSpecialRegisters["IP"].value.ToString();
                            (v.Find($"MASK", true)[0] as TextBox).Text = bacnetSpecialRegisters["SN"].value.ToString();
                            (v.Find($"GATEWAY", true)[0] as TextBox).Text = bacnetSpecialRegisters["GW"].value.ToString();
                            (v.Find($"HTTP_PORT", true)[0] as TextBox).Text = bacnetSpecialRegisters["HP"].value.ToString();
                            (v.Find($"UDP_PORT", true)[0] as TextBox).Text = bacnetSpecialRegisters["BP"].value.ToString();
                        }

                        break;
                }
            }
            // Lowered only after all programmatic changes, so none of them reached the edit
            // handlers.
            silentUpdate = false;
        }
    }
}
