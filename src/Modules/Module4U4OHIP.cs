/*
 * Configures one IP-connected module variant on top of Module4U4O. Its three constructors differ
 * by transport: USB, TCP or a BACnet client. For the USB and TCP transports it registers
 * network-related special registers under short keys and builds an "IP Configuration" tab. On that
 * tab, each editable text box's Name equals one of those keys. Entering a box blocks its register,
 * and leaving it with new text stores the text as a Changed value and flags that a reload is
 * needed. The update overrides copy register values back into the boxes while silentUpdate is set,
 * and readControls hands the special registers to ReadSpecialControls.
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
    public class Module4U4OHIP : Module4U4O
    {
        private Version version = new Version();
        /// <summary>
        /// Firmware threshold: on each refresh, the open-sockets and DHCP controls are shown only
        /// when the device reports version 7.0 or later.
        /// </summary>
        private Version lowestFirmwareVersionWithDHCP = new Version("7.0");
        /// <summary>
        /// Page index handed to CreateDHCPModule by every constructor.
        /// </summary>
        private int specialRegisterPage = 2;
        /// <summary>
        /// USB constructor. It creates the special registers before the controls, then calls
        /// CreateDHCPModule with the names of the reload button and hint label that
        /// createSpecialControls has just added.
        /// </summary>
        public Module4U4OHIP(USB usb)
            : base(usb, true)
        {
            createSpecialRegisters();
            createSpecialControls();
            // The reload button name and info label name passed here are the ones
            // createSpecialControls gives its button and red hint label.
            CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "2");
        }

        /// <summary>
        /// TCP constructor for the device at addr. It runs the same register, control and DHCP
        /// setup sequence as the USB constructor.
        /// </summary>
        public Module4U4OHIP(byte addr, TCP tcp)
            : base(addr, tcp, true)
        {
            createSpecialRegisters();
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "2");
        }

        /// <summary>
        /// BACnet constructor. It skips createSpecialRegisters, and createSpecialControls builds
        /// its page only for TCP or USB. It passes control names that this class does not create
        /// itself.
        /// </summary>
        public Module4U4OHIP(BacNode type, BacnetClient comm)
            : base(type, comm, true)
        {
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettings", "reloadSettingsInfoLabel", specialRegisterPage, "2");
        }

        /// <summary>
        /// Returns the fixed type code 95 for this module class.
        /// </summary>
        public static byte getId()
        {
            return 95;
        }

        public override string getName()
        {
            return "4U4O-H-IP";
        }

        /// <summary>
        /// Returns the same text as getName, but can be called without an instance.
        /// </summary>
        public static string getStaticString()
        {
            return "4U4O-H-IP";
        }

        /// <summary>
        /// Adds the read-only MODBUS_DEVICE_ADDRESS register and one special register per network
        /// field, all except under BACnet. Each special register starts with a null value, so the
        /// update methods skip it until a value has been read. Every key must match the Name of a
        /// control on the page, because the update and focus handlers look controls up by key.
        /// </summary>
        protected void createSpecialRegisters()
        {
            if (devInterface != DeviceInterface.BACnet)
            {
                this.registers.Add("MODBUS_DEVICE_ADDRESS", new Reg(3, 1, RegisterSize.u16, RegisterType.RO));
                this.specialRegisters.Add("IP", new SpecialReg(3, null));
                this.specialRegisters.Add("SN", new SpecialReg(3, null));
                this.specialRegisters.Add("GW", new SpecialReg(3, null));
                this.specialRegisters.Add("MAC", new SpecialReg(3, null));
                this.specialRegisters.Add("MP", new SpecialReg(3, null));
                this.specialRegisters.Add("HP", new SpecialReg(3, null));
                this.specialRegisters.Add("CT", new SpecialReg(3, null));
                this.specialRegisters.Add("RT", new SpecialReg(3, null));
                this.specialRegisters.Add("BP", new SpecialReg(3, null));
                // CF is assigned through the indexer rather than Add, so an existing CF entry is
                // replaced instead of raising a duplicate-key error.
                this.specialRegisters["CF"] = new SpecialReg(3, null);
            }
        }

        /// <summary>
        /// Builds the IP Configuration tab only for the TCP or USB interface. Each field takes one
        /// row of a three-column table: a label in column 0, a value box in column 1, and column 2
        /// is used only by the hint label beside the reload button. Find(...)[0] throws if no
        /// control named "TabControl" exists.
        /// </summary>
        protected void createSpecialControls()
        {
            TabControl tc = GetControls().Controls.Find("TabControl", true)[0] as TabControl;
            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                // Each field's label goes in at row and its value box at row++, so both share one
                // row before the counter advances. The helper calls that take or return row keep
                // it pointing at the next free row.
                int row = 0;
                TabPage page = new Widgets.Components.FocusableTabPage();
                page.Name = "tpNETCONFIG";
                page.Text = "IP Configuration";
                tc.TabPages.Add(page);
                TableLayoutPanel netConfig = new Widgets.Components.FocusableTableLayoutPanel();
                netConfig.Name = "tlpNETCONFIG";
                netConfig.AutoSize = true;
                // Three auto-sized columns: caption, value, and the reload hint in column 2.
                netConfig.ColumnCount = 3;
                for (int col = 0; col < netConfig.ColumnCount; col++)
                {
                    netConfig.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                }
                
                netConfig.Padding = new Padding(10, 10, 10, 10);
                netConfig.Location = new System.Drawing.Point(0, 0);
                // Sixteen auto-size rows are preset. The helper methods add further rows, so the
                // final row count depends on them and the panel grows as controls are placed.
                netConfig.RowCount = 16;
                for (int i = 0; i < netConfig.RowCount; i++)
                {
                    netConfig.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                }
                Label label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Network Configuration";
                label.TextAlign = ContentAlignment.MiddleCenter;
                // Section headers span the caption and value columns.
                netConfig.SetColumnSpan(label, 2);
                netConfig.Controls.Add(label, 0, row++);
                // Add DHCP radio buttons & labels
                CreateDHCPControls(netConfig, ref row);
                // Add network configuration controls
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Ip Address";
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.Controls.Add(label, 0, row);
                // The Name "IP" links this box to the IP special register through textBoxEnter and
                // textBoxLeave. The preset text is only shown until a refresh copies the device's
                // value in.
                TextBox ipTextBox = new BackColorChangingTextBox();
                ipTextBox.AutoSize = true;
                ipTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ipTextBox.ReadOnly = false;
                ipTextBox.Name = "IP";
                ipTextBox.Text = "192.168.1.123";
                // Fifteen characters is the longest dotted IPv4 address, for example
                // 255.255.255.255.
                ipTextBox.MaxLength = 15;
                ipTextBox.Enter += new EventHandler(this.textBoxEnter);
                ipTextBox.Leave += new EventHandler(this.textBoxLeave);
                netConfig.Controls.Add(ipTextBox, 1, row++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Mask";
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.Controls.Add(label, 0, row);
                TextBox snTextBox = new Widgets.Components.BackColorChangingTextBox();
                snTextBox.AutoSize = true;
                snTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                snTextBox.Name = "SN";
                snTextBox.Text = "255.255.255.0";
                snTextBox.MaxLength = 15;
                snTextBox.Enter += new EventHandler(this.textBoxEnter);
                snTextBox.Leave += new EventHandler(this.textBoxLeave);
                netConfig.Controls.Add(snTextBox, 1, row++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Gateway";
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.Controls.Add(label, 0, row);
                TextBox gwTextBox = new Widgets.Components.BackColorChangingTextBox();
                gwTextBox.AutoSize = true;
                gwTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                gwTextBox.Name = "GW";
                gwTextBox.Text = "192.168.1.1";
                gwTextBox.MaxLength = 15;
                gwTextBox.Enter += new EventHandler(this.textBoxEnter);
                gwTextBox.Leave += new EventHandler(this.textBoxLeave);
                netConfig.Controls.Add(gwTextBox, 1, row++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "MAC Address";
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.Controls.Add(label, 0, row);
                // The MAC box is a read-only plain TextBox with no Enter or Leave handlers, so it
                // only displays the MAC special register and is never marked Changed from the UI.
                TextBox macTextBox = new TextBox();
                macTextBox.AutoSize = true;
                macTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                macTextBox.Name = "MAC";
                macTextBox.Text = "00:1E:C0:AF:8E:D1";
                macTextBox.ReadOnly = true;
                netConfig.Controls.Add(macTextBox, 1, row++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Http Port";
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.Controls.Add(label, 0, row);
                TextBox hpTextBox = new Widgets.Components.BackColorChangingTextBox();
                hpTextBox.AutoSize = true;
                hpTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                hpTextBox.Name = "HP";
                hpTextBox.Text = "80";
                // Five characters fit the largest port number, 65535.
                hpTextBox.MaxLength = 5;
                hpTextBox.Enter += new EventHandler(this.textBoxEnter);
                hpTextBox.Leave += new EventHandler(this.textBoxLeave);
                netConfig.Controls.Add(hpTextBox, 1, row++);
                // This label has no text and only inserts an empty spacer row.
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.Controls.Add(label, 0, row++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Protocol Type";
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.Controls.Add(label, 0, row);
                // Read-only box that updateControls fills on page 3 with a protocol name decoded
                // from CFG_PROTOCOL_TYPE.
                TextBox ptTextBox = new TextBox();
                ptTextBox.AutoSize = true;
                ptTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ptTextBox.Name = "ProtocolType";
                ptTextBox.Text = "Unknown";
                ptTextBox.ReadOnly = true;
                netConfig.Controls.Add(ptTextBox, 1, row++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.Controls.Add(label, 0, row++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Modbus Configuration";
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.SetColumnSpan(label, 2);
                netConfig.Controls.Add(label, 0, row++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Modbus TCP Port";
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.Controls.Add(label, 0, row);
                TextBox mpTextBox = new Widgets.Components.BackColorChangingTextBox();
                mpTextBox.AutoSize = true;
                mpTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                mpTextBox.Name = "MP";
                mpTextBox.Text = "502";
                mpTextBox.MaxLength = 5;
                mpTextBox.Enter += new EventHandler(this.textBoxEnter);
                mpTextBox.Leave += new EventHandler(this.textBoxLeave);
                netConfig.Controls.Add(mpTextBox, 1, row++);

                // The helper receives the current label, the panel and row by reference. It adds
                // the open-sockets rows and leaves row at the next free row.
                CreateOpenSocketsControls(ref label, ref netConfig, ref row);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Modbus Address";
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.Controls.Add(label, 0, row);
                // Read-only box shown from the MODBUS_DEVICE_ADDRESS register. It has no special
                // register and no focus handlers.
                TextBox tbMA = new TextBox();
                tbMA.AutoSize = true;
                tbMA.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tbMA.Name = "deviceModbusAddress";
                tbMA.Text = "1";
                tbMA.MaxLength = 3;
                tbMA.ReadOnly = true;
                netConfig.Controls.Add(tbMA, 1, row++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "Modbus TCP Timeout [s]";
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.Controls.Add(label, 0, row);
                TextBox ctTextBox = new Widgets.Components.BackColorChangingTextBox();
                ctTextBox.AutoSize = true;
                ctTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ctTextBox.Name = "CT";
                ctTextBox.Text = "1000";
                ctTextBox.MaxLength = 10;
                ctTextBox.Enter += new EventHandler(this.textBoxEnter);
                ctTextBox.Leave += new EventHandler(this.textBoxLeave);
                netConfig.Controls.Add(ctTextBox, 1, row++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "RS485 Timeout [ms]";
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.Controls.Add(label, 0, row);
                TextBox rtTextBox = new Widgets.Components.BackColorChangingTextBox();
                rtTextBox.AutoSize = true;
                rtTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                rtTextBox.Name = "RT";
                rtTextBox.Text = "1000";
                rtTextBox.MaxLength = 10;
                rtTextBox.Enter += new EventHandler(this.textBoxEnter);
                rtTextBox.Leave += new EventHandler(this.textBoxLeave);
                netConfig.Controls.Add(rtTextBox, 1, row++);

                // Adds the Modbus error checkbox row and returns the next free row index.
                row = CreateModbusErrorCheckbox(netConfig, row);

                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.Controls.Add(label, 0, row++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "BACnet Configuration";
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.SetColumnSpan(label, 2);
                netConfig.Controls.Add(label, 0, row++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "BACnet Id";
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.Controls.Add(label, 0, row);
                // Unlike the other editable boxes, the BACnet ID has no special register. It is
                // split across the BACNET_DEVICE_ID_LO and BACNET_DEVICE_ID_HI registers by its
                // own handlers.
                TextBox btTextBox = new Widgets.Components.BackColorChangingTextBox();
                btTextBox.AutoSize = true;
                btTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                btTextBox.Name = "BacnetId";
                btTextBox.ReadOnly = false;
                btTextBox.Text = "0";

                // Blocking both halves while the box has focus stops updateControls from
                // overwriting the text, because page 3 rewrites it only when both statuses are OK.
                // Each Reg is read, modified and stored back, since the status change is made on a
                // local copy.
                btTextBox.Enter += new System.EventHandler((s, e) =>
                {
                    Reg regLO = this.registers["BACNET_DEVICE_ID_LO"];
                    regLO.status = RegisterStatus.Blocked;
                    this.registers["BACNET_DEVICE_ID_LO"] = regLO;

                    Reg regHI = this.registers["BACNET_DEVICE_ID_HI"];
                    regHI.status = RegisterStatus.Blocked;
                    this.registers["BACNET_DEVICE_ID_HI"] = regHI;
                });

                // Runs on every focus loss, edited or not, and marks both halves Changed. An ID
                // equal to the one derived from the DIP address, or text that does not parse, is
                // stored as 0xFFFF in both halves, a combined UInt32.MaxValue. updateControls
                // later shows that sentinel as the derived ID. Any other number is split into two
                // 16-bit halves.
                btTextBox.Leave += new System.EventHandler((s, e) =>
                {
                    Reg regLO = this.registers["BACNET_DEVICE_ID_LO"];
                    regLO.status = RegisterStatus.Changed;

                    Reg regHI = this.registers["BACNET_DEVICE_ID_HI"];
                    regHI.status = RegisterStatus.Changed;

                    UInt32 tmp = 0;
                    // When parsing fails, tmp stays 0 and isValid is false, so the sentinel branch
                    // is taken.
                    bool isValid = UInt32.TryParse(((TextBox)s).Text, out tmp);

                    try
                    {
                        // Base of the derived ID: 826126 for a BACnet slave and 826000 otherwise,
                        // plus the DIP address. For example, slave mode with DIP 5 gives 826131,
                        // so typing 826131 stores the sentinel.
                        int add = this.isBacNetSlave ? 826000 + 126 : 826000;
                        // The unboxing cast of ADDR_DIP_BACNET throws if that value is null or not
                        // a ushort. The catch then treats the entry as an explicit ID.
                        if ((tmp == (add + (ushort)this.registers["ADDR_DIP_BACNET"].value)) || !isValid)
                        {
                            regLO.value = (UInt16)UInt16.MaxValue;
                            regHI.value = (UInt16)UInt16.MaxValue;
                        } 
                        else
                        {
                            // Throwing here sends every explicit ID through the catch block, which
                            // performs the split.
                            throw new Exception();
                        }
                    }
                    catch(Exception)
                    {
                        // Example: 100000 is 0x186A0, so LO becomes 0x86A0 (34464) and HI becomes
                        // 1.
                        regLO.value = (UInt16)((tmp >> 0) & UInt16.MaxValue);
                        regHI.value = (UInt16)((tmp >> 16) & UInt16.MaxValue);
                    }

                    // The modified copies are written back, so the Changed status and the new
                    // values take effect.
                    this.registers["BACNET_DEVICE_ID_LO"] = regLO;
                    this.registers["BACNET_DEVICE_ID_HI"] = regHI;
                });

                netConfig.Controls.Add(btTextBox, 1, row++);
                label = new Label();
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                label.Text = "BACnet UDP Port";
                label.TextAlign = ContentAlignment.MiddleCenter;
                netConfig.Controls.Add(label, 0, row);
                TextBox bpTextBox = new Widgets.Components.BackColorChangingTextBox();
                bpTextBox.AutoSize = true;
                bpTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                bpTextBox.Name = "BP";
                bpTextBox.ReadOnly = false;
                bpTextBox.Text = "47808";
                bpTextBox.MaxLength = 10;
                bpTextBox.Enter += new EventHandler(this.textBoxEnter);
                bpTextBox.Leave += new EventHandler(this.textBoxLeave);
                netConfig.Controls.Add(bpTextBox, 1, row++);
                // Its Name "reloadSettingsIP" is what textBoxLeave and the constructors use to
                // find this button.
                Button reloadSettingsButton = new Button();
                reloadSettingsButton.AutoSize = true;
                reloadSettingsButton.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                reloadSettingsButton.Name = "reloadSettingsIP";
                reloadSettingsButton.Text = "Reload Settings";
                reloadSettingsButton.Click += new EventHandler((s, e) =>
                    {
                        // Reloading needs the edited values on the device first. When online mode
                        // is off, the user is asked. On Yes, a full read/write pass is started on
                        // the worker, and the code sleeps 100 ms without waiting for the worker to
                        // finish. If the worker is busy or the user declines, the reload is
                        // abandoned.
                        if (!onlineSwitch.Checked)
                        {
                            if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                            {
                                if (!readWriteWorker.IsBusy)
                                {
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
                                MessageBox.Show("Reload module action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return;
                            }
                        }
                        // After the reload, the red highlight is cleared from the text boxes that
                        // sit directly in this panel, the button text and colour are reset, and
                        // the hint text is emptied.
                        reloadModule();

                        foreach (object ctrl in netConfig.Controls)
                        {
                            if (ctrl is TextBox)
                            {
                                (ctrl as TextBox).ForeColor = Color.Black;
                            }
                        }

                        (s as Button).Text = "Reload Settings";
                        (s as Button).ForeColor = Color.Black;
                        (GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0] as Label).Text = string.Empty;
                    }
                    );
                // The button goes in column 1 and its hint label in column 2 of the same row.
                netConfig.Controls.Add(reloadSettingsButton, 1, row);

                Label hintLabel = new Label();
                hintLabel.AutoSize = true;
                hintLabel.Anchor = AnchorStyles.Left;
                hintLabel.Name = "reloadIPSettingsInfoLabel";
                hintLabel.Text = String.Empty;
                hintLabel.ForeColor = Color.Red;
                netConfig.Controls.Add(hintLabel, 2, row++);
                page.Controls.Add(netConfig);
            }
        }

        /// <summary>
        /// Sets the special register whose key equals the box's Name to Blocked, so refreshes leave
        /// it alone while it is edited. It also saves the current text so textBoxLeave can detect a
        /// change. A box whose Name is not a special register key throws here.
        /// </summary>
        private void textBoxEnter(object sender, EventArgs e)
        {
            TextBox sndr = sender as TextBox;
            SpecialReg reg = this.specialRegisters[sndr.Name];
            reg.status = RegisterStatus.Blocked;
            this.specialRegisters[sndr.Name] = reg;

            oldValue = sndr.Text;
        }

        /// <summary>
        /// Ignored while silentUpdate is set. If the text differs from the value saved on enter,
        /// the raw text becomes the register value with status Changed. The box turns red, and the
        /// reload button and hint tell the user to reload after writing. When the text is
        /// unchanged, this method leaves the Blocked status from textBoxEnter as it is.
        /// </summary>
        private void textBoxLeave(object sender, EventArgs e)
        {
            if (silentUpdate) return;
            TextBox sndr = sender as TextBox;
            if (!sndr.Text.Equals(oldValue))
            {
                SpecialReg reg = this.specialRegisters[sndr.Name];
                reg.status = RegisterStatus.Changed;
                reg.value = sndr.Text;
                this.specialRegisters[sndr.Name] = reg;
                sndr.ForeColor = Color.Red;
                Control.ControlCollection ctrl = GetControls().Controls;
                (ctrl.Find("reloadSettingsIP", true)[0] as Button).ForeColor = Color.Red;
                (ctrl.Find("reloadSettingsIP", true)[0] as Button).Text = "! Reload Settings !";
                (GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
            }
        }

        /// <summary>
        /// Refreshes every field after the base class. silentUpdate stays set until the end, so
        /// textBoxLeave ignores focus changes caused meanwhile.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            base.updateControlsPageByPage(page);
            silentUpdate = true;
            Version ver = GetFirmwareVersion();
            // Example: firmware 6.9 hides the open-sockets and DHCP controls, and 7.0 shows them.
            ChangeOpenSocketsVisibility(ver >= this.lowestFirmwareVersionWithDHCP);
            ChangeDHCPVisibility(ver >= this.lowestFirmwareVersionWithDHCP);
            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                Control.ControlCollection ctrl = GetControls().Controls;
                // Firmware 4.0 or later enables the Modbus error checkbox and makes each UCI box
                // editable. Below 4.0 the UCI boxes are read-only.
                sendModbusErrors.Enabled = (ver >= new Version("4.0")) ? true : false;
                for (byte i = 1; i <= noOfUI; i++)
                {
                    (ctrl.Find(String.Format("UCI{0}", i), true)[0] as TextBox).ReadOnly = !(ver >= new Version("4.0"));
                }

                if (devInterface != DeviceInterface.BACnet)
                {
                    // Unlike page 3 of updateControls, this copies every non-null special register
                    // without checking its status, so a box being edited is overwritten too. Each
                    // key needs a control of the same name, or Find(...)[0] throws.
                    foreach (string reg in new List<string>(this.specialRegisters.Keys))
                    {
                        if (specialRegisters[reg].value != null)
                        {
                            if (ctrl.Find(reg, true)[0] is TextBox)
                            {
                                (ctrl.Find(reg, true)[0] as TextBox).Text = specialRegisters[reg].value.ToString();
                            }
                            else if (ctrl.Find(reg, true)[0] is CheckBox)
                            {
                                // DHCP checkboxes are checked for "2" and unchecked for any other
                                // value. Other checkboxes are checked for "1" and unchecked for
                                // "0". Any other value leaves them as they are.
                                if (reg.Contains("DHCP"))
                                {
                                    if (specialRegisters[reg].value.ToString() == "2")
                                    {
                                        (ctrl.Find(reg, true)[0] as CheckBox).Checked = true;
                                    }
                                    else if (specialRegisters[reg].value.ToString() != "2")
                                    {
                                        (ctrl.Find(reg, true)[0] as CheckBox).Checked = false;
                                    }
                                }
                                else if (specialRegisters[reg].value.ToString() == "1")
                                {
                                    (ctrl.Find(reg, true)[0] as CheckBox).Checked = true;
                                }
                                else if (specialRegisters[reg].value.ToString() == "0")
                                {
                                    (ctrl.Find(reg, true)[0] as CheckBox).Checked = false;
                                }
                            }
                        }
                    }
                }

                // Each register is shown only when it holds a value.
                if (this.registers["MODBUS_DEVICE_ADDRESS"].value != null)
                    (ctrl.Find("deviceModbusAddress", true)[0] as TextBox).Text = this.registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                // Shown as the register value, a slash, then FREE_MODBUS_TCP_SOCKETS_COUNTER. For
                // example, a register value of 3 and a counter of 4 give "3/4".
                if (this.registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value != null)
                    (ctrl.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text = this.registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();
            }
            silentUpdate = false;
        }
        
        /// <summary>
        /// Refreshes one page after the base class. Page 0 fills the UCI boxes on firmware 4.0 or
        /// later. Page 3 fills the network tab, the protocol name and the BACnet ID. Any other page
        /// id only gets the firmware-dependent visibility and enable settings.
        /// </summary>
        protected override void updateControls(int pageId)
        {
            base.updateControls(pageId);
            silentUpdate = true;
            Version ver = GetFirmwareVersion();
            ChangeOpenSocketsVisibility(ver >= this.lowestFirmwareVersionWithDHCP);
            ChangeDHCPVisibility(ver >= this.lowestFirmwareVersionWithDHCP);
            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                Control.ControlCollection ctrl = GetControls().Controls;
                sendModbusErrors.Enabled = (ver >= new Version("4.0")) ? true : false;
                for (byte i = 1; i <= noOfUI; i++)
                {
                    (ctrl.Find(String.Format("UCI{0}", i), true)[0] as TextBox).ReadOnly = !(ver >= new Version("4.0"));
                }
                switch (pageId)
                {
                    case 0:
                        if (ver >= new Version("4.0"))
                        {
                            for (byte i = 1; i <= noOfUI; i++)
                            {
                                // Only registers with status OK are copied, so a UCI box being
                                // edited or waiting to be written keeps its text.
                                if (this.specialRegisters[String.Format("UCI{0}", i)].status == RegisterStatus.OK)
                                {
                                    (ctrl.Find(String.Format("UCI{0}", i), true)[0] as TextBox).Text = this.specialRegisters[String.Format("UCI{0}", i)].value.ToString();
                                }
                            }
                        }
                        break;
                    case 3:
                        foreach (string reg in new List<string>(this.specialRegisters.Keys))
                        {
                            if (this.specialRegisters[reg].value != null)
                            {
                                // Only OK registers are copied, which keeps Blocked boxes under
                                // edit and Changed values pending a write. The checkbox rules
                                // match updateControlsPageByPage.
                                if (this.specialRegisters[reg].status == RegisterStatus.OK)
                                {
                                    if (ctrl.Find(reg, true)[0] is TextBox)
                                    {
                                        (ctrl.Find(reg, true)[0] as TextBox).Text = specialRegisters[reg].value.ToString();
                                    }
                                    else if (ctrl.Find(reg, true)[0] is CheckBox)
                                    {
                                        if (reg.Contains("DHCP"))
                                        {
                                            if (specialRegisters[reg].value.ToString() == "2")
                                            {
                                                (ctrl.Find(reg, true)[0] as CheckBox).Checked = true;
                                            }
                                            else if (specialRegisters[reg].value.ToString() != "2")
                                            {
                                                (ctrl.Find(reg, true)[0] as CheckBox).Checked = false;
                                            }
                                        }
                                        else if (specialRegisters[reg].value.ToString() == "1")
                                        {
                                            (ctrl.Find(reg, true)[0] as CheckBox).Checked = true;
                                        }
                                        else if (specialRegisters[reg].value.ToString() == "0")
                                        {
                                            (ctrl.Find(reg, true)[0] as CheckBox).Checked = false;
                                        }
                                    }
                                }
                            }
                        }

                        (ctrl.Find("deviceModbusAddress", true)[0] as TextBox).Text = this.registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                        (ctrl.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text = this.registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();

                        if (this.registers["CFG_PROTOCOL_TYPE"].value != null)
                        {
                            // The protocol is read from bits 3 and 4 of the register. For example,
                            // 0x18 gives (24 >> 3) & 3 = 3, which is a BACnet slave, and 0x08
                            // gives 1, which is BACnet.
                            UInt16 BaPtype = (UInt16)this.registers["CFG_PROTOCOL_TYPE"].value;
                            // isBacNetSlave is reset on every page 3 refresh with a protocol
                            // value. The BacnetId leave handler and the derived-ID display both
                            // depend on it.
                            isBacNetSlave = false;
                            String BaPname = "";
                            switch ((BaPtype >> 3) & 3)
                            {
                                case 0: BaPname = "Modbus RTU"; break;
                                case 1: BaPname = "BACnet"; break;
                                case 2: BaPname = "Modbus ASCII"; break;
                                case 3: BaPname = "BACnet"; isBacNetSlave = true; break;
                                default: BaPname = "Unknown"; break;
                            }
                            (ctrl.Find("ProtocolType", true)[0] as TextBox).Text = BaPname;
                        }

                        // The combined ID is shown only when neither half is blocked or pending.
                        if (this.registers["BACNET_DEVICE_ID_LO"].status == RegisterStatus.OK && this.registers["BACNET_DEVICE_ID_HI"].status == RegisterStatus.OK)
                        {
                            // re-calculate BACnet ID
                            UInt32 BaId = (((UInt32)((ushort)this.registers["BACNET_DEVICE_ID_HI"].value)) << 16) + ((ushort)this.registers["BACNET_DEVICE_ID_LO"].value);
                            // The all-ones sentinel means no explicit ID is set, so the ID derived
                            // from the DIP address is shown. For example, a non-slave device with
                            // DIP 7 shows 826007. Otherwise the halves are joined as HI shifted
                            // left by 16 plus LO: HI 1 and LO 34464 give 100000.
                            if (BaId == UInt32.MaxValue)
                            {
                                TextBox pidctrl = ctrl.Find("BacnetId", true)[0] as TextBox;
                                pidctrl.Text = ((this.isBacNetSlave ? 826000 + 126 : 826000) + (ushort)this.registers["ADDR_DIP_BACNET"].value).ToString();
                            }
                            else
                            {
                                (ctrl.Find("BacnetId", true)[0] as TextBox).Text = BaId.ToString();
                            }
                        }
                        break;
                }
            }
            // Cleared only at the end, so textBoxLeave reacts to user edits again once all boxes
            // are filled.
            silentUpdate = false;
        }
        
        /// <summary>
        /// After the base class reads its controls, the special-register boxes are read through
        /// ReadSpecialControls for the TCP and USB interfaces only.
        /// </summary>
        protected override void readControls()
        {
            base.readControls();
            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                Control.ControlCollection ctrl = GetControls().Controls;
                if (devInterface != DeviceInterface.BACnet)
                {
                    this.ReadSpecialControls();
                }
            }
        }
    }
}
