/*
 * Builds and drives the network configuration tab for a 4TO-H-IP module, on top of the behaviour
 * inherited from Module4TOH. The constructors register the extra network registers, build the tab
 * and hook up the DHCP part, in that order. Text boxes are matched to entries in specialRegisters
 * by control name: entering a box blocks its register, and leaving it with a new value marks the
 * register Changed. The update methods write register values back into the controls while
 * silentUpdate is set, so those writes are not taken as user edits. readControls passes edited
 * values back through ReadSpecialControls, and a reload action is needed before changed network
 * settings take effect.
 */
using System;
using System.Collections.Generic;
using System.IO.BACnet;
using System.Windows.Forms;
using MixConfigurator.Communication;
using MixConfigurator.Widgets.Components;

namespace MixConfigurator.Modules
{
    /// <summary>
    /// Each special register key created here must match the Name of a control on the tab, because
    /// lookups by name index the first match and fail when none exists.
    /// </summary>
    public class Module4TOHIP : Module4TOH
    {
        //lowest firmware version of FW descriptor for content of controls in tpNETCONFIG
        private Version lowestFirmwareVersionWithDHCP = new Version(7, 0);
        /// <summary>
        /// Page passed to CreateDHCPModule; it matches the "case 2" special-register branch of
        /// updateControls.
        /// </summary>
        private int specialRegisterPage = 2;

        /// <summary>
        /// Registers must exist before the controls are built, and the controls must exist before
        /// CreateDHCPModule, which is given the reload button and info label names created in
        /// createSpecialControls.
        /// </summary>
        public Module4TOHIP(USB usb) : base(usb, true)
        {
            createSpecialRegisters();
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "2");
        }

