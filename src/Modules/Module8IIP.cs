/*
 * Extends the 8I module with an IP Configuration tab showing network, Modbus TCP and BACnet
 * settings. The settings are held partly in string-keyed special registers and partly in plain
 * registers inherited from the base class. For USB and TCP links the constructors first register
 * the special registers, then build the tab, then attach the DHCP controls through
 * CreateDHCPModule. Editing works in three steps: entering a box marks its register Blocked,
 * leaving it with new text stores that text and marks it Changed, and Reload Settings writes
 * everything if needed and then reloads the module. updateControls and updateControlsPageByPage
 * copy register values back into the controls while silentUpdate is set, and readControls collects
 * edits through ReadSpecialControls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MixConfigurator.Communication;
using System.IO.Ports;
using System.Threading;
using System.Drawing;
using System.IO.BACnet;
using System.Net.Sockets;
using MixConfigurator.Widgets.Components;

namespace MixConfigurator.Modules
{
    /// <summary>
    /// Adds IP-specific registers and controls on top of Module8I. DHCP and open-sockets controls
    /// are shown or hidden according to the firmware version reported by the device.
    /// </summary>
    public class Module8IIP : Module8I
    {
        /// <summary>
        /// Set after the first refresh of the special page, so updateControls computes the
        /// Modbus-error checkbox state only once. updateControlsPageByPage ignores this flag and
        /// recomputes that state every time.
        /// </summary>
        private bool doOnce = false;
        /// <summary>
        /// Hides the inherited version member. Both refresh methods declare a local of the same
        /// name from GetFirmwareVersion, so inside them this field is shadowed.
        /// </summary>
        private new System.Version version = new System.Version();

        /// <summary>
        /// A single threshold for both the DHCP controls and the open-sockets controls. A device
        /// reporting 6.9 has them hidden; one reporting 7.0 or later has them shown.
        /// </summary>
        private System.Version lowestFirmwareVersionWithDHCP = new System.Version("7.0");

        /// <summary>
        /// Page number of the IP settings. updateControls refreshes the IP tab only when it is
        /// called with this page, and the value is also passed to CreateDHCPModule.
        /// </summary>
        private int specialRegisterPage = 2;

        /// <summary>
        /// Order is register keys, then the tab, then the DHCP controls. CreateDHCPModule receives
        /// the names of the reload button and the info label that createSpecialControls creates.
        /// </summary>
        public Module8IIP(USB usb) : base(usb, true) {
            createSpecialRegisters();
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "2");
        }


        /// <summary>
        /// addr is passed to the base together with the TCP link; otherwise this matches the USB
        /// constructor step for step.
        /// </summary>
        public Module8IIP(Byte addr, TCP tcp) : base(addr, tcp, true)
        {
            createSpecialRegisters();
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "2");
        }

        /// <summary>
        /// Does not call createSpecialRegisters. It passes the reloadSettings and
        /// reloadSettingsInfoLabel names instead of the IP tab's names. createSpecialControls still
        /// builds the IP tab only when devInterface is TCP or USB.
        /// </summary>
        public Module8IIP(BacNode type, BacnetClient comm) : base(type, comm, true) {
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettings", "reloadSettingsInfoLabel", specialRegisterPage, "2");
        }
         
        /// <summary>
        /// Fixed identifier for this module type, available without an instance.
        /// </summary>
        public static Byte getId()
        {
            return 0x5B;
        }

        public override string getName()
        {
            return "8I-IP";
        }
        /// <summary>
        /// Returns the same text as getName, but can be called without an instance.
        /// </summary>
        public static string getStaticString()
        {
            return "8I-IP";
        }

        /// <summary>
        /// Nothing is registered when devInterface is None. MODBUS_DEVICE_ADDRESS goes into the
        /// plain register table as a read-only 16-bit entry; the other keys go into
        /// specialRegisters.
        /// </summary>
        protected void createSpecialRegisters()
        {
            // Each special register key is also the Name of the control that shows it. This is how
            // textBoxEnter, textBoxLeave and the refresh loops pair a register with its control,
            // through controls.Find(name, true)[0]. CF is set through the indexer rather than Add,
            // so an existing CF entry is replaced instead of being added again.
            if (devInterface != DeviceInterface.None)
            {
                //Modbus Address
                registers.Add("MODBUS_DEVICE_ADDRESS", new Reg(2, 1, RegisterSize.u16, RegisterType.RO, null));
                //IP value (32bit = 4 x (8bit unsigned) )
                specialRegisters.Add("IP", new SpecialReg(2));
                //Subnet mask
                specialRegisters.Add("SN", new SpecialReg(2));
                //Gateway
                specialRegisters.Add("GW", new SpecialReg(2));
                //Mac Address
                specialRegisters.Add("MAC", new SpecialReg(2));
                //Modbus Port
                specialRegisters.Add("MP", new SpecialReg(2));
                //Http Port
                specialRegisters.Add("HP", new SpecialReg(2));
                //CT-time inactivity of the socket
                specialRegisters.Add("CT", new SpecialReg(2));
                //RT-RS485 timeout
                specialRegisters.Add("RT", new SpecialReg(2));
                //Bacnet Port
                specialRegisters.Add("BP", new SpecialReg(2));
                //Checkfield
                specialRegisters["CF"] = new SpecialReg(2);
            }
        }

        /// <summary>
        /// Builds the tab as a three-column table: labels in column 0, inputs in column 1, and the
        /// reload info label in column 2. rowNumber is a running row cursor. Each label goes into
        /// the current row and its input into the same row with a post-increment, so one
        /// label-and-input pair uses one row. The DHCP, open-sockets and Modbus-error helpers
        /// either take the cursor by ref or return it, so their rows stay in order.
        /// </summary>
        protected void createSpecialControls()
        {
            // Find searches all child controls for the base class's tab control by name; indexing
            // [0] throws if nothing is found.
            TabControl tabControl = ((TabControl)GetControls().Controls.Find("TabControl", true)[0]);
            // For any other interface no tab is built. The refresh and read methods test the same
            // condition before they look up these controls.
            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                // Row cursor shared with the helper methods called below.
                int rowNumber = 0;

                TabPage tp = new FocusableTabPage();
                tp.Name = "tpNETCONFIG";
                tp.Text = "IP Configuration";
                tabControl.TabPages.Add(tp);

                TableLayoutPanel tlpNETCONFIG = new FocusableTableLayoutPanel();
                tlpNETCONFIG.Name = "tlpNETCONFIG";
                tlpNETCONFIG.AutoSize = true;
                // Three columns: label, input, and the info label next to the reload button.
                tlpNETCONFIG.ColumnCount = 3;
                for (var i = 0; i < tlpNETCONFIG.ColumnCount; i++)
                {
                    tlpNETCONFIG.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                }
                tlpNETCONFIG.Padding = new Padding(10);
                tlpNETCONFIG.Location = new System.Drawing.Point(0, 0);
                // Each of the 16 preset rows sizes itself to its content through an AutoSize row
                // style.
                tlpNETCONFIG.RowCount = 16;
                for (var i = 0; i < tlpNETCONFIG.RowCount; i++)
                {
                    tlpNETCONFIG.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                }

                Label labelDesc = new Label() {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Text = "Network Configuration",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                // Section headers span the label and input columns.
                tlpNETCONFIG.SetColumnSpan(labelDesc, 2);
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber++);

                // DHCP rows come straight after the header; the helper moves rowNumber forward
                // through the ref parameter.
                CreateDHCPControls(tlpNETCONFIG, ref rowNumber);


                    labelDesc = new Label()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Text = "Ip Address",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber);
                // Editable fields use BackColorChangingTextBox and the shared Enter/Leave
                // handlers. Name must equal the special register key (IP here) because those
                // handlers find the register by tb.Name.
                TextBox textbox = new BackColorChangingTextBox()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    ReadOnly = false,
                    Name = "IP",
                    Text = "192.168.1.123",
                    MaxLength = 15
                };
                // Enter blocks the register and saves the current text; Leave records an edit only
                // when the text differs from what was saved.
                textbox.Enter += new EventHandler(textBoxEnter);
                textbox.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(textbox, 1, rowNumber++);

                labelDesc = new Label()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Text = "Mask",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber);
                // Same pattern as the IP box, keyed SN.
                textbox = new BackColorChangingTextBox()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Name = "SN",
                    Text = "255.255.255.0",
                    MaxLength = 15
                };
                textbox.Enter += new EventHandler(textBoxEnter);
                textbox.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(textbox, 1, rowNumber++);

                labelDesc = new Label()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Text = "Gateway",
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber);
                // Same pattern, keyed GW.
                textbox = new BackColorChangingTextBox()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Name = "GW",
                    Text = "192.168.1.1",
                    MaxLength = 15
                };
                textbox.Enter += new EventHandler(textBoxEnter);
                textbox.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(textbox, 1, rowNumber++);

                labelDesc = new Label()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Text = "MAC Address",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber);
                // A plain read-only TextBox with no Enter/Leave handlers. The MAC register is
                // displayed by the refresh loops but is never marked Changed from this tab.
                TextBox txtLabel = new TextBox()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Name = "MAC",
                    Text = "00:1E:C0:AF:8E:D1",
                    ReadOnly = true,
                };
                tlpNETCONFIG.Controls.Add(txtLabel, 1, rowNumber++);

                labelDesc = new Label()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Text = "Http Port",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber);
                // MaxLength 5 allows up to five characters, enough for 65535. textBoxLeave stores
                // the text as typed, without parsing it.
                textbox = new BackColorChangingTextBox()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Name = "HP",
                    Text = "80",
                    MaxLength = 5
                };
                textbox.Enter += new EventHandler(textBoxEnter);
                textbox.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(textbox, 1, rowNumber++);

                labelDesc = new Label()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    TextAlign = ContentAlignment.MiddleCenter
                };
                // A label with no text, used as an empty spacer row.
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber++);

                labelDesc = new Label()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Text = "Protocol Type",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber);
                // ProtocolType is not a special register key. updateControls fills it by decoding
                // CFG_PROTOCOL_TYPE, so the refresh loops over special registers never touch it.
                txtLabel = new TextBox()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Name = "ProtocolType",
                    Text = "Unknown",
                    ReadOnly = true,
                };
                tlpNETCONFIG.Controls.Add(txtLabel, 1, rowNumber++);

                labelDesc = new Label()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    TextAlign = ContentAlignment.MiddleCenter
                };
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber++);

                labelDesc = new Label()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Text = "Modbus Configuration",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                tlpNETCONFIG.SetColumnSpan(labelDesc, 2);
                // Header row spanning two columns, like the network header.
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber++);
                labelDesc = new Label()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Text = "Modbus TCP Port",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber);
                // Modbus TCP port, keyed MP, with the same Enter/Leave wiring as the other
                // editable boxes.
                textbox = new BackColorChangingTextBox()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Name = "MP",
                    Text = "502",
                    MaxLength = 5
                };
                textbox.Enter += new EventHandler(textBoxEnter);
                textbox.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(textbox, 1, rowNumber++);

                // All three arguments are passed by ref, so the helper can add rows and move
                // rowNumber forward.
                CreateOpenSocketsControls(ref labelDesc, ref tlpNETCONFIG, ref rowNumber);


                labelDesc = new Label()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Text = "Modbus Address",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber);
                // A plain read-only box that is not a special register. The refresh methods fill
                // it from MODBUS_DEVICE_ADDRESS, and it has no handlers, so it cannot be edited
                // here.
                textbox = new TextBox()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Name = "deviceModbusAddress",
                    Text = "1",
                    MaxLength = 3,
                    ReadOnly = true
                };
                tlpNETCONFIG.Controls.Add(textbox, 1, rowNumber++);

                labelDesc = new Label()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Text = "Modbus TCP Timeout [s]",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber);
                // Keyed CT; the label gives the unit as seconds. The value is stored as text by
                // textBoxLeave.
                textbox = new BackColorChangingTextBox()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Name = "CT",
                    Text = "1000",
                    MaxLength= 10
                };
                textbox.Enter += new EventHandler(textBoxEnter);
                textbox.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(textbox, 1, rowNumber++);

                labelDesc = new Label()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Text = "RS485 Timeout [ms]",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber);
                // Keyed RT; the label gives the unit as milliseconds.
                textbox = new BackColorChangingTextBox()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Name = "RT",
                    Text = "1000",
                    MaxLength = 10
                };
                textbox.Enter += new EventHandler(textBoxEnter);
                textbox.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(textbox, 1, rowNumber++);

                // This helper returns the new row cursor instead of taking it by ref.
                rowNumber = CreateModbusErrorCheckbox(tlpNETCONFIG, rowNumber);

                labelDesc = new Label() {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    TextAlign = ContentAlignment.MiddleCenter
                };
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber++);

                labelDesc = new Label()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Text = "BACnet Configuration",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                tlpNETCONFIG.SetColumnSpan(labelDesc, 2);
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber++);
                labelDesc = new Label()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Text = "BACnet Id",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber);
                // Unlike the other editable boxes, this one maps to two plain registers,
                // BACNET_DEVICE_ID_LO and BACNET_DEVICE_ID_HI. It therefore has its own handlers
                // instead of textBoxEnter/textBoxLeave.
                var bacnetIdTextBox = new BackColorChangingTextBox()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Name = "BacnetId",
                    ReadOnly = false,
                    Text = "0"
                };
                // Blocks both halves, because updateControls rewrites this box only when both are
                // OK. Each entry is read, changed and stored back, so the new status is saved in
                // the table whether or not the entry type is a value type.
                bacnetIdTextBox.Enter += new EventHandler((s, e) => {
                    var register = registers["BACNET_DEVICE_ID_LO"];
                    register.status = Module.RegisterStatus.Blocked;
                    registers["BACNET_DEVICE_ID_LO"] = register;
                    register = registers["BACNET_DEVICE_ID_HI"];
                    register.status = Module.RegisterStatus.Blocked;
                    registers["BACNET_DEVICE_ID_HI"] = register;
                });
                // On every leave both halves are marked Changed, whether or not the text changed
                // and whatever silentUpdate is.
                bacnetIdTextBox.Leave += new EventHandler((s, e) => {
                    var registerLo = registers["BACNET_DEVICE_ID_LO"];
                    registerLo.status = Module.RegisterStatus.Changed;
                    var registerHi = registers["BACNET_DEVICE_ID_HI"];
                    registerHi.status = Module.RegisterStatus.Changed;

                    uint value = 0;
                    // TryParse leaves value at 0 for non-numeric or out-of-range text.
                    var isNumber = UInt32.TryParse((s as TextBox).Text, out value);
                    
                    try
                    {
                        // The default id is 826000 plus the DIP address, or 826126 plus it when
                        // the protocol is BACnet slave. Typing exactly the default, or unparsable
                        // text, stores 0xFFFF in both halves; updateControls treats the resulting
                        // 0xFFFFFFFF as "show the default". Example: DIP 5, not a slave, text
                        // 826005 stores 0xFFFF and 0xFFFF.
                        if (value == (isBacNetSlave ? 826126 : 826000) + (UInt16)registers["ADDR_DIP_BACNET"].value || !isNumber)
                        {
                            registerLo.value = (UInt16)0xFFFF;
                            registerHi.value = (UInt16)0xFFFF;
                        }
                        else
                        {
                            // Thrown on purpose to reach the catch, which holds the
                            // split-and-store path. Any other exception raised while checking the
                            // condition also ends up there.
                            throw new Exception();
                        }
                    }
                    catch (Exception)
                    {
                        // Splits the 32-bit id into 16-bit halves. For example, 100000 gives lo
                        // 100000 - 65536 = 34464 and hi 1.
                        registerLo.value = (UInt16)(value & UInt16.MaxValue);
                        registerHi.value = (UInt16)(value >> 16 &  UInt16.MaxValue);
                    }
                    
                    // Both halves are written back so the Changed status and the new values stay
                    // in the table.
                    registers["BACNET_DEVICE_ID_LO"] = registerLo;
                    registers["BACNET_DEVICE_ID_HI"] = registerHi;
                });
                tlpNETCONFIG.Controls.Add(bacnetIdTextBox, 1, rowNumber++);

                labelDesc = new Label()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Text = "BACnet UDP Port",
                    TextAlign = ContentAlignment.MiddleCenter
                };
                tlpNETCONFIG.Controls.Add(labelDesc, 0, rowNumber);
                textbox = new BackColorChangingTextBox()
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Name = "BP",
                    ReadOnly = false,
                    Text = "47808",
                    MaxLength = 10
                };
                textbox.Enter += new EventHandler(textBoxEnter);
                textbox.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(textbox, 1, rowNumber++);

                // Its name must match the one textBoxLeave and the DHCP module look up when they
                // mark the tab as needing a reload.
                Button button = new Button
                {
                    AutoSize = true,
                    Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right,
                    Name = "reloadSettingsIP",
                    Text = "Reload Settings"
                };
                // Reloading needs the current values written first. When online mode is off, the
                // user can approve a full read/write pass; if the user declines or the worker is
                // busy, the handler returns before reloadModule.
                button.Click += new EventHandler((s, e) =>
                {
                    if (!onlineSwitch.Checked)
                    {
                        if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            if (!readWriteWorker.IsBusy)
                            {
                                // Starts READ_WRITE_ALL on the background worker, then pauses the
                                // calling thread for 100 ms before going on to reloadModule below.
                                readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                                Thread.Sleep(100);
                            }
                            else
                            {
                                MessageBox.Show("Another read/write operation in progress. Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Reload module action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                    }
                    // After the reload, the red edit markers set by textBoxLeave are cleared: text
                    // boxes turn black, the button drops its warning text, and the info label is
                    // emptied.
                    reloadModule();
                    foreach (var c in tlpNETCONFIG.Controls)
                    {
                        if(c is TextBox)
                            (c as TextBox).ForeColor = Color.Black;
                    }
                    (s as Button).Text = "Reload Settings";
                    (s as Button).ForeColor = Color.Black;
                    ((Label)GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0]).Text = String.Empty; ;
                });
                // The button and its info label share a row, with the label in the third column.
                tlpNETCONFIG.Controls.Add(button, 1, rowNumber);
                // Named reloadIPSettingsInfoLabel, which textBoxLeave and the reload handler use
                // to set and clear the warning text.
                Label useInfoIPTab = new Label
                {
                    AutoSize = true,
                    Anchor = System.Windows.Forms.AnchorStyles.Left,
                    Name = "reloadIPSettingsInfoLabel",
                    Text = String.Empty,
                    ForeColor = Color.Red
                };
                tlpNETCONFIG.Controls.Add(useInfoIPTab, 2, rowNumber++);

                tp.Controls.Add(tlpNETCONFIG);
            }
        }

       

        /// <summary>
        /// Blocked status stops updateControls from overwriting the box while the user types, since
        /// it copies only registers whose status is OK. The text at entry goes into the single
        /// oldValue field, which textBoxLeave compares against when focus moves away.
        /// </summary>
        void textBoxEnter(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            SpecialReg value = specialRegisters[tb.Name];
            value.status = Module.RegisterStatus.Blocked;
            specialRegisters[tb.Name] = value;
            oldValue = tb.Text;
        }

        void textBoxLeave(object sender, EventArgs e)
        {
            // Returns at once during programmatic refreshes, so a box updated by code is never
            // treated as a user edit.
            if (silentUpdate)
            {
                return;
            }
            TextBox tb = sender as TextBox;
            // Only a real change is recorded: the raw text becomes the register value, unparsed,
            // with status Changed.
            if (!tb.Text.Equals(oldValue))
            {
                SpecialReg value = specialRegisters[tb.Name];
                value.status = Module.RegisterStatus.Changed;
                value.value = tb.Text;
                specialRegisters[tb.Name] = value;
                // Red text on the box, a red warning on the button and the info message show that
                // a reload is needed after writing; the Reload Settings handler resets all three.
                tb.ForeColor = Color.Red;
                Control.ControlCollection controls = GetControls().Controls;
                ((Button)controls.Find("reloadSettingsIP", true)[0]).ForeColor = Color.Red;
                ((Button)controls.Find("reloadSettingsIP", true)[0]).Text = "! Reload Settings !";
                ((Label)GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0]).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
            }
        }

        /// <summary>
        /// Unlike updateControls, this refresh copies every non-null special register into its
        /// control whatever its status, and it re-evaluates the Modbus-error checkbox each time.
        /// silentUpdate stays set for the whole refresh so textBoxLeave ignores it.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            base.updateControlsPageByPage(page);
            silentUpdate = true;
            // Comparisons use System.Version ordering, so 6.9 is below 7.0 and 7.1 is at or above
            // it.
            var version = GetFirmwareVersion();
            // Visibility is updated for every interface, before the TCP/USB check.
            ChangeOpenSocketsVisibility(version >= lowestFirmwareVersionWithDHCP);
            ChangeDHCPVisibility(version >= lowestFirmwareVersionWithDHCP);
            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                Control.ControlCollection controls = GetControls().Controls;

                //work around before we resolve how to use resourceManager
                sendModbusErrors.Enabled = version >= new System.Version("4.0") ? true : false;

                foreach (string name in new List<string>(specialRegisters.Keys))
                {
                    if (specialRegisters[name].value != null)
                    {
                        // Each key is matched to the control of the same name; text boxes take the
                        // value's string form.
                        if (controls.Find(name, true)[0] is TextBox)
                        {
                            ((TextBox)controls.Find(name, true)[0]).Text = specialRegisters[name].value.ToString();
                        }
                        else if (controls.Find(name, true)[0] is CheckBox)
                        {
                            // DHCP checkboxes are checked only for the value 2; any other value
                            // unchecks them.
                            if (name.Contains("DHCP"))
                            {
                                if (specialRegisters[name].value.ToString() == "2")
                                {
                                    ((CheckBox)controls.Find(name, true)[0]).Checked = true;
                                }
                                else if (specialRegisters[name].value.ToString() != "2")
                                {
                                    ((CheckBox)controls.Find(name, true)[0]).Checked = false;
                                }
                            }
                            else 
                            {
                                // Other checkboxes use 1 for checked and 0 for unchecked; any
                                // other value leaves the box as it was.
                                if (specialRegisters[name].value.ToString() == "1")
                                {
                                    ((CheckBox)controls.Find(name, true)[0]).Checked = true;
                                }
                                else if (specialRegisters[name].value.ToString() == "0")
                                {
                                    ((CheckBox)controls.Find(name, true)[0]).Checked = false;
                                }
                            }
                            
                        }
                    }
                }
                // Both are plain registers, each shown only once it has a value. The counter box
                // shows the register value, a slash, then the FREE_MODBUS_TCP_SOCKETS_COUNTER
                // field; for example, 2 and 4 give 2/4.
                if (registers["MODBUS_DEVICE_ADDRESS"].value != null)
                    ((TextBox)controls.Find("deviceModbusAddress", true)[0]).Text = registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                if (registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value != null)
                    ((TextBox)controls.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0]).Text =
                        registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();
            }
            // Cleared only after every control has been set.
            silentUpdate = false;
        }

        /// <summary>
        /// Refreshes the IP tab only for specialRegisterPage. Only registers whose status is OK are
        /// copied, so boxes that textBoxEnter marked Blocked or textBoxLeave marked Changed keep
        /// the user's text until their register is OK again.
        /// </summary>
        protected override void updateControls(Int32 pageId)
        {
            base.updateControls(pageId);
            silentUpdate = true;
            var version = GetFirmwareVersion();
            ChangeOpenSocketsVisibility(version >= lowestFirmwareVersionWithDHCP);
            ChangeDHCPVisibility(version >= lowestFirmwareVersionWithDHCP);
            // Firmware-based visibility above runs for every page; everything below applies only
            // to the special page.
            if (pageId == specialRegisterPage)
            {
                if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
                {
                    Control.ControlCollection controls = GetControls().Controls;

                    // The Modbus-error checkbox state is worked out on the first refresh of this
                    // page only.
                    if(!doOnce) //check only once
                    {
                        //work around before we resolve how to use resourceManager
                        sendModbusErrors.Enabled = version >= new System.Version("4.0") ? true : false;
                        doOnce = true;
                    }

                    foreach (string name in new List<string>(specialRegisters.Keys))
                    {
                        // Both a value and OK status are needed here; updateControlsPageByPage
                        // requires only the value.
                        if (specialRegisters[name].value != null && specialRegisters[name].status == Module.RegisterStatus.OK)
                        {
                            if (controls.Find(name, true)[0] is TextBox)
                            {
                                ((TextBox)controls.Find(name, true)[0]).Text = specialRegisters[name].value.ToString();
                            }
                            else if (controls.Find(name, true)[0] is CheckBox)
                            {
                                if (name.Contains("DHCP"))
                                {
                                    if (specialRegisters[name].value.ToString() == "2")
                                    {
                                        ((CheckBox)controls.Find(name, true)[0]).Checked = true;
                                    }
                                    else if (specialRegisters[name].value.ToString() != "2")
                                    {
                                        ((CheckBox)controls.Find(name, true)[0]).Checked = false;
                                    }
                                }
                                else
                                {
                                    if (specialRegisters[name].value.ToString() == "1")
                                    {
                                        ((CheckBox)controls.Find(name, true)[0]).Checked = true;
                                    }
                                    else if (specialRegisters[name].value.ToString() == "0")
                                    {
                                        ((CheckBox)controls.Find(name, true)[0]).Checked = false;
                                    }
                                }
                            }
                        }
                    }
                    ((TextBox)controls.Find("deviceModbusAddress", true)[0]).Text =
                        registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                    ((TextBox)controls.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0]).Text =
                        registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();
                    // string.Format applied to this interpolated key gives back the same text, so
                    // the lookups below use CFG_PROTOCOL_TYPE.
                    var key = "CFG_PROTOCOL_TYPE";
                    if (registers[string.Format($@"{key}")].value != null)
                    {
                        // The protocol type is in bits 3 and 4, read as (protocol >> 3) & 3. For
                        // example, 0x18 gives 3 (BACnet slave), 0x08 gives 1 (BACnet), and 0x10
                        // gives 2 (Modbus ASCII).
                        UInt16 protocol = (UInt16)registers[string.Format($@"{key}")].value;
                        // Reset before the switch so that only case 3 leaves it true. The
                        // default-id display below and the BacnetId leave handler both read it.
                        isBacNetSlave = false;
                        string protocolTypeString = "";
                        int protocolType = (protocol) >> 3 & 3;
                        switch (protocolType)
                        {
                            case 0:
                                protocolTypeString = "Modbus RTU";
                                break;
                            case 1:
                                protocolTypeString = "BACnet";
                                break;
                            case 2:
                                protocolTypeString = "Modbus ASCII";
                                break;
                            case 3:
                                protocolTypeString = "BACnet";
                                isBacNetSlave = true;
                                break;
                            // Masking with 3 keeps the switch input in 0..3, so this branch is not
                            // reached.
                            default:
                                protocolTypeString = "Unknown";
                                break;
                        }
                        ((TextBox)controls.Find($@"ProtocolType", true)[0]).Text = protocolTypeString;
                    }
                    // The id is shown only when both halves are OK, so an edit in progress
                    // (Blocked) or a pending write (Changed) is not overwritten.
                    if (registers[string.Format($@"BACNET_DEVICE_ID_LO")].status == Module.RegisterStatus.OK
                        && registers[string.Format($@"BACNET_DEVICE_ID_HI")].status == Module.RegisterStatus.OK)
                    {
                        // Rebuilds the id from its halves. For example, hi 12 and lo 38454 give 12
                        // * 65536 + 38454 = 824886.
                        uint receivedId = ((uint)(UInt16)registers[string.Format($@"BACNET_DEVICE_ID_HI")].value) << 16
                            | ((uint)(UInt16)registers[string.Format($@"BACNET_DEVICE_ID_LO")].value);
                        // All ones is the marker the leave handler writes for "use the default",
                        // so the computed default is shown instead. For example, DIP 5 on a BACnet
                        // slave shows 826131. isBacNetSlave was set from the protocol register
                        // earlier in this same pass if that register had a value.
                        if (receivedId == 0xFFFFFFFF) {
                            var addressTextBox = ((TextBox)controls.Find($@"BacnetId", true)[0]);
                            var value = (uint)((isBacNetSlave ? 826126 : 826000) + (UInt16)registers[string.Format($@"ADDR_DIP_BACNET")].value);
                            addressTextBox.Text = value.ToString();
                        }
                        else
                        {
                            ((TextBox)controls.Find($@"BacnetId", true)[0]).Text = receivedId.ToString();
                        }
                    }
                }
            }
            // Cleared at the end of the refresh, whichever page was handled.
            silentUpdate = false;
        }

        /// <summary>
        /// The base class reads its controls first. Then, only where the IP tab exists (TCP or
        /// USB), the special controls are read through ReadSpecialControls.
        /// </summary>
        protected override void readControls()
        {
            base.readControls();
            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                Control.ControlCollection controls = GetControls().Controls;

                ReadSpecialControls();
            }
        }
    }
}
