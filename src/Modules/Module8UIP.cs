/*
 * Extends the 8U module with an "IP Configuration" tab, built only for the TCP and USB
 * connections, where networking, Modbus TCP and BACnet settings are shown and edited. The USB and
 * TCP constructors register the networking special registers, then build the tab, then pass the
 * reload button and info label names to CreateDHCPModule; the BACnet constructor skips both the
 * registers and the tab. Edits go from text boxes into specialRegisters through textBoxEnter and
 * textBoxLeave, which mark entries Blocked and then Changed, and readControls hands them on
 * through ReadSpecialControls. Device values come back through updateControls and
 * updateControlsPageByPage, which hold silentUpdate true while they write to the controls.
 */
using MixConfigurator.Communication;
using MixConfigurator.Widgets.Components;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.BACnet;
using System.Linq;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    /// <summary>
    /// Adds the IP-specific registers, the networking tab and firmware-dependent enabling on top of
    /// Module8U.
    /// </summary>
    public class Module8UIP : Module8U
    {
        private Version version = new Version();
        /// <summary>
        /// Threshold used by both update methods to show the DHCP and open-sockets controls.
        /// System.Version treats the missing build number of "7.0" as lower than any set one, so
        /// firmware 6.9 hides them while 7.0 and 7.0.1 show them.
        /// </summary>
        private Version lowestFirmwareVersionWithDHCP = new Version("7.0");
        /// <summary>
        /// Passed to CreateDHCPModule by every constructor; updateControls handles the networking
        /// special registers under pageId 2, the same number.
        /// </summary>
        private int specialRegisterPage = 2;

        // USB Constructor
        public Module8UIP(USB usb) : base(usb, true)
        {
            // The registers must be added before the tab is built and before CreateDHCPModule
            // runs, since the text box handlers and the update loops index specialRegisters by
            // control name.
            createSpecialRegisters();

            createSpecialControls();
            // Runs after the tab exists and receives the names given to the reload button and info
            // label in createSpecialControls.
            CreateDHCPModule(this.bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", this.specialRegisterPage, "2");
        }

        // TCP Constructor
        public Module8UIP(byte addr, TCP tcp) : base(addr, tcp,true)
        {
            createSpecialRegisters();

            createSpecialControls();
            // Same order as the USB constructor: registers, then controls, then the DHCP module.
            CreateDHCPModule(this.bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", this.specialRegisterPage, "2");
        }

        // BACnet Constructor
        public Module8UIP(BacNode type, BacnetClient comm) : base(type, comm, true)
        {
            // No createSpecialRegisters call here, and createSpecialControls builds nothing for
            // BAC, so the names passed below differ from the IP ones.
            createSpecialControls();
            CreateDHCPModule(this.bacnetId, "reloadSettings", "reloadSettingsInfoLabel", this.specialRegisterPage, "2");
        }

        /// <summary>
        /// The static "new" hides Module8U.getId, so which id a caller gets depends on the static
        /// type it calls through.
        /// </summary>
        public static new byte getId() { return 94; }
        public override String getName() { return "8U-IP"; }
        public static new String getStaticString() { return "8U-IP"; }

        /// <summary>
        /// Adds the Modbus device address register and the networking special registers; does
        /// nothing for the BACnet interface.
        /// </summary>
        protected void createSpecialRegisters()
        {
            // Each special register key must match the Name of a control somewhere under
            // GetControls(), because the update loops index the Find result with [0] and would
            // throw on a missing control.
            if (this.devInterface != DeviceInterface.BAC)
            {
                /*
				 *  ----------- INPUT --------------
				 */
                this.registers.Add("MODBUS_DEVICE_ADDRESS", new Module.Reg(2, (ushort)1, Module.RegisterSize.u16, Module.RegisterType.RO,
                                                    null, false));

                /*
                 *  ----- INPUT - Networking -------
                 */
                this.specialRegisters.Add("IP", new Module.SpecialReg(2, null));
                // IP, SN, GW, HP and MP are the Names of the editable text boxes below, and MAC
                // names the read-only MAC box, so these keys tie each box to its entry.
                this.specialRegisters.Add("SN", new Module.SpecialReg(2, null));
                this.specialRegisters.Add("GW", new Module.SpecialReg(2, null));
                this.specialRegisters.Add("MAC", new Module.SpecialReg(2, null));
                this.specialRegisters.Add("MP", new Module.SpecialReg(2, null));
                this.specialRegisters.Add("HP", new Module.SpecialReg(2, null));
                // Communication:
                this.specialRegisters.Add("CT", new Module.SpecialReg(2, null));
                // CT and RT back the two timeout boxes and BP the BACnet UDP port box.
                this.specialRegisters.Add("RT", new Module.SpecialReg(2, null));
                this.specialRegisters.Add("BP", new Module.SpecialReg(2, null));
                // The indexer assignment, unlike Add, replaces an existing "CF" entry instead of
                // throwing on a duplicate key.
                this.specialRegisters["CF"] = new Module.SpecialReg(2, null);
            }
        }

        /// <summary>
        /// Builds the tab row by row; the counter p is the current row index and is advanced after
        /// the input of each row, so a label in column 0 and its box in column 1 share a row.
        /// </summary>
        protected void createSpecialControls()
        {
            // Finds the first control named "TabControl" anywhere in the module's control tree;
            // indexing [0] throws if none exists.
            TabControl tc = this.GetControls().Controls.Find("TabControl", true)[0] as TabControl;

            // The tab only exists for TCP and USB, so handlers and update code that look up these
            // control names rely on this branch having run.
            if ((devInterface == DeviceInterface.TCP) || (devInterface == DeviceInterface.USB))
            {
                // Helper calls below take p by ref or return it, so their rows are inserted in
                // sequence and p always points at the next free row.
                int p = 0;
                TabPage tpNETCONFIG = new Widgets.Components.FocusableTabPage();
                tpNETCONFIG.Name = "tpNETCONFIG";
                tpNETCONFIG.Text = "IP Configuration";
                tc.TabPages.Add(tpNETCONFIG);


                TableLayoutPanel tlpNETCONFIG = new Widgets.Components.FocusableTableLayoutPanel();
                tlpNETCONFIG.Name = "tlpNETCONFIG";
                tlpNETCONFIG.AutoSize = true;

                // Three auto-sized columns: labels, inputs, and a third column used only by the
                // reload info label.
                tlpNETCONFIG.ColumnCount = 3;
                for (int j = 0; j < tlpNETCONFIG.ColumnCount; ++j)
                {
                    tlpNETCONFIG.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                }

                tlpNETCONFIG.Padding = new Padding(10);
                tlpNETCONFIG.Location = new Point(0, 0);

                // A row style is added for each of the 16 declared rows so they size to their
                // contents.
                tlpNETCONFIG.RowCount = 16;
                for (int j = 0; j < tlpNETCONFIG.RowCount; ++j)
                {
                    tlpNETCONFIG.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                }

                // Network Configuration
                Label networkConfigLabel = new Label();
                networkConfigLabel.AutoSize = true;
                networkConfigLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                networkConfigLabel.Text = "Network Configuration";
                networkConfigLabel.TextAlign = ContentAlignment.MiddleCenter;
                // Spanning two columns centres the heading over both the label and input columns.
                tlpNETCONFIG.SetColumnSpan(networkConfigLabel, 2);
                tlpNETCONFIG.Controls.Add(networkConfigLabel, 0, p++);

                // Inserts the DHCP rows directly under the heading and moves p past however many
                // rows it adds.
                this.CreateDHCPControls(tlpNETCONFIG, ref p);

                // IP Address
                Label IPLabel = new Label();
                IPLabel.AutoSize = true;
                IPLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                IPLabel.Text = "Ip Address";
                IPLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(IPLabel, 0, p);
                TextBox IPTextBox = new Widgets.Components.BackColorChangingTextBox();
                IPTextBox.AutoSize = true;
                IPTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Editable boxes use BackColorChangingTextBox and the shared Enter/Leave handlers,
                // which look up specialRegisters by this Name.
                IPTextBox.ReadOnly = false;
                IPTextBox.Name = "IP";
                IPTextBox.Text = "192.168.1.123";
                IPTextBox.MaxLength = 15;
                IPTextBox.Enter += new EventHandler(this.textBoxEnter);
                IPTextBox.Leave += new EventHandler(this.textBoxLeave);
                tlpNETCONFIG.Controls.Add(IPTextBox, 1, p++);

                // Mask
                Label MaskLabel = new Label();
                MaskLabel.AutoSize = true;
                MaskLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                MaskLabel.Text = "Mask";
                MaskLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(MaskLabel, 0, p);
                TextBox MaskTextBox = new Widgets.Components.BackColorChangingTextBox();
                MaskTextBox.AutoSize = true;
                MaskTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // The Name "SN" is the key of the mask entry in specialRegisters, so it must not
                // be renamed on its own.
                MaskTextBox.Name = "SN";
                MaskTextBox.Text = "255.255.255.0";
                MaskTextBox.MaxLength = 15;
                MaskTextBox.Enter += new EventHandler(this.textBoxEnter);
                MaskTextBox.Leave += new EventHandler(this.textBoxLeave);
                tlpNETCONFIG.Controls.Add(MaskTextBox, 1, p++);

                // Gateway
                Label GatewayLabel = new Label();
                GatewayLabel.AutoSize = true;
                GatewayLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                GatewayLabel.Text = "Gateway";
                GatewayLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(GatewayLabel, 0, p);
                TextBox GatewayTextBox = new Widgets.Components.BackColorChangingTextBox();
                GatewayTextBox.AutoSize = true;
                GatewayTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                GatewayTextBox.Name = "GW";
                GatewayTextBox.Text = "192.168.1.1";
                GatewayTextBox.MaxLength = 15;
                GatewayTextBox.Enter += new EventHandler(this.textBoxEnter);
                GatewayTextBox.Leave += new EventHandler(this.textBoxLeave);
                tlpNETCONFIG.Controls.Add(GatewayTextBox, 1, p++);

                // MAC Address
                Label MacLabel = new Label();
                MacLabel.AutoSize = true;
                MacLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                MacLabel.Text = "MAC Address";
                MacLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(MacLabel, 0, p);
                // A plain read-only box with no Enter/Leave handlers, so it never marks its entry
                // changed; the update loops still fill it from the "MAC" entry.
                TextBox MacTextBox = new TextBox();
                MacTextBox.AutoSize = true;
                MacTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                MacTextBox.Name = "MAC";
                MacTextBox.Text = "00:1E:C0:AF:8E:D1";
                MacTextBox.ReadOnly = true;
                tlpNETCONFIG.Controls.Add(MacTextBox, 1, p++);

                // Http Port
                Label HttpPortLabel = new Label();
                HttpPortLabel.AutoSize = true;
                HttpPortLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                HttpPortLabel.Text = "Http Port";
                HttpPortLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(HttpPortLabel, 0, p);
                TextBox HttpPortTextBox = new Widgets.Components.BackColorChangingTextBox();
                HttpPortTextBox.AutoSize = true;
                HttpPortTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                HttpPortTextBox.Name = "HP";
                HttpPortTextBox.Text = "80";
                // Five characters fit the highest port number, 65535.
                HttpPortTextBox.MaxLength = 5;
                HttpPortTextBox.Enter += new EventHandler(this.textBoxEnter);
                HttpPortTextBox.Leave += new EventHandler(this.textBoxLeave);
                tlpNETCONFIG.Controls.Add(HttpPortTextBox, 1, p++);

                // Protocol Type
                Label ProtocolLabel = new Label();
                ProtocolLabel.AutoSize = true;
                ProtocolLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ProtocolLabel.TextAlign = ContentAlignment.MiddleCenter;
                // A label with no text on its own row leaves a gap before the protocol row; p is
                // advanced here as well as after the box.
                tlpNETCONFIG.Controls.Add(ProtocolLabel, 0, p++);
                Label ProtocolLabel2 = new Label();
                ProtocolLabel2.AutoSize = true;
                ProtocolLabel2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ProtocolLabel2.Text = "Protocol Type";
                ProtocolLabel2.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(ProtocolLabel2, 0, p);
                // Shows the protocol decoded from CFG_PROTOCOL_TYPE in updateControls; it has no
                // special register entry.
                TextBox ProtocolTextBox = new TextBox();
                ProtocolTextBox.AutoSize = true;
                ProtocolTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ProtocolTextBox.Name = "ProtocolType";
                ProtocolTextBox.Text = "Unknown";
                ProtocolTextBox.ReadOnly = true;
                tlpNETCONFIG.Controls.Add(ProtocolTextBox, 1, p++);

                // Modbus configuration
                Label connectionsLbl = new Label();
                connectionsLbl.AutoSize = true;
                connectionsLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                connectionsLbl.TextAlign = ContentAlignment.MiddleCenter;
                // Another empty label row, separating the Modbus section.
                tlpNETCONFIG.Controls.Add(connectionsLbl, 0, p++);
                Label modbusConfigurationLbl = new Label();
                modbusConfigurationLbl.AutoSize = true;
                modbusConfigurationLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                modbusConfigurationLbl.Text = "Modbus Configuration";
                modbusConfigurationLbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.SetColumnSpan(modbusConfigurationLbl, 2);
                tlpNETCONFIG.Controls.Add(modbusConfigurationLbl, 0, p++);

                // Modbus Port
                Label MPLabel = new Label();
                MPLabel.AutoSize = true;
                MPLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                MPLabel.Text = "Modbus TCP Port";
                MPLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(MPLabel, 0, p);
                TextBox MPTextBox = new Widgets.Components.BackColorChangingTextBox();
                MPTextBox.AutoSize = true;
                MPTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                MPTextBox.Name = "MP";
                MPTextBox.Text = "502";
                MPTextBox.MaxLength = 5;
                MPTextBox.Enter += new EventHandler(this.textBoxEnter);
                MPTextBox.Leave += new EventHandler(this.textBoxLeave);
                tlpNETCONFIG.Controls.Add(MPTextBox, 1, p++);

                // Open sockets:
                this.CreateOpenSocketsControls(ref MPLabel, ref tlpNETCONFIG, ref p);

                // Device Modbus Address
                Label DMALabel = new Label();
                DMALabel.AutoSize = true;
                DMALabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                DMALabel.Text = "Modbus Address";
                DMALabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(DMALabel, 0, p);
                // Filled from the MODBUS_DEVICE_ADDRESS register rather than a special register,
                // and read-only, so it has no handlers.
                TextBox DMATextBox = new TextBox();
                DMATextBox.AutoSize = true;
                DMATextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                DMATextBox.Name = "deviceModbusAddress";
                DMATextBox.Text = "1";
                DMATextBox.MaxLength = 3;
                DMATextBox.ReadOnly = true;
                tlpNETCONFIG.Controls.Add(DMATextBox, 1, p++);

                // Connection timeout
                Label CTLabel = new Label();
                CTLabel.AutoSize = true;
                CTLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                CTLabel.Text = "Modbus TCP Timeout [s]";
                CTLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(CTLabel, 0, p);
                TextBox TCTimeoutTextBox = new Widgets.Components.BackColorChangingTextBox();
                TCTimeoutTextBox.AutoSize = true;
                TCTimeoutTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                TCTimeoutTextBox.Name = "CT";
                TCTimeoutTextBox.Text = "1000";
                TCTimeoutTextBox.MaxLength = 10;
                TCTimeoutTextBox.Enter += new EventHandler(this.textBoxEnter);
                TCTimeoutTextBox.Leave += new EventHandler(this.textBoxLeave);
                tlpNETCONFIG.Controls.Add(TCTimeoutTextBox, 1, p++);

                // RS485 timeout
                Label RTLabel = new Label();
                RTLabel.AutoSize = true;
                RTLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                RTLabel.Text = "RS485 Timeout [ms]";
                RTLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(RTLabel, 0, p);
                TextBox TRSTimeoutTextBox = new Widgets.Components.BackColorChangingTextBox();
                TRSTimeoutTextBox.AutoSize = true;
                TRSTimeoutTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                TRSTimeoutTextBox.Name = "RT";
                TRSTimeoutTextBox.Text = "1000";
                TRSTimeoutTextBox.MaxLength = 10;
                TRSTimeoutTextBox.Enter += new EventHandler(this.textBoxEnter);
                TRSTimeoutTextBox.Leave += new EventHandler(this.textBoxLeave);
                tlpNETCONFIG.Controls.Add(TRSTimeoutTextBox, 1, p++);

                // Error configuration checkbox
                p = this.CreateModbusErrorCheckbox(tlpNETCONFIG, p);

                // BACnet configuration
                Label bacnetLbl = new Label();
                bacnetLbl.AutoSize = true;
                bacnetLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                bacnetLbl.TextAlign = ContentAlignment.MiddleCenter;
                // Empty label row before the BACnet heading.
                tlpNETCONFIG.Controls.Add(bacnetLbl, 0, p++);
                Label bacnetLbl2 = new Label();
                bacnetLbl2.AutoSize = true;
                bacnetLbl2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                bacnetLbl2.Text = "BACnet Configuration";
                bacnetLbl2.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.SetColumnSpan(bacnetLbl2, 2);
                tlpNETCONFIG.Controls.Add(bacnetLbl2, 0, p++);

                // BACnet Id
                Label BIdLabel = new Label();
                BIdLabel.AutoSize = true;
                BIdLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                BIdLabel.Text = "BACnet Id";
                BIdLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(BIdLabel, 0, p);
                // The BACnet id is stored in two 16-bit registers, BACNET_DEVICE_ID_LO and
                // BACNET_DEVICE_ID_HI, so this box uses its own handlers instead of the shared
                // ones.
                TextBox BIdTextBox = new Widgets.Components.BackColorChangingTextBox();
                BIdTextBox.AutoSize = true;
                BIdTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                BIdTextBox.Name = "BacnetId";
                BIdTextBox.ReadOnly = false;
                BIdTextBox.Text = "0";
                // Blocks both halves while the box has focus; updateControls only writes the id
                // back when both are in Read status, so typing is not overwritten.
                BIdTextBox.Enter += delegate (Object s, EventArgs e)
                {
                    Module.Reg r = this.registers[String.Format("BACNET_DEVICE_ID_LO")];
                    r.status = RegisterStatus.Blocked;
                    registers[String.Format("BACNET_DEVICE_ID_LO")] = r;
                    r = this.registers[String.Format("BACNET_DEVICE_ID_HI")];
                    r.status = RegisterStatus.Blocked;
                    registers[String.Format("BACNET_DEVICE_ID_HI")] = r;
                };
                // Marks both halves Changed on every leave, even when the text is unchanged and
                // even while silentUpdate is set, then works out the new values.
                BIdTextBox.Leave += delegate (Object s, EventArgs e)
                {
                    Module.Reg regLo = this.registers[String.Format("BACNET_DEVICE_ID_LO")];
                    regLo.status = RegisterStatus.Changed;
                    Module.Reg regHi = this.registers[String.Format("BACNET_DEVICE_ID_HI")];
                    regHi.status = RegisterStatus.Changed;
                    UInt32 newValue = 0;
                    // On a failed parse newValue stays 0 and test is false.
                    var test = UInt32.TryParse((s as TextBox).Text, out newValue);
                    try
                    {
                        // An unparsable entry, or a number equal to the default id (826126 for a
                        // BACnet slave, otherwise 826000, plus the ADDR_DIP_BACNET value), stores
                        // 0xFFFF in both halves. With a DIP value of 5 and no slave mode, typing
                        // 826005 gives 0xFFFF/0xFFFF, which updateControls shows again as 826005.
                        if (((newValue == ((isBacNetSlave == true ? 826126 : 826000) + (ushort)registers[String.Format("ADDR_DIP_BACNET")].value))) || (!test))
                        {
                            regLo.value = (ushort)0xFFFF;
                            regHi.value = (ushort)0xFFFF;
                        }
                        else {
                            // Any other number is sent to the catch block to be split; a null
                            // ADDR_DIP_BACNET value also throws on the unboxing cast and ends up
                            // there.
                            throw new Exception();
                        }
                    }
                    catch (Exception)
                    {
                        // Splits into low and high words: 100000 is 0x000186A0, giving 34464 in
                        // the low half and 1 in the high half.
                        regLo.value = (UInt16)(newValue & 0xFFFF);
                        regHi.value = (UInt16)((newValue >> 16) & 0xFFFF);
                    }
                    // Both entries are written back into registers after their values are set.
                    registers[String.Format("BACNET_DEVICE_ID_LO")] = regLo;
                    registers[String.Format("BACNET_DEVICE_ID_HI")] = regHi;
                };
                tlpNETCONFIG.Controls.Add(BIdTextBox, 1, p++);

                // BACnet UDP Port
                Label BPLabel = new Label();
                BPLabel.AutoSize = true;
                BPLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                BPLabel.Text = "BACnet UDP Port";
                BPLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(BPLabel, 0, p);
                TextBox BPTextBox = new Widgets.Components.BackColorChangingTextBox();
                BPTextBox.AutoSize = true;
                BPTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                BPTextBox.Name = "BP";
                BPTextBox.ReadOnly = false;
                BPTextBox.Text = "47808";
                BPTextBox.MaxLength = 10;
                BPTextBox.Enter += new EventHandler(this.textBoxEnter);
                BPTextBox.Leave += new EventHandler(this.textBoxLeave);
                tlpNETCONFIG.Controls.Add(BPTextBox, 1, p++);

                // Reload settings button
                Button reloadSettingsButton = new Button();
                reloadSettingsButton.AutoSize = true;
                reloadSettingsButton.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                reloadSettingsButton.Name = "reloadSettingsIP";
                reloadSettingsButton.Text = "Reload Settings";
                // Writes all data first when online mode is off, then reloads the module and
                // clears the red markers that textBoxLeave set.
                reloadSettingsButton.Click += delegate (Object s, EventArgs e)
                {
                    // Outside online mode, edits may not be on the device yet, so the user is
                    // offered a full write before the reload.
                    if (!onlineSwitch.Checked)
                    {
                        DialogResult dialogResult = MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        if (dialogResult == DialogResult.Yes)
                        {
                            if (!this.readWriteWorker.IsBusy)
                            {
                                // READ_WRITE_ALL runs on the background worker; the 100 ms sleep
                                // only delays reloadModule on the UI thread and does not wait for
                                // the worker to finish.
                                this.readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                                System.Threading.Thread.Sleep(100);
                            }
                            else
                            {
                                // Returns without reloading so two worker runs do not overlap.
                                MessageBox.Show("Another read/write operation in progress. Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }
                        }
                        else
                        {
                            // Declining the write also cancels the reload.
                            MessageBox.Show("Reload module action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }
                    }

                    // Runs straight away in online mode, or after the write has been started.
                    this.reloadModule();

                    // Resets the text colour of every text box in the tab, undoing the red that
                    // textBoxLeave sets on edited boxes.
                    foreach (Control control in tlpNETCONFIG.Controls)
                    {
                        if (control is TextBox)
                        {
                            (control as TextBox).ForeColor = System.Drawing.Color.Black;
                        }
                    }
                    (s as Button).Text = "Reload Settings";
                    (s as Button).ForeColor = System.Drawing.Color.Black;
                    (this.GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0] as Label).Text = String.Empty;
                };
                // The button sits in column 1 and its info label in column 2 of the same last row.
                tlpNETCONFIG.Controls.Add(reloadSettingsButton, 1, p);

                Label reloadInfoLabel = new Label();
                reloadInfoLabel.AutoSize = true;
                reloadInfoLabel.Anchor = AnchorStyles.Left;
                // textBoxLeave and the reload button find this label by name to show and clear the
                // reminder.
                reloadInfoLabel.Name = "reloadIPSettingsInfoLabel";
                reloadInfoLabel.Text = String.Empty;
                reloadInfoLabel.ForeColor = System.Drawing.Color.Red;
                tlpNETCONFIG.Controls.Add(reloadInfoLabel, 2, p++);

                tpNETCONFIG.Controls.Add(tlpNETCONFIG);
            }
        }

        /// <summary>
        /// Shared Enter handler for the editable networking boxes: blocks the matching special
        /// register and remembers the text for the change check on leave.
        /// </summary>
        private void textBoxEnter(object sender, EventArgs e)
        {
            TextBox t = sender as TextBox;
            // Throws if the box's Name has no special register, so each box wired to this handler
            // needs a key in createSpecialRegisters.
            Module.SpecialReg r = this.specialRegisters[t.Name];
            // A Blocked entry is not Read, so updateControls leaves this box alone while it is
            // being edited.
            r.status = RegisterStatus.Blocked;
            specialRegisters[t.Name] = r;
            // oldValue is compared in textBoxLeave to decide whether anything changed.
            oldValue = t.Text;
        }

        /// <summary>
        /// Shared Leave handler: stores edited text in the special register and flags that a reload
        /// is needed.
        /// </summary>
        private void textBoxLeave(object sender, EventArgs e)
        {
            // Leave events during an update are ignored; the entry then keeps the Blocked status
            // set on enter.
            if (this.silentUpdate)
            {
                return;
            }

            TextBox t = sender as TextBox;
            // If the text is unchanged, nothing is written and the entry also stays Blocked.
            if (!t.Text.Equals(this.oldValue))
            {
                // The value is stored as the raw text, and the Changed status is what marks it for
                // writing.
                SpecialReg r = this.specialRegisters[t.Name];
                r.status = RegisterStatus.Changed;
                r.value = t.Text;
                specialRegisters[t.Name] = r;

                // Red text marks the box as edited until the reload button resets it to black.
                t.ForeColor = System.Drawing.Color.Red;

                // The button and label are looked up by the names given in createSpecialControls.
                Control.ControlCollection controls = GetControls().Controls;
                (controls.Find("reloadSettingsIP", true)[0] as Button).ForeColor = System.Drawing.Color.Red;
                (controls.Find("reloadSettingsIP", true)[0] as Button).Text = "! Reload Settings !";
                (this.GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
            }
        }

        /// <summary>
        /// Refreshes all IP controls at once, regardless of register status, after the base class
        /// has updated the page.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            base.updateControlsPageByPage(page);
            // Held true until the end so that leave events raised while controls change are
            // ignored by textBoxLeave.
            this.silentUpdate = true;
            Version firmwareVersion = GetFirmwareVersion();

            // Open sockets and DHCP share the 7.0 threshold: firmware 6.9 hides both, 7.0 shows
            // both.
            ChangeOpenSocketsVisibility(firmwareVersion >= this.lowestFirmwareVersionWithDHCP);
            ChangeDHCPVisibility(firmwareVersion >= this.lowestFirmwareVersionWithDHCP);

            if ((this.devInterface == DeviceInterface.TCP) || (this.devInterface == DeviceInterface.USB))
            {
                System.Windows.Forms.Control.ControlCollection c = this.GetControls().Controls;
                // Below firmware 4.0 the Modbus error option is disabled; for example 3.9 disables
                // it and 4.0 enables it.
                sendModbusErrors.Enabled = firmwareVersion >= new Version("4.0") ? true : false;

                // Each UCI box from 1 to noOfUI becomes read-only below firmware 4.0; Find(...)[0]
                // throws if a box is missing.
                for (byte j = 1; j <= this.noOfUI; j++)
                {
                    (c.Find(string.Format("UCI{0}", j), true)[0] as TextBox).ReadOnly = !(firmwareVersion >= new Version("4.0"));
                }

                if (this.devInterface != DeviceInterface.BAC)
                {
                    // Iterates over a copy of the keys, so a control event that changes
                    // specialRegisters during the loop does not break the enumeration.
                    foreach (String item in new List<String>(this.specialRegisters.Keys))
                    {
                        // Only entries that hold a value are shown; unlike updateControls, their
                        // status is not checked here.
                        if (this.specialRegisters[item].value != null)
                        {
                            // Text boxes get the value as text; check boxes are set from the value
                            // string.
                            if (c.Find(item, true)[0] is TextBox)
                            {
                                (c.Find(item, true)[0] as TextBox).Text = this.specialRegisters[item].value.ToString();
                            }
                            else if (c.Find(item, true)[0] is CheckBox)
                            {
                                // A DHCP check box is ticked only for "2"; any other value clears
                                // it.
                                if (item.Contains("DHCP"))
                                {
                                    // Other check boxes are ticked for "1" and cleared for "0";
                                    // other values leave them as they are.
                                    if (this.specialRegisters[item].value.ToString() == "2")
                                    {
                                        (c.Find(item, true)[0] as CheckBox).Checked = true;
                                    }
                                    else if (this.specialRegisters[item].value.ToString() != "2")
                                    {
                                        (c.Find(item, true)[0] as CheckBox).Checked = false;
                                    }
                                }
                                else if (this.specialRegisters[item].value.ToString() == "1")
                                {
                                    (c.Find(item, true)[0] as CheckBox).Checked = true;
                                }
                                else if (this.specialRegisters[item].value.ToString() == "0")
                                {
                                    (c.Find(item, true)[0] as CheckBox).Checked = false;
                                }
                            }
                        }
                    }
                }
                // The Modbus address and socket counter are filled only when their registers hold
                // values.
                if (this.registers["MODBUS_DEVICE_ADDRESS"].value != null)
                    (c.Find("deviceModbusAddress", true)[0] as TextBox).Text = this.registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                // Shows the register value, a slash, then the FREE_MODBUS_TCP_SOCKETS_COUNTER
                // member: 3 and 4 give "3/4".
                if (this.registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value != null)
                    (c.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text = this.registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();
            }

            // Leave events are processed normally again from here.
            this.silentUpdate = false;
        }

        /// <summary>
        /// Refreshes the controls of one page, writing only entries in Read status so boxes being
        /// edited keep their text.
        /// </summary>
        protected override void updateControls(int pageId)
        {
            base.updateControls(pageId);
            // Set before any control is touched so textBoxLeave ignores leave events during the
            // update.
            this.silentUpdate = true;
            Control.ControlCollection c = this.GetControls().Controls;
            Version firmwareVersion = GetFirmwareVersion();

            // Same firmware gating as updateControlsPageByPage, applied on every page update.
            ChangeOpenSocketsVisibility(firmwareVersion >= this.lowestFirmwareVersionWithDHCP);
            ChangeDHCPVisibility(firmwareVersion >= this.lowestFirmwareVersionWithDHCP);
            
            if ((this.devInterface == DeviceInterface.TCP) || (this.devInterface == DeviceInterface.USB))
            {
                sendModbusErrors.Enabled = firmwareVersion >= new Version("4.0") ? true : false;
                
                for (byte j = 1; j <= this.noOfUI; j++)
                {
                    (c.Find(string.Format("UCI{0}", j), true)[0] as TextBox).ReadOnly = !(firmwareVersion >= new Version("4.0"));
                }

                // Page 0 carries the UCI values and page 2 the networking, protocol and BACnet
                // values; other pages only get the gating above.
                switch (pageId)
                {
                    case 0:
                        // Below 4.0 the UCI boxes are read-only and are not filled from the
                        // registers.
                        if (firmwareVersion >= new Version("4.0"))
                        {
                            for (byte j = 1; j <= this.noOfUI; j++)
                            {
                                // Only Read entries are written, so a box blocked by focus keeps
                                // the user's text.
                                if (this.specialRegisters[string.Format("UCI{0}", j)].status == Module.RegisterStatus.Read)
                                {
                                    (c.Find(string.Format("UCI{0}", j), true)[0] as TextBox).Text = this.specialRegisters[string.Format("UCI{0}", j)].value.ToString();
                                }
                            }
                        }
                        break;
                    case 2:
                        // Walks a copy of the keys for the same reason as in
                        // updateControlsPageByPage.
                        foreach (String item in new List<String>(this.specialRegisters.Keys))
                        {
                            // Needs both Read status and a value, so edited or Changed entries are
                            // not overwritten.
                            if ((specialRegisters[item].status == Module.RegisterStatus.Read) && (specialRegisters[item].value != null))
                            {
                                if (c.Find(item, true)[0] is TextBox)
                                {
                                    (c.Find(item, true)[0] as TextBox).Text = this.specialRegisters[item].value.ToString();
                                }
                                else if (c.Find(item, true)[0] is CheckBox)
                                {
                                    // DHCP check boxes are ticked only for "2"; other check boxes
                                    // use "1" and "0".
                                    if (item.Contains("DHCP"))
                                    {
                                        if (this.specialRegisters[item].value.ToString() == "2")
                                        {
                                            (c.Find(item, true)[0] as CheckBox).Checked = true;
                                        }
                                        else if (this.specialRegisters[item].value.ToString() != "2")
                                        {
                                            (c.Find(item, true)[0] as CheckBox).Checked = false;
                                        }
                                    }
                                    else if (specialRegisters[item].value.ToString() == "1")
                                    {
                                        (c.Find(item, true)[0] as CheckBox).Checked = true;
                                    }
                                    else if (specialRegisters[item].value.ToString() == "0")
                                    {
                                        (c.Find(item, true)[0] as CheckBox).Checked = false;
                                    }
                                }
                            }
                        }
                        (c.Find("deviceModbusAddress", true)[0] as TextBox).Text = this.registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                        (c.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text = this.registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();

                        // Add protocol type
                        if (this.registers[String.Format("CFG_PROTOCOL_TYPE")].value != null)
                        {
                            // The protocol is taken from bits 3 and 4 of the register: 0x18 (24)
                            // shifts to 3 and gives BACnet slave, 0x08 gives 1 and BACnet master.
                            ushort t = (ushort)this.registers[String.Format("CFG_PROTOCOL_TYPE")].value;
                            string protocol = "";

                            // Reset first so only case 3 leaves it true; it is used by the BACnet
                            // id code below and by the id box's Leave handler.
                            this.isBacNetSlave = false;
                            // The two-bit field picks one of four cases.
                            switch((t >> 3) & 0x03)
                            {
                                // CONF_SLAVE_RTU
                                case 0:
                                    {
                                        protocol = "Modbus RTU";
                                        break;
                                    }

                                // CONF_MASTER_BACNET
                                case 1:
                                    {
                                        protocol = "BACnet";
                                        break;
                                    }

                                // CONF_SLAVE_ASCII
                                case 2:
                                    {
                                        protocol = "Modbus ASCII";
                                        break;
                                    }

                                // CONF_SLAVE_BACNET
                                case 3:
                                    {
                                        protocol = "BACnet";
                                        this.isBacNetSlave = true;
                                        break;
                                    }

                                default:
                                    protocol = "Unknown";
                                    break;
                            }
                            (c.Find(string.Format("ProtocolType"), true)[0] as TextBox).Text = protocol;
                        }

                        // Both halves must be Read, so the id is not rebuilt while the box or one
                        // half is blocked or changed.
                        if ((this.registers[String.Format("BACNET_DEVICE_ID_LO")].status == RegisterStatus.Read) && (this.registers[String.Format("BACNET_DEVICE_ID_HI")].status == RegisterStatus.Read))
                        {
                            // Rebuilds the 32-bit id from the high and low words: high 1 and low
                            // 34464 give 100000.
                            UInt32 ubn = ((UInt32)(ushort)this.registers[String.Format("BACNET_DEVICE_ID_HI")].value << 16) + (ushort)this.registers[String.Format("BACNET_DEVICE_ID_LO")].value;

                            // Both halves at 0xFFFF means no explicit id was stored, so the
                            // default is shown instead.
                            if (ubn == UInt32.MaxValue)
                            {
                                TextBox t = (c.Find(String.Format("BacnetId"), true)[0] as TextBox);
                                // The default is 826126 for a BACnet slave or 826000 otherwise,
                                // plus the DIP value: a DIP of 5 on a non-slave shows 826005. It
                                // relies on isBacNetSlave having been set by the protocol decode
                                // above.
                                int x = (isBacNetSlave == true ? 826126 : 826000) + (ushort)this.registers[String.Format("ADDR_DIP_BACNET")].value;
                                t.Text = x.ToString();
                            }
                            else
                            {
                                (c.Find(String.Format("BacnetId"), true)[0] as TextBox).Text = ubn.ToString();
                            }
                        }
                        
                        break;
                }
            }
            // Cleared on every page, including pages the switch does not handle.
            this.silentUpdate = false;
        }

        /// <summary>
        /// Lets the base class read its controls, then collects the IP tab's special controls.
        /// </summary>
        protected override void readControls()
        {
            base.readControls();

            // The IP tab exists only for TCP and USB, so other interfaces skip
            // ReadSpecialControls.
            if ((this.devInterface == DeviceInterface.TCP) || (this.devInterface == DeviceInterface.USB))
            {
                Control.ControlCollection c = this.GetControls().Controls;

                if (this.devInterface != DeviceInterface.BAC)
                {
                    this.ReadSpecialControls();
                }
            }
        }
    }
}