        /// <summary>
        /// Same setup sequence as the USB constructor, used for a module reached through a TCP
        /// connection at the given address.
        /// </summary>
        public Module4TOHIP(byte addr, TCP tcp) : base(addr, tcp, true)
        {
            createSpecialRegisters();
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "2");
        }

        /// <summary>
        /// No special registers are created here, and CreateDHCPModule gets the "reloadSettings"
        /// names rather than the IP-specific ones that createSpecialControls uses.
        /// </summary>
        public Module4TOHIP(BacNode type, BacnetClient comm) : base(type, comm, true)
        {
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettings", "reloadSettingsInfoLabel", specialRegisterPage, "2");
        }


        /// <summary>
        /// Hides the base static with "new", so the result depends on the static type used for the
        /// call.
        /// </summary>
        public new static byte getId()
        {
            return 97;
        }

        public override string getName()
        {
            return "4TO-H-IP";
        }

        public static new string getStaticString()
        {
            return "4TO-H-IP";
        }

        /// <summary>
        /// Runs only when the interface is not BACnet. IP, SN, GW, MAC, MP, HP, CT, RT and BP match
        /// the Name of a text box built in createSpecialControls, which is how textBoxEnter,
        /// textBoxLeave and the update loops find them.
        /// </summary>
        protected void createSpecialRegisters()
        {
            if (devInterface != DeviceInterface.BACNET)
            {
                registers.Add("MODBUS_DEVICE_ADDRESS", new Reg(2, 1, RegisterSize.u16, RegisterType.RO, null, false));
                specialRegisters.Add("IP", new SpecialReg(2));
                specialRegisters.Add("SN", new SpecialReg(2));
                specialRegisters.Add("GW", new SpecialReg(2));
                specialRegisters.Add("MAC", new SpecialReg(2));
                specialRegisters.Add("MP", new SpecialReg(2));
                specialRegisters.Add("HP", new SpecialReg(2));
                specialRegisters.Add("CT", new SpecialReg(2));
                specialRegisters.Add("RT", new SpecialReg(2));
                specialRegisters.Add("BP", new SpecialReg(2));
                // CF is assigned by key rather than added, so an entry already present under that
                // key is replaced instead of being added twice.
                specialRegisters["CF"] = new SpecialReg(2);
            }
        }

        /// <summary>
        /// Builds the tab only for TCP or USB interfaces. Rows are filled top to bottom with y as
        /// the running row index: a label goes in column 0 at row y, its input goes in column 1,
        /// and then y is incremented. When isBacnetModule is set, editable fields become read-only
        /// and are filled from bacDevice, and the Modbus-only rows are left out.
        /// </summary>
        protected void createSpecialControls()
        {
            var controls = GetControls();
            // Takes the first control named "TabControl" anywhere in the module's control tree;
            // indexing [0] throws if there is none.
            var tabControl = controls.Controls.Find("TabControl", true)[0] as TabControl;
            if (devInterface == DeviceInterface.TCP ||
                devInterface == DeviceInterface.USB)
            {
                int y = 0;
                /*
                 * Create Net configuration tab
                 */
                var tpNETCONFIG = new FocusableTabPage();
                tpNETCONFIG.Name = "tpNETCONFIG";
                tpNETCONFIG.Text = isBacnetModule ? "IP Information" : "IP Configuration";
                tabControl.TabPages.Add(tpNETCONFIG);
                //table panel for (label)(input)(button) items
                TableLayoutPanel tlpNETCONFIG = new FocusableTableLayoutPanel();
                tlpNETCONFIG.Name = "tlpNETCONFIG";
                tlpNETCONFIG.AutoSize = true;
                tlpNETCONFIG.ColumnCount = 3;
                // One AutoSize column style per column so the label, input and button columns size
                // to their content.
                for (int i = 0; i < tlpNETCONFIG.ColumnCount; ++i)
                    tlpNETCONFIG.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                tlpNETCONFIG.Padding = new Padding(10);
                tlpNETCONFIG.Location = new System.Drawing.Point(0, 0);
                // Sixteen AutoSize row styles are added up front; rows placed past this count fall
                // outside these styles.
                tlpNETCONFIG.RowCount = 16;
                for (int i = 0; i < tlpNETCONFIG.RowCount; ++i)
                    tlpNETCONFIG.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                //network configuration info
                var label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = isBacnetModule ? "Network Information" : "Network Configuration";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                // The heading spans the label and input columns so it sits above both.
                tlpNETCONFIG.SetColumnSpan(label, 2);
                tlpNETCONFIG.Controls.Add(label, 0, y++);

                #region DHCP module

                // Adds the DHCP rows and advances y by reference, so the rows below continue after
                // them.
                CreateDHCPControls(tlpNETCONFIG, ref y);

                #endregion DHCP module

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Ip Address";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, y);
                var input = new BackColorChangingTextBox();
                input.AutoSize = true;
                input.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // BACnet modules only display the address; other modules let the user edit it.
                input.ReadOnly = isBacnetModule ? true : false;
                input.Name = "IP";
                input.Text = "192.168.1.123";
                input.MaxLength = 15;
                // textBoxEnter and textBoxLeave look up specialRegisters by this box's Name, so
                // every box wired to them needs a matching key.
                input.Enter += textBoxEnter;
                input.Leave += textBoxLeave;
                if (isBacnetModule)
                {
                    if (bacDevice.adr != null)
                    {
                        string ipString = String.Empty;
                        for (int i = 0; i < 4; ++i)
                        {
                            ipString += bacDevice.adr.adr[i];
                            if (i != 3)
                                ipString += ".";
                        }
                        input.Text = ipString;
                    }
                }

                tlpNETCONFIG.Controls.Add(input, 1, y++);
                //subnet mask
                if (!isBacnetModule)
                {
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Mask";
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpNETCONFIG.Controls.Add(label, 0, y);
                    input = new BackColorChangingTextBox();
                    input.AutoSize = true;
                    input.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    input.Name = "SN";
                    input.Text = "255.255.255.0";
                    input.MaxLength = 15;
                    input.Enter += textBoxEnter;
                    input.Leave += textBoxLeave;
                    tlpNETCONFIG.Controls.Add(input, 1, y++);
                    //default gateway
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Gateway";
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpNETCONFIG.Controls.Add(label, 0, y);
                    input = new BackColorChangingTextBox();
                    input.AutoSize = true;
                    input.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    input.Name = "GW";
                    input.Text = "192.168.1.1";
                    input.MaxLength = 15;
                    input.Enter += textBoxEnter;
                    input.Leave += textBoxLeave;
                    tlpNETCONFIG.Controls.Add(input, 1, y++);
                    //mac address
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "MAC Address";
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpNETCONFIG.Controls.Add(label, 0, y);
                    // The MAC is a plain read-only TextBox with no enter/leave handlers, so it
                    // only shows the value written by the update methods.
                    var input2 = new TextBox();
                    input2.AutoSize = true;
                    input2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    input2.Name = "MAC";
                    input2.Text = "00:1E:C0:AF:8E:D1";
                    input2.ReadOnly = true;
                    tlpNETCONFIG.Controls.Add(input2, 1, y++);
                    //http port
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Http Port";
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpNETCONFIG.Controls.Add(label, 0, y);
                    input = new BackColorChangingTextBox();
                    input.AutoSize = true;
                    input.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    input.Name = "HP";
                    input.Text = "80";
                    input.MaxLength = 5;
                    input.Enter += textBoxEnter;
                    input.Leave += textBoxLeave;
                    tlpNETCONFIG.Controls.Add(input, 1, y++);
                    // Label with no text, used as an empty spacer row.
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpNETCONFIG.Controls.Add(label, 0, y++);
                }

                //Protocol type
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Protocol Type";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, y);
                var inPT = new TextBox();
                inPT.AutoSize = true;
                inPT.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                inPT.Name = "ProtocolType";
                // For BACnet modules shows "BACnet" plus the transport type; otherwise "Unknown"
                // until updateControls page 2 decodes CFG_PROTOCOL_TYPE.
                inPT.Text = isBacnetModule ? (string.Format("BACnet {0}", bacnetClient.Transport.Type.ToString())) : "Unknown";
                inPT.ReadOnly = true;
                tlpNETCONFIG.Controls.Add(inPT, 1, y++);

                // Modbus section: TCP port, open sockets, device address, timeouts and the error
                // checkbox, only for non-BACnet modules.
                if (!isBacnetModule)
                {
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpNETCONFIG.Controls.Add(label, 0, y++);

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Modbus Configuration";
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpNETCONFIG.SetColumnSpan(label, 2);
                    tlpNETCONFIG.Controls.Add(label, 0, y++);
                    //network configuration info
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Modbus TCP Port";
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpNETCONFIG.Controls.Add(label, 0, y);
                    input = new BackColorChangingTextBox();
                    input.AutoSize = true;
                    input.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    input.Name = "MP";
                    input.Text = "502";
                    input.MaxLength = 5;
                    input.Enter += textBoxEnter;
                    input.Leave += textBoxLeave;
                    tlpNETCONFIG.Controls.Add(input, 1, y++);

                    #region Open Sockets module

                    // Passes the label, table and row index by reference, so y continues after the
                    // rows this call adds.
                    CreateOpenSocketsControls(ref label, ref tlpNETCONFIG, ref y);

                    #endregion Open Sockets module

                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Modbus Address";
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpNETCONFIG.Controls.Add(label, 0, y);
                    var input3 = new TextBox();
                    input3.AutoSize = true;
                    input3.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    // Named differently from its register because it is filled from
                    // registers["MODBUS_DEVICE_ADDRESS"], not from specialRegisters, and it is
                    // read-only.
                    input3.Name = "deviceModbusAddress";
                    input3.Text = "1";
                    input3.MaxLength = 3;
                    input3.ReadOnly = true;
                    tlpNETCONFIG.Controls.Add(input3, 1, y++);
                    //network configuration info
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "Modbus TCP Timeout [s]";
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpNETCONFIG.Controls.Add(label, 0, y);
                    input = new BackColorChangingTextBox();
                    input.AutoSize = true;
                    input.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    input.Name = "CT";
                    input.Text = "1000";
                    input.MaxLength = 10;
                    input.Enter += textBoxEnter;
                    input.Leave += textBoxLeave;
                    tlpNETCONFIG.Controls.Add(input, 1, y++);
                    //network configuration info
                    label = new Label();
                    label.AutoSize = true;
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    label.Text = "RS485 Timeout [ms]";
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    tlpNETCONFIG.Controls.Add(label, 0, y);
                    input = new BackColorChangingTextBox();
                    input.AutoSize = true;
                    input.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    input.Name = "RT";
                    input.Text = "1000";
                    input.MaxLength = 10;
                    input.Enter += textBoxEnter;
                    input.Leave += textBoxLeave;
                    tlpNETCONFIG.Controls.Add(input, 1, y++);

                    #region Modbus Error checkbox

                    // Returns the next free row index, which replaces y.
                    y = CreateModbusErrorCheckbox(tlpNETCONFIG, y);

                    #endregion Modbus Error checkbox
                }
                // Empty spacer row before the BACnet section.
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, y++);

                /**
                 * BACnet implementation
                 */
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = isBacnetModule ? "BACnet Information" : "BACnet Configuration";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETCONFIG.SetColumnSpan(label, 2);
                tlpNETCONFIG.Controls.Add(label, 0, y++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "BACnet Id";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, y);
                // The BACnet Id uses its own handlers instead of textBoxEnter/textBoxLeave because
                // it maps to two 16-bit entries in registers rather than to one special register.
                inPT = new BackColorChangingTextBox();
                inPT.AutoSize = true;
                inPT.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                inPT.Name = "BacnetId";
                inPT.ReadOnly = isBacnetModule ? true : false;
                inPT.Text = isBacnetModule ? bacDevice.device_id.ToString() : "0";
                inPT.Enter += (s, e) =>
                {
                    // Blocking both halves while the box has focus stops updateControls, which
                    // only refreshes when both statuses are None, from overwriting the text being
                    // typed.
                    var lvalue = registers["BACNET_DEVICE_ID_LO"];
                    lvalue.status = RegisterStatus.Blocked;
                    registers["BACNET_DEVICE_ID_LO"] = lvalue;
                    lvalue = registers["BACNET_DEVICE_ID_HI"];
                    lvalue.status = RegisterStatus.Blocked;
                    registers["BACNET_DEVICE_ID_HI"] = lvalue;
                };
                inPT.Leave += (s, e) =>
                {
                    // Both halves are read out, marked Changed and written back together at the
                    // end, so the pair always stays consistent.
                    var lvalue = registers["BACNET_DEVICE_ID_LO"];
                    lvalue.status = RegisterStatus.Changed;
                    var hvalue = registers["BACNET_DEVICE_ID_HI"];
                    hvalue.status = RegisterStatus.Changed;
                    uint deviceId = 0;
                    var isOK = uint.TryParse((s as TextBox).Text, out deviceId);
                    try
                    {
                        // Entering exactly the default id, 826000 (or 826126 for a BACnet slave)
                        // plus the DIP address, or text that is not a uint, stores 0xFFFF in both
                        // halves; e.g. with DIP 5 on a non-slave, typing 826005 gives
                        // 0xFFFF/0xFFFF. Any other value goes to the catch block below.
                        if ((int)deviceId == (isBacNetSlave ? 826126 : 826000) + (ushort)registers["ADDR_DIP_BACNET"].value || !isOK)
                        {
                            // 0xFFFF in both halves reads back as uint.MaxValue in updateControls,
                            // which then shows the DIP-derived default instead.
                            lvalue.value = (UInt16)0xFFFF;
                            hvalue.value = (UInt16)0xFFFF;
                        }
                        else
                        {
                            throw new Exception();
                        }
                    }
                    catch (Exception)
                    {
                        // Splits the id into low and high 16 bits, e.g. 900000 = 0x000DBBA0 gives
                        // LO 0xBBA0 (48032) and HI 0x000D (13).
                        lvalue.value = (UInt16)(deviceId & 0x0000FFFF);
                        hvalue.value = (UInt16)((deviceId & 0xFFFF0000) >> 16);
                    }
                    registers["BACNET_DEVICE_ID_LO"] = lvalue;
                    registers["BACNET_DEVICE_ID_HI"] = hvalue;
                };
                tlpNETCONFIG.Controls.Add(inPT, 1, y++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "BACnet UDP Port";
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, y);
                input = new BackColorChangingTextBox();
                input.AutoSize = true;
                input.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                input.Name = "BP";
                input.ReadOnly = isBacnetModule ? true : false;
                input.Text = "47808";
                input.MaxLength = 10;
                input.Enter += textBoxEnter;
                input.Leave += textBoxLeave;
                // Address bytes 4 and 5 form a big-endian port number, shown as hex then decimal,
                // e.g. 0xBA, 0xC0 give "BAC0 (47808)".
                if (isBacnetModule)
                {
                    if (bacDevice.adr != null)
                    {
                        var number = (bacDevice.adr.adr[4] << 0x8) + bacDevice.adr.adr[5];
                        var hexValue = number.ToString("X");
                        input.Text = String.Format("{0} ({1})", hexValue, number.ToString());
                    }
                }

                tlpNETCONFIG.Controls.Add(input, 1, y++);

                var reloadSettingsButton = new Button();
                reloadSettingsButton.AutoSize = true;
                reloadSettingsButton.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                reloadSettingsButton.Name = "reloadSettingsIP";
                reloadSettingsButton.Text = "Reload Settings";
                // Reloading expects the device to already hold the edited values, so with online
                // mode off the user is offered a full read/write first.
                reloadSettingsButton.Click += (s, e) =>
                {
                    if (!onlineSwitch.Checked)
                    {
                        var result = MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        if (result == DialogResult.Yes)
                        {
                            // A full read/write starts only when the worker is idle, since a
                            // BackgroundWorker cannot be started twice; if it is busy the reload
                            // is cancelled.
                            if (!readWriteWorker.IsBusy)
                            {
                                readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                                // Short pause after queuing the write before reloadModule runs;
                                // the worker runs asynchronously and is not awaited.
                                System.Threading.Thread.Sleep(100);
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
                    // After the reload, the red edit markers set by textBoxLeave are cleared: text
                    // colours, button caption and the info label.
                    reloadModule();
                    foreach (Control c in tlpNETCONFIG.Controls)
                        if (c is TextBox)
                            (c as TextBox).ForeColor = System.Drawing.Color.Black;
                    (s as Button).Text = "Reload Settings";
                    (s as Button).ForeColor = System.Drawing.Color.Black;
                    (GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0] as Label).Text = String.Empty;
                };
                tlpNETCONFIG.Controls.Add(reloadSettingsButton, 1, y);
                var infoLabel = new Label();
                infoLabel.AutoSize = true;
                infoLabel.Anchor = AnchorStyles.Left;
                infoLabel.Name = "reloadIPSettingsInfoLabel";
                infoLabel.Text = String.Empty;
                infoLabel.ForeColor = System.Drawing.Color.Red;
                tlpNETCONFIG.Controls.Add(infoLabel, 2, y++);
                tpNETCONFIG.Controls.Add(tlpNETCONFIG);
            }
        }

        /// <summary>
        /// Marks the special register for this box as Blocked so the update methods skip it while
        /// it is being edited. The entry is copied out, changed and stored back, so the change
        /// reaches the collection even if SpecialReg is a value type.
        /// </summary>
        private void textBoxEnter(object sender, EventArgs e)
        {
            TextBox text = sender as TextBox;
            SpecialReg newReg = specialRegisters[text.Name];
            newReg.status = RegisterStatus.Blocked;
            specialRegisters[text.Name] = newReg;
            // Kept so textBoxLeave can tell whether the text really changed.
            oldValue = text.Text;
        }

        private void textBoxLeave(object sender, EventArgs e)
        {
            // Leave events raised while the update methods fill controls are ignored, so refreshed
            // values are not taken as user edits.
            if (silentUpdate)
            {
                return;
            }

            TextBox text = sender as TextBox;
            // Only a real change marks the register Changed with the new text and flags the tab in
            // red; unchanged text leaves the register status as it was.
            if (!text.Text.Equals(oldValue))
            {
                SpecialReg newReg = specialRegisters[text.Name];
                newReg.status = RegisterStatus.Changed;
                newReg.value = text.Text;
                specialRegisters[text.Name] = newReg;
                text.ForeColor = System.Drawing.Color.Red;
                var controls = GetControls().Controls;
                (controls.Find("reloadSettingsIP", true)[0] as Button).ForeColor = System.Drawing.Color.Red;
                (controls.Find("reloadSettingsIP", true)[0] as Button).Text = "! Reload Settings !";
                (GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
            }
        }

        /// <summary>
        /// Page-by-page refresh: after the base refresh it updates every special register control
        /// that has a value, whatever its status, then the Modbus address and free sockets fields.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            // The base refresh runs first; silentUpdate is only set for the writes made in this
            // method.
            base.updateControlsPageByPage(page);
            silentUpdate = true;
            Version firmwareVersion = GetFirmwareVersion();
            // Both optional feature groups share the same firmware threshold.
            ChangeOpenSocketsVisibility(firmwareVersion >= lowestFirmwareVersionWithDHCP);
            ChangeDHCPVisibility(firmwareVersion >= lowestFirmwareVersionWithDHCP);
            if (devInterface == DeviceInterface.TCP ||
                devInterface == DeviceInterface.USB)
            {
                var controls = GetControls().Controls;
                if (devInterface != DeviceInterface.BACNET)
                {
                    // Keys are copied to a list so the collection is not enumerated directly while
                    // its entries are read.
                    var keys = new List<string>(specialRegisters.Keys);
                    foreach (string item in keys)
                    {
                        if (specialRegisters[item].value != null)
                        {
                            // Each key is looked up as a control name; indexing [0] throws if the
                            // tab has no control with that name.
                            if (controls.Find(item, true)[0] is TextBox)
                                (controls.Find(item, true)[0] as TextBox).Text = specialRegisters[item].value.ToString();
                            else if (controls.Find(item, true)[0] is CheckBox)
                            {
                                // DHCP checkboxes are ticked only for the value "2" and unticked
                                // for anything else; other checkboxes are ticked for "1", unticked
                                // for "0" and left unchanged for any other value.
                                if (item.Contains("DHCP"))
                                {
                                    if (specialRegisters[item].value.ToString() == "2")
                                    {
                                        (controls.Find(item, true)[0] as CheckBox).Checked = true;
                                    }
                                    else
                                        if (specialRegisters[item].value.ToString() != "2")
                                    {
                                        (controls.Find(item, true)[0] as CheckBox).Checked = false;
                                    }
                                }
                                else if (specialRegisters[item].value.ToString() == "1")
                                {
                                    (controls.Find(item, true)[0] as CheckBox).Checked = true;
                                }
                                else if (specialRegisters[item].value.ToString() == "0")
                                {
                                    (controls.Find(item, true)[0] as CheckBox).Checked = false;
                                }
                            }
                        }
                    }
                }
                if (registers["MODBUS_DEVICE_ADDRESS"].value != null)
                    (controls.Find("deviceModbusAddress", true)[0] as TextBox).Text = registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                // Shown as current value, a slash, then the FREE_MODBUS_TCP_SOCKETS_COUNTER field,
                // e.g. "3/4" for a register value of 3 and a field value of 4.
                if (registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value != null)
                    (controls.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text = registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER;
            }
            // Cleared only at the end, so Leave events raised during any of the writes above are
            // ignored.
            silentUpdate = false;
        }

        /// <summary>
        /// Refreshes one page. Unlike updateControlsPageByPage, it only overwrites controls whose
        /// register status is None, so fields that are Blocked or Changed keep the user's text.
        /// </summary>
        protected override void updateControls(int pageId)
        {
            base.updateControls(pageId);
            silentUpdate = true;
            Version firmwareVersion = GetFirmwareVersion();
            ChangeOpenSocketsVisibility(firmwareVersion >= lowestFirmwareVersionWithDHCP);
            ChangeDHCPVisibility(firmwareVersion >= lowestFirmwareVersionWithDHCP);
            if (devInterface == DeviceInterface.TCP ||
                devInterface == DeviceInterface.USB)
            {
                var controls = GetControls().Controls;
                int index;
                // Only pages 0 and 2 have extra work here; other page ids just get the base
                // refresh.
                switch (pageId)
                {
                    case 0:
                        // ACI1 up to ACI{noOfAO}, e.g. noOfAO 4 gives ACI1 to ACI4; each needs
                        // both a special register and a text box of that name.
                        for (byte i = 1; i <= noOfAO; ++i)
                            if (specialRegisters[String.Format("ACI{0}", i)].status == RegisterStatus.None)
                                (controls.Find(String.Format("ACI{0}", i), true)[0] as TextBox).Text = specialRegisters[String.Format("ACI{0}", i)].value.ToString();
                        break;

                    // Same checkbox rules as updateControlsPageByPage, but only for registers with
                    // status None.
                    case 2: // Special Registers
                        var keys = new List<string>(specialRegisters.Keys);
                        foreach (string item in keys)
                        {
                            if (specialRegisters[item].value != null && specialRegisters[item].status == RegisterStatus.None)
                            {
                                if (controls.Find(item, true)[0] is TextBox)
                                    (controls.Find(item, true)[0] as TextBox).Text = specialRegisters[item].value.ToString();
                                else if (controls.Find(item, true)[0] is CheckBox)
                                {
                                    if (item.Contains("DHCP"))
                                    {
                                        if (specialRegisters[item].value.ToString() == "2")
                                        {
                                            (controls.Find(item, true)[0] as CheckBox).Checked = true;
                                        }
                                        else
                                            if (specialRegisters[item].value.ToString() != "2")
                                        {
                                            (controls.Find(item, true)[0] as CheckBox).Checked = false;
                                        }
                                    }
                                    else if (specialRegisters[item].value.ToString() == "1")
                                    {
                                        (controls.Find(item, true)[0] as CheckBox).Checked = true;
                                    }
                                    else if (specialRegisters[item].value.ToString() == "0")
                                    {
                                        (controls.Find(item, true)[0] as CheckBox).Checked = false;
                                    }
                                }
                            }
                        }
                        (controls.Find("deviceModbusAddress", true)[0] as TextBox).Text = registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                        (controls.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text = registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER;
                        // Decodes the protocol from bits 3 and 4 of CFG_PROTOCOL_TYPE, e.g. 0x18
                        // gives (0x18 >> 3) & 3 = 3, which is BACnet as slave.
                        if (registers[String.Format("CFG_PROTOCOL_TYPE")].value != null)
                        {
                            var protocolType = (ushort)registers[String.Format("CFG_PROTOCOL_TYPE")].value;
                            // Reset before decoding so only case 3 sets it; the BacnetId Leave
                            // handler and the default id below depend on it.
                            isBacNetSlave = false;
                            string protocol = "";
                            index = (protocolType >> 3) & 0x03;
                            switch (index)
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
                                    protocol = "BACnet";
                                    isBacNetSlave = true;
                                    break;
                                default:
                                    protocol = ("Unknown");
                                    break;
                            };
                            (controls.Find(String.Format("ProtocolType"), true)[0] as TextBox).Text = protocol;
                        }
                        // The id is rebuilt only when neither half is being edited, so typing is
                        // not overwritten.
                        if (registers[String.Format("BACNET_DEVICE_ID_LO")].status == RegisterStatus.None &&
                            registers[String.Format("BACNET_DEVICE_ID_HI")].status == RegisterStatus.None)
                        {
                            // Joins HI and LO into one 32-bit id, e.g. HI 13 and LO 48032 give
                            // 900000.
                            var deviceId = (UInt32)((UInt16)registers[String.Format("BACNET_DEVICE_ID_HI")].value << 16) + (UInt16)registers[String.Format("BACNET_DEVICE_ID_LO")].value;
                            // 0xFFFF in both halves means no stored id, so the default is shown:
                            // 826000, or 826126 for a BACnet slave, plus the DIP address, e.g.
                            // 826005 for DIP 5 on a non-slave.
                            if (deviceId == uint.MaxValue)
                            {
                                TextBox bacnetIdTextBox = (controls.Find(String.Format("BacnetId"), true)[0] as TextBox);
                                index = (isBacNetSlave ? 826126 : 826000) + (ushort)registers["ADDR_DIP_BACNET"].value;
                                bacnetIdTextBox.Text = index.ToString();
                            }
                            else
                            {
                                (controls.Find(String.Format("BacnetId"), true)[0] as TextBox).Text = deviceId.ToString();
                            }
                        }
                        break;

                    default:
                        break;
                }
            }
            silentUpdate = false;
        }

        /// <summary>
        /// Runs the base read, then collects the network tab values through ReadSpecialControls
        /// only for TCP or USB interfaces.
        /// </summary>
        protected override void readControls()
        {
            base.readControls();
            if (devInterface == DeviceInterface.TCP ||
                devInterface == DeviceInterface.USB)
            {
                var controls = GetControls().Controls;
                if (devInterface != DeviceInterface.BACNET)
                {
                    ReadSpecialControls();
                }
            }
        }
    }
}
