/*
 * Adds network settings to a 4I4O-H module for the IP variant. On TCP or USB connections the
 * constructors register string-valued special registers and build an "IP Configuration" tab whose
 * text boxes are named after those registers. Each box's Enter handler marks its register Blocked
 * and its Leave handler marks it Changed with the new text, which also flags the reload button in
 * red. The update overrides write device values back into the boxes while silentUpdate is set, so
 * those writes are not taken as edits; they also decode the protocol type and BACnet device id and
 * show DHCP and open-socket controls by firmware version. The reload button can force a full write
 * before calling reloadModule.
 */
using MixConfigurator.Communication;
using MixConfigurator.Widgets.Components;
using System.Collections.Generic;
using System.Drawing;
using System.IO.BACnet;
using System.Threading;
using System.Windows.Forms;

namespace MixConfigurator.Modules {
    public class Module4I4OHIP : Module4I4OH {
        /// <summary>
        /// Set after the first TCP/USB pass of updateControls, so that method sets
        /// sendModbusErrors.Enabled only once; updateControlsPageByPage sets it on every call.
        /// </summary>
        private bool doOnce;
        private System.Version version = new System.Version();
        /// <summary>
        /// Firmware at or above this version shows the DHCP and open-socket controls. For example,
        /// 6.9 hides them and 7.0 or 7.1 shows them.
        /// </summary>
        private System.Version lowestFirmwareVersionWithDHCP = new System.Version("7.0");
        /// <summary>
        /// The page id on which updateControls refreshes the network boxes; it is also passed to
        /// CreateDHCPModule.
        /// </summary>
        private int specialRegisterPage = 3;
        /// <summary>
        /// Registers and controls are built before CreateDHCPModule. On TCP and USB, the button
        /// "reloadSettingsIP" and the label "reloadIPSettingsInfoLabel" passed to it are added by
        /// createSpecialControls.
        /// </summary>
        public Module4I4OHIP(USB usb) : base(usb, true) {
            this.createSpecialRegisters();
            this.createSpecialControls();
            base.CreateDHCPModule(this.bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", this.specialRegisterPage, "2");
        }
        public Module4I4OHIP(byte addr, TCP tcp) : base(addr, tcp, true) {
            this.createSpecialRegisters();
            this.createSpecialControls();
            base.CreateDHCPModule(this.bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", this.specialRegisterPage, "2");
        }
        /// <summary>
        /// The BACnet path adds no special registers or IP tab, and passes the names
        /// "reloadSettings" and "reloadSettingsInfoLabel" to CreateDHCPModule instead.
        /// </summary>
        public Module4I4OHIP(BacNode bn, BacnetClient comm) : base(bn, comm, true) {
            base.CreateDHCPModule(this.bacnetId, "reloadSettings", "reloadSettingsInfoLabel", this.specialRegisterPage, "2");
        }
        /// <summary>
        /// Fixed id for this module class, paired with the name strings returned below.
        /// </summary>
        public static byte getId() {
            return 93;
        }
        public override string getName() {
            return "4I4O-H-IP";
        }
        public static string getStaticString() {
            return "4I4O-H-IP";
        }
        /// <summary>
        /// Skipped for BACnet connections. Each special register key equals the Name of a control,
        /// because the Enter/Leave handlers and the update loops find entries by control name. Add
        /// throws on a duplicate key.
        /// </summary>
        protected void createSpecialRegisters() {
            if(this.devInterface != DeviceInterface.BACNET) {
                // A read-only u16 register whose value is shown in the read-only
                // deviceModbusAddress box.
                this.registers.Add("MODBUS_DEVICE_ADDRESS", new Module.Reg(3, 1, Module.RegisterSize.u16, Module.RegisterType.RO, null, false));
                this.specialRegisters.Add("IP", new Module.SpecialReg(3, null));
                this.specialRegisters.Add("SN", new Module.SpecialReg(3, null));
                this.specialRegisters.Add("GW", new Module.SpecialReg(3, null));
                this.specialRegisters.Add("MAC", new Module.SpecialReg(3, null));
                this.specialRegisters.Add("MP", new Module.SpecialReg(3, null));
                this.specialRegisters.Add("HP", new Module.SpecialReg(3, null));
                this.specialRegisters.Add("CT", new Module.SpecialReg(3, null));
                this.specialRegisters.Add("RT", new Module.SpecialReg(3, null));
                this.specialRegisters.Add("BP", new Module.SpecialReg(3, null));
                // The indexer is used here instead of Add, so an existing CF entry is replaced
                // rather than causing an exception.
                this.specialRegisters["CF"] = new Module.SpecialReg(3, null);
            }
        }
        protected void createSpecialControls() {
            // Runs for every interface. Find(...)[0] throws if no control named "TabControl"
            // exists, even when the tab is not built.
            TabControl tabControl = this.GetControls().Controls.Find("TabControl", true)[0] as TabControl;
            if(this.devInterface == DeviceInterface.TCP || this.devInterface == DeviceInterface.USB) {
                // r is the running row index. A label and its value control share row r, and r is
                // incremented after the value control. The helper methods advance r either by ref
                // or through their return value.
                int r = 0;
                TabPage newTabPage = new FocusableTabPage();
                newTabPage.Name = "tpNETCONFIG";
                newTabPage.Text = "IP Configuration";
                tabControl.TabPages.Add(newTabPage);
                TableLayoutPanel tlpNETCONFIG = new FocusableTableLayoutPanel();
                tlpNETCONFIG.Name = "tlpNETCONFIG";
                tlpNETCONFIG.AutoSize = true;
                tlpNETCONFIG.ColumnCount = 3;
                for(int i = 0; i < tlpNETCONFIG.ColumnCount; i++)
                    tlpNETCONFIG.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                tlpNETCONFIG.Padding = new Padding(10);
                tlpNETCONFIG.Location = new Point(0, 0);
                // Only 16 rows get an explicit AutoSize style. The controls below occupy more rows
                // than that, so the panel grows past this count.
                tlpNETCONFIG.RowCount = 16;
                for(int i = 0; i < tlpNETCONFIG.RowCount; i++)
                    tlpNETCONFIG.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                Label label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Network Configuration";
                label.TextAlign = ContentAlignment.MiddleCenter;
                // The heading spans columns 0 and 1. Column 2 is used only for the reload info
                // label.
                tlpNETCONFIG.SetColumnSpan(label, 2);
                tlpNETCONFIG.Controls.Add(label, 0, r++);
                // The DHCP rows go directly under the heading, and the helper advances r by ref.
                this.CreateDHCPControls(tlpNETCONFIG, ref r);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Ip Address";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, r);
                // The Name "IP" is the special register key. Until the first update fills it from
                // the device, the box shows the default text below.
                TextBox ipAddress = new BackColorChangingTextBox();
                ipAddress.AutoSize = true;
                ipAddress.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ipAddress.ReadOnly = false;
                ipAddress.Name = "IP";
                ipAddress.Text = "192.168.1.123";
                ipAddress.MaxLength = 15;
                ipAddress.Enter += this.textBoxEnter;
                ipAddress.Leave += this.textBoxLeave;
                tlpNETCONFIG.Controls.Add(ipAddress, 1, r++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Mask";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, r);
                TextBox mask = new BackColorChangingTextBox();
                mask.AutoSize = true;
                mask.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                mask.Name = "SN";
                mask.Text = "255.255.255.0";
                mask.MaxLength = 15;
                mask.Enter += this.textBoxEnter;
                mask.Leave += this.textBoxLeave;
                tlpNETCONFIG.Controls.Add(mask, 1, r++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Gateway";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, r);
                TextBox gw = new BackColorChangingTextBox();
                gw.AutoSize = true;
                gw.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                gw.Name = "GW";
                gw.Text = "192.168.1.1";
                gw.MaxLength = 15;
                gw.Enter += this.textBoxEnter;
                gw.Leave += this.textBoxLeave;
                tlpNETCONFIG.Controls.Add(gw, 1, r++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "MAC Address";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, r);
                // A plain read-only TextBox without Enter/Leave handlers, so the MAC register is
                // never marked Changed from the UI. The update loops still fill it because it is
                // named "MAC".
                TextBox MAC = new TextBox();
                MAC.AutoSize = true;
                MAC.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                MAC.Name = "MAC";
                MAC.Text = "00:1E:C0:AF:8E:D1";
                MAC.ReadOnly = true;
                tlpNETCONFIG.Controls.Add(MAC, 1, r++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Http Port";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, r);
                TextBox httpPort = new BackColorChangingTextBox();
                httpPort.AutoSize = true;
                httpPort.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                httpPort.Name = "HP";
                httpPort.Text = "80";
                // 5 characters holds port numbers up to 65535.
                httpPort.MaxLength = 5;
                httpPort.Enter += this.textBoxEnter;
                httpPort.Leave += this.textBoxLeave;
                tlpNETCONFIG.Controls.Add(httpPort, 1, r++);
                // An empty label used as a spacer row.
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, r++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Protocol Type";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, r);
                // Not a special register. It is filled only by the CFG_PROTOCOL_TYPE decoding in
                // updateControls, and it keeps "Unknown" until then.
                TextBox protocolType = new TextBox();
                protocolType.AutoSize = true;
                protocolType.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                protocolType.Name = "ProtocolType";
                protocolType.Text = "Unknown";
                protocolType.ReadOnly = true;
                tlpNETCONFIG.Controls.Add(protocolType, 1, r++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, r++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Modbus Configuration";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.SetColumnSpan(label, 2);
                tlpNETCONFIG.Controls.Add(label, 0, r++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Modbus TCP Port";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, r);
                TextBox TCPmodbusPort = new BackColorChangingTextBox();
                TCPmodbusPort.AutoSize = true;
                TCPmodbusPort.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                TCPmodbusPort.Name = "MP";
                TCPmodbusPort.Text = "502";
                TCPmodbusPort.MaxLength = 5;
                TCPmodbusPort.Enter += this.textBoxEnter;
                TCPmodbusPort.Leave += this.textBoxLeave;
                tlpNETCONFIG.Controls.Add(TCPmodbusPort, 1, r++);
                // Adds the open-socket rows, including the FREE_MODBUS_TCP_SOCKETS_COUNTER box
                // that both update methods write into.
                CreateOpenSocketsControls(ref label, ref tlpNETCONFIG, ref r);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Modbus Address";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, r);
                // Read-only, and named so that it matches no special register. It mirrors the
                // MODBUS_DEVICE_ADDRESS register.
                TextBox deviceModbusAddress = new TextBox();
                deviceModbusAddress.AutoSize = true;
                deviceModbusAddress.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                deviceModbusAddress.Name = "deviceModbusAddress";
                deviceModbusAddress.Text = "1";
                deviceModbusAddress.MaxLength = 3;
                deviceModbusAddress.ReadOnly = true;
                tlpNETCONFIG.Controls.Add(deviceModbusAddress, 1, r++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Modbus TCP Timeout [s]";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, r);
                TextBox TCPmodbusTimeout = new BackColorChangingTextBox();
                TCPmodbusTimeout.AutoSize = true;
                TCPmodbusTimeout.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                TCPmodbusTimeout.Name = "CT";
                TCPmodbusTimeout.Text = "1000";
                TCPmodbusTimeout.MaxLength = 10;
                TCPmodbusTimeout.Enter += this.textBoxEnter;
                TCPmodbusTimeout.Leave += this.textBoxLeave;
                tlpNETCONFIG.Controls.Add(TCPmodbusTimeout, 1, r++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "RS485 Timeout [ms]";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, r);
                TextBox RTUmodbusTimeout = new BackColorChangingTextBox();
                RTUmodbusTimeout.AutoSize = true;
                RTUmodbusTimeout.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                RTUmodbusTimeout.Name = "RT";
                RTUmodbusTimeout.Text = "1000";
                RTUmodbusTimeout.MaxLength = 10;
                RTUmodbusTimeout.Enter += this.textBoxEnter;
                RTUmodbusTimeout.Leave += this.textBoxLeave;
                tlpNETCONFIG.Controls.Add(RTUmodbusTimeout, 1, r++);
                // Returns the next free row index after the error checkbox row.
                r = CreateModbusErrorCheckbox(tlpNETCONFIG, r);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, r++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "BACnet Configuration";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.SetColumnSpan(label, 2);
                tlpNETCONFIG.Controls.Add(label, 0, r++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "BACnet Id";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, r);
                // The BACnet id is split across the BACNET_DEVICE_ID_LO and BACNET_DEVICE_ID_HI
                // registers. It uses its own handlers instead of the special-register ones.
                TextBox bacnetId = new BackColorChangingTextBox();
                bacnetId.AutoSize = true;
                bacnetId.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                bacnetId.Name = "BacnetId";
                bacnetId.ReadOnly = false;
                bacnetId.Text = "0";
                // Blocks both halves while the id is typed. updateControls rewrites this box only
                // while both statuses equal the enum default.
                bacnetId.Enter += (object s, System.EventArgs e) => {
                    Module.Reg regLow = this.registers["BACNET_DEVICE_ID_LO"];
                    regLow.status = Module.RegisterStatus.Blocked;
                    this.registers["BACNET_DEVICE_ID_LO"] = regLow;
                    Module.Reg regHigh = this.registers["BACNET_DEVICE_ID_HI"];
                    regHigh.status = Module.RegisterStatus.Blocked;
                    this.registers["BACNET_DEVICE_ID_HI"] = regHigh;
                };
                // Both halves are marked Changed on every leave, even when the text is unchanged.
                // Unlike textBoxLeave, this handler does not check silentUpdate.
                bacnetId.Leave += (object s, System.EventArgs e) => {
                    Module.Reg regLow = this.registers["BACNET_DEVICE_ID_LO"];
                    regLow.status = Module.RegisterStatus.Changed;
                    Module.Reg regHigh = this.registers["BACNET_DEVICE_ID_HI"];
                    regHigh.status = Module.RegisterStatus.Changed;
                    uint id = 0;
                    // If parsing fails, id stays 0 and success is false.
                    bool success = uint.TryParse((s as TextBox).Text, out id);
                    try {
                        // Typing the default id (826000, or 826126 for a BACnet slave, plus the
                        // DIP address), or text that does not parse, stores 0xFFFF in both halves.
                        // updateControls turns that value back into the default. Any other id goes
                        // through the throw to the catch, which stores the id itself. If the DIP
                        // register lookup or its unboxing throws, the catch also stores the parsed
                        // id.
                        if(id == (isBacNetSlave ? 826126 : 826000) + (ushort)this.registers["ADDR_DIP_BACNET"].value || !success) {
                            regLow.value = (ushort)(0xFFFFFFFF & 0xFFFF);
                            regHigh.value = (ushort)((0xFFFFFFFF >> 16) & 0xFFFF);
                        } else {
                            throw new System.Exception();
                        }
                    } catch(System.Exception) {
                        // Splits the id into 16-bit halves. For example, 900000 = 0xDBBA0 gives
                        // low 0xBBA0 (48032) and high 0x000D (13).
                        regLow.value = (ushort)(id & 0xFFFF);
                        regHigh.value = (ushort)((id >> 16) & 0xFFFF);
                    }
                    // Both branches write the updated copies back to the dictionary.
                    this.registers["BACNET_DEVICE_ID_LO"] = regLow;
                    this.registers["BACNET_DEVICE_ID_HI"] = regHigh;
                };
                tlpNETCONFIG.Controls.Add(bacnetId, 1, r++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "BACnet UDP Port";
                label.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(label, 0, r);
                TextBox bacnetPort = new BackColorChangingTextBox();
                bacnetPort.AutoSize = true;
                bacnetPort.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                bacnetPort.Name = "BP";
                bacnetPort.ReadOnly = false;
                // 47808 is the standard BACnet/IP UDP port.
                bacnetPort.Text = "47808";
                bacnetPort.MaxLength = 10;
                bacnetPort.Enter += this.textBoxEnter;
                bacnetPort.Leave += this.textBoxLeave;
                tlpNETCONFIG.Controls.Add(bacnetPort, 1, r++);
                Button reloadSettingsButton = new Button();
                reloadSettingsButton.AutoSize = true;
                reloadSettingsButton.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                reloadSettingsButton.Name = "reloadSettingsIP";
                reloadSettingsButton.Text = "Reload Settings";
                // Without online mode, the user is asked whether to write all data first.
                // READ_WRITE_ALL is then started on the worker, and the handler waits a fixed 100
                // ms rather than for the worker to finish before reloading.
                reloadSettingsButton.Click += (object s, System.EventArgs e) => {
                    if(this.onlineSwitch.Checked == false) {
                        if(MessageBox.Show(
                            "Online mode is not turned on - it is needed to force write data to the device before performing reload action. " +
                            "Do you want to write data to the device and then reload settings?",
                            "Online Mode",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Warning
                        ) == DialogResult.Yes) {
                            if(this.readWriteWorker.IsBusy == false) {
                                this.readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                                Thread.Sleep(100);
                            } else {
                                MessageBox.Show(
                                    "Another read/write operation in progress. Please try again.",
                                    "Error",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error
                                );
                                // A busy worker cancels the reload completely.
                                return;
                            }
                        } else {
                            MessageBox.Show(
                                "Reload module action aborted.",
                                "Abort",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information
                            );
                            return;
                        }
                    }
                    // After the reload, the markers set by textBoxLeave are cleared: the boxes
                    // turn black, and the button caption and info label are reset.
                    this.reloadModule();
                    foreach(Control c in tlpNETCONFIG.Controls) {
                        if(c is TextBox)
                            (c as TextBox).ForeColor = Color.Black;
                    }
                    (s as Button).Text = "Reload Settings";
                    (s as Button).ForeColor = Color.Black;
                    (this.GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0] as Label).Text = string.Empty;
                };
                // The button and its red info label share one row, in columns 1 and 2.
                tlpNETCONFIG.Controls.Add(reloadSettingsButton, 1, r);
                Label reloadSettingsInfoLabel = new Label();
                reloadSettingsInfoLabel.AutoSize = true;
                reloadSettingsInfoLabel.Anchor = AnchorStyles.Left;
                reloadSettingsInfoLabel.Name = "reloadIPSettingsInfoLabel";
                reloadSettingsInfoLabel.Text = string.Empty;
                reloadSettingsInfoLabel.ForeColor = Color.Red;
                tlpNETCONFIG.Controls.Add(reloadSettingsInfoLabel, 2, r++);
                newTabPage.Controls.Add(tlpNETCONFIG);
            }
        }
        /// <summary>
        /// Marks the box's special register Blocked, which keeps updateControls from overwriting
        /// it. It also stores the current text in oldValue so the Leave handler can detect an edit.
        /// Throws KeyNotFoundException if the box name is not a special register key.
        /// </summary>
        private void textBoxEnter(object sender, System.EventArgs e) {
            TextBox textBox = sender as TextBox;
            Module.SpecialReg specialReg = this.specialRegisters[textBox.Name];
            specialReg.status = Module.RegisterStatus.Blocked;
            this.specialRegisters[textBox.Name] = specialReg;
            oldValue = textBox.Text;
        }
        /// <summary>
        /// Returns early while silentUpdate is set, so programmatic refreshes are not recorded. If
        /// the text equals the text saved on Enter, the register keeps the status Enter gave it.
        /// </summary>
        private void textBoxLeave(object sender, System.EventArgs e) {
            if(this.silentUpdate)
                return;
            TextBox textBox = sender as TextBox;
            if(textBox.Text.Equals(oldValue) == false) {
                Module.SpecialReg specialReg = this.specialRegisters[textBox.Name];
                specialReg.status = Module.RegisterStatus.Changed;
                // The value is stored as the raw text of the box.
                specialReg.value = textBox.Text;
                this.specialRegisters[textBox.Name] = specialReg;
                // Red text on the box and the button, plus the info message, show that a reload is
                // needed to save the change.
                textBox.ForeColor = Color.Red;
                Control.ControlCollection controlCollection = this.GetControls().Controls;
                (controlCollection.Find("reloadSettingsIP", true)[0] as Button).ForeColor = Color.Red;
                (controlCollection.Find("reloadSettingsIP", true)[0] as Button).Text = "! Reload Settings !";
                (this.GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0] as Label).Text =
                    "It is necessary to perform reload settings action AFTER " +
                    "writing information to the module in order to save changed settings.";
            }
        }
        /// <summary>
        /// Unlike updateControls, this refreshes every special register on every call, whatever its
        /// page or status. It overwrites boxes the user has marked Blocked or Changed.
        /// </summary>
        protected override void updateControlsPageByPage(int page) {
            base.updateControlsPageByPage(page);
            this.silentUpdate = true;
            var version = GetFirmwareVersion();
            ChangeOpenSocketsVisibility(version >= lowestFirmwareVersionWithDHCP);
            ChangeDHCPVisibility(version >= lowestFirmwareVersionWithDHCP);
            if(this.devInterface == DeviceInterface.TCP || this.devInterface == DeviceInterface.USB) {
                Control.ControlCollection controlCollection = this.GetControls().Controls;
                // The Modbus error checkbox is enabled only for firmware 4.0 or later.
                this.sendModbusErrors.Enabled = version >= new System.Version("4.0") ? true : false;
                if(this.devInterface != DeviceInterface.BACNET) {
                    foreach(string specialRegKey in new List<string>(this.specialRegisters.Keys)) {
                        if(this.specialRegisters[specialRegKey].value != null) {
                            // Find(...)[0] throws if no control carries the key's name, so every
                            // key needs a matching control.
                            if(controlCollection.Find(specialRegKey, true)[0] is TextBox)
                                (controlCollection.Find(specialRegKey, true)[0] as TextBox).Text = this.specialRegisters[specialRegKey].value.ToString();
                            else if(controlCollection.Find(specialRegKey, true)[0] is CheckBox) {
                                // DHCP checkboxes are checked only when the value is "2". Any
                                // other value unchecks them. Other checkboxes check on "1",
                                // uncheck on "0", and keep their state for any other value.
                                if(specialRegKey.Contains("DHCP")) {
                                    if(this.specialRegisters[specialRegKey].value.ToString() == "2")
                                        (controlCollection.Find(specialRegKey, true)[0] as CheckBox).Checked = true;
                                    else if(this.specialRegisters[specialRegKey].value.ToString() != "2")
                                        (controlCollection.Find(specialRegKey, true)[0] as CheckBox).Checked = false;
                                } else {
                                    if(this.specialRegisters[specialRegKey].value.ToString() == "1")
                                        (controlCollection.Find(specialRegKey, true)[0] as CheckBox).Checked = true;
                                    else if(this.specialRegisters[specialRegKey].value.ToString() == "0")
                                        (controlCollection.Find(specialRegKey, true)[0] as CheckBox).Checked = false;
                                }
                            }
                        }
                    }
                }
                // Both registers are null-checked here. updateControls reads them without that
                // check.
                if (this.registers["MODBUS_DEVICE_ADDRESS"].value != null)
                    (controlCollection.Find("deviceModbusAddress", true)[0] as TextBox).Text = this.registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                if (this.registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value != null)
                    (controlCollection.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text = this.registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();
            }
            this.silentUpdate = false;
        }
        /// <summary>
        /// The visibility checks run for every interface, but silentUpdate is set only inside the
        /// TCP/USB branch. Special registers are refreshed only on specialRegisterPage, and only
        /// those whose status is the enum default, so boxes being edited or waiting to be written
        /// keep the user's text.
        /// </summary>
        protected override void updateControls(int pageId) {
            base.updateControls(pageId);
            var version = GetFirmwareVersion();
            ChangeOpenSocketsVisibility(version >= lowestFirmwareVersionWithDHCP);
            ChangeDHCPVisibility(version >= lowestFirmwareVersionWithDHCP);
            if(this.devInterface == DeviceInterface.TCP || this.devInterface == DeviceInterface.USB) {
                this.silentUpdate = true;
                Control.ControlCollection controlCollection = this.GetControls().Controls;
                if(this.doOnce == false) {
                    this.sendModbusErrors.Enabled = version >= new System.Version("4.0") ? true : false;
                    this.doOnce = true;
                }
                if(pageId == specialRegisterPage) {
                    foreach(string specialRegKey in new List<string>(this.specialRegisters.Keys)) {
                        if(this.specialRegisters[specialRegKey].value != null && this.specialRegisters[specialRegKey].status == default(Module.RegisterStatus)) {
                            if(controlCollection.Find(specialRegKey, true)[0] is TextBox)
                                (controlCollection.Find(specialRegKey, true)[0] as TextBox).Text = this.specialRegisters[specialRegKey].value.ToString();
                            else if(controlCollection.Find(specialRegKey, true)[0] is CheckBox) {
                                if(specialRegKey.Contains("DHCP")) {
                                    if(this.specialRegisters[specialRegKey].value.ToString() == "2")
                                        (controlCollection.Find(specialRegKey, true)[0] as CheckBox).Checked = true;
                                    else if(this.specialRegisters[specialRegKey].value.ToString() != "2")
                                        (controlCollection.Find(specialRegKey, true)[0] as CheckBox).Checked = false;
                                } else {
                                    if(this.specialRegisters[specialRegKey].value.ToString() == "1")
                                        (controlCollection.Find(specialRegKey, true)[0] as CheckBox).Checked = true;
                                    else if(this.specialRegisters[specialRegKey].value.ToString() == "0")
                                        (controlCollection.Find(specialRegKey, true)[0] as CheckBox).Checked = false;
                                }
                            }
                        }
                    }
                    (controlCollection.Find("deviceModbusAddress", true)[0] as TextBox).Text = this.registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                    (controlCollection.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text = this.registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();
                    // Protocol type is held in bits 3-4. For example, 0x18 (24) gives (24>>3)&3 =
                    // 3, which means BACnet slave, and 0x08 gives 1, plain BACnet. isBacNetSlave
                    // is reset to false first because it selects the 826126 or 826000 base for the
                    // default BACnet id here and in the BacnetId Leave handler.
                    if(this.registers["CFG_PROTOCOL_TYPE"].value != null) {
                        ushort reg = (ushort)this.registers["CFG_PROTOCOL_TYPE"].value;
                        this.isBacNetSlave = false;
                        string txt = "";
                        switch((reg >> 3) & 0b11) {
                            case 0:
                                txt = "Modbus RTU";
                                break;
                            case 1:
                                txt = "BACnet";
                                break;
                            case 2:
                                txt = "Modbus ASCII";
                                break;
                            case 3:
                                txt = "BACnet";
                                this.isBacNetSlave = true;
                                break;
                            default:
                                txt = "Unknown";
                                break;
                        }
                        (controlCollection.Find("ProtocolType", true)[0] as TextBox).Text = txt;
                    }
                    // The box is refreshed only when neither half is being edited. The id is
                    // rebuilt as (hi << 16) + lo. The all-ones value 0xFFFFFFFF is shown as the
                    // computed default instead: with slave mode and DIP address 2, the box shows
                    // 826128.
                    if(this.registers["BACNET_DEVICE_ID_LO"].status == default(Module.RegisterStatus) && this.registers["BACNET_DEVICE_ID_HI"].status == default(Module.RegisterStatus)) {
                        uint ID = ((uint)(ushort)this.registers[string.Format("BACNET_DEVICE_ID_HI")].value << 16) + (ushort)this.registers["BACNET_DEVICE_ID_LO"].value;
                        if(ID == 0xFFFFFFFF)
                            (controlCollection.Find("BacnetId", true)[0] as TextBox).Text = ((isBacNetSlave ? 826126 : 826000) + (ushort)this.registers["ADDR_DIP_BACNET"].value).ToString();
                        else
                            (controlCollection.Find("BacnetId", true)[0] as TextBox).Text = ID.ToString();
                    }
                }
            }
            this.silentUpdate = false;
        }
        /// <summary>
        /// Reads the base controls first. On TCP and USB it then reads the network special
        /// controls.
        /// </summary>
        protected override void readControls() {
            base.readControls();
            Control.ControlCollection controlCollection = this.GetControls().Controls;
            if(this.devInterface == DeviceInterface.TCP || this.devInterface == DeviceInterface.USB)
                this.ReadSpecialControls();
        }
    }
}
