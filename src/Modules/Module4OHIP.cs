/*
 * Adds IP network configuration to the 4O-H module on top of what Module4OH already provides. For
 * USB and TCP connections it registers page-2 special registers for the IP settings and a
 * read-only Modbus address register. It then builds an "IP Configuration" tab whose text boxes are
 * named after those registers. While a box is being edited, its register is marked Blocked so
 * polling cannot overwrite it; on leave the register is marked Changed and the reload button turns
 * red. The update overrides copy register values back into the boxes under silentUpdate, decode
 * the protocol type and rebuild the BACnet id. The reload button can force a full write before
 * reloading the module.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.IO.BACnet;
using MixConfigurator.Communication;
using MixConfigurator.Widgets.Components;

namespace MixConfigurator.Modules
{
    /// <summary>
    /// A 4O-H module variant with an extra IP configuration tab; which tab content is built depends
    /// on devInterface, fixed by the constructor used.
    /// </summary>
    public class Module4OHIP : Module4OH
    {
        /// <summary>
        /// Makes sure updateControls sets the Enabled state of sendModbusErrors from the firmware
        /// version only on its first call.
        /// </summary>
        private Boolean doOnce = false;
        
        /// <summary>
        /// Firmware version cached by updateControlsPageByPage; updateControls reads the version
        /// into its own local variable instead.
        /// </summary>
        private Version version = new Version("0.0");
        /// <summary>
        /// Firmware at or above this version gets the open-sockets and DHCP controls shown; older
        /// firmware has them hidden.
        /// </summary>
        private Version lowestFirmwareVersionWithDHCP = new Version("7.0");
        /// <summary>
        /// Page on which the IP special registers live; it is passed to CreateDHCPModule and
        /// compared against pageId in updateControls.
        /// </summary>
        private int specialRegisterPage = 2;

        /// <summary>
        /// Registers come first, then controls. The DHCP module is given the button name
        /// "reloadSettingsIP" and the label name "reloadIPSettingsInfoLabel", which are the names
        /// createSpecialControls gives the reload button and its info label.
        /// </summary>
        public Module4OHIP(USB usb) : base(usb, true)
        {
            createSpecialRegisters();
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "2");
        }
        /// <summary>
        /// Same setup as the USB constructor, for a TCP connection at the given address.
        /// </summary>
        public Module4OHIP(byte addr, TCP tcp) : base(addr, tcp, true)
        {
            createSpecialRegisters();
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "2");
        }
        /// <summary>
        /// BACnet connections skip createSpecialRegisters, and createSpecialControls adds no tab
        /// for them. The DHCP module is given the names "reloadSettings" and
        /// "reloadSettingsInfoLabel" instead of the IP tab's names.
        /// </summary>
        public Module4OHIP(BacNode type, BacnetClient comm) : base(type, comm, true)
        {
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettings", "reloadSettingsInfoLabel", specialRegisterPage, "2");
        }

        /// <summary>
        /// Fixed static id for this module type, available without an instance.
        /// </summary>
        public static byte getId() { return 92; }

        /// <summary>
        /// Display name; it matches getStaticString.
        /// </summary>
        public override string getName() { return "4O-H-IP"; }

        public static string getStaticString()
        {
            return "4O-H-IP";
        }

        /// <summary>
        /// Only non-BACnet interfaces get these registers. Every special register starts with a
        /// null value on page 2, and the update methods skip null values until a read fills them.
        /// Add throws on a key that already exists. CF is assigned through the indexer instead, so
        /// an existing entry is replaced rather than rejected.
        /// </summary>
        protected void createSpecialRegisters() {
            if (this.devInterface != DeviceInterface.BACNET) {
                registers.Add("MODBUS_DEVICE_ADDRESS", new Reg(2, 1, RegisterSize.u16, RegisterType.RO, null));
                this.specialRegisters.Add("IP", new SpecialReg(2, null));
                this.specialRegisters.Add("SN", new SpecialReg(2, null));
                this.specialRegisters.Add("GW", new SpecialReg(2, null));
                this.specialRegisters.Add("MAC", new SpecialReg(2, null));
                this.specialRegisters.Add("MP", new SpecialReg(2, null));
                this.specialRegisters.Add("HP", new SpecialReg(2, null));
                this.specialRegisters.Add("CT", new SpecialReg(2, null));
                this.specialRegisters.Add("RT", new SpecialReg(2, null));
                this.specialRegisters.Add("BP", new SpecialReg(2, null));
                this.specialRegisters["CF"] = new SpecialReg(2, null);
            }
        }
        protected void createSpecialControls() {
            // Find searches the whole control tree. Indexing [0] assumes the base layout contains
            // a control named "TabControl"; on an empty result it throws IndexOutOfRangeException.
            TabControl tc = this.GetControls().Controls.Find("TabControl", true)[0] as TabControl;

            // The IP tab is built only for TCP and USB connections; BACnet modules get no extra
            // tab here.
            if (this.devInterface == DeviceInterface.TCP || this.devInterface == DeviceInterface.USB) {
                // Running row index. Each label and text box pair is placed in row i and then i is
                // advanced; the helper calls receive i by ref or return it, so rows they add stay
                // in sequence.
                int i = 0;
                TabPage tpNETCONFIG = new FocusableTabPage();
                tpNETCONFIG.Name = "tpNETCONFIG";
                tpNETCONFIG.Text = "IP Configuration";
                tc.TabPages.Add(tpNETCONFIG);
                TableLayoutPanel tlpNETCONFIG = new FocusableTableLayoutPanel();
                tlpNETCONFIG.Name = "tlpNETCONFIG";
                tlpNETCONFIG.AutoSize = true;
                tlpNETCONFIG.ColumnCount = 3;
                for (int y = 0; y < tlpNETCONFIG.ColumnCount; ++y) {
                    tlpNETCONFIG.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                }
                tlpNETCONFIG.Padding = new Padding(10);
                tlpNETCONFIG.Location = new Point(0,0);                    
                tlpNETCONFIG.RowCount = 16;
                for (int y = 0; y < tlpNETCONFIG.RowCount; ++y) {
                    tlpNETCONFIG.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                }

                Label tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.Text = "Network Configuration";
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                // Section headers span the label and value columns.
                tlpNETCONFIG.SetColumnSpan(tempLabel, 2);
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i++);

                // The DHCP helper places its own rows and advances i, so the IP rows follow
                // directly after them.
                CreateDHCPControls(tlpNETCONFIG, ref i);
                
                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.Text = "Ip Address";
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i);
                // Each editable box's Name must equal its special register key, because
                // textBoxEnter, textBoxLeave and the update methods look the register up by Name.
                // The initial text stays until the register receives a value.
                TextBox tempTextBox = new BackColorChangingTextBox();
                tempTextBox.AutoSize = true;
                tempTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempTextBox.ReadOnly = false;
                tempTextBox.Name = "IP";
                tempTextBox.Text = "192.168.1.123";
                // Fifteen characters fit the longest dotted IPv4 address, for example
                // 255.255.255.255.
                tempTextBox.MaxLength = 15;
                tempTextBox.Enter += textBoxEnter;
                tempTextBox.Leave += textBoxLeave;
                tlpNETCONFIG.Controls.Add(tempTextBox, 1, i++);

                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.Text = "Mask";
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i);
                tempTextBox = new BackColorChangingTextBox();
                tempTextBox.AutoSize = true;
                tempTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempTextBox.Name = "SN";
                tempTextBox.Text = "255.255.255.0";
                tempTextBox.MaxLength = 15;
                tempTextBox.Enter += textBoxEnter;
                tempTextBox.Leave += textBoxLeave;
                tlpNETCONFIG.Controls.Add(tempTextBox, 1, i++);

                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.Text = "Gateway";
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i);
                tempTextBox = new BackColorChangingTextBox();
                tempTextBox.AutoSize = true;
                tempTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempTextBox.Name = "GW";
                tempTextBox.Text = "192.168.1.1";
                tempTextBox.MaxLength = 15;
                tempTextBox.Enter += textBoxEnter;
                tempTextBox.Leave += textBoxLeave;
                tlpNETCONFIG.Controls.Add(tempTextBox, 1, i++);

                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.Text = "MAC Address";
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i);
                // The MAC box is read-only and has no Enter or Leave handler. The UI never marks
                // it changed, but the update methods still fill it from the MAC register.
                tempTextBox = new TextBox();
                tempTextBox.AutoSize = true;
                tempTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempTextBox.Name = "MAC";
                tempTextBox.Text = "00:1E:C0:AF:8E:D1";
                tempTextBox.ReadOnly = true;
                tlpNETCONFIG.Controls.Add(tempTextBox, 1, i++);

                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.Text = "Http Port";
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i);
                tempTextBox = new BackColorChangingTextBox();
                tempTextBox.AutoSize = true;
                tempTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempTextBox.Name = "HP";
                tempTextBox.Text = "80";
                // Five characters fit any 16-bit port, up to 65535.
                tempTextBox.MaxLength = 5;
                tempTextBox.Enter += textBoxEnter;
                tempTextBox.Leave += textBoxLeave;
                tlpNETCONFIG.Controls.Add(tempTextBox, 1, i++);

                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                // A label with no text serves as a spacer row.
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i++);//Empty row

                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.Text = "Protocol Type";
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i);
                // "ProtocolType" is not a special register key. Only updateControls writes to it,
                // by decoding CFG_PROTOCOL_TYPE.
                tempTextBox = new TextBox();
                tempTextBox.AutoSize = true;
                tempTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempTextBox.Name = "ProtocolType";
                tempTextBox.Text = "Unknown";
                tempTextBox.ReadOnly = true;
                tlpNETCONFIG.Controls.Add(tempTextBox, 1, i++);

                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i++);//Empty row

                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.Text = "Modbus Configuration";
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.SetColumnSpan(tempLabel, 2);
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i++);

                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.Text = "Modbus TCP Port";
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i);
                tempTextBox = new BackColorChangingTextBox();
                tempTextBox.AutoSize = true;
                tempTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempTextBox.Name = "MP";
                tempTextBox.Text = "502";
                tempTextBox.MaxLength = 5;
                tempTextBox.Enter += textBoxEnter;
                tempTextBox.Leave += textBoxLeave;
                tlpNETCONFIG.Controls.Add(tempTextBox, 1, i++);

                // The open-sockets rows are inserted here. updateControls later writes text into a
                // control named FREE_MODBUS_TCP_SOCKETS_COUNTER.
                CreateOpenSocketsControls(ref tempLabel, ref tlpNETCONFIG, ref i);

                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.Text = "Modbus Address";
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i);
                // Read-only box filled from the RO register MODBUS_DEVICE_ADDRESS rather than from
                // a special register.
                tempTextBox = new TextBox();
                tempTextBox.AutoSize = true;
                tempTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempTextBox.Name = "deviceModbusAddress";
                tempTextBox.Text = "1";
                tempTextBox.MaxLength = 3;
                tempTextBox.ReadOnly = true;
                tlpNETCONFIG.Controls.Add(tempTextBox, 1, i++);

                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.Text = "Modbus TCP Timeout [s]";
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i);
                tempTextBox = new BackColorChangingTextBox();
                tempTextBox.AutoSize = true;
                tempTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempTextBox.Name = "CT";
                tempTextBox.Text = "1000";
                tempTextBox.MaxLength = 10;
                tempTextBox.Enter += textBoxEnter;
                tempTextBox.Leave += textBoxLeave;
                tlpNETCONFIG.Controls.Add(tempTextBox, 1, i++);

                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.Text = "RS485 Timeout [ms]";
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i);
                tempTextBox = new BackColorChangingTextBox();
                tempTextBox.AutoSize = true;
                tempTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempTextBox.Name = "RT";
                tempTextBox.Text = "1000";
                tempTextBox.MaxLength = 10;
                tempTextBox.Enter += textBoxEnter;
                tempTextBox.Leave += textBoxLeave;
                tlpNETCONFIG.Controls.Add(tempTextBox, 1, i++);

                // This helper returns the next free row instead of taking i by ref.
                i = CreateModbusErrorCheckbox(tlpNETCONFIG, i);

                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i++);//Empty row

                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.Text = "BACnet Configuration";
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.SetColumnSpan(tempLabel, 2);
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i++);

                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.Text = "BACnet Id";
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i);
                // "BacnetId" is backed by two ordinary 16-bit registers, not by a special
                // register, so it has its own Enter and Leave handlers instead of textBoxEnter and
                // textBoxLeave.
                tempTextBox = new BackColorChangingTextBox();
                tempTextBox.AutoSize = true;
                tempTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempTextBox.Name = "BacnetId";
                tempTextBox.ReadOnly = false;
                tempTextBox.Text = "0";
                // Blocks both id halves while the box has focus; updateControls refreshes the box
                // only when both halves are Free, so typed text is not replaced mid-edit.
                tempTextBox.Enter += new EventHandler(delegate (object sender, EventArgs e) {
                                    Reg regBacId = registers["BACNET_DEVICE_ID_LO"];
                                    regBacId.status = RegisterStatus.Blocked;
                                    registers["BACNET_DEVICE_ID_LO"] = regBacId;
                                    regBacId = registers["BACNET_DEVICE_ID_HI"];
                                    regBacId.status = RegisterStatus.Blocked;
                                    registers["BACNET_DEVICE_ID_HI"] = regBacId;
                            });
                // On leave both halves are marked Changed. The typed id is stored split across LO
                // and HI, or both halves get 0xFFFF. updateControls turns 0xFFFFFFFF back into the
                // default id.
                tempTextBox.Leave += new EventHandler(delegate (object sender, EventArgs e) {
                                    Reg regBacId = registers[$"BACNET_DEVICE_ID_LO"];
                                    regBacId.status = RegisterStatus.Changed;
                                    Reg regBacIdHi = registers[$"BACNET_DEVICE_ID_HI"];
                                    regBacIdHi.status = RegisterStatus.Changed;
                                    uint newId = 0;
                                    // If the text is not a valid uint, TryParse returns false and
                                    // newId stays 0.
                                    Boolean operationResult = uint.TryParse((sender as TextBox).Text, out newId);
                                    try {
                                        // The default id is 826126 for a BACnet slave and 826000
                                        // otherwise, plus ADDR_DIP_BACNET. With no slave and a DIP
                                        // value of 5, typing 826005 or unparsable text stores
                                        // 0xFFFF in both halves. Any other id takes the deliberate
                                        // throw, and any exception raised while evaluating this
                                        // condition also lands in the catch.
                                        if ((newId == (isBacNetSlave ? 826126 : 826000) + (ushort)(registers[$"ADDR_DIP_BACNET"].value)) || !operationResult) {
                                            regBacId.value = (ushort)0xFFFF;
                                            regBacIdHi.value = (ushort)0xFFFF;
                                        } else {
                                            throw new Exception();
                                        }
                                    } catch (Exception){
                                        // Splits the id into 16-bit halves; for example, 900000
                                        // gives LO 48032 (0xBBA0) and HI 13 (0x000D).
                                        regBacId.value = (ushort)(newId & 0xffff);
                                        regBacIdHi.value = (ushort)((newId >> 16) & 0xffff);
                                    }

                                    // The modified register values are stored back into the
                                    // dictionary, so the status and value changes take effect.
                                    registers["BACNET_DEVICE_ID_LO"] = regBacId;
                                    registers["BACNET_DEVICE_ID_HI"] = regBacIdHi;

                            });

                tlpNETCONFIG.Controls.Add(tempTextBox, 1, i++);

                tempLabel = new Label();
                tempLabel.AutoSize = true;
                tempLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tempLabel.Text = "BACnet UDP Port";
                tempLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tempLabel, 0, i);
                tempTextBox = new BackColorChangingTextBox();
                tempTextBox.AutoSize = true;
                tempTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Editable box for the BP special register; it is handled by textBoxEnter and
                // textBoxLeave like the other IP fields.
                tempTextBox.Name = "BP";
                tempTextBox.ReadOnly = false;
                tempTextBox.Text = "47808";
                tempTextBox.MaxLength = 10;
                tempTextBox.Enter += textBoxEnter;
                tempTextBox.Leave += textBoxLeave;
                tlpNETCONFIG.Controls.Add(tempTextBox, 1, i++);

                Button settingsButton = new Button();
                settingsButton.AutoSize = true;
                settingsButton.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // textBoxLeave finds this button by this name to mark it red after an edit.
                settingsButton.Name = "reloadSettingsIP";
                settingsButton.Text = "Reload Settings";
                settingsButton.Click += new EventHandler(delegate (object sender, EventArgs e) {
                            // With online mode off, the changes have not reached the device yet.
                            // The user can start a READ_WRITE_ALL pass on readWriteWorker, cancel,
                            // or be refused if the worker is already busy.
                            if(!onlineSwitch.Checked) {
                                if(MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes) {
                                    if(!readWriteWorker.IsBusy) {
                                        readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                                        // The worker runs in the background. The reload goes ahead
                                        // after a 100 ms pause without waiting for the worker to
                                        // finish.
                                        Thread.Sleep(100);
                                    }
                                    else {
                                        MessageBox.Show("Another read/write operation in progress. Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return;
                                    }
                                }
                                else {
                                    MessageBox.Show("Reload module action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    return;
                                }
                            }

                            // After the reload, every text box's red change marker is cleared and
                            // the button and info label are reset to their normal state.
                            this.reloadModule();
                            foreach(Control ctrl in tlpNETCONFIG.Controls) {
                                if(ctrl is TextBox)
                                    (ctrl as TextBox).ForeColor = Color.Black;
                            }
                            (sender as Button).Text = "Reload Settings";
                            (sender as Button).ForeColor = Color.Black;
                            (this.GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0] as Label).Text = string.Empty;
                        }
                    );
                // The button sits in column 1 and its info label in column 2 of the same row; this
                // row is the only one that uses the third column.
                tlpNETCONFIG.Controls.Add(settingsButton, 1, i);
                Label reloadSettingsInfoLabel = new Label();
                reloadSettingsInfoLabel.AutoSize = true;
                reloadSettingsInfoLabel.Anchor = AnchorStyles.Left;
                reloadSettingsInfoLabel.Name = "reloadIPSettingsInfoLabel";
                reloadSettingsInfoLabel.Text = string.Empty;
                reloadSettingsInfoLabel.ForeColor = Color.Red;
                tlpNETCONFIG.Controls.Add(reloadSettingsInfoLabel, 2, i++);

                tpNETCONFIG.Controls.Add(tlpNETCONFIG);
            }
        }

        /// <summary>
        /// Marks the register Blocked so updateControls, which only refreshes Free registers, will
        /// not overwrite the text being edited. It also remembers the text so textBoxLeave can
        /// detect a real change. A box whose Name is not a special register key throws
        /// KeyNotFoundException.
        /// </summary>
        void textBoxEnter(object sender, EventArgs e) {
            TextBox senderTextBox = sender as TextBox;
            SpecialReg specialRegister = specialRegisters[senderTextBox.Name];
            specialRegister.status = RegisterStatus.Blocked;
            specialRegisters[senderTextBox.Name] = specialRegister;
            oldValue = senderTextBox.Text;
        }

        /// <summary>
        /// Skipped while silentUpdate is set, so text written by the update methods never counts as
        /// a user edit.
        /// </summary>
        void textBoxLeave(object sender, EventArgs e) {
            if(silentUpdate)
                return;

            TextBox senderTextBox = sender as TextBox;
            // Only a real change stores the text as the register value and marks it Changed for
            // the next write. For example, editing HP from "80" to "8080" stores "8080".
            if(!senderTextBox.Text.Equals(oldValue)) {
                SpecialReg specialRegister = specialRegisters[senderTextBox.Name];
                specialRegister.status = RegisterStatus.Changed;
                specialRegister.value = senderTextBox.Text;
                specialRegisters[senderTextBox.Name] = specialRegister;
                senderTextBox.ForeColor = Color.Red;

                // Flags the reload button and shows the hint that the module must be reloaded
                // after the write.
                var controls = this.GetControls().Controls;
                (controls.Find("reloadSettingsIP", true)[0] as Button).ForeColor = Color.Red;
                (controls.Find("reloadSettingsIP", true)[0] as Button).Text = "! Reload Settings !";
                (this.GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
            }
        }
        /// <summary>
        /// Runs the base update first, then refreshes the IP tab with silentUpdate set. Unlike
        /// updateControls, it writes every special register that has a value, whatever its status
        /// or page, so it also overwrites boxes marked Blocked or Changed.
        /// </summary>
        protected override void updateControlsPageByPage(int page) {
            base.updateControlsPageByPage(page);
            silentUpdate = true;

            // Caches the version in the field. Both visibility toggles use the same 7.0 threshold.
            version = GetFirmwareVersion();
            ChangeOpenSocketsVisibility(version >= lowestFirmwareVersionWithDHCP);
            ChangeDHCPVisibility(version >= lowestFirmwareVersionWithDHCP);

            if(this.devInterface == DeviceInterface.TCP || this.devInterface == DeviceInterface.USB) {
                var controls = GetControls().Controls;
                // Modbus error reporting can be enabled only on firmware 4.0 or newer.
                sendModbusErrors.Enabled = version >= new Version("4.0") ? true : false;
                if(this.devInterface != DeviceInterface.BACNET) {
                    // Iterates over a copy of the keys; each key locates its control by name.
                    foreach(String regName in new System.Collections.Generic.List<string>(this.specialRegisters.Keys)) {
                        if(this.specialRegisters[regName].value != null) {
                            if(controls.Find(regName, true)[0] is TextBox) {
                                (controls.Find(regName, true)[0] as TextBox).Text = this.specialRegisters[regName].value.ToString();
                            }
                            else if(controls.Find(regName, true)[0] is CheckBox) {
                                // A DHCP checkbox is checked only for the value "2" and cleared
                                // for anything else. Other checkboxes use "1" for checked and "0"
                                // for cleared, and any other value leaves them as they are.
                                if(regName.Contains("DHCP")) {
                                    if(specialRegisters[regName].value.ToString() == "2") {
                                        (controls.Find(regName, true)[0] as CheckBox).Checked = true;
                                    }
                                    else if(specialRegisters[regName].value.ToString() != "2") {
                                        (controls.Find(regName, true)[0] as CheckBox).Checked = false;
                                    }
                                }
                                else {
                                    if(specialRegisters[regName].value.ToString() == "1") {
                                        (controls.Find(regName, true)[0] as CheckBox).Checked = true;
                                    }
                                    else if(specialRegisters[regName].value.ToString() == "0") {
                                        (controls.Find(regName, true)[0] as CheckBox).Checked = false;
                                    }
                                }
                            }
                        }
                    }
                }
                // Guarded against null so this can run before the first read.
                if (this.registers["MODBUS_DEVICE_ADDRESS"].value != null)
                    (controls.Find("deviceModbusAddress", true)[0] as TextBox).Text = this.registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                // Shown as free/total; for example, a register value of 3 with a
                // FREE_MODBUS_TCP_SOCKETS_COUNTER field of 4 shows "3/4".
                if (this.registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value != null)
                    (controls.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text = this.registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();
                
            }
            // Cleared only after all text has been written, so the Leave handlers ignore this
            // update.
            silentUpdate = false;
        }
        /// <summary>
        /// Runs the base update, then refreshes the IP tab only when pageId equals
        /// specialRegisterPage. It skips any register that is not Free, so text the user is editing
        /// or has changed is kept. It also rebuilds the protocol type text and the BACnet id box.
        /// </summary>
        protected override void updateControls(int pageId) {
            base.updateControls(pageId);
            silentUpdate = true;
            // This local variable hides the cached version field.
            Version version = GetFirmwareVersion();
            ChangeOpenSocketsVisibility(version >= lowestFirmwareVersionWithDHCP);
            ChangeDHCPVisibility(version >= lowestFirmwareVersionWithDHCP);

            if(this.devInterface == DeviceInterface.TCP || this.devInterface == DeviceInterface.USB) {
                var controls = this.GetControls().Controls;
               
                // The sendModbusErrors state is set on the first call only.
                if(!doOnce) {
                    sendModbusErrors.Enabled = version >= new Version("4.0") ? true : false;
                    doOnce = true;
                }

                if(pageId == specialRegisterPage)  {
                    foreach(String regName in new List<string>(this.specialRegisters.Keys)) {
                        // Only Free registers with a value are written. Registers marked Blocked
                        // by textBoxEnter, or Changed by textBoxLeave, keep the user's text.
                        if(this.specialRegisters[regName].value != null && this.specialRegisters[regName].status == RegisterStatus.Free) {
                            if(controls.Find(regName, true)[0] is TextBox) {
                                (controls.Find(regName, true)[0] as TextBox).Text = this.specialRegisters[regName].value.ToString();
                            }
                            else if(controls.Find(regName, true)[0] is CheckBox) {
                                // Uses the same checkbox encoding as updateControlsPageByPage: "2"
                                // means DHCP on, and "1" or "0" for the other checkboxes.
                                if(regName.Contains("DHCP")) {
                                    if(specialRegisters[regName].value.ToString() == "2") {
                                        (controls.Find(regName, true)[0] as CheckBox).Checked = true;
                                    }
                                    else if(specialRegisters[regName].value.ToString() != "2") {
                                        (controls.Find(regName, true)[0] as CheckBox).Checked = false;
                                    }
                                }
                                else {
                                    if(specialRegisters[regName].value.ToString() == "1") {
                                        (controls.Find(regName, true)[0] as CheckBox).Checked = true;
                                    }
                                    else if(specialRegisters[regName].value.ToString() == "0") {
                                        (controls.Find(regName, true)[0] as CheckBox).Checked = false;
                                    }
                                }
                            }
                        }
                    }
                    (controls.Find("deviceModbusAddress", true)[0] as TextBox).Text = this.registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                    (controls.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text = this.registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();

                    // The protocol is held in bits 3 and 4 of CFG_PROTOCOL_TYPE. For example, 0x18
                    // gives (0x18 >> 3) & 3 = 3, meaning a BACnet slave, and 0x08 gives 1, meaning
                    // BACnet.
                    if(registers["CFG_PROTOCOL_TYPE"].value != null) {
                        ushort pt = (ushort)registers["CFG_PROTOCOL_TYPE"].value;

                        // Reset before decoding. Only case 3 sets the flag, which selects the
                        // 826126 base for the BACnet id here and in the BacnetId Leave handler.
                        this.isBacNetSlave = false;

                        string protocolType = "";
                        int protocolNumber = (pt >> 0x3) & 0x03;

                        switch(protocolNumber) {
                            case 0: protocolType = "Modbus RTU"; break;
                            case 1: protocolType = "BACnet"; break;
                            case 2: protocolType = "Modbus ASCII"; break;
                            case 3: protocolType = "BACnet"; this.isBacNetSlave = true; break;
                            default: protocolType = "Unknown"; break;
                        }
                        (controls.Find($"ProtocolType", true)[0] as TextBox).Text = protocolType;
                    }

                    // Refreshed only when neither half is being edited.
                    if(registers[$"BACNET_DEVICE_ID_LO"].status == RegisterStatus.Free && registers[$"BACNET_DEVICE_ID_HI"].status == RegisterStatus.Free) {
                        // Rebuilds the id as HI * 65536 + LO; for example, HI 13 and LO 48032 give
                        // 900000.
                        uint val = (uint)((ushort)registers["BACNET_DEVICE_ID_HI"].value << 16) + (ushort)registers["BACNET_DEVICE_ID_LO"].value;
                        // Both halves at 0xFFFF mean no explicit id has been set, so the box shows
                        // the default instead. For example, not a slave with ADDR_DIP_BACNET 5
                        // shows 826005.
                        if(val == 0xFFFFFFFF) {
                            TextBox backTB = controls.Find($"BacnetId", true)[0] as TextBox;

                            val = (uint)((isBacNetSlave ? 826126 : 826000) + (ushort)(registers[$"ADDR_DIP_BACNET"].value));
                            backTB.Text = val.ToString();
                        }
                        else {
                            (controls.Find($"BacnetId", true)[0] as TextBox).Text = val.ToString();
                        }
                    }
                }
            }
            // Re-enables the Leave handlers now that programmatic updates are done.
            silentUpdate = false;
        }

        /// <summary>
        /// The base reads its own controls first. For TCP and USB, ReadSpecialControls then reads
        /// the IP tab.
        /// </summary>
        protected override void readControls() {
            base.readControls();
            Control.ControlCollection controls = GetControls().Controls;
            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB) {
                ReadSpecialControls();
            }
        }
    }
}
