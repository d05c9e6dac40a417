/*
 * Builds the configurator page for a four-output module and keeps its on-screen controls in step
 * with a dictionary of registers. The registers are reached either over a Modbus-style link
 * (serial address, USB or TCP) or over BACnet. Each constructor first records the transport flags,
 * then builds the register map with createRegisters or createBacnetObjects, then calls
 * CreateControls, whose layout and event handlers branch on those same flags. Handlers turn user
 * edits into register values, marking them Blocked while a control has focus and Changed when it
 * is left. The update methods copy register values back into controls with silentUpdate set so
 * those handlers stay quiet, readControls copies controls into the Modbus registers, and
 * updateControlsWithDataFromFile converts values from a file saved by the other protocol family.
 */
using MixConfigurator.Classes;
using MixConfigurator.Communication;
using MixConfigurator.Widgets.Components;
using System;
using System.IO.BACnet;
using System.Linq;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    /// <summary>
    /// Module subclass with fixed identity values (87 and "4TO-H") and overrides that take a page
    /// index and compare it against Page.Measurements, Page.Communication or Page.EthernetSettings.
    /// Each override picks which controls and registers it touches from that index. Register keys
    /// and control names are plain strings shared by the builders, the handlers and the update
    /// methods, so a key renamed in one place has to be renamed everywhere it is formatted or
    /// written literally.
    /// </summary>
    public class Module4TOH : Module
    {
        #region Class fields and properties

        /// <summary>
        /// Set only while the Communication page is refreshed from CFG_DIP_SWITCH: it becomes true
        /// when bits 3-4 equal 3 and false otherwise. The BacnetId leave handler and the default-id
        /// display both read it to choose the base number they add to the DIP address, so its value
        /// reflects the last Communication refresh and stays false until one has run.
        /// </summary>
        protected bool isBacNetSlave = false;
        /// <summary>
        /// Comes from a constructor argument and is not changed afterwards. It has to be set before
        /// createRegisters or createBacnetObjects run, because both read it. For example, it gives
        /// the ADDR_DIP_BACNET group of registers a first Reg argument of 2 instead of 1, and it
        /// swaps the BACnet frame counters for the network settings objects.
        /// </summary>
        protected bool isIpModule = false;
        /// <summary>
        /// True only when the BacNode constructor runs. Every handler and update method branches on
        /// it to pick the Modbus layout (DIGITAL_OUTPUT bit masks, 0-based TO*_CFG values, ACI in
        /// specialRegisters) or the BACnet layout (TO*_STATE per output, 1-based TO*_CFG values,
        /// ACI in registers).
        /// </summary>
        protected bool isBacnetModule = false;
        /// <summary>
        /// Device instance number copied from the BacNode. createBacnetObjects embeds it in every
        /// OBJECT_DEVICE identifier, which is why the constructor assigns it before calling that
        /// method. If it were assigned later, those identifiers would all use instance 0.
        /// </summary>
        protected UInt32 bacnetId;
        /// <summary>
        /// Output count that drives the register loops, the table rows, the bit masks and the
        /// hand-status shifts. Control names carry one index digit, as in AO3State or ACI4, and the
        /// handlers read that digit back with Substring(2, 1) or Substring(3, 1). The naming
        /// therefore only works while every index is a single digit: up to 10 outputs for the
        /// 0-based AO names and 9 for the 1-based ACI names.
        /// </summary>
        protected int noOfAO = 4;

        //for oldValue before write to output
        internal string oldValue = String.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor called for Modbus RTU device.
        /// </summary>
        /// <param name="addr">Device address.</param>
        /// <param name="mb">Instance of Modbus communication class. This 
        /// connection settings will be used to communicate with the device.</param>
        public Module4TOH(byte addr, Modbus mb)
            : base(addr, mb)
        {
            // isIpModule keeps its false default on this path, so createRegisters picks the non-IP
            // variants, such as a first argument of 1 for ADDR_DIP_BACNET. The register map is
            // filled before the controls are built, and the control handlers look entries up by
            // key when they fire.
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// Constructor called for Modbus RTU device connected by USB.
        /// </summary>
        /// <param name="usb">Instance of USB communication class. This 
        /// connection settings will be used to communicate with the device.</param>
        public Module4TOH(USB usb)
            : base(usb)
        {
            // Uses the same build order as the address-based constructor: registers first, then
            // the UI. isIpModule is left false, so CreateControls adds no RS485 biasing checkbox
            // and labels the delay row "Response delay".
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// Constructor called for Modbus TCP device connected by Ip.
        /// </summary>
        /// <param name="tcp">Instance of TCP communication class. This 
        /// connection settings will be used to communicate with the device.</param>
        public Module4TOH(byte addr, TCP tcp)
            : base(addr, tcp)
        {
            // TCP variant with the same sequence. The flag defaults stay in place, so both the
            // register map and the layout are the non-IP ones, including the Modbus address,
            // BACnet Id and protocol-type rows.
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// Constructor called for Modbus RTU device connected by USB.
        /// </summary>
        /// <param name="usb">Instance of USB communication class. This 
        /// connection settings will be used to communicate with the device.</param>
        public Module4TOH(USB usb, bool ipModule = false)
            : base(usb)
        {
            // The flag is stored before createRegisters runs. This is what makes ADDR_DIP_BACNET,
            // CFG_PROTOCOL_TYPE and the two BACNET_DEVICE_ID registers take a first argument of 2.
            // Moving the assignment after the call would leave them at 1, while CreateControls
            // would still build the IP-only rows.
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// Constructor called for Modbus TCP device connected by Ip.
        /// </summary>
        /// <param name="tcp">Instance of TCP communication class. This 
        /// connection settings will be used to communicate with the device.</param>
        public Module4TOH(byte addr, TCP tcp, bool ipModule = false)
            : base(addr, tcp)
        {
            // As in the USB overload, the flag is stored first so that both createRegisters and
            // CreateControls see it. With it set, CreateControls adds the biasing checkbox,
            // captions the delay box "Intermessage delay [ms]" and leaves out the Device
            // Configuration rows.
            isIpModule = ipModule;
            createRegisters();
            CreateControls();
        }

        /// <summary>
        /// BACnet path. Both flags and the device id are set before createBacnetObjects, which
        /// reads all three. The DHCP helper is called only after CreateControls has created the
        /// reloadSettings button and reloadSettingsInfoLabel, whose names are passed to it as
        /// strings.
        /// </summary>
        public Module4TOH(BacNode type, BacnetClient comm, bool ipModule = false)
            : base(type, comm)
        {
            isIpModule = ipModule;
            isBacnetModule = true;
            bacnetId = type.device_id;
            createBacnetObjects();
            CreateControls();
            // Only IP modules get the DHCP setup call. Serial BACnet modules skip it, and their
            // Communication page shows frame counters instead of network fields.
            if (isIpModule)
            {
                CreateDHCPModule(bacnetId, "reloadSettings", "reloadSettingsInfoLabel", 2, "2");
            }
        }

        #endregion

        #region Class methods

        /// <summary>
        /// Get module ID (can be read from MODULE_TYPE_VERSION identification
        /// register).
        /// </summary>
        /// <returns>Module ID.</returns>
        public static byte getId()
        {
            // Returns the same constant on every call and needs no instance or connection, so it
            // can be compared with a device's reported type before any Module4TOH exists.
            return 87;
        }

        /// <summary>
        /// Get configurator module name.
        /// </summary>
        /// <returns>Configurator module name.</returns>
        public override string getName()
        {
            return "4TO-H";
        }

        /// <summary>
        /// Get static string for switches in main factory class.
        /// </summary>
        /// <returns>Return module name called.</returns>
        public static string getStaticString()
        {

            // Static counterpart of getName that returns the identical string, so the text is
            // available before any instance exists.
            return "4TO-H";
        }

        /// <summary>
        /// Create object register map for Modbus devices.
        /// </summary>
        protected void createRegisters()
        {
            // Fills the Modbus register map. The keys are the names the handlers and update
            // methods look up later, and the second argument is the register address.
            // MODULE_TYPE_VERSION starts as (ushort)0 rather than null, so the update methods do
            // not return early on it; its high byte is later read as the firmware version in
            // tenths.
            registers.Add("MODULE_TYPE_VERSION", new Reg(1, 0x0000, RegisterSize.u16, RegisterType.RO, (ushort)0));
            registers.Add("HARDWARE_VERSION", new Reg(1, 0x0081, RegisterSize.u16, RegisterType.RO));
            registers.Add("ADDR_DIP_SWITCH", new Reg(1, 0x0001, RegisterSize.u16, RegisterType.RO));            // Modbus address - DIP switches 1-5
            registers.Add("CFG_DIP_SWITCH", new Reg(1, 0x0002, RegisterSize.u16, RegisterType.RO));           // Configuration DIP switches
            // The 32-bit counters sit two addresses apart (0x0003, 0x0005, 0x0007) because each
            // u32 spans two 16-bit registers. The update methods unbox them as uint for display.
            registers.Add("RECEIVED_FRAMES_COUNTER", new Reg(1, 0x0003, RegisterSize.u32, RegisterType.RO));          // counters
            registers.Add("ERROR_FRAMES_COUNTER", new Reg(1, 0x0005, RegisterSize.u32, RegisterType.RO));          // counters
            registers.Add("TRANSMITTED_FRAME_COUNTER", new Reg(1, 0x0007, RegisterSize.u32, RegisterType.RO));     // counters
            // For each output i from 0 to 3 this adds: a value register at 0x78+i (0x78-0x7B), a
            // hand value at 0x7C+i (0x7C-0x7F), a power-up value at 0x90+i (0x90-0x93) and a
            // config register at 0xA7+i (0xA7-0xAA). The keys use i+1 (TO1-TO4), except the
            // hand-value key, which is formatted with i itself and so runs TO0-TO3.
            for (int i = 0; i < noOfAO; i++)
            {
                registers.Add(String.Format("TO{0}_VALUE", i + 1), new Reg(0, 0x0078 + i, RegisterSize.u16));
                registers.Add(String.Format("TO{0}_HAND_VALUE", i), new Reg(0, 0x007c + i, RegisterSize.u16, RegisterType.RO));
                registers.Add(String.Format("TO{0}_VALUE_ONPOWERUP", i + 1), new Reg(0, 0x0090 + i, RegisterSize.u16));
                registers.Add(String.Format("TO{0}_CFG", i + 1), new Reg(0, 0x00A7 + i, RegisterSize.u16, RegisterType.RW, (uint)0));

                // Each output also gets an ACI special register, keyed 1-based to match the
                // ACI1-ACI4 text boxes. Its value holds the box's text as a string rather than a
                // parsed number, as written by the ACI leave handler.
                specialRegisters.Add(String.Format("ACI{0}", i + 1), new SpecialReg(0, null));
            }
            // One register packs two hand-switch bits per output. The update methods pull out
            // output i's pair by shifting by 2i.
            registers.Add("OUTPUT_HAND_STATUS", new Reg(0, 0x000E, RegisterSize.u16, RegisterType.RO, (ushort)0));
            // Serial settings. USER_BAUDRATE holds the rate divided by 10, which is why every
            // display of it multiplies by 10 (1920 is shown as 19200 baud). On IP modules
            // STOP_BITS also carries the biasing flag in bit 0x0100, next to the stop-bit count in
            // the low byte.
            registers.Add("USER_BAUDRATE", new Reg(1, 0x0087, RegisterSize.u16));     // RS485 communication settings
            registers.Add("STOP_BITS", new Reg(1, 0x0088, RegisterSize.u16));
            registers.Add("DATA_BITS", new Reg(1, 0x0089, RegisterSize.u16));
            registers.Add("PARITY_BITS", new Reg(1, 0x008A, RegisterSize.u16));
            registers.Add("RESPONSE_DELAY", new Reg(1, 0x008B, RegisterSize.u16));
            registers.Add("WATCHDOG_TIME_CFG", new Reg(0, 0x008C, RegisterSize.u16));
            registers.Add("FREE_MODBUS_TCP_SOCKETS_COUNTER", new Reg(2, 0x0124, RegisterSize.u16, RegisterType.RO));
            // Bit j of DIGITAL_OUTPUT is the on/off state of output j+1.
            // DIGITAL_OUTPUT_STATEONPOWERUP uses the same layout for the power-up state. The state
            // buttons rebuild the whole mask on each click.
            registers.Add("DIGITAL_OUTPUT", new Reg(0, 0x0011, RegisterSize.u16));
            registers.Add("DIGITAL_OUTPUT_STATEONPOWERUP", new Reg(0, 0x008E, RegisterSize.u16));
            specialRegisters.Add("CF", new SpecialReg(1, null));

            // Uptime in seconds, split over two 16-bit words. The display combines them as HI <<
            // 16 plus LO.
            registers.Add("LIVE_TIME_LO", new Reg(1, 0x000B, RegisterSize.u16, RegisterType.RO));          // uptime
            registers.Add("LIVE_TIME_HI", new Reg(1, 0x000C, RegisterSize.u16, RegisterType.RO));

            // The first Reg argument of these four entries depends on isIpModule, which is why the
            // IP-aware constructors set the flag first. ADDR_DIP_BACNET and CFG_PROTOCOL_TYPE
            // reuse addresses 0x0001 and 0x0002, which also belong to the DIP switch keys above,
            // under separate names.
            registers.Add("ADDR_DIP_BACNET", new Reg((isIpModule ? 2 : 1), 0x0001, RegisterSize.u16, RegisterType.RO));             // BACnet Address - DIP switches
            registers.Add("CFG_PROTOCOL_TYPE", new Reg((isIpModule ? 2 : 1), 0x0002, RegisterSize.u16, RegisterType.RO));           // BACnet Configuration
            // The BACnet device id is stored as LO and HI 16-bit halves. When both halves are
            // 0xFFFF, the update methods and the BacnetId leave handler treat the id as not set
            // explicitly.
            registers.Add("BACNET_DEVICE_ID_LO", new Reg((isIpModule ? 2 : 1), 0x0085, RegisterSize.u16));      // BACnet device ID
            registers.Add("BACNET_DEVICE_ID_HI", new Reg((isIpModule ? 2 : 1), 0x0086, RegisterSize.u16));
        }

        /// <summary>
        /// Create object register map for BACnet devices.
        /// </summary>
        protected void createBacnetObjects()
        {
            // Builds the BACnet map. Each key names an object identifier plus a property.
            // Firmware, hardware and baud entries live on the device object numbered bacnetId,
            // uptime is analog value 0 and the watchdog is analog value 1. The keys deliberately
            // match those the BACnet branches of the update methods read, such as UP-TIME and
            // FIRMWARE-VERSION.
            registers.Add("UP-TIME", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, 0), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16, null));
            registers.Add("FIRMWARE-VERSION", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.PROP_FIRMWARE_REVISION, RegisterType.RO, RegisterSize.u16, null));
            registers.Add("HARDWARE_VERSION", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_HARDWARE_VERSION, RegisterType.RO, RegisterSize.u16, null));
            registers.Add("BAUDRATE", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_BAUDRATE, RegisterType.RO, RegisterSize.u32, null));
            registers.Add("USER_BAUDRATE", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_USER_BAUDRATE, RegisterType.RW, RegisterSize.u32, null));
            // Serial BACnet modules get four frame counters, while IP modules get the network
            // properties IP, MASK, GATEWAY, HTTP_PORT, UDP_PORT and RS485_BIASING. The
            // Communication refresh reads one set or the other depending on the same flag, so both
            // sides must stay aligned.
            if (!isIpModule)
            {
                registers.Add("VALID_FRAMES", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_VALID_FRAMES, RegisterType.RO, RegisterSize.u32, null));	// counters
                registers.Add("VALID_FRAMES_NOT_FOR_US", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_VALID_FRAMES_NOT_FOR_US, RegisterType.RO, RegisterSize.u32, null));
                registers.Add("ERROR_FRAMES", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_ERROR_FRAMES, RegisterType.RO, RegisterSize.u32, null));
                registers.Add("TRANSMITTED_FRAMES", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_TRANSMITTED_FRAMES, RegisterType.RO, RegisterSize.u32, null));
            }
            else
            {
                // IP Module
                registers.Add("IP", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_IP, Module.RegisterType.RW, Module.RegisterSize.str, null));
                registers.Add("MASK", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_SUBNET, Module.RegisterType.RW, Module.RegisterSize.str, null));
                registers.Add("GATEWAY", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_GATEWAY, Module.RegisterType.RW, Module.RegisterSize.str, null));
                registers.Add("HTTP_PORT", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_HTTPPORT, Module.RegisterType.RW, Module.RegisterSize.u16, null));
                registers.Add("UDP_PORT", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_UDPPORT, Module.RegisterType.RW, Module.RegisterSize.u16, null));
                registers.Add("RS485_BIASING", new Reg(1, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, bacnetId), BacnetPropertyIds.MYPROP_RS485BIASING, Module.RegisterType.RW, Module.RegisterSize.u16, null));
            }
            registers.Add("WATCHDOG_TIME_CFG", new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, 1), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16, null));
            // Runs 1-based so the keys match TO1-TO4, while object instances use i-1 (0-3). Analog
            // output n carries the present value, the COV increment (ACI) and the relinquish
            // default (power-up value). Binary output n carries the state and the power-up state.
            for (int i = 1; i <= noOfAO; i++)
            {
                registers.Add(String.Format("TO{0}_VALUE", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16, null));
                registers.Add(String.Format("TO{0}_STATE", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16, null));
                registers.Add(String.Format("ACI{0}", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_COV_INCREMENT, RegisterType.RW, RegisterSize.u16, null));
                registers.Add(String.Format("TO{0}_VALUE_ONPOWERUP", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_RELINQUISH_DEFAULT, RegisterType.RW, RegisterSize.u16, null));
                registers.Add(String.Format("TO{0}_STATE_ONPOWERUP", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_OUTPUT, (uint)(i - 1)), BacnetPropertyIds.PROP_RELINQUISH_DEFAULT, RegisterType.RW, RegisterSize.u16, null));
                // Config and hand status sit on multi-state values numbered 15+i+1 and 21+i+1. For
                // output 1 these are 17 and 23; for output 4 they are 20 and 26.
                registers.Add(String.Format("TO{0}_CFG", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)(15 + i + 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RW, RegisterSize.u16, null));
                registers.Add(String.Format("TO{0}_HAND_STATUS", i), new Reg(0, new BacnetObjectId(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)(21 + i + 1)), BacnetPropertyIds.PROP_PRESENT_VALUE, RegisterType.RO, RegisterSize.u16, null));
            }
            // Only IP BACnet modules get these mirror entries. The Communication refresh fills IP,
            // SN, GW, HP and BP with the current network text, and the file loader copies them
            // back into the IP, MASK, GATEWAY, HTTP_PORT and UDP_PORT registers. isBacnetModule is
            // already true when this is reached from the BacNode constructor.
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
        /// Builds two tabs inside one TabControl: the output grid and the communication/information
        /// page. Every control that is read or written later gets a Name, because handlers and
        /// update methods locate controls with Controls.Find(name, true)[0]. A renamed control
        /// makes those lookups return an empty array, and indexing it throws
        /// IndexOutOfRangeException.
        /// </summary>
        protected void CreateControls()
        {
            // Main panel
            CreatePanel();
            TabControl tabControl = new TabControl()                            // controls' field
            {
                Name = "TabControl",
                Dock = DockStyle.Fill
            };
            // Records the selected tab index in currentPage whenever the user switches tabs. Tab 0
            // is the output grid and tab 1 the communication page, in the order they are added
            // below.
            tabControl.SelectedIndexChanged += (a, b) =>
            {
                currentPage = tabControl.SelectedIndex;
            };

            Label label = new Label();

            #region tpAO

            TabPage tpAO = new FocusableTabPage();
            tpAO.Name = "tpAO";
            tpAO.Text = "Triak Outputs";
            tabControl.TabPages.Add(tpAO);
            // Ten columns: 0 output name, 1 state button, 2 value, 3 hand state, 5 power-up state,
            // 6 power-up value, 7 type label, 8 Configure button, 9 COV increment. No header or
            // control is placed in column 4.
            TableLayoutPanel tlpAO = new FocusableTableLayoutPanel()
            {
                Name = "tlpAO",
                AutoSize = true,
                ColumnCount = 10
            };
            for (int i = 0; i < tlpAO.ColumnCount; i++)
            {
                tlpAO.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tlpAO.Padding = new Padding(10);
            tlpAO.Location = new System.Drawing.Point(0, 0);
            // Row 0 holds the headers, rows 1 to noOfAO hold one output each, and the watchdog
            // sits on row 1 + noOfAO, which is 5 for four outputs.
            tlpAO.RowCount = 2 + noOfAO;
            for (int i = 0; i < tlpAO.RowCount; i++)
            {
                tlpAO.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            // Header
            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = "Output Name",
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            tlpAO.Controls.Add(label, 0, 0);

            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = "Output State",
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            tlpAO.Controls.Add(label, 1, 0);

            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = "Output Value [%]",
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            tlpAO.Controls.Add(label, 2, 0);

            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = "Manual Mode\nSwitch State",
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            tlpAO.Controls.Add(label, 3, 0);

            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = "Default state\nof the outputs",
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            tlpAO.Controls.Add(label, 5, 0);

            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = "Default state\nof the outputs [%]",
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            tlpAO.Controls.Add(label, 6, 0);

            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = "Actual Type",
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            tlpAO.Controls.Add(label, 7, 0);

            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = "Configuration",
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            tlpAO.Controls.Add(label, 8, 0);

            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = "BACnet COV \nIncrement",
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            tlpAO.Controls.Add(label, 9, 0);

            // Inside this loop the AO control names use the 0-based index (AO0State to AO3State),
            // while the ACI boxes use the 1-based index (ACI1 to ACI4). The handlers recover the
            // index from the control's Name, not from the loop variable, so the name formats and
            // the substring offsets have to change together.
            for (int i = 0; i < noOfAO; i++)                                    // measurements' fields
            {
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("AOName{0}", i + 1),
                    Text = String.Format("Output {0}", i + 1),
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpAO.Controls.Add(label, 0, i + 1);

                // Toggle-style state button. Its caption follows Checked before the silentUpdate
                // test, so refreshes done by code still switch the text between ON and OFF.
                CheckBox button = new CheckBox()
                {
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("AO{0}State", i),
                    AutoSize = true,
                    Appearance = Appearance.Button,
                    Text = "OFF",
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                button.CheckedChanged += (a, b) =>
                {
                    if ((a as CheckBox).Checked)
                        (a as CheckBox).Text = "ON";
                    else
                        (a as CheckBox).Text = "OFF";

                    // The refresh methods set silentUpdate while assigning Checked, so only user
                    // clicks reach the register writes below. Without this check, every refresh
                    // would mark the output registers Changed.
                    if (silentUpdate)
                        return;

                    Control.ControlCollection controls = GetControls().Controls;
                    if (!isBacnetModule)
                    {
                        // Modbus keeps all four states in one register, so the mask is rebuilt
                        // from every state button instead of flipping one bit. For example, with
                        // outputs 1 and 3 on (AO0State and AO2State), the mask is 1 + 4 = 5.
                        ushort mask = 0;
                        for (byte j = 0; j < noOfAO; j++)
                        {
                            if ((controls.Find(String.Format("AO{0}State", j), true)[0] as CheckBox).Checked)
                                mask += (ushort)(1 << j);
                        }
                        // The register is read, given the new mask and marked Changed, then
                        // assigned back under the same key. updateControls only overwrites
                        // controls whose register status is Ok, so the new state is not replaced
                        // by an older polled value.
                        Reg reg = registers[String.Format("DIGITAL_OUTPUT")];
                        reg.value = mask;
                        reg.status = Module.RegisterStatus.Changed;
                        registers[String.Format("DIGITAL_OUTPUT")] = reg;
                    }
                    else
                    {
                        // The output digit is read from the button's Name. "AO2State" gives "2",
                        // which addresses TO3_STATE, and that register is set to 1 or 0 from the
                        // button.
                        string index = (a as CheckBox).Name.Substring(2, 1);
                        var regState = registers[String.Format("TO{0}_STATE", (Convert.ToByte(index) + 1).ToString())];
                        regState.value = (controls.Find(String.Format("AO{0}State", index), true)[0] as CheckBox).Checked ? 1 : 0;
                        regState.status = Module.RegisterStatus.Changed;
                        registers[String.Format("TO{0}_STATE", (Convert.ToByte(index) + 1).ToString())] = regState;
                    }
                };
                tlpAO.Controls.Add(button, 1, i + 1);

                // Output value box. It starts at "0" and is refilled from TO{n}_VALUE by the
                // refresh methods.
                TextBox tb = new BackColorChangingTextBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("AO{0}Value", i),
                    Text = "0",
                    Width = 20
                };
                // Entering the box marks TO{n}_VALUE Blocked. The status-aware updateControls
                // writes this box only when the status is Ok, so a poll cannot replace half-typed
                // text.
                tb.Enter += (s, e) =>
                {
                    var id = Convert.ToInt16((s as TextBox).Name.Substring(2, 1));
                    var reg = registers[String.Format("TO{0}_VALUE", id + 1)];
                    reg.status = Module.RegisterStatus.Blocked;
                    registers[String.Format("TO{0}_VALUE", id + 1)] = reg;
                };
                // Leaving the box always marks the register Changed, even when the text does not
                // parse, and it runs regardless of silentUpdate.
                tb.Leave += (s, e) =>
                {
                    var id = Convert.ToInt16((s as TextBox).Name.Substring(2, 1));
                    var reg = registers[String.Format("TO{0}_VALUE", id + 1)];
                    reg.status = Module.RegisterStatus.Changed;
                    uint val;
                    // Accepts any text that parses as a uint. Anything else, such as "abc" or
                    // "-5", puts the register's current value back into the box, so typing "abc"
                    // over 40 shows "40" again.
                    if (uint.TryParse((s as TextBox).Text, out val))
                        reg.value = val;
                    else
                        (s as TextBox).Text = Convert.ToString(reg.value);
                    registers[String.Format("TO{0}_VALUE", id + 1)] = reg;
                };
                tlpAO.Controls.Add(tb, 2, i + 1);

                // Shows the hand-switch position decoded by setState in the refresh methods. No
                // handler writes it from the UI.
                HandLabel hl = new HandLabel(0)
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("AO{0}HandState", i),
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpAO.Controls.Add(hl, 3, i + 1);


                // Power-up state button. It follows the same pattern as the live-state button but
                // targets DIGITAL_OUTPUT_STATEONPOWERUP on Modbus or TO{n}_STATE_ONPOWERUP on
                // BACnet.
                button = new CheckBox()
                {
                    Name = String.Format("AO{0}DefState", i),
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Appearance = Appearance.Button,
                    Text = "OFF",
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                // The caption is relabelled before the silent check, matching the live button, so
                // refreshes keep the ON/OFF text right without writing registers.
                button.CheckedChanged += (a, b) =>
                {
                    if ((a as CheckBox).Checked)
                        (a as CheckBox).Text = "ON";
                    else
                        (a as CheckBox).Text = "OFF";

                    if (silentUpdate)
                        return;

                    Control.ControlCollection controls = GetControls().Controls;
                    if (!isBacnetModule)
                    {
                        // Builds the same whole-register mask as the live state, here from the
                        // power-up buttons. With only AO3DefState checked, the mask is 8.
                        ushort mask = 0;
                        for (byte j = 0; j < noOfAO; j++)
                        {
                            if ((controls.Find(String.Format("AO{0}DefState", j), true)[0] as CheckBox).Checked)
                                mask += (ushort)(1 << j);
                        }
                        Reg reg = registers[String.Format("DIGITAL_OUTPUT_STATEONPOWERUP")];
                        reg.value = mask;
                        reg.status = Module.RegisterStatus.Changed;
                        registers[String.Format("DIGITAL_OUTPUT_STATEONPOWERUP")] = reg;
                    }
                    else
                    {
                        // Name "AO0DefState" yields "0" and therefore TO1_STATE_ONPOWERUP, which
                        // receives 1 or 0.
                        string index = (a as CheckBox).Name.Substring(2, 1);
                        var regState = registers[String.Format("TO{0}_STATE_ONPOWERUP", (Convert.ToByte(index) + 1).ToString())];
                        regState.value = (controls.Find(String.Format("AO{0}DefState", index), true)[0] as CheckBox).Checked ? 1 : 0;
                        regState.status = Module.RegisterStatus.Changed;
                        registers[String.Format("TO{0}_STATE_ONPOWERUP", (Convert.ToByte(index) + 1).ToString())] = regState;
                    }
                };
                tlpAO.Controls.Add(button, 5, i + 1);

                // Power-up value box. It mirrors the live value box but targets
                // TO{n}_VALUE_ONPOWERUP.
                tb = new BackColorChangingTextBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("AO{0}DefValue", i),
                    Text = "0",
                    Width = 20
                };
                // Blocking on Enter keeps the status-aware refresh from rewriting this box while
                // it has focus.
                tb.Enter += (s, e) =>
                {
                    var id = Convert.ToInt16((s as TextBox).Name.Substring(2, 1));
                    var reg = registers[String.Format("TO{0}_VALUE_ONPOWERUP", id + 1)];
                    reg.status = Module.RegisterStatus.Blocked;
                    registers[String.Format("TO{0}_VALUE_ONPOWERUP", id + 1)] = reg;
                };
                // Same rule as the live value box: a uint is stored, any other text is reverted to
                // the current register value, and the status becomes Changed either way.
                tb.Leave += (s, e) =>
                {
                    var id = Convert.ToInt16((s as TextBox).Name.Substring(2, 1));
                    var reg = registers[String.Format("TO{0}_VALUE_ONPOWERUP", id + 1)];
                    reg.status = Module.RegisterStatus.Changed;
                    uint val;
                    if (uint.TryParse((s as TextBox).Text, out val))
                        reg.value = val;
                    else
                        (s as TextBox).Text = Convert.ToString(reg.value);
                    registers[String.Format("TO{0}_VALUE_ONPOWERUP", id + 1)] = reg;
                };
                tlpAO.Controls.Add(tb, 6, i + 1);

                // Type label. It starts as "Digital Output" and is later replaced by a lookup of
                // TO{n}_CFG in the names tables of the update methods, or by the Configure
                // dialog's choice.
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("AO{0}CfgLbl", i),
                    Text = "Digital Output",
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpAO.Controls.Add(label, 7, i + 1);

                // Button that opens the per-output configuration dialog.
                Button bt = new Button()
                {
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("AO{0}Cfg", i),
                    Text = "Configure"
                };
                // Holds TO{n}_CFG Blocked for as long as the AOConfig dialog is open, so
                // status-aware refreshes leave the register alone meanwhile. The dialog receives
                // the protocol flag and the current value converted to ushort.
                bt.Click += (s, e) =>
                {
                    var id = Convert.ToInt16((s as Button).Name.Substring(2, 1));
                    var reg = registers[String.Format("TO{0}_CFG", id + 1)];
                    AOConfig ac = new AOConfig(isBacnetModule ? true : false, Convert.ToUInt16(reg.value), true, 1);
                    reg.status = Module.RegisterStatus.Blocked;
                    registers[String.Format("TO{0}_CFG", id + 1)] = reg;
                    if (ac.ShowDialog() == DialogResult.OK)
                    {
                        // On Modbus the fourth choice (index 3) is refused with a message, and the
                        // method returns before any register value is written. Index 3 is also the
                        // "Not Supported" slot in the Modbus names tables.
                        if (!isBacnetModule && ac.comboBox1.SelectedIndex == 3)
                        {
                            MessageBox.Show("Not Supported", "Not Supported", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        // BACnet stores the choice 1-based and Modbus 0-based. Picking index 1
                        // writes 2 on BACnet and 1 on Modbus, and both later display "PWM 1Hz":
                        // names[2 - 1] on BACnet and names[1] on Modbus.
                        reg.value = isBacnetModule ? (ac.comboBox1.SelectedIndex + 1) : ac.comboBox1.SelectedIndex;
                        reg.status = Module.RegisterStatus.Changed;
                        registers[String.Format("TO{0}_CFG", id + 1)] = reg;
                        (GetControls().Controls.Find(String.Format("AO{0}CfgLbl", id), true)[0] as Label).Text = ac.comboBox1.SelectedItem.ToString();
                    }
                    else
                    {
                        // On cancel the value is untouched and the status becomes Unblocked rather
                        // than Changed.
                        reg.status = Module.RegisterStatus.Unblocked;
                        registers[String.Format("TO{0}_CFG", id + 1)] = reg;
                    }
                };
                tlpAO.Controls.Add(bt, 8, i + 1);

                // COV increment box. It starts read-only; the refresh methods make it editable
                // when the firmware is 5.0 or newer.
                tb = new TextBox()
                {
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("ACI{0}", i + 1),
                    ReadOnly = true,
                    Text = "0",
                    Width = 20
                };
                tlpAO.Controls.Add(tb, 9, i + 1);
                // The Enter handler blocks the ACI entry in whichever store the protocol uses:
                // specialRegisters for Modbus, registers for BACnet.
                tb.Enter += (s, e) =>
                {
                    // Substring(3, 1) reads the digit after "ACI". That digit is already 1-based,
                    // so it goes into the key unchanged.
                    var id = Convert.ToInt16((s as TextBox).Name.Substring(3, 1));

                    if (!isBacnetModule)
                    {
                        SpecialReg reg = specialRegisters[String.Format("ACI{0}", id)];
                        reg.status = Module.RegisterStatus.Blocked;
                        specialRegisters[String.Format("ACI{0}", id)] = reg;
                    }
                    else
                    {
                        var reg = registers[String.Format("ACI{0}", id)];
                        reg.status = Module.RegisterStatus.Blocked;
                        registers[String.Format("ACI{0}", id)] = reg;
                    }
                };
                // Leave is skipped during silent refreshes. Otherwise the entry is marked Changed
                // and receives the box text.
                tb.Leave += (s, e) =>
                {
                    if (silentUpdate)
                        return;

                    var id = Convert.ToInt16((s as TextBox).Name.Substring(3, 1));
                    if (!isBacnetModule)
                    {
                        SpecialReg reg = specialRegisters[String.Format("ACI{0}", id)];
                        reg.status = Module.RegisterStatus.Changed;
                        float val;
                        // Text that is not a float becomes "0". The stored value is the box text
                        // as a string, not the parsed float, so "2.5" is kept as "2.5".
                        if (!float.TryParse((s as TextBox).Text, out val))
                        {
                            (s as TextBox).Text = "0";
                        }
                        // Modbus path: the value goes into the SpecialReg entry for this output,
                        // which the refresh copies back into the box by key.
                        reg.value = (s as TextBox).Text;
                        specialRegisters[String.Format("ACI{0}", id)] = reg;
                    }
                    else
                    {
                        var reg = registers[String.Format("ACI{0}", id)];
                        reg.status = Module.RegisterStatus.Changed;
                        float val;
                        if (!float.TryParse((s as TextBox).Text, out val))
                        {
                            (s as TextBox).Text = "0";
                        }
                        reg.value = (s as TextBox).Text;
                        registers[String.Format("ACI{0}", id)] = reg;
                    }
                };
            }

            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = String.Format("Watchdog time [s]"),
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            tlpAO.Controls.Add(label, 0, 1 + noOfAO);

            // The starting text 10000 stays until a refresh copies WATCHDOG_TIME_CFG into the box.
            TextBox watchdog = new BackColorChangingTextBox()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Name = String.Format("watchdog"),
                Text = "10000",
            };
            watchdog.Enter += (s, e) =>
            {
                Reg reg = registers["WATCHDOG_TIME_CFG"];
                reg.status = Module.RegisterStatus.Blocked;
                registers["WATCHDOG_TIME_CFG"] = reg;
            };
            // Leaving the box marks WATCHDOG_TIME_CFG Changed and, like the other numeric boxes,
            // does not check silentUpdate.
            watchdog.Leave += (s, e) =>
            {
                Reg reg = registers["WATCHDOG_TIME_CFG"];
                reg.status = Module.RegisterStatus.Changed;
                ushort val = 0;
                // Parses as ushort, so negative values or values above 65535 are refused and the
                // box shows the register value again.
                if (ushort.TryParse((s as TextBox).Text, out val))
                    reg.value = val;
                else
                    (s as TextBox).Text = Convert.ToString(reg.value);
                registers["WATCHDOG_TIME_CFG"] = reg;
            };
            tlpAO.Controls.Add(watchdog, 1, 1 + noOfAO);

            tpAO.Controls.Add(tlpAO);

            #endregion

            #region tpCOMM

            // The caption depends on the transport. The rows that follow come from independent
            // blocks: Modbus serial settings, the BACnet information block, and statistics for
            // every case except BACnet over IP.
            TabPage tpCOMM = new FocusableTabPage();                            // RS485 Baudrate Configuration
            tpCOMM.Name = "tpCOMM";
            tpCOMM.Text = isBacnetModule ? "Device Information" : "RS485 Configuration";
            tabControl.TabPages.Add(tpCOMM);
            TableLayoutPanel tlpCOMM = new FocusableTableLayoutPanel()
            {
                Name = "tlpCOMM",
                AutoSize = true,
                Width = DeviceInformationWidth,
                ColumnCount = 3
            };
            for (int i = 0; i < tlpCOMM.ColumnCount; i++)
            {
                tlpCOMM.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tlpCOMM.Padding = new Padding(10);
            tlpCOMM.Location = new System.Drawing.Point(0, 0);
            // Twenty auto-sized rows are declared up front. The running row counter places the
            // controls, so the number of rows used depends on which blocks are built.
            tlpCOMM.RowCount = 20;
            for (int i = 0; i < tlpCOMM.RowCount; i++)
            {
                tlpCOMM.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            // row is advanced after the last control of a line. Labels are added at row without
            // advancing it, so the value control added next shares their line.
            int row = 0;
            TextBox textBox;
            // Modbus-only rows: actual and user baud rate, the framing combos, optional biasing,
            // delay, and, for serial modules, device configuration.
            if (!isBacnetModule)
            {
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format("Communication Configuration"),
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 0, row++);
                tlpCOMM.SetColumnSpan(label, 2);

                // Actual baudrate
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format("Actual baud rate"),
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 0, row);

                // Read-only display filled from the CFG_DIP_SWITCH baud table, or from
                // USER_BAUDRATE × 10 when the DIP selects none.
                textBox = new TextBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("actualBaudrate"),
                    Text = String.Format("0 baud"),
                    ReadOnly = true
                };
                tlpCOMM.Controls.Add(textBox, 1, row++);

                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format("User baudrate"),
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 0, row);

                // User baud box. Its text is the register value, which is the rate divided by 10.
                TextBox tbBaudrate = new BackColorChangingTextBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("baudrate"),
                    Text = "0"
                };
                // The label beside the box shows the entered value times 10, so 1920 displays
                // "19200 baud". Empty, non-numeric or out-of-range text makes Convert throw, and
                // the empty catch leaves the label as it was.
                tbBaudrate.TextChanged += (s, e) =>
                {
                    try
                    {
                        (GetControls().Controls.Find("baudrateLbl", true)[0] as Label).Text = String.Format("{0} baud", Convert.ToUInt32((s as TextBox).Text) * 10);
                    }
                    catch { }
                };
                // Enter saves the text in the shared oldValue, so Leave can tell whether anything
                // was actually edited. The framing combos overwrite the same field when they gain
                // focus.
                tbBaudrate.Enter += (s, e) =>
                {
                    Reg reg = registers["USER_BAUDRATE"];
                    reg.status = Module.RegisterStatus.Blocked;
                    registers["USER_BAUDRATE"] = reg;
                    oldValue = (s as TextBox).Text;
                };
                // Runs only for user edits. A refresh does not mark the baud rate as changed or
                // trigger the reload warning.
                tbBaudrate.Leave += (s, e) =>
                {
                    if (silentUpdate)
                        return;

                    TextBox tb = (s as TextBox);
                    // Only a real change marks USER_BAUDRATE Changed. The value stored is the text
                    // string, reset to "0" when it is not an integer. The box then turns red and
                    // the reload reminder appears.
                    if (!tb.Text.Equals(oldValue))
                    {
                        Reg reg = registers["USER_BAUDRATE"];
                        reg.status = Module.RegisterStatus.Changed;
                        long value = 0;
                        if (!Int64.TryParse(tb.Text, out value))
                        {
                            tb.Text = "0";
                        }
                        reg.value = (tb).Text;
                        registers["USER_BAUDRATE"] = reg;
                        tb.ForeColor = System.Drawing.Color.Red;

                        // The reload button and its info label are created further down in
                        // CreateControls. These lookups only happen when the event fires, and by
                        // then both controls exist.
                        Control.ControlCollection controls = GetControls().Controls;
                        (controls.Find("reloadSettings", true)[0] as Button).ForeColor = System.Drawing.Color.Red;
                        (controls.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";

                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text =
                                "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };

                tlpCOMM.Controls.Add(tbBaudrate, 1, row);

                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Left,
                    Name = "baudrateLbl",
                    Text = "0 baud",
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 2, row++);

                //stopbits
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format("Stop bits"),
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 0, row);

                // Stop-bit choices "1" and "2", stored 1-based in STOP_BITS together with the
                // optional biasing bit.
                ComboBox cb = new ComboBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("stopbits")
                };
                cb.Items.Add("1");
                cb.Items.Add("2");
                cb.SelectedIndex = 0;
                // Blocks STOP_BITS and saves the current text in oldValue, so that choosing the
                // same item again changes nothing.
                cb.Enter += (s, e) =>
                {
                    Reg reg = registers["STOP_BITS"];
                    reg.status = Module.RegisterStatus.Blocked;
                    registers["STOP_BITS"] = reg;
                    oldValue = (s as ComboBox).Text;
                };
                // Selection changes made by refreshes are ignored through silentUpdate. Only a
                // user change that differs from oldValue writes the register.
                cb.SelectedIndexChanged += (s, e) =>
                {
                    if (silentUpdate)
                        return;

                    ComboBox tb = (s as ComboBox);
                    if (!tb.Text.Equals(oldValue))
                    {
                        Reg reg = registers["STOP_BITS"];
                        reg.status = Module.RegisterStatus.Changed;
                        uint value;
                        // If the text does not parse, the box is reset to "0" and the handler
                        // returns. The modified copy is never stored back, so the register itself
                        // stays as it was.
                        if (!uint.TryParse(tb.Text, out value))
                        {
                            tb.Text = "0";
                            return;
                        }
                        // Combines the chosen count with the biasing bit already in the register.
                        // Text "2" with bit 0x100 set gives 258, which stores 2 + 256; without the
                        // bit it gives 2 and stores 2. A value of null is treated as 0 before
                        // masking.
                        switch (value | (uint)(Convert.ToUInt16(reg.value ?? 0) & 0x100))
                        {
                            case 1:
                            case 2:
                                reg.value = (ushort)((s as ComboBox).SelectedIndex + 1);
                                break;
                            case 257:
                            case 258:
                                reg.value = (ushort)((s as ComboBox).SelectedIndex + 1 + 256);
                                break;
                        }
                        registers["STOP_BITS"] = reg;
                        tb.ForeColor = System.Drawing.Color.Red;

                        Control.ControlCollection controls = GetControls().Controls;
                        (controls.Find("reloadSettings", true)[0] as Button).ForeColor = System.Drawing.Color.Red;
                        (controls.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";

                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text =
                                "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(cb, 1, row++);

                // databits
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format("Data bits"),
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 0, row);

                // Data-bit choices "7" and "8". The list index is offset by 7 to give the register
                // value.
                cb = new ComboBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("databits")
                };
                cb.Items.Add("7");
                cb.Items.Add("8");
                cb.SelectedIndex = 1;
                cb.Enter += (s, e) =>
                {
                    Reg reg = registers["DATA_BITS"];
                    reg.status = Module.RegisterStatus.Blocked;
                    registers["DATA_BITS"] = reg;
                    oldValue = (s as ComboBox).Text;
                };
                // Like the stop-bit handler, it is skipped during refreshes and acts only when the
                // text differs from oldValue.
                cb.SelectedIndexChanged += (s, e) =>
                {
                    if (silentUpdate)
                        return;

                    ComboBox tb = (s as ComboBox);
                    if (!tb.Text.Equals(oldValue))
                    {
                        Reg reg = registers["DATA_BITS"];
                        reg.status = Module.RegisterStatus.Changed;
                        byte value = 0;
                        if (!byte.TryParse(tb.Text, out value))
                        {
                            tb.Text = "0";
                        }
                        // The stored value is the index plus 7, so "7" gives 7 and "8" gives 8.
                        // The parse check above only resets odd text; it does not stop this write.
                        ushort val = (ushort)((s as ComboBox).SelectedIndex + 7);
                        reg.value = val;
                        registers["DATA_BITS"] = reg;
                        tb.ForeColor = System.Drawing.Color.Red;

                        Control.ControlCollection controls = GetControls().Controls;
                        (controls.Find("reloadSettings", true)[0] as Button).ForeColor = System.Drawing.Color.Red;
                        (controls.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";

                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text =
                                "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(cb, 1, row++);

                // Parity
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format("Parity bits"),
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 0, row);

                // Parity choices. Their list position is the register value.
                cb = new ComboBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("parity")
                };
                cb.Items.Add("None");
                cb.Items.Add("Odd");
                cb.Items.Add("Even");
                cb.Items.Add("Force 1");
                cb.Items.Add("Force 0");
                cb.SelectedIndex = 0;
                cb.Enter += (s, e) =>
                {
                    Reg reg = registers["PARITY_BITS"];
                    reg.status = Module.RegisterStatus.Blocked;
                    registers["PARITY_BITS"] = reg;
                    oldValue = (s as ComboBox).Text;
                };
                // Skipped during refreshes. A real change stores the list index and raises the
                // reload reminder.
                cb.SelectedIndexChanged += (s, e) =>
                {
                    if (silentUpdate)
                        return;

                    ComboBox tb = (s as ComboBox);
                    if (!tb.Text.Equals(oldValue))
                    {
                        Reg reg = registers["PARITY_BITS"];
                        reg.status = Module.RegisterStatus.Changed;
                        // The index is written directly: None 0, Odd 1, Even 2, Force 1 gives 3,
                        // Force 0 gives 4. The refresh methods select the item using the same
                        // number.
                        ushort val = (ushort)(s as ComboBox).SelectedIndex;
                        reg.value = val;
                        registers["PARITY_BITS"] = reg;
                        tb.ForeColor = System.Drawing.Color.Red;

                        Control.ControlCollection controls = GetControls().Controls;
                        (controls.Find("reloadSettings", true)[0] as Button).ForeColor = System.Drawing.Color.Red;
                        (controls.Find("reloadSettings", true)[0] as Button).Text = "! Reload Settings !";

                        (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text =
                                "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
                    }
                };
                tlpCOMM.Controls.Add(cb, 1, row++);

                // IP Modbus modules add a biasing checkbox. It starts disabled, and the
                // Communication refresh enables it only for firmware 6.0 or newer.
                if (isIpModule)
                {
                    // RS485 biasing
                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Text = String.Format("RS485 Biasing Resistors"),
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };
                    tlpCOMM.Controls.Add(label, 0, row);

                    // The checkbox is named like the BACnet register, but on this Modbus path its
                    // handler edits STOP_BITS instead.
                    CheckBox cbRS485Biasing = new CheckBox()
                    {
                        AutoSize = true,
                        Enabled = false,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Name = "RS485_BIASING",
                    };
                    // There is no separate Modbus register for biasing. The handler sets or clears
                    // bit 0x0100 of STOP_BITS, leaving the stop-bit count in the low byte
                    // untouched.
                    cbRS485Biasing.CheckedChanged += (s, e) =>
                    {
                        if (silentUpdate)
                            return;

                        var selectedCheckbox = s as CheckBox;
                        var reg = registers["STOP_BITS"];
                        if (selectedCheckbox.Checked)
                        {
                            // Example: a register value of 2 becomes 258 when the box is checked
                            // and returns to 2 when it is cleared.
                            reg.value = (ushort)(Convert.ToUInt16(reg.value) | 0x0100);
                        }
                        else
                        {
                            reg.value = (ushort)(Convert.ToUInt16(reg.value) & ~0x0100);
                        }
                        reg.status = Module.RegisterStatus.Changed;
                        registers["STOP_BITS"] = reg;
                    };
                    tlpCOMM.Controls.Add(cbRS485Biasing, 1, row++);
                }

                // Adaptivefrequency/response timeout/intermessage delay
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format((isIpModule ? "Intermessage delay [ms]" : "Response delay [ms]")),
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 0, row);

                // Delay box. Its caption reads "Intermessage delay" on IP modules, but both kinds
                // write the same RESPONSE_DELAY register.
                TextBox tbAdaptiveFrqency = new BackColorChangingTextBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("response"),
                    Text = "0"
                };
                // Blocking on Enter stops status-aware refreshes from replacing the text while it
                // is being typed.
                tbAdaptiveFrqency.Enter += (s, e) =>
                {
                    Reg reg = registers["RESPONSE_DELAY"];
                    reg.status = Module.RegisterStatus.Blocked;
                    registers["RESPONSE_DELAY"] = reg;
                };
                // Values are accepted as ushort. Other text restores the register value, and the
                // status is set to Changed either way.
                tbAdaptiveFrqency.Leave += (s, e) =>
                {
                    Reg reg = registers["RESPONSE_DELAY"];
                    reg.status = Module.RegisterStatus.Changed;
                    ushort val = 0;
                    if (ushort.TryParse((s as TextBox).Text, out val))
                        reg.value = val;
                    else
                        (s as TextBox).Text = Convert.ToString(reg.value);
                    registers["RESPONSE_DELAY"] = reg;
                };

                tlpCOMM.Controls.Add(tbAdaptiveFrqency, 1, row++);

                // Serial Modbus modules also get the Device Configuration rows: DIP address,
                // BACnet Id and protocol type.
                if (!isIpModule)
                {
                    // Device configuration
                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    };
                    tlpCOMM.Controls.Add(label, 0, row++);
                    tlpCOMM.SetColumnSpan(label, 2);

                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Text = String.Format("Device Configuration"),
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };
                    tlpCOMM.Controls.Add(label, 0, row++);
                    tlpCOMM.SetColumnSpan(label, 2);


                    // Modbus Id/MAC Address
                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Text = String.Format("MAC Address"),
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };
                    tlpCOMM.Controls.Add(label, 0, row);

                    // Read-only box showing the ADDR_DIP_SWITCH value.
                    textBox = new TextBox()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Name = String.Format("ModbusAddress"),
                        Text = String.Format("0"),
                        ReadOnly = true
                    };
                    tlpCOMM.Controls.Add(textBox, 1, row++);

                    // BACnet Id settings
                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Text = String.Format("BACnet Id"),
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };
                    tlpCOMM.Controls.Add(label, 0, row);

                    // Editable BACnet Id. It shows either an explicit id or the computed default,
                    // depending on the two id registers.
                    TextBox tbBacnetId = new BackColorChangingTextBox()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Name = String.Format("BacnetId"),
                        Text = "0"
                    };
                    // Both halves are blocked together, because a single id spans two registers.
                    tbBacnetId.Enter += (s, e) =>
                    {
                        Reg reg = registers["BACNET_DEVICE_ID_LO"];
                        reg.status = Module.RegisterStatus.Blocked;
                        registers["BACNET_DEVICE_ID_LO"] = reg;

                        reg = registers["BACNET_DEVICE_ID_HI"];
                        reg.status = Module.RegisterStatus.Blocked;
                        registers["BACNET_DEVICE_ID_HI"] = reg;
                    };
                    // The typed id is split into two 16-bit registers. For example, 900123 becomes
                    // HI 13 and LO 48155, because 13 × 65536 + 48155 = 900123.
                    tbBacnetId.Leave += (s, e) =>
                    {
                        Reg regLO = registers["BACNET_DEVICE_ID_LO"];
                        regLO.status = Module.RegisterStatus.Changed;
                        Reg regHI = registers["BACNET_DEVICE_ID_HI"];
                        regHI.status = Module.RegisterStatus.Changed;
                        UInt32 val = 0;
                        bool parseSuceess = UInt32.TryParse((s as TextBox).Text, out val);
                        // Typing the computed default marks the id as not explicit: both halves
                        // get 0xFFFF. The default is 826000 plus the ADDR_DIP_BACNET value, or
                        // 826128 plus it for a serial BACnet slave. Text that does not parse does
                        // the same, and refreshes then show the default again. With DIP 5 and no
                        // slave, typing 826005 stores 0xFFFF/0xFFFF. If ADDR_DIP_BACNET has no
                        // value yet, unboxing null throws and the catch writes the same pair.
                        try
                        {
                            // Check for two special values to indicate no value:
                            if (val == (isBacNetSlave && !isIpModule ? 826128 : 826000) + (ushort)registers["ADDR_DIP_BACNET"].value || parseSuceess == false)
                            {
                                regLO.value = (ushort)UInt16.MaxValue;
                                regHI.value = (ushort)UInt16.MaxValue;
                            }
                            else
                            {
                                regLO.value = (ushort)(val & 0xFFFF);
                                regHI.value = (ushort)((val >> 16) & 0xFFFF);
                            }
                        }
                        catch
                        {
                            regLO.value = (ushort)UInt16.MaxValue;
                            regHI.value = (ushort)UInt16.MaxValue;
                        }
                        registers["BACNET_DEVICE_ID_LO"] = regLO;
                        registers["BACNET_DEVICE_ID_HI"] = regHI;
                    };

                    tlpCOMM.Controls.Add(tbBacnetId, 1, row++);

                    // BACnet Protocol Type setting
                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Text = String.Format("Protocol Type"),
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };
                    tlpCOMM.Controls.Add(label, 0, row);

                    // Starts as "Unknown" and is replaced with the protocol decoded from
                    // CFG_DIP_SWITCH bits 3-4 on refresh.
                    TextBox tbProtocolType = new TextBox()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Name = String.Format("ProtocolType"),
                        Text = "Unknown",
                        ReadOnly = true
                    };
                    tlpCOMM.Controls.Add(tbProtocolType, 1, row++);

                    // The helper returns the next free row, so row must be reassigned for later
                    // rows to land below whatever it added.
                    row = CreateModbusErrorCheckbox(tlpCOMM, row);

                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    };
                    tlpCOMM.Controls.Add(label, 0, row++);
                    tlpCOMM.SetColumnSpan(label, 2);
                }
            }

            // BACnet rows: network fields for IP modules, then BACnet information for every BACnet
            // module.
            if (isBacnetModule)
            {
                if (isIpModule)
                {
                    // Network Information
                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Text = String.Format("Network Information"),
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };
                    tlpCOMM.SetColumnSpan(label, 2);
                    tlpCOMM.Controls.Add(label, 0, row++);
                    // row is passed by reference, so the helper moves it past any rows it adds
                    // before the IP address row.
                    CreateDHCPControls(tlpCOMM, ref row);

                    //IP Address
                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Text = String.Format("Ip Address"),
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };
                    tlpCOMM.Controls.Add(label, 0, row);
                    // MaxLength 15 fits the longest dotted IPv4 form, 255.255.255.255.
                    TextBox tb = new BackColorChangingTextBox()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Name = String.Format("IP"),
                        Text = "192.168.1.123",
                        MaxLength = 15
                    };
                    // The shared handlers use the box Name as the register key. These boxes must
                    // therefore be named exactly IP, UDP_PORT, MASK, GATEWAY and HTTP_PORT,
                    // matching the keys created in createBacnetObjects.
                    tb.Enter += textBoxEnter;
                    tb.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(tb, 1, row++);

                    //UDP PORT
                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Text = String.Format("BACnet UDP Port"),
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };
                    tlpCOMM.Controls.Add(label, 0, row);

                    tb = new BackColorChangingTextBox()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Name = String.Format("UDP_PORT"),
                        Text = "Unknown"
                    };
                    tb.Enter += textBoxEnter;
                    tb.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(tb, 1, row++);

                    // Mask
                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Text = String.Format("Mask"),
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };
                    tlpCOMM.Controls.Add(label, 0, row);

                    tb = new BackColorChangingTextBox()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Name = String.Format("MASK"),
                        Text = "Unknown"
                    };
                    tb.Enter += textBoxEnter;
                    tb.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(tb, 1, row++);

                    // Gateway
                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Text = String.Format("Gateway"),
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };
                    tlpCOMM.Controls.Add(label, 0, row);

                    tb = new BackColorChangingTextBox()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Name = String.Format("GATEWAY"),
                        Text = "Unknown"
                    };
                    tb.Enter += textBoxEnter;
                    tb.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(tb, 1, row++);

                    // HTTP PORT
                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Text = String.Format("HTTP Port"),
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };
                    tlpCOMM.Controls.Add(label, 0, row);

                    tb = new BackColorChangingTextBox()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Name = String.Format("HTTP_PORT"),
                        Text = "Unknown"
                    };
                    tb.Enter += textBoxEnter;
                    tb.Leave += textBoxLeave;
                    tlpCOMM.Controls.Add(tb, 1, row++);

                    // Protocol Type
                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Text = String.Format("Protocol Type"),
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };
                    tlpCOMM.Controls.Add(label, 0, row);

                    // The text is set once, from the BACnet client's transport type. The BACnet
                    // refresh branches do not rewrite it.
                    TextBox tbProtocolType = new TextBox()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Name = String.Format("ProtocolType"),
                        Text = String.Format("BACnet {0}", bacnetClient.Transport.Type),
                        ReadOnly = true
                    };
                    tlpCOMM.Controls.Add(tbProtocolType, 1, row++);

                    //RS485 biasing resistors
                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Text = String.Format("RS485 Biasing Resistors"),
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };
                    tlpCOMM.Controls.Add(label, 0, row);
                    // On BACnet IP the biasing checkbox has a register of its own. The handler
                    // finds it through the checkbox Name, "RS485_BIASING".
                    CheckBox cb = new CheckBox()
                    {
                        AutoSize = true,
                        Enabled = false,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Name = String.Format("RS485_BIASING"),
                    };
                    // Writes the boolean true or false and marks the register Changed. The refresh
                    // methods read it back by comparing its text with "true", ignoring case.
                    cb.CheckedChanged += (s, e) =>
                    {
                        if (silentUpdate)
                            return;

                        CheckBox cbx = (s as CheckBox);
                        Reg reg;
                        if (cbx.Checked)
                        {
                            reg = registers[cbx.Name];
                            reg.value = true;
                            reg.status = Module.RegisterStatus.Changed;
                            registers[cbx.Name] = reg;
                        }
                        else
                        {
                            reg = registers[cbx.Name];
                            reg.value = (Boolean)false;
                            reg.status = Module.RegisterStatus.Changed;
                            registers[cbx.Name] = reg;
                        }
                    };
                    tlpCOMM.Controls.Add(cb, 1, row++);
                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };
                    tlpCOMM.Controls.Add(label, 0, row++);
                }
                // General Information
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format("BACnet Information"),
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.SetColumnSpan(label, 2);
                tlpCOMM.Controls.Add(label, 0, row++);

                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format("BACnet Id"),
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 0, row);

                // Read-only. It is filled once from bacDevice.device_id, and the BACnet refresh
                // branches do not rewrite it.
                TextBox tbBacnetId = new TextBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("BacnetId"),
                    ReadOnly = true,
                    Text = bacDevice.device_id.ToString()
                };
                tlpCOMM.Controls.Add(tbBacnetId, 1, row++);
                Button tbBtnBacnetId = new Button()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("changeBacnetId"),
                    Text = String.Format("Change BACnet ID")
                };
                // Id changes go through changeBacnetID rather than through the register map,
                // unlike the editable Modbus BacnetId box.
                tbBtnBacnetId.Click += (s, e) => { changeBacnetID(s, e); };
                tlpCOMM.Controls.Add(tbBtnBacnetId, 1, row++);

                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format("Baudrate"),
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 0, row);

                // Read-only actual baud rate. From firmware 5.6 it is filled from the BAUDRATE
                // property; older firmware shows a not-supported text.
                textBox = new TextBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("baudrateBacnet"),
                    ReadOnly = true,
                    Text = String.Format("Unknown")
                };
                tlpCOMM.Controls.Add(textBox, 1, row++);

                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format("User Baudrate"),
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 0, row);

                TextBox tbUserBaudrate = new BackColorChangingTextBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("USER_BAUDRATE"),
                    Text = String.Format("Unknown")
                };
                tbUserBaudrate.Enter += textBoxEnter;
                tbUserBaudrate.Leave += textBoxLeave;
                tlpCOMM.Controls.Add(tbUserBaudrate, 1, row++);

                // Vendor name
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format("Vendor ID"),
                    Name = "vendorId",
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 0, row);

                textBox = new TextBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("deviceVendorId"),
                    Text = "826",
                    ReadOnly = true
                };
                tlpCOMM.Controls.Add(textBox, 1, row++);

                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format("Vendor Name"),
                    Name = "vendorName",
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 0, row);

                textBox = new TextBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("deviceVendorName"),
                    Text = DeviceVendorName,
                    ReadOnly = true
                };
                tlpCOMM.Controls.Add(textBox, 1, row++);

                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                };
                tlpCOMM.Controls.Add(label, 0, row++);
                tlpCOMM.SetColumnSpan(label, 2);
            }

            // Statistics are shown for every Modbus module and for serial BACnet modules. BACnet
            // IP skips them, which matches createBacnetObjects defining frame counters only when
            // isIpModule is false.
            if (!isIpModule || !isBacnetModule)
            {
                // Statistics
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format("Statistics"),
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 0, row++);
                tlpCOMM.SetColumnSpan(label, 2);

                // Received Frames
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format("Received Frames"),
                    Name = "ReceivedFrames",
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 0, row);

                // Both protocols write into this box. Modbus fills it from RECEIVED_FRAMES_COUNTER
                // and serial BACnet from VALID_FRAMES, so the control keeps the Modbus key name.
                textBox = new TextBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("RECEIVED_FRAMES_COUNTER"),
                    Text = String.Format("0"),
                    ReadOnly = true
                };
                tlpCOMM.Controls.Add(textBox, 1, row++);

                // This row exists only for serial BACnet, which is the only case with a
                // VALID_FRAMES_NOT_FOR_US register.
                if (isBacnetModule)
                {
                    // Received Frames Not For Us
                    label = new Label()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Text = String.Format("Received Frames Not For Us"),
                        Name = "receivedFramesNotForUs",
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };
                    tlpCOMM.Controls.Add(label, 0, row);

                    textBox = new TextBox()
                    {
                        AutoSize = true,
                        Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                        Name = String.Format("VALID_FRAMES_NOT_FOR_US"),
                        Text = String.Format("0"),
                        ReadOnly = true
                    };
                    tlpCOMM.Controls.Add(textBox, 1, row++);
                }
                // Error Frames
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format("Error Frames"),
                    Name = "ErrorFrames",
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 0, row);

                textBox = new TextBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("ERROR_FRAMES_COUNTER"),
                    Text = String.Format("0"),
                    ReadOnly = true
                };
                tlpCOMM.Controls.Add(textBox, 1, row++);

                // Transmitted Frames
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = String.Format("Transmitted Frames"),
                    Name = "TransmittedFrames",
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                };
                tlpCOMM.Controls.Add(label, 0, row);

                textBox = new TextBox()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = String.Format("TRANSMITTED_FRAME_COUNTER"),
                    Text = String.Format("0"),
                    ReadOnly = true
                };
                tlpCOMM.Controls.Add(textBox, 1, row++);

                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                };
                tlpCOMM.Controls.Add(label, 0, row++);
                tlpCOMM.SetColumnSpan(label, 2);
            }
            // 'Information' label
            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = String.Format("Information"),
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            tlpCOMM.Controls.Add(label, 0, row++);
            tlpCOMM.SetColumnSpan(label, 2);

            // Live Time
            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = String.Format("Uptime"),
                Name = "LiveTime",
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            tlpCOMM.Controls.Add(label, 0, row);

            // Uptime box. It is filled from LIVE_TIME_HI/LO on Modbus and from UP-TIME on BACnet.
            textBox = new TextBox()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Name = String.Format("LIVE_TIME"),
                Text = String.Format("0"),
                ReadOnly = true
            };
            tlpCOMM.Controls.Add(textBox, 1, row++);

            // Firmware Version
            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = String.Format("Firmware Version"),
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            tlpCOMM.Controls.Add(label, 0, row);

            // "?.?" is shown until a refresh derives the firmware version from MODULE_TYPE_VERSION
            // or FIRMWARE-VERSION.
            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = String.Format("?.?"),
                Name = String.Format("FirmwareVersion"),
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            tlpCOMM.Controls.Add(label, 1, row++);

            // Hardware Version
            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = String.Format("Hardware Version"),
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            tlpCOMM.Controls.Add(label, 0, row);

            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = String.Format("?.?"),
                Name = String.Format("HARDWARE_VERSION"),
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            tlpCOMM.Controls.Add(label, 1, row++);

            // Reload settings button
            Button btReload = new Button()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Name = String.Format("reloadSettings"),
                Text = String.Format("Reload Settings")
            };
            // The reload action requires the current settings to be on the device first. When
            // online mode is off, the user is asked to push a full write before reloadModule runs.
            btReload.Click += (s, e) =>
            {
                // Check if online mode is on.
                if (!onlineSwitch.Checked)
                {
                    // If not: ask the user about force data refresh in device.
                    if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device " +
                        "before performing reload action. Do you want to write data to the device and then reload settings?",
                        "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        // If the worker is idle, a full read/write pass is started and the UI
                        // thread sleeps 1.5 s before reloading. The sleep is a fixed delay and
                        // does not wait for the pass to finish.
                        if (!readWriteWorker.IsBusy)
                        {
                            readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                            System.Threading.Thread.Sleep(1500);
                        }
                        else
                        {
                            MessageBox.Show("Another read/write operation in progress. Please try again.", "Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Reload module action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
                // After the reload, every red highlight and the reminder text set by the baud and
                // framing handlers are cleared.
                reloadModule();

                #region Remove highlight from controls

                // Remove highlight from TextBox controls.
                foreach (Control control in tlpCOMM.Controls)
                {
                    // Only controls placed directly in tlpCOMM are visited, which includes the
                    // baud box and the framing combos that the handlers turn red.
                    if (control is TextBox)
                    {
                        (control as TextBox).ForeColor = System.Drawing.Color.Black;
                    }

                    // Remove highlight from ComboBox controls.
                    if (control is ComboBox)
                    {
                        (control as ComboBox).ForeColor = System.Drawing.Color.Black;
                    }
                }

                // Remove highlight from Button controls.
                (s as Button).Text = String.Format("Reload Settings");
                (s as Button).ForeColor = System.Drawing.Color.Black;

                // Remove information about settings required by reload settings.
                (GetControls().Controls.Find("reloadSettingsInfoLabel", true)[0] as Label).Text = String.Empty;

                #endregion
            };
            tlpCOMM.Controls.Add(btReload, 1, row);

            // Column 2, next to the reload button. The baud and framing handlers write the
            // reminder here, and the reload click clears it.
            label = new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                Name = String.Format("reloadSettingsInfoLabel"),
                Text = String.Empty,
                ForeColor = System.Drawing.Color.Red
            };
            tlpCOMM.Controls.Add(label, 2, row++);

            tpCOMM.Controls.Add(tlpCOMM);

            #endregion

            // Add controls to Device Panel.
            AddControl(tabControl);
        }

        /// <summary>
        /// Shared Enter handler for the BACnet text boxes. The box Name is the register key, so
        /// every box wired to it needs a register with the same name.
        /// </summary>
        private void textBoxEnter(Object sender, EventArgs e)
        {
            TextBox textBox = (sender as TextBox);
            Reg reg = registers[textBox.Name];
            reg.status = Module.RegisterStatus.Blocked;
            registers[textBox.Name] = reg;
        }

        /// <summary>
        /// Stores the raw text with no parsing, so a number such as "19200" is kept as a string. It
        /// is skipped during silent refreshes.
        /// </summary>
        private void textBoxLeave(Object sender, EventArgs e)
        {
            if (silentUpdate)
                return;

            TextBox textBox = (sender as TextBox);
            Reg reg = registers[textBox.Name];
            reg.status = Module.RegisterStatus.Changed;
            reg.value = textBox.Text;
            registers[textBox.Name] = reg;
        }

        /// <summary>
        /// Refreshes one tab from the registers mostly without checking status, unlike
        /// updateControls, so it can overwrite a control the user is editing. silentUpdate stays
        /// true while it writes, so the control handlers do not turn these assignments into
        /// register changes.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            silentUpdate = true;
            Control.ControlCollection controls = GetControls().Controls;
            if (!isBacnetModule)
            {
                // No MODULE_TYPE_VERSION yet means nothing has been read. silentUpdate is cleared
                // before the early return, so later user edits still reach the registers.
                if (registers[String.Format("MODULE_TYPE_VERSION")].value == null)
                {
                    silentUpdate = false;
                    return;
                }

                // The high byte holds the firmware version in tenths. 0x38 = 56 reads as 5.6 and
                // 0x3C = 60 reads as 6.0, and the result is parsed as a System.Version for the
                // comparisons below.
                int modulwVersion = (((ushort)registers[String.Format("MODULE_TYPE_VERSION")].value) & 0xFF00) >> 8;

                Version version = new Version(String.Format("{0}.{1}", modulwVersion / 10, modulwVersion % 10));

                // ACI boxes become editable only when the firmware version is 5.0 or newer.
                for (byte i = 1; i <= noOfAO; i++)                      
                {
                    (controls.Find(String.Format("ACI{0}", i), true)[0] as TextBox).ReadOnly = !(version >= new Version("5.0"));
                }
                switch (page)
                {
                    case (int)Page.Measurements:
                        if (version >= new Version("5.0"))
                        {
                            // Copies each non-null special register into a text box with the same
                            // name. The is TextBox test skips keys whose control is not a text
                            // box.
                            foreach (String name in specialRegisters.Keys)
                            {
                                if (specialRegisters[name].value != null && controls.Find(name, true)[0] is TextBox)
                                {
                                    (controls.Find(name, true)[0] as TextBox).Text = specialRegisters[name].value.ToString();
                                }
                            }
                        }
                        // Modbus type names, indexed by the low three bits of TO{n}_CFG. Index 3
                        // is the unsupported slot, so a raw value of 4 shows "PWM 0.1Hz".
                        String[] names = { "Digital Output", "PWM 1Hz", "PWM 10Hz", "Not Supported", "PWM 0.1Hz", "PWM 0.01Hz" };
                        for (byte i = 0; i < noOfAO; i++)
                        {
                            // Bit i of DIGITAL_OUTPUT drives button i. A value of 5 checks
                            // AO0State and AO2State and clears the others.
                            if (registers["DIGITAL_OUTPUT"].value != null)
                            {
                                (controls.Find(String.Format("AO{0}State", i), true)[0] as CheckBox).Checked = Convert.ToBoolean(((ushort)registers["DIGITAL_OUTPUT"].value & (1 << i)));
                            }
                            if (registers[String.Format("TO{0}_VALUE", i + 1)].value != null)
                            {
                                (controls.Find(String.Format("AO{0}Value", i), true)[0] as TextBox).Text = ((ushort)registers[String.Format("TO{0}_VALUE", i + 1)].value).ToString();
                            }
                            if (registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value != null)
                            {
                                (controls.Find(String.Format("AO{0}DefState", i), true)[0] as CheckBox).Checked = Convert.ToBoolean(((ushort)registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value & (1 << i)));
                            }
                            if (registers[String.Format("TO{0}_VALUE_ONPOWERUP", i + 1)].value != null)
                            {
                                (controls.Find(String.Format("AO{0}DefValue", i), true)[0] as TextBox).Text = ((ushort)registers[String.Format("TO{0}_VALUE_ONPOWERUP", i + 1)].value).ToString();
                            }
                            if (registers[String.Format("TO{0}_CFG", i + 1)].value != null)
                            {
                                // Only the low three bits pick the name, so 0x0102 shows names[2],
                                // "PWM 10Hz".
                                ushort value = (ushort)(((ushort)registers[String.Format("TO{0}_CFG", i + 1)].value) & 0x7);
                                (controls.Find(String.Format("AO{0}CfgLbl", i), true)[0] as Label).Text = names[value];
                            }
                            if (registers["OUTPUT_HAND_STATUS"].value != null)
                            {
                                ushort hand_modes = (ushort)registers["OUTPUT_HAND_STATUS"].value;
                            }
                            // Output i uses bits 2i and 2i+1 of OUTPUT_HAND_STATUS. With 0x24,
                            // output 0 gets 0, output 1 gets 1, output 2 gets 2 and output 3 gets
                            // 0.
                            if (registers["OUTPUT_HAND_STATUS"].value != null)
                            {
                                (controls.Find(String.Format("AO{0}HandState", i), true)[0] as HandLabel).setState((ushort)(((ushort)registers["OUTPUT_HAND_STATUS"].value & (0x3 << (i * 2))) >> (i * 2)));
                            }
                        }
                        // The watchdog box is left unchanged when the register holds no value.
                        if (registers[String.Format("WATCHDOG_TIME_CFG")].value == null)
                            break;

                        (controls.Find(String.Format("watchdog"), true)[0] as TextBox).Text = ((ushort)registers["WATCHDOG_TIME_CFG"].value).ToString();
                        break;
                    case (int)Page.Communication:
                        // Everything on this page depends on CFG_DIP_SWITCH. Without it only the
                        // actual baud rate is shown, computed from the user rate.
                        if (registers[String.Format("CFG_DIP_SWITCH")].value != null)
                        {
                            ushort cfgDip = (ushort)registers["CFG_DIP_SWITCH"].value;
                            // The low three DIP bits select a fixed baud rate. 0, the default
                            // case, means the user rate, shown as USER_BAUDRATE × 10, so 1920
                            // shows "19200 baud".
                            int tmp = (cfgDip & 0x07);
                            switch (tmp)
                            {
                                case 1:
                                    (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = "19200 baud";
                                    break;
                                case 2:
                                    (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = "4800 baud";
                                    break;
                                case 3:
                                    (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = "57600 baud";
                                    break;
                                case 4:
                                    (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = "76800 baud";
                                    break;
                                case 5:
                                    (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = "38400 baud";
                                    break;
                                case 6:
                                    (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = "9600 baud";
                                    break;
                                case 7:
                                    (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = "115200 baud";
                                    break;
                                default:
                                    (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = (((ushort)registers["USER_BAUDRATE"].value) * 10).ToString() + " baud";
                                    break;
                            }

                            // Recomputed on every refresh. It falls back to false unless bits 3-4
                            // equal 3.
                            isBacNetSlave = false;
                            string protocol = "";
                            // Bits 3-4 select the protocol. For example, 0x0B has low bits 3
                            // (57600 baud) and protocol bits 1 (BACnet). Value 3 also sets
                            // isBacNetSlave and is shown as plain "BACnet" on IP modules.
                            tmp = ((cfgDip >> 3) & 0x03);
                            switch (tmp)
                            {
                                case 0:
                                    protocol = "Modbus RTU";
                                    break;
                                case 1:
                                    protocol = "BACnet";
                                    break;
                                case 2:
                                    protocol = "Modbus ASCII";
                                    break;
                                case 3:
                                    protocol = isIpModule ? "BACnet" : "BACnet SLAVE";
                                    isBacNetSlave = true;
                                    break;
                                default:
                                    protocol = "Unknown";
                                    break;
                            }
                            (controls.Find(String.Format("ProtocolType"), true)[0] as TextBox).Text = protocol;
                            // RS485 biasing resistors for IP modules
                            if (isIpModule)
                            {
                                // Biasing is shown from bit 0x0100 of STOP_BITS and can be changed
                                // only from firmware 6.0; older firmware shows it cleared and
                                // disabled.
                                if (version >= new Version("6.0"))
                                {
                                    (controls.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = true;
                                    (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked = (((ushort)registers["STOP_BITS"].value & 0x0100) == 0x0100) ? true : false;
                                }
                                else
                                {
                                    (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked = false;
                                    (controls.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = false;
                                }
                            }

                            // The serial framing controls are enabled only for the two Modbus
                            // protocols. For BACnet they are disabled and show the fixed values 1,
                            // 8, None and 0.
                            if (protocol.Contains("Modbus"))
                            {
                                (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).Enabled = true;
                                (controls.Find(String.Format("databits"), true)[0] as ComboBox).Enabled = true;
                                (controls.Find(String.Format("parity"), true)[0] as ComboBox).Enabled = true;
                                (controls.Find(String.Format("response"), true)[0] as TextBox).Enabled = true;

                                // The register stores stop bits 1-based. The cast subtracts one
                                // before comparing with Modbus.StopBits, and the first two cases
                                // select the combo item at that same register value minus one.
                                switch ((Modbus.StopBits)((ushort)registers["STOP_BITS"].value - 1))
                                {
                                    case Modbus.StopBits.StopBits_1:
                                        (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).SelectedIndex = (ushort)registers[String.Format("STOP_BITS")].value - 1;
                                        break;
                                    case Modbus.StopBits.StopBits_2:
                                        (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).SelectedIndex = (ushort)registers[String.Format("STOP_BITS")].value - 1;
                                        break;
                                    case Modbus.StopBits.StopBits_1andHalf:
                                        (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).SelectedIndex = 0;
                                        break;
                                    case Modbus.StopBits.StopBits_2andHalf:
                                        (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).SelectedIndex = 1;
                                        break;
                                }

                                (controls.Find(String.Format("databits"), true)[0] as ComboBox).SelectedIndex = (ushort)registers[String.Format("DATA_BITS")].value - 7;
                                (controls.Find(String.Format("parity"), true)[0] as ComboBox).SelectedIndex = (ushort)registers[String.Format("PARITY_BITS")].value;
                                (controls.Find(String.Format("response"), true)[0] as TextBox).Text = ((ushort)registers[String.Format("RESPONSE_DELAY")].value).ToString();
                            }
                            else
                            {
                                (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).Enabled = false;
                                (controls.Find(String.Format("databits"), true)[0] as ComboBox).Enabled = false;
                                (controls.Find(String.Format("parity"), true)[0] as ComboBox).Enabled = false;
                                (controls.Find(String.Format("response"), true)[0] as TextBox).Enabled = false;
                                (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).Text = "1";
                                (controls.Find(String.Format("databits"), true)[0] as ComboBox).Text = "8";
                                (controls.Find(String.Format("parity"), true)[0] as ComboBox).Text = "None";
                                (controls.Find(String.Format("response"), true)[0] as TextBox).Text = "0";
                            }
                        }
                        else
                        {
                            (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = (((ushort)registers["USER_BAUDRATE"].value) * 10).ToString() + " baud";
                        }
                        // The id is rebuilt as HI << 16 | LO. HI 13 and LO 48155 give 900123.
                        uint deviceId = (uint)((((UInt16)registers[String.Format("BACNET_DEVICE_ID_HI")].value) << 16) | ((UInt16)registers[String.Format("BACNET_DEVICE_ID_LO")].value));
                        // 0xFFFF in both halves means no explicit id, so the default is shown
                        // instead: 826000 plus the DIP address, or 826126 for an IP BACnet slave
                        // and 826128 for a serial one. A serial non-slave with DIP 12 shows
                        // 826012.
                        if (deviceId == UInt32.MaxValue)
                        {
                            if (isBacNetSlave && !isIpModule)
                            {
                                (controls.Find(String.Format("BacnetId"), true)[0] as TextBox).Text = (826128 + (ushort)registers[String.Format("ADDR_DIP_SWITCH")].value).ToString();
                            }
                            else
                            {
                                (controls.Find(String.Format("BacnetId"), true)[0] as TextBox).Text = ((isBacNetSlave ? 826126 : 826000) + (ushort)registers[String.Format("ADDR_DIP_SWITCH")].value).ToString();
                            }
                        }
                        else
                        {
                            (controls.Find(String.Format("BacnetId"), true)[0] as TextBox).Text = deviceId.ToString();
                        }
                        if (!isIpModule)
                        {
                            (controls.Find(String.Format("ModbusAddress"), true)[0] as TextBox).Text = ((ushort)registers[String.Format("ADDR_DIP_SWITCH")].value).ToString();
                        }
                        (controls.Find(String.Format("baudrate"), true)[0] as TextBox).Text = ((ushort)registers[String.Format("USER_BAUDRATE")].value).ToString();
                        (controls.Find(String.Format("watchdog"), true)[0] as TextBox).Text = ((ushort)registers["WATCHDOG_TIME_CFG"].value).ToString();
                        int fwVersion = (((ushort)registers[String.Format("MODULE_TYPE_VERSION")].value) & 0xFF00) >> 8;
                        (controls.Find(String.Format("FirmwareVersion"), true)[0] as Label).Text = String.Format("{0}.{1}", fwVersion / 10, fwVersion % 10);
                        // The hardware version is shown in tenths only from firmware 5.6, so 12
                        // reads "1.2". Older firmware gets a not-supported text.
                        if (version >= new Version("5.6"))
                        {
                            int hwwVersion = (ushort)registers["HARDWARE_VERSION"].value;
                            (controls.Find("HARDWARE_VERSION", true)[0] as Label).Text = String.Format("{0}.{1}", hwwVersion / 10, hwwVersion % 10);
                        }
                        else
                        {
                            (controls.Find("HARDWARE_VERSION", true)[0] as Label).Text = "Not supported by this firmware";
                        }
                        (controls.Find(String.Format("RECEIVED_FRAMES_COUNTER"), true)[0] as TextBox).Text = ((uint)registers[String.Format("RECEIVED_FRAMES_COUNTER")].value).ToString();
                        (controls.Find(String.Format("ERROR_FRAMES_COUNTER"), true)[0] as TextBox).Text = ((uint)registers[String.Format("ERROR_FRAMES_COUNTER")].value).ToString();
                        (controls.Find(String.Format("TRANSMITTED_FRAME_COUNTER"), true)[0] as TextBox).Text = ((uint)registers[String.Format("TRANSMITTED_FRAME_COUNTER")].value).ToString();

                        // Uptime seconds are HI × 65536 + LO. HI 1 and LO 3600 give 69136 s, which
                        // is 19 h 12 min 16 s before CustomTimeSpan formats it.
                        TimeSpan t = TimeSpan.FromSeconds((uint)((((UInt16)registers["LIVE_TIME_HI"].value) << 16) + (UInt16)registers["LIVE_TIME_LO"].value));
                        (controls.Find(String.Format("LIVE_TIME"), true)[0] as TextBox).Text = t.CustomTimeSpan();

                        CheckIfModbusErrorsEnabled(version, "5.0", controls);
                        break;
                }
                silentUpdate = false;
                return;
            }
            // BACnet path. It starts by reading the DHCP controls, then needs FIRMWARE-VERSION to
            // hold text that System.Version can parse, such as "5.6"; a null value or other text
            // throws here.
            ReadDHCPControls();

            String version_str = registers["FIRMWARE-VERSION"].value.ToString();
            Version ver = new Version(version_str);

            switch (page)
            {
                case (int)Page.Measurements:
                    // BACnet type values are 1-based, so the label is names[value - 1]. This table
                    // has no unsupported slot, so 4 gives "PWM 0.1Hz".
                    String[] names = { "Digital Output", "PWM 1Hz", "PWM 10Hz", "PWM 0.1Hz", "PWM 0.01Hz" };
                    // States are compared as text against "1", so any other present value shows
                    // the button as OFF.
                    for (byte i = 0; i < noOfAO; i++)
                    {
                        (controls.Find(String.Format("AO{0}State", i), true)[0] as CheckBox).Checked =
                                registers[String.Format("TO{0}_STATE", i + 1)].value.ToString().Equals("1") ? true : false;
                        (controls.Find(String.Format("AO{0}DefState", i), true)[0] as CheckBox).Checked =
                                registers[String.Format("TO{0}_STATE_ONPOWERUP", i + 1)].value.ToString().Equals("1") ? true : false;
                        (controls.Find(String.Format("AO{0}Value", i), true)[0] as TextBox).Text =
                                registers[String.Format("TO{0}_VALUE", i + 1)].value.ToString();
                        (controls.Find(String.Format("AO{0}DefValue", i), true)[0] as TextBox).Text =
                                registers[String.Format("TO{0}_VALUE_ONPOWERUP", i + 1)].value.ToString();
                        // Multi-state values start at 1, so one is subtracted before setState. A
                        // hand status of 1 is passed as 0, together with the extra true argument.
                        UInt16 val = Convert.ToUInt16(registers[String.Format("TO{0}_HAND_STATUS", i + 1)].value.ToString());
                        val -= 1;
                        (controls.Find(String.Format("AO{0}HandState", i), true)[0] as HandLabel).setState((UInt16)val, true);

                        // The firmware version is parsed again for each output to decide whether
                        // ACI is editable. From 5.0, ACI is shown with one decimal, so 2 reads
                        // "2.0".
                        Version fVersion = new Version(registers["FIRMWARE-VERSION"].value.ToString());
                        (controls.Find(String.Format("ACI{0}", i + 1), true)[0] as TextBox).ReadOnly = !(fVersion >= new Version("5.0"));
                        if (fVersion >= new Version("5.0"))
                        {
                            float val1 = Convert.ToSingle(registers[String.Format("ACI{0}", i + 1)].value);
                            (controls.Find(String.Format("ACI{0}", i + 1), true)[0] as TextBox).Text = val1.ToString("0.0");
                        }
                        // The type is read as text and converted to uint before indexing, and a
                        // value of 0 has no valid name.
                        uint val2 = Convert.ToUInt32(registers[String.Format("TO{0}_CFG", i + 1)].value.ToString());
                        (controls.Find(String.Format("AO{0}CfgLbl", i), true)[0] as Label).Text = names[val2 - 1];
                    }
                    (controls.Find(String.Format("watchdog"), true)[0] as TextBox).Text = registers["WATCHDOG_TIME_CFG"].value.ToString();
                    break;
                case (int)Page.Communication:
                    {
                        // On BACnet, firmware 5.6 is the threshold for every Communication field;
                        // older firmware gets read-only boxes with a not-supported text. The
                        // hardware version is formatted with one decimal and any comma replaced by
                        // a dot, so it reads "1.2" even where the culture uses a decimal comma.
                        if (ver >= new Version("5.6"))
                        {
                            (controls.Find("USER_BAUDRATE", true)[0] as TextBox).ReadOnly = false;
                            (controls.Find("baudrateBacnet", true)[0] as TextBox).Text = registers["BAUDRATE"].value.ToString();
                            (controls.Find("USER_BAUDRATE", true)[0] as TextBox).Text = registers["USER_BAUDRATE"].value.ToString();
                            (controls.Find("HARDWARE_VERSION", true)[0] as Label).Text = Convert.ToDouble(registers["HARDWARE_VERSION"].value).ToString("0.0").Replace(',', '.');
                            if (!isIpModule)
                            {
                                (controls.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = registers["VALID_FRAMES"].value.ToString();
                                (controls.Find("VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = registers["VALID_FRAMES_NOT_FOR_US"].value.ToString();
                                (controls.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = registers["ERROR_FRAMES"].value.ToString();
                                (controls.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = registers["TRANSMITTED_FRAMES"].value.ToString();
                            }
                            else
                            {
                                (controls.Find("IP", true)[0] as TextBox).ReadOnly = false;
                                (controls.Find("MASK", true)[0] as TextBox).ReadOnly = false;
                                (controls.Find("GATEWAY", true)[0] as TextBox).ReadOnly = false;
                                (controls.Find("HTTP_PORT", true)[0] as TextBox).ReadOnly = false;
                                (controls.Find("UDP_PORT", true)[0] as TextBox).ReadOnly = false;
                                (controls.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = true;
                                (controls.Find("IP", true)[0] as TextBox).Text = registers["IP"].value.ToString();
                                (controls.Find("MASK", true)[0] as TextBox).Text = registers["MASK"].value.ToString();
                                (controls.Find("GATEWAY", true)[0] as TextBox).Text = registers["GATEWAY"].value.ToString();
                                (controls.Find("HTTP_PORT", true)[0] as TextBox).Text = registers["HTTP_PORT"].value.ToString();
                                (controls.Find("UDP_PORT", true)[0] as TextBox).Text = registers["UDP_PORT"].value.ToString();
                                (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked = registers["RS485_BIASING"].value.ToString().ToLower().Equals("true") ? true : false;
                                // On BACnet/IP, DHCP_SERVICE is set to "2" or "0" from the DHCP
                                // checkbox. Its status is not changed here.
                                if (devInterface == DeviceInterface.BACnetIP)
                                {
                                    if (controls.Find("DHCP", true)[0] is CheckBox)
                                    {
                                        ReadDHCPControls();
                                    }
                                    var reg = registers["DHCP_SERVICE"];
                                    reg.value = (controls.Find("DHCP", true)[0] as CheckBox).Checked ? "2" : "0";
                                    registers["DHCP_SERVICE"] = reg;
                                }
                                // Copies the network boxes into bacnetSpecialRegisters: IP to IP,
                                // MASK to SN, GATEWAY to GW, HTTP_PORT to HP and UDP_PORT to BP.
                                // updateControlsWithDataFromFile later copies these back into the
                                // writable registers.
                                var regIP = bacnetSpecialRegisters["IP"];
                                regIP.value = (controls.Find("IP", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["IP"] = regIP;
                                regIP = bacnetSpecialRegisters["SN"];
                                regIP.value = (controls.Find("MASK", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["SN"] = regIP;
                                regIP = bacnetSpecialRegisters["GW"];
                                regIP.value = (controls.Find("GATEWAY", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["GW"] = regIP;
                                regIP = bacnetSpecialRegisters["HP"];
                                regIP.value = (controls.Find("HTTP_PORT", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["HP"] = regIP;
                                regIP = bacnetSpecialRegisters["BP"];
                                regIP.value = (controls.Find("UDP_PORT", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["BP"] = regIP;
                                regIP = bacnetSpecialRegisters["IP"];
                                regIP.value = (controls.Find("IP", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["IP"] = regIP;
                            }
                        }
                        else
                        {
                            (controls.Find("USER_BAUDRATE", true)[0] as TextBox).ReadOnly = true;
                            (controls.Find("HARDWARE_VERSION", true)[0] as Label).Text = "Not supported by this firmware";
                            (controls.Find("baudrateBacnet", true)[0] as TextBox).Text = "Not supported by this firmware";
                            (controls.Find("USER_BAUDRATE", true)[0] as TextBox).Text = "Not supported by this firmware";
                            if (!isIpModule)
                            {
                                (controls.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                            }
                            else
                            {
                                (controls.Find("IP", true)[0] as TextBox).ReadOnly = true;
                                (controls.Find("MASK", true)[0] as TextBox).ReadOnly = true;
                                (controls.Find("GATEWAY", true)[0] as TextBox).ReadOnly = true;
                                (controls.Find("HTTP_PORT", true)[0] as TextBox).ReadOnly = true;
                                (controls.Find("UDP_PORT", true)[0] as TextBox).ReadOnly = true;
                                (controls.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = false;
                                (controls.Find("IP", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("MASK", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("GATEWAY", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("HTTP_PORT", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("UDP_PORT", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked = false;
                            }
                        }
                        // UP-TIME is read as seconds and formatted with CustomTimeSpan. The
                        // firmware label shows the raw version string.
                        TimeSpan t = TimeSpan.FromSeconds(Convert.ToDouble(registers["UP-TIME"].value));
                        (controls.Find(String.Format("LIVE_TIME"), true)[0] as TextBox).Text = t.CustomTimeSpan();
                        (controls.Find(String.Format("FirmwareVersion"), true)[0] as Label).Text = version_str;
                        break;
                    }
            }
            silentUpdate = false;
        }

        /// <summary>
        /// Status-aware refresh. Most fields are written only when their register status is Ok, so
        /// controls Blocked during editing or marked Changed by a handler keep the user's input.
        /// The value decodings match updateControlsPageByPage.
        /// </summary>
        protected override void updateControls(int pageId)
        {
            silentUpdate = true;
            Control.ControlCollection controls = GetControls().Controls;
            if (!isBacnetModule)
            {
                if (registers[String.Format("MODULE_TYPE_VERSION")].value == null)
                {
                    silentUpdate = false;
                    return;
                }

                int modulwVersion = (((ushort)registers[String.Format("MODULE_TYPE_VERSION")].value) & 0xFF00) >> 8;

                Version version = new Version(String.Format("{0}.{1}", modulwVersion / 10, modulwVersion % 10));

                switch (pageId)
                {
                    case (int)Page.Measurements:
                        String[] names = { "Digital Output", "PWM 1Hz", "PWM 10Hz", "Not Supported", "PWM 0.1Hz", "PWM 0.01Hz" };
                        for (byte i = 0; i < noOfAO; i++)
                        {
                            (controls.Find(String.Format("ACI{0}", i + 1), true)[0] as TextBox).ReadOnly = !(version >= new Version("5.0"));
                            // ACI values come from specialRegisters only when that entry is Ok and
                            // the firmware is 5.0 or newer.
                            if (specialRegisters[String.Format("ACI{0}", i + 1)].status == RegisterStatus.Ok && version >= new Version("5.0"))
                            {
                                (controls.Find(String.Format("ACI{0}", i + 1), true)[0] as TextBox).Text = specialRegisters[String.Format("ACI{0}", i + 1)].value.ToString();
                            }
                            // Each output field is written only when its register is Ok and
                            // non-null. This is how a state button clicked before the next write
                            // keeps its new state.
                            if (registers["DIGITAL_OUTPUT"].status == RegisterStatus.Ok && registers["DIGITAL_OUTPUT"].value != null)
                            {
                                (controls.Find(String.Format("AO{0}State", i), true)[0] as CheckBox).Checked = Convert.ToBoolean(((ushort)registers["DIGITAL_OUTPUT"].value & (1 << i)));
                            }
                            if (registers[String.Format("TO{0}_VALUE", i + 1)].status == RegisterStatus.Ok && registers[String.Format("TO{0}_VALUE", i + 1)].value != null)
                            {
                                (controls.Find(String.Format("AO{0}Value", i), true)[0] as TextBox).Text = ((ushort)registers[String.Format("TO{0}_VALUE", i + 1)].value).ToString();
                            }
                            if (registers["DIGITAL_OUTPUT_STATEONPOWERUP"].status == RegisterStatus.Ok && registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value != null)
                            {
                                (controls.Find(String.Format("AO{0}DefState", i), true)[0] as CheckBox).Checked = Convert.ToBoolean(((ushort)registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value & (1 << i)));
                            }
                            if (registers[String.Format("TO{0}_VALUE_ONPOWERUP", i + 1)].status == RegisterStatus.Ok && registers[String.Format("TO{0}_VALUE_ONPOWERUP", i + 1)].value != null)
                            {
                                (controls.Find(String.Format("AO{0}DefValue", i), true)[0] as TextBox).Text = ((ushort)registers[String.Format("TO{0}_VALUE_ONPOWERUP", i + 1)].value).ToString();
                            }

                            (controls.Find(String.Format("AO{0}CfgLbl", i), true)[0] as Label).Text = names[(ushort)registers[String.Format("TO{0}_CFG", i + 1)].value & 0x07];
                            UInt16 hand_modes = (ushort)registers["OUTPUT_HAND_STATUS"].value;
                            // Here the bits are shifted first and then masked. (0x24 >> 2) & 3 = 1
                            // for output 1, the same result as the mask-then-shift form in
                            // updateControlsPageByPage.
                            if (registers["OUTPUT_HAND_STATUS"].value != null)
                            {
                                (controls.Find(String.Format("AO{0}HandState", i), true)[0] as HandLabel).setState((ushort)(((ushort)registers["OUTPUT_HAND_STATUS"].value >> (i * 2)) & 0x03));
                            }
                        }
                        // The watchdog is skipped while it is being edited or is pending a write,
                        // and also when it has no value.
                        if (registers[String.Format("WATCHDOG_TIME_CFG")].status != RegisterStatus.Ok || registers["WATCHDOG_TIME_CFG"].value == null)
                            break;

                        (controls.Find(String.Format("watchdog"), true)[0] as TextBox).Text = ((ushort)registers["WATCHDOG_TIME_CFG"].value).ToString();
                        break;
                    case (int)Page.Communication:
                        // The same DIP decoding as the page-by-page refresh: low three bits for
                        // the baud rate, bits 3-4 for the protocol.
                        if (registers[String.Format("CFG_DIP_SWITCH")].value != null)
                        {
                            if (registers["CFG_DIP_SWITCH"].value != null)
                            {
                                ushort cfgDip = (ushort)registers[String.Format("CFG_DIP_SWITCH")].value;
                                int tmp = (cfgDip & 0x07);
                                switch (tmp)
                                {
                                    case 1:
                                        (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = "19200 baud";
                                        break;
                                    case 2:
                                        (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = "4800 baud";
                                        break;
                                    case 3:
                                        (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = "57600 baud";
                                        break;
                                    case 4:
                                        (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = "76800 baud";
                                        break;
                                    case 5:
                                        (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = "38400 baud";
                                        break;
                                    case 6:
                                        (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = "9600 baud";
                                        break;
                                    case 7:
                                        (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = "115200 baud";
                                        break;
                                    default:
                                        (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = (((ushort)registers["USER_BAUDRATE"].value) * 10).ToString() + " baud";
                                        break;
                                }

                                // Reset before decoding, so the slave flag tracks the latest DIP
                                // reading.
                                isBacNetSlave = false;
                                string protocol = "";
                                tmp = ((cfgDip >> 3) & 0x03);
                                switch (tmp)
                                {
                                    case 0:
                                        protocol = "Modbus RTU";
                                        break;
                                    case 1:
                                        protocol = "BACnet";
                                        break;
                                    case 2:
                                        protocol = "Modbus ASCII";
                                        break;
                                    // In this method protocol 3 is shown as "BACnet SLAVE" on IP
                                    // modules as well, whereas the page-by-page refresh shows
                                    // plain "BACnet" for them.
                                    case 3:
                                        protocol = "BACnet SLAVE";
                                        isBacNetSlave = true;
                                        break;
                                    default:
                                        protocol = "Unknown";
                                        break;
                                }
                                (controls.Find(String.Format("ProtocolType"), true)[0] as TextBox).Text = protocol;

                                if (protocol.Contains("Modbus"))
                                {
                                    (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).Enabled = true;
                                    (controls.Find(String.Format("databits"), true)[0] as ComboBox).Enabled = true;
                                    (controls.Find(String.Format("parity"), true)[0] as ComboBox).Enabled = true;
                                    (controls.Find(String.Format("response"), true)[0] as TextBox).Enabled = true;
                                    // The stop-bit selection is updated only from an Ok, non-null
                                    // register, so a pending user choice is kept.
                                    if (registers[String.Format("STOP_BITS")].status == RegisterStatus.Ok && registers[String.Format("STOP_BITS")].value != null)
                                    {
                                        switch ((Modbus.StopBits)((ushort)registers["STOP_BITS"].value - 1))
                                        {
                                            case Modbus.StopBits.StopBits_1:
                                                (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).SelectedIndex = (ushort)registers[String.Format("STOP_BITS")].value - 1;
                                                break;
                                            case Modbus.StopBits.StopBits_2:
                                                (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).SelectedIndex = (ushort)registers[String.Format("STOP_BITS")].value - 1;
                                                break;
                                            case Modbus.StopBits.StopBits_1andHalf:
                                                (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).SelectedIndex = 0;
                                                break;
                                            case Modbus.StopBits.StopBits_2andHalf:
                                                (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).SelectedIndex = 1;
                                                break;
                                        }
                                    }

                                    // Data bits map back as the register value minus 7, so 8
                                    // selects index 1.
                                    if (registers[String.Format("DATA_BITS")].status == RegisterStatus.Ok && registers[String.Format("DATA_BITS")].value != null)
                                    {
                                        (controls.Find(String.Format("databits"), true)[0] as ComboBox).SelectedIndex = (ushort)registers[String.Format("DATA_BITS")].value - 7;
                                    }
                                    if (registers[String.Format("PARITY_BITS")].status == RegisterStatus.Ok && registers[String.Format("PARITY_BITS")].value != null)
                                    {
                                        (controls.Find(String.Format("parity"), true)[0] as ComboBox).SelectedIndex = (ushort)registers[String.Format("PARITY_BITS")].value;
                                    }
                                    if (registers[String.Format("RESPONSE_DELAY")].status == RegisterStatus.Ok && registers[String.Format("RESPONSE_DELAY")].value != null)
                                    {
                                        (controls.Find(String.Format("response"), true)[0] as TextBox).Text = ((ushort)registers[String.Format("RESPONSE_DELAY")].value).ToString();
                                    }
                                }
                                else
                                {
                                    (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).Enabled = false;
                                    (controls.Find(String.Format("databits"), true)[0] as ComboBox).Enabled = false;
                                    (controls.Find(String.Format("parity"), true)[0] as ComboBox).Enabled = false;
                                    (controls.Find(String.Format("response"), true)[0] as TextBox).Enabled = false;
                                    (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).Text = "1";
                                    (controls.Find(String.Format("databits"), true)[0] as ComboBox).Text = "8";
                                    (controls.Find(String.Format("parity"), true)[0] as ComboBox).Text = "None";
                                    (controls.Find(String.Format("response"), true)[0] as TextBox).Text = "0";
                                }
                            }
                            // RS485 biasing resistors for IP modules
                            if (isIpModule)
                            {
                                // IP biasing follows STOP_BITS bit 0x0100 only while STOP_BITS is
                                // Ok. It is enabled only from firmware 6.0.
                                if (registers["STOP_BITS"].status == RegisterStatus.Ok)
                                {
                                    if (version >= new Version("6.0"))
                                    {
                                        (controls.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = true;
                                        if (registers["STOP_BITS"].value != null)
                                        {
                                            (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked = (((ushort)registers["STOP_BITS"].value & 0x0100) == 0x0100) ? true : false;
                                        }
                                    }
                                    else
                                    {
                                        (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked = false;
                                        (controls.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (registers["USER_BAUDRATE"].value != null)
                            {
                                (controls.Find(String.Format("actualBaudrate"), true)[0] as TextBox).Text = (((ushort)registers["USER_BAUDRATE"].value) * 10).ToString() + " baud";
                            }
                        }
                        // The BacnetId and ModbusAddress rows exist only for non-IP modules, so
                        // this block is skipped on IP. The default base here is 826128 for any
                        // slave and 826000 otherwise.
                        if (!isIpModule)
                        {
                            if (registers[String.Format("BACNET_DEVICE_ID_LO")].status == RegisterStatus.Ok && registers[String.Format("BACNET_DEVICE_ID_HI")].status == RegisterStatus.Ok
                                && registers[String.Format("BACNET_DEVICE_ID_HI")].value != null && registers[String.Format("BACNET_DEVICE_ID_LO")].value != null)
                            {
                                uint deviceId = (uint)((((UInt16)registers[String.Format("BACNET_DEVICE_ID_HI")].value) << 16) | ((UInt16)registers[String.Format("BACNET_DEVICE_ID_LO")].value));
                                // Both halves at 0xFFFF give UInt32.MaxValue, which triggers the
                                // computed default instead of the stored id.
                                if (deviceId == UInt32.MaxValue)
                                {
                                    if (isBacNetSlave)
                                    {
                                        (controls.Find(String.Format("BacnetId"), true)[0] as TextBox).Text = (826128 + (ushort)registers[String.Format("ADDR_DIP_SWITCH")].value).ToString();
                                    }
                                    else
                                    {
                                        (controls.Find(String.Format("BacnetId"), true)[0] as TextBox).Text = (826000 + (ushort)registers[String.Format("ADDR_DIP_SWITCH")].value).ToString();
                                    }
                                }
                                else
                                {
                                    (controls.Find(String.Format("BacnetId"), true)[0] as TextBox).Text = deviceId.ToString();
                                }
                            }

                            (controls.Find(String.Format("ModbusAddress"), true)[0] as TextBox).Text = ((ushort)registers[String.Format("ADDR_DIP_SWITCH")].value).ToString();
                        }
                        // The user baud box shows the register value as stored, which is the rate
                        // divided by 10, and only when the register is Ok.
                        if (registers[String.Format("USER_BAUDRATE")].status == RegisterStatus.Ok && registers[String.Format("USER_BAUDRATE")].value != null)
                        {
                            (controls.Find(String.Format("baudrate"), true)[0] as TextBox).Text = ((ushort)registers[String.Format("USER_BAUDRATE")].value).ToString();
                        }
                        if (registers[String.Format("WATCHDOG_TIME_CFG")].status == RegisterStatus.Ok && registers["WATCHDOG_TIME_CFG"].value != null)
                        {
                            (controls.Find(String.Format("watchdog"), true)[0] as TextBox).Text = ((ushort)registers[String.Format("WATCHDOG_TIME_CFG")].value).ToString();
                        }
                        // Firmware and hardware labels are derived as in the page-by-page refresh,
                        // but only when MODULE_TYPE_VERSION has a value.
                        if (registers[String.Format("MODULE_TYPE_VERSION")].value != null)
                        {
                            int fwVersion = (((ushort)registers[String.Format("MODULE_TYPE_VERSION")].value) & 0xFF00) >> 8;
                            (controls.Find(String.Format("FirmwareVersion"), true)[0] as Label).Text = String.Format("{0}.{1}", fwVersion / 10, fwVersion % 10);
                            if (version >= new Version("5.6"))
                            {
                                int hwwVersion = (ushort)registers["HARDWARE_VERSION"].value;
                                (controls.Find("HARDWARE_VERSION", true)[0] as Label).Text = String.Format("{0}.{1}", hwwVersion / 10, hwwVersion % 10);
                            }
                            else
                            {
                                (controls.Find("HARDWARE_VERSION", true)[0] as Label).Text = "Not supported by this firmware";
                            }
                        }
                        (controls.Find(String.Format("RECEIVED_FRAMES_COUNTER"), true)[0] as TextBox).Text = ((uint)registers[String.Format("RECEIVED_FRAMES_COUNTER")].value).ToString();
                        (controls.Find(String.Format("ERROR_FRAMES_COUNTER"), true)[0] as TextBox).Text = ((uint)registers[String.Format("ERROR_FRAMES_COUNTER")].value).ToString();
                        (controls.Find(String.Format("TRANSMITTED_FRAME_COUNTER"), true)[0] as TextBox).Text = ((uint)registers[String.Format("TRANSMITTED_FRAME_COUNTER")].value).ToString();

                        // Uptime is combined from HI and LO exactly as in the page-by-page
                        // refresh.
                        TimeSpan t = TimeSpan.FromSeconds((uint)((((UInt16)registers[String.Format("LIVE_TIME_HI")].value) << 16) + (UInt16)registers[String.Format("LIVE_TIME_LO")].value));
                        (controls.Find(String.Format("LIVE_TIME"), true)[0] as TextBox).Text = t.CustomTimeSpan();

                        CheckIfModbusErrorsEnabled(version, "5.0", controls);
                        break;
                }
                silentUpdate = false;
                return;
            }
            // BACnet path of the status-aware refresh. FIRMWARE-VERSION must hold version text for
            // this parse to succeed.
            Version ver = new Version(registers["FIRMWARE-VERSION"].value.ToString());
            switch (pageId)
            {
                case (int)Page.Measurements:
                    String[] names = { "Digital Output", "PWM 1Hz", "PWM 10Hz", "PWM 0.1Hz", "PWM 0.01Hz" };
                    // BACnet labels use the five-entry, 1-based names table, so a TO{n}_CFG of 1
                    // shows "Digital Output".
                    for (byte i = 0; i < noOfAO; i++)
                    {
                        (controls.Find(String.Format("ACI{0}", i + 1), true)[0] as TextBox).ReadOnly = !(ver >= new Version("5.0"));
                        if (ver >= new Version("5.0") && registers[String.Format("ACI{0}", i + 1)].status == RegisterStatus.Ok)
                        {
                            float val1 = Convert.ToSingle(registers[String.Format("ACI{0}", i + 1)].value);
                            (controls.Find(String.Format("ACI{0}", i + 1), true)[0] as TextBox).Text = val1.ToString("0.0");
                        }
                        // Each BACnet field follows the same rule: its control is written only
                        // when the register status is Ok.
                        if (registers[String.Format("TO{0}_STATE", i + 1)].status == RegisterStatus.Ok)
                        {
                            (controls.Find(String.Format("AO{0}State", i), true)[0] as CheckBox).Checked = registers[String.Format("TO{0}_STATE", i + 1)].value.ToString().Equals("1") ? true : false;
                        }
                        if (registers[String.Format("TO{0}_STATE_ONPOWERUP", i + 1)].status == RegisterStatus.Ok)
                        {
                            (controls.Find(String.Format("AO{0}DefState", i), true)[0] as CheckBox).Checked = registers[String.Format("TO{0}_STATE_ONPOWERUP", i + 1)].value.ToString().Equals("1") ? true : false;
                        }
                        if (registers[String.Format("TO{0}_VALUE", i + 1)].status == RegisterStatus.Ok)
                        {
                            (controls.Find(String.Format("AO{0}Value", i), true)[0] as TextBox).Text = registers[String.Format("TO{0}_VALUE", i + 1)].value.ToString();
                        }
                        if (registers[String.Format("TO{0}_VALUE_ONPOWERUP", i + 1)].status == RegisterStatus.Ok)
                        {
                            (controls.Find(String.Format("AO{0}DefValue", i), true)[0] as TextBox).Text = registers[String.Format("TO{0}_VALUE_ONPOWERUP", i + 1)].value.ToString();
                        }
                        if (registers[String.Format("TO{0}_CFG", i + 1)].status == RegisterStatus.Ok)
                        {
                            (controls.Find(String.Format("AO{0}CfgLbl", i), true)[0] as Label).Text = names[Convert.ToUInt16(registers[String.Format("TO{0}_CFG", i + 1)].value.ToString()) - 1];
                        }
                        // Hand status is written regardless of status. Its register is read-only
                        // in createBacnetObjects, and no handler changes it.
                        UInt16 val = Convert.ToUInt16(registers[String.Format("TO{0}_HAND_STATUS", i + 1)].value.ToString());
                        val -= 1;
                        (controls.Find(String.Format("AO{0}HandState", i), true)[0] as HandLabel).setState((UInt16)val, true);
                    }
                    if (registers[String.Format("WATCHDOG_TIME_CFG")].status == RegisterStatus.Ok)
                    {
                        (controls.Find(String.Format("watchdog"), true)[0] as TextBox).Text = registers[String.Format("WATCHDOG_TIME_CFG")].value.ToString();
                    }
                    break;
                case (int)Page.Communication:
                    {
                        // The 5.6 threshold gates the BACnet communication fields here as in the
                        // other refresh. The user baud box is refilled only when its register is
                        // Ok.
                        if (ver >= new Version("5.6"))
                        {
                            (controls.Find("USER_BAUDRATE", true)[0] as TextBox).ReadOnly = false;
                            (controls.Find("baudrateBacnet", true)[0] as TextBox).Text = registers["BAUDRATE"].value.ToString();
                            // Keeps a user baud rate typed but not yet written from being
                            // overwritten by the polled value.
                            if (registers["USER_BAUDRATE"].status == RegisterStatus.Ok)
                            {
                                (controls.Find("USER_BAUDRATE", true)[0] as TextBox).Text = registers["USER_BAUDRATE"].value.ToString();
                            }
                            (controls.Find("HARDWARE_VERSION", true)[0] as Label).Text = Convert.ToDouble(registers["HARDWARE_VERSION"].value).ToString("0.0").Replace(',', '.');
                            if (!isIpModule)
                            {
                                (controls.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = registers["VALID_FRAMES"].value.ToString();
                                (controls.Find("VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = registers["VALID_FRAMES_NOT_FOR_US"].value.ToString();
                                (controls.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = registers["ERROR_FRAMES"].value.ToString();
                                (controls.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = registers["TRANSMITTED_FRAMES"].value.ToString();
                            }
                            else
                            {
                                (controls.Find("IP", true)[0] as TextBox).ReadOnly = false;
                                (controls.Find("MASK", true)[0] as TextBox).ReadOnly = false;
                                (controls.Find("GATEWAY", true)[0] as TextBox).ReadOnly = false;
                                (controls.Find("HTTP_PORT", true)[0] as TextBox).ReadOnly = false;
                                (controls.Find("UDP_PORT", true)[0] as TextBox).ReadOnly = false;
                                (controls.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = true;
                                // The DHCP controls are read before the IP fields are refreshed.
                                ReadDHCPControls();
                                if (registers["IP"].status == RegisterStatus.Ok)
                                {
                                    (controls.Find("IP", true)[0] as TextBox).Text = registers["IP"].value.ToString();
                                }
                                if (registers["MASK"].status == RegisterStatus.Ok)
                                {
                                    (controls.Find("MASK", true)[0] as TextBox).Text = registers["MASK"].value.ToString();
                                }
                                if (registers["GATEWAY"].status == RegisterStatus.Ok)
                                {
                                    (controls.Find("GATEWAY", true)[0] as TextBox).Text = registers["GATEWAY"].value.ToString();
                                }
                                if (registers["HTTP_PORT"].status == RegisterStatus.Ok)
                                {
                                    (controls.Find("HTTP_PORT", true)[0] as TextBox).Text = registers["HTTP_PORT"].value.ToString();
                                }
                                if (registers["UDP_PORT"].status == RegisterStatus.Ok)
                                {
                                    (controls.Find("UDP_PORT", true)[0] as TextBox).Text = registers["UDP_PORT"].value.ToString();
                                }
                                if (registers["RS485_BIASING"].status == RegisterStatus.Ok)
                                {
                                    (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked = registers["RS485_BIASING"].value.ToString().ToLower().Equals("true") ? true : false;
                                }
                                // Mirrors the boxes' current text, including text the user is
                                // still editing, into bacnetSpecialRegisters for the file loader.
                                var regIP = bacnetSpecialRegisters["IP"];
                                regIP.value = (controls.Find("IP", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["IP"] = regIP;
                                regIP = bacnetSpecialRegisters["SN"];
                                regIP.value = (controls.Find("MASK", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["SN"] = regIP;
                                regIP = bacnetSpecialRegisters["GW"];
                                regIP.value = (controls.Find("GATEWAY", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["GW"] = regIP;
                                regIP = bacnetSpecialRegisters["HP"];
                                regIP.value = (controls.Find("HTTP_PORT", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["HP"] = regIP;
                                regIP = bacnetSpecialRegisters["BP"];
                                regIP.value = (controls.Find("UDP_PORT", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["BP"] = regIP;
                                regIP = bacnetSpecialRegisters["IP"];
                                regIP.value = (controls.Find("IP", true)[0] as TextBox).Text;
                                bacnetSpecialRegisters["IP"] = regIP;
                            }
                        }
                        else
                        {
                            (controls.Find("USER_BAUDRATE", true)[0] as TextBox).ReadOnly = true;
                            (controls.Find("baudrateBacnet", true)[0] as TextBox).Text = "Not supported by this firmware";
                            (controls.Find("USER_BAUDRATE", true)[0] as TextBox).Text = "Not supported by this firmware";
                            (controls.Find("HARDWARE_VERSION", true)[0] as Label).Text = "Not supported by this firmware";
                            if (!isIpModule)
                            {
                                (controls.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("VALID_FRAMES_NOT_FOR_US", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = "Not supported by this firmware";
                            }
                            else
                            {
                                (controls.Find("IP", true)[0] as TextBox).ReadOnly = true;
                                (controls.Find("MASK", true)[0] as TextBox).ReadOnly = true;
                                (controls.Find("GATEWAY", true)[0] as TextBox).ReadOnly = true;
                                (controls.Find("HTTP_PORT", true)[0] as TextBox).ReadOnly = true;
                                (controls.Find("UDP_PORT", true)[0] as TextBox).ReadOnly = true;
                                (controls.Find("RS485_BIASING", true)[0] as CheckBox).Enabled = false;
                                (controls.Find("IP", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("MASK", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("GATEWAY", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("HTTP_PORT", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("UDP_PORT", true)[0] as TextBox).Text = "Not supported by this firmware";
                                (controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked = false;
                            }
                        }
                        // Here uptime uses TimeSpan.ToString, so 69136 s shows "19:12:16", whereas
                        // the page-by-page refresh uses CustomTimeSpan.
                        TimeSpan t = TimeSpan.FromSeconds(Convert.ToDouble(registers["UP-TIME"].value));
                        (controls.Find(String.Format("LIVE_TIME"), true)[0] as TextBox).Text = t.ToString();
                        (controls.Find(String.Format("FirmwareVersion"), true)[0] as Label).Text = registers["FIRMWARE-VERSION"].value.ToString();
                        break;
                    }
            }
            silentUpdate = false;
        }

        /// <summary>
        /// Copies every Modbus control straight into its register value without touching status.
        /// BACnet modules do nothing here. Unparseable numbers become 0, because TryParse sets its
        /// out value to 0 on failure.
        /// </summary>
        protected override void readControls()
        {
            if (!isBacnetModule)
            {
                Control.ControlCollection controls = GetControls().Controls;

                ushort mask = 0;
                ushort mask_on_pwrup = 0;
                // Builds both masks while copying the values. With AO1State and AO3State checked,
                // the mask is 2 + 8 = 10.
                for (byte i = 0; i < noOfAO; i++)
                {
                    if ((controls.Find(String.Format("AO{0}State", i), true)[0] as CheckBox).Checked)
                        mask += (ushort)(1 << i);

                    Reg reg1 = registers[String.Format("TO{0}_VALUE", i + 1)];
                    ushort val1 = 0;
                    // A box holding "abc" or a number above 65535 gives 0 here rather than the
                    // previous value.
                    ushort.TryParse((controls.Find(String.Format("AO{0}Value", i), true)[0] as TextBox).Text, out val1);
                    reg1.value = val1;
                    registers[String.Format("TO{0}_VALUE", i + 1)] = reg1;

                    if ((controls.Find(String.Format("AO{0}DefState", i), true)[0] as CheckBox).Checked)
                        mask_on_pwrup += (ushort)(1 << i);

                    Reg reg2 = registers[String.Format("TO{0}_VALUE_ONPOWERUP", i + 1)];
                    ushort val2 = 0;
                    ushort.TryParse((controls.Find(String.Format("AO{0}DefValue", i), true)[0] as TextBox).Text, out val2);
                    reg2.value = val2;
                    registers[String.Format("TO{0}_VALUE_ONPOWERUP", i + 1)] = reg2;
                }
                // The masks are assigned after the loop, so each one covers all outputs.
                Reg reg = registers[String.Format("DIGITAL_OUTPUT")];
                reg.value = mask;
                registers[String.Format("DIGITAL_OUTPUT")] = reg;

                reg = registers[String.Format("DIGITAL_OUTPUT_STATEONPOWERUP")];
                reg.value = mask_on_pwrup;
                registers[String.Format("DIGITAL_OUTPUT_STATEONPOWERUP")] = reg;

                // The user baud rate is taken as typed, which is the rate divided by 10.
                reg = registers["USER_BAUDRATE"];
                ushort val = 0;
                ushort.TryParse((controls.Find(String.Format("baudrate"), true)[0] as TextBox).Text, out val);
                reg.value = val;
                registers["USER_BAUDRATE"] = reg;


                // Rebuilds STOP_BITS from the combo, adding the biasing bit on IP modules. Index 1
                // with biasing checked gives 2 | 0x100 = 258.
                reg = registers["STOP_BITS"];
                reg.value = (ushort)((controls.Find(String.Format("stopbits"), true)[0] as ComboBox).SelectedIndex + 1);
                if (isIpModule && ((controls.Find("RS485_BIASING", true)[0] as CheckBox).Checked))
                {
                    reg.value = (ushort)reg.value | 0x0100;
                }
                registers["STOP_BITS"] = reg;

                // Data bits and parity use the same index mappings as their combo handlers: index
                // + 7 and index.
                reg = registers[String.Format("DATA_BITS")];
                reg.value = (controls.Find(String.Format("databits"), true)[0] as ComboBox).SelectedIndex + 7;
                registers[String.Format("DATA_BITS")] = reg;

                // Parity index 0 to 4 goes straight into the register.
                reg = registers[String.Format("PARITY_BITS")];
                reg.value = (controls.Find(String.Format("parity"), true)[0] as ComboBox).SelectedIndex;
                registers[String.Format("PARITY_BITS")] = reg;

                reg = registers[String.Format("RESPONSE_DELAY")];
                val = 0;
                ushort.TryParse((controls.Find(String.Format("response"), true)[0] as TextBox).Text, out val);
                reg.value = val;
                registers["RESPONSE_DELAY"] = reg;

                // The watchdog is parsed as ushort, with 0 for invalid text.
                reg = registers[String.Format("WATCHDOG_TIME_CFG")];
                val = 0;
                ushort.TryParse((controls.Find(String.Format("watchdog"), true)[0] as TextBox).Text, out val);
                reg.value = val;
                registers[String.Format("WATCHDOG_TIME_CFG")] = reg;
            }
        }

        /// <summary>
        /// Applies values loaded from a file. fileLoadedFromModbusDevice tells whether the file
        /// came from the same protocol family as this module. For the other family it converts
        /// TO*_CFG numbering, USER_BAUDRATE scaling and, on Modbus, the output bit masks, and marks
        /// the converted registers Changed.
        /// </summary>
        protected override void updateControlsWithDataFromFile(bool fileLoadedFromModbusDevice, int page)
        {
            silentUpdate = true;
            Control.ControlCollection controls = GetControls().Controls;
            if (!isBacnetModule)
            {
                switch (page)
                {
                    case (int)Page.Measurements:
                        String[] names = { "Digital Output", "PWM 1Hz", "PWM 10Hz", "Not Supported", "PWM 0.1Hz", "PWM 0.01Hz" };
                        // For a file that is not from a Modbus device, the masks are recomputed
                        // from the values: any output above 0 counts as on. Values 0, 50, 0, 100
                        // give bits 1 and 3, so DIGITAL_OUTPUT becomes 10.
                        if (!fileLoadedFromModbusDevice)
                        {
                            ushort digOut = 0;
                            ushort digOutOnPwrup = 0;
                            for (byte i = 1; i <= noOfAO; i++)
                            {
                                if ((Convert.ToUInt16(registers[String.Format("TO{0}_VALUE", i)].value)) > 0)
                                {
                                    digOut = (ushort)(digOut | (1 << (i - 1)));
                                }

                                if ((Convert.ToUInt16(registers[String.Format("TO{0}_VALUE_ONPOWERUP", i)].value)) > 0)
                                {
                                    digOutOnPwrup = (ushort)(digOutOnPwrup | (1 << (i - 1)));
                                }
                            }
                            // The derived masks are marked Changed, alongside the converted
                            // TO*_CFG values.
                            Reg regDigOut = registers["DIGITAL_OUTPUT"];
                            regDigOut.value = digOut;
                            regDigOut.status = RegisterStatus.Changed;
                            registers["DIGITAL_OUTPUT"] = regDigOut;

                            regDigOut = registers["DIGITAL_OUTPUT_STATEONPOWERUP"];
                            regDigOut.value = digOutOnPwrup;
                            regDigOut.status = RegisterStatus.Changed;
                            registers["DIGITAL_OUTPUT_STATEONPOWERUP"] = regDigOut;
                        }

                        // Buttons and boxes are filled from the now-consistent masks and values.
                        // With a mask of 10, AO1State and AO3State are checked.
                        for (byte i = 0; i < noOfAO; i++)
                        {
                            (controls.Find(String.Format("AO{0}State", i), true)[0] as CheckBox).Checked = Convert.ToBoolean((Convert.ToUInt16(registers["DIGITAL_OUTPUT"].value.ToString())) & (1 << i));
                            (controls.Find(String.Format("AO{0}Value", i), true)[0] as TextBox).Text = registers[String.Format("TO{0}_VALUE", i + 1)].value.ToString();
                            (controls.Find(String.Format("AO{0}DefState", i), true)[0] as CheckBox).Checked = Convert.ToBoolean((Convert.ToUInt16(registers["DIGITAL_OUTPUT_STATEONPOWERUP"].value.ToString())) & (1 << i));
                            (controls.Find(String.Format("AO{0}DefValue", i), true)[0] as TextBox).Text = registers[String.Format("TO{0}_VALUE_ONPOWERUP", i + 1)].value.ToString();
                            // Files not from a Modbus device number the types from 1, so each
                            // TO{n}_CFG is decremented for Modbus. 2 becomes 1 and shows "PWM
                            // 1Hz".
                            if (!fileLoadedFromModbusDevice)
                            {
                                Reg reg = registers[String.Format("TO{0}_CFG", i + 1)];
                                UInt16 val = Convert.ToUInt16(reg.value.ToString());
                                val -= 1;
                                reg.value = val;
                                reg.status = RegisterStatus.Changed;
                                registers[String.Format("TO{0}_CFG", i + 1)] = reg;
                            }
                            (controls.Find(String.Format("AO{0}CfgLbl", i), true)[0] as Label).Text = names[(Convert.ToUInt16(registers[String.Format("TO{0}_CFG", i + 1)].value.ToString())) & 0x7];
                        }
                        (controls.Find(String.Format("watchdog"), true)[0] as TextBox).Text = registers["WATCHDOG_TIME_CFG"].value.ToString();

                        // Special registers with values are copied into same-named text boxes, as
                        // in the page-by-page refresh.
                        foreach (String name in specialRegisters.Keys)
                        {
                            if (specialRegisters[name].value != null && controls.Find(name, true)[0] is TextBox)
                            {
                                (controls.Find(name, true)[0] as TextBox).Text = specialRegisters[name].value.ToString();
                            }
                        }
                        return;
                    case (int)Page.Communication:
                        // A Modbus file restores the serial framing directly. STOP_BITS is masked
                        // with 0xFF first so the biasing bit does not shift the index: 258 becomes
                        // 2, which selects index 1.
                        if (fileLoadedFromModbusDevice)
                        {
                            (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).Enabled = true;
                            (controls.Find(String.Format("databits"), true)[0] as ComboBox).Enabled = true;
                            (controls.Find(String.Format("parity"), true)[0] as ComboBox).Enabled = true;
                            (controls.Find(String.Format("response"), true)[0] as TextBox).Enabled = true;

                            (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).SelectedIndex = (Convert.ToUInt16(registers[String.Format("STOP_BITS")].value.ToString()) & 0xFF) - 1;
                            (controls.Find(String.Format("databits"), true)[0] as ComboBox).SelectedIndex = Convert.ToUInt16(registers[String.Format("DATA_BITS")].value.ToString()) - 7;
                            (controls.Find(String.Format("parity"), true)[0] as ComboBox).SelectedIndex = Convert.ToUInt16(registers[String.Format("PARITY_BITS")].value.ToString());
                            ((controls.Find(String.Format("response"), true)[0] as TextBox).Text) = registers[String.Format("RESPONSE_DELAY")].value.ToString();

                            // The id halves go through Convert, so file values stored as other
                            // numeric types still combine as HI << 16 | LO.
                            uint deviceId = (uint)((Convert.ToUInt16(registers[String.Format("BACNET_DEVICE_ID_HI")].value) << 16) | Convert.ToUInt16(registers[String.Format("BACNET_DEVICE_ID_LO")].value));
                            if (deviceId == UInt32.MaxValue)
                            {
                                if (isBacNetSlave && !isIpModule)
                                {
                                    (controls.Find(String.Format("BacnetId"), true)[0] as TextBox).Text = (826128 + Convert.ToUInt16(registers[String.Format("ADDR_DIP_SWITCH")].value.ToString())).ToString();
                                }
                                else
                                {
                                    (controls.Find(String.Format("BacnetId"), true)[0] as TextBox).Text = ((isBacNetSlave ? 826126 : 826000) + Convert.ToUInt16(registers[String.Format("ADDR_DIP_SWITCH")].value.ToString())).ToString();
                                }
                            }
                            else
                            {
                                (controls.Find(String.Format("BacnetId"), true)[0] as TextBox).Text = deviceId.ToString();
                            }
                        }
                        else
                        {
                            (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).Enabled = false;
                            (controls.Find(String.Format("databits"), true)[0] as ComboBox).Enabled = false;
                            (controls.Find(String.Format("parity"), true)[0] as ComboBox).Enabled = false;
                            (controls.Find(String.Format("response"), true)[0] as TextBox).Enabled = false;

                            (controls.Find(String.Format("stopbits"), true)[0] as ComboBox).Text = "1";
                            (controls.Find(String.Format("databits"), true)[0] as ComboBox).Text = "8";
                            (controls.Find(String.Format("parity"), true)[0] as ComboBox).Text = "None";
                            (controls.Find(String.Format("response"), true)[0] as TextBox).Text = "0";

                            (controls.Find(String.Format("BacnetId"), true)[0] as TextBox).Text = "826000";
                        }

                        // A file value from outside Modbus is divided by 10 to match the Modbus
                        // scale and marked Changed. 19200 becomes 1920; integer division drops any
                        // remainder, so 9601 becomes 960.
                        int baudrate = Convert.ToInt32(registers["USER_BAUDRATE"].value.ToString());
                        if (!fileLoadedFromModbusDevice)
                        {
                            baudrate /= 10;

                            Reg reg = registers["USER_BAUDRATE"];
                            reg.value = baudrate;
                            reg.status = RegisterStatus.Changed;
                            registers["USER_BAUDRATE"] = reg;
                        }
                        (controls.Find(String.Format("baudrate"), true)[0] as TextBox).Text = registers["USER_BAUDRATE"].value.ToString();
                        return;
                    // Only IP modules fill the Ethernet page from the file.
                    case (int)Page.EthernetSettings:
                        if (isIpModule)
                        {
                            // Keys starting with UCI or ACI are excluded. A checkbox is checked
                            // when its value equals SwitchOnValue for that key.
                            foreach (string key in specialRegisters.Keys)
                            {
                                if (specialRegisters[key].value != null &&
                                    !key.StartsWith("UCI") && !key.StartsWith("ACI"))
                                {
                                    if (controls.Find(key, true)[0] is TextBox)
                                    {
                                        (controls.Find(key, true)[0] as TextBox).Text = specialRegisters[key].value.ToString();
                                    }
                                    else if (controls.Find(key, true)[0] is CheckBox)
                                    {
                                        (controls.Find(key, true)[0] as CheckBox).Checked =
                                                specialRegisters[key].value.ToString().Equals(SwitchOnValue(key)) ? true : false;
                                    }
                                }
                            }
                            // For a file not from a Modbus device, the MP, CT and RT boxes are
                            // filled with fixed numbers instead of values from the file.
                            if (!fileLoadedFromModbusDevice)
                            {
                                if (controls.Find("MP", true)[0] is TextBox) (controls.Find("MP", true)[0] as TextBox).Text = "502";
                                if (controls.Find("CT", true)[0] is TextBox) (controls.Find("CT", true)[0] as TextBox).Text = "1000";
                                if (controls.Find("RT", true)[0] is TextBox) (controls.Find("RT", true)[0] as TextBox).Text = "1000";
                            }
                        }
                        return;
                }
            }
            else
            {
                // BACnet side of the file loader.
                switch (page)
                {
                    case (int)Page.Measurements:
                        String[] names = { "Digital Output", "PWM 1Hz", "PWM 10Hz", "Not Supported", "PWM 0.1Hz", "PWM 0.01Hz" };
                        // States are derived from values here: an output, or its power-up state,
                        // is shown as on when the matching value is above 0.
                        for (byte i = 0; i < noOfAO; i++)
                        {
                            (controls.Find(String.Format("AO{0}State", i), true)[0] as CheckBox).Checked =
                                    Convert.ToUInt16(registers[String.Format("TO{0}_VALUE", i + 1)].value) > 0;
                            (controls.Find(String.Format("AO{0}DefState", i), true)[0] as CheckBox).Checked =
                                    Convert.ToUInt16(registers[String.Format("TO{0}_VALUE_ONPOWERUP", i + 1)].value) > 0;
                            (controls.Find(String.Format("AO{0}Value", i), true)[0] as TextBox).Text =
                                    registers[String.Format("TO{0}_VALUE", i + 1)].value.ToString();
                            (controls.Find(String.Format("AO{0}DefValue", i), true)[0] as TextBox).Text =
                                    registers[String.Format("TO{0}_VALUE_ONPOWERUP", i + 1)].value.ToString();
                            // A Modbus file numbers types from 0, so each is incremented and
                            // marked Changed. 1 becomes 2, which the names[value - 1] lookup shows
                            // as "PWM 1Hz".
                            if (fileLoadedFromModbusDevice)
                            {
                                Reg reg = registers[String.Format("TO{0}_CFG", i + 1)];
                                UInt16 val = Convert.ToUInt16(reg.value.ToString());
                                val++;
                                reg.value = val;
                                reg.status = RegisterStatus.Changed;
                                registers[String.Format("TO{0}_CFG", i + 1)] = reg;
                            }
                            (controls.Find(String.Format("AO{0}CfgLbl", i), true)[0] as Label).Text = names[Convert.ToUInt16(registers[String.Format("TO{0}_CFG", i + 1)].value.ToString()) - 1];

                            // ACI values are shown only for files that are not from a Modbus
                            // device, with one decimal, so 2 reads "2.0".
                            if (!fileLoadedFromModbusDevice)
                            {
                                float val2 = Convert.ToSingle(registers[String.Format("ACI{0}", i + 1)].value);
                                (controls.Find(String.Format("ACI{0}", i + 1), true)[0] as TextBox).Text = val2.ToString("0.0");
                            }
                        }
                        (controls.Find(String.Format("watchdog"), true)[0] as TextBox).Text = registers["WATCHDOG_TIME_CFG"].value.ToString();
                        return;
                    case (int)Page.Communication:
                        // Modbus files hold the rate divided by 10, so it is multiplied back and
                        // marked Changed: 1920 becomes 19200. Values from BACnet files are shown
                        // as they are.
                        int tmp = Convert.ToInt32(registers["USER_BAUDRATE"].value.ToString());
                        if (fileLoadedFromModbusDevice)
                        {
                            tmp *= 10;

                            Reg reg = registers["USER_BAUDRATE"];
                            reg.value = tmp;
                            reg.status = RegisterStatus.Changed;
                            registers["USER_BAUDRATE"] = reg;
                        }
                        (controls.Find("USER_BAUDRATE", true)[0] as TextBox).Text = tmp.ToString();

                        // Copies the mirrored network strings from bacnetSpecialRegisters into the
                        // writable IP, MASK, GATEWAY, HTTP_PORT and UDP_PORT registers, marks each
                        // Changed, and shows the same text in the boxes.
                        if (isIpModule)
                        {
                            Reg reg = registers["IP"];
                            reg.value = bacnetSpecialRegisters["IP"].value.ToString();
                            reg.status = RegisterStatus.Changed;
                            registers["IP"] = reg;

                            reg = registers["MASK"];
                            reg.value = bacnetSpecialRegisters["SN"].value.ToString();
                            reg.status = RegisterStatus.Changed;
                            registers["MASK"] = reg;

                            reg = registers["GATEWAY"];
                            reg.value = bacnetSpecialRegisters["GW"].value.ToString();
                            reg.status = RegisterStatus.Changed;
                            registers["GATEWAY"] = reg;

                            reg = registers["HTTP_PORT"];
                            reg.value = bacnetSpecialRegisters["HP"].value.ToString();
                            reg.status = RegisterStatus.Changed;
                            registers["HTTP_PORT"] = reg;

                            reg = registers["UDP_PORT"];
                            reg.value = bacnetSpecialRegisters["BP"].value.ToString();
                            reg.status = RegisterStatus.Changed;
                            registers["UDP_PORT"] = reg;

                            (controls.Find("IP", true)[0] as TextBox).Text = bacnetSpecialRegisters["IP"].value.ToString();
                            (controls.Find("MASK", true)[0] as TextBox).Text = bacnetSpecialRegisters["SN"].value.ToString();
                            (controls.Find("GATEWAY", true)[0] as TextBox).Text = bacnetSpecialRegisters["GW"].value.ToString();
                            (controls.Find("HTTP_PORT", true)[0] as TextBox).Text = bacnetSpecialRegisters["HP"].value.ToString();
                            (controls.Find("UDP_PORT", true)[0] as TextBox).Text = bacnetSpecialRegisters["BP"].value.ToString();
                        }
                        return;
                }
            }
            silentUpdate = false;
        }
        #endregion
    }
}
