/*
 * Adds the network configuration tab of the 4U4A-H-IP module to the 4U4A editor it extends,
 * covering IP, mask, gateway, MAC, HTTP port, protocol type, Modbus TCP settings, and BACnet id
 * and port. The USB and TCP constructors create the special registers first and then build the
 * tab, whose text boxes are named after those register keys. The tab is built only when the
 * interface is TCP or USB. On Enter, a text box marks its register Blocked and remembers its text;
 * on Leave, an edited value is stored as Changed and the reload button is flagged. The update
 * methods copy register values into the controls with silentUpdate set and gate features by
 * firmware version, and readControls passes the special controls back through ReadSpecialControls.
 */
using MixConfigurator.Communication;
using MixConfigurator.Widgets.Components;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.BACnet;
using System.Windows.Forms;

using System.Threading;

namespace MixConfigurator.Modules
{
    /// <summary>
    /// Shares base state with the handlers below. registers and specialRegisters hold the values,
    /// oldValue keeps a text box's text from the moment it gains focus, and silentUpdate makes
    /// textBoxLeave return early while the update methods are writing into controls.
    /// </summary>
    public class Module4U4AHIP : Module4U4A
    {
        /// <summary>
        /// Firmware version last read by updateControlsPageByPage. It starts as 0.0, so until the
        /// first refresh every version gate counts as not met. updateControls reads the version
        /// into a local variable and does not change this field.
        /// </summary>
        private System.Version version = new System.Version();
        /// <summary>
        /// One threshold gates both the DHCP controls and the open sockets controls. By
        /// System.Version ordering, firmware 6.9 hides them and 7.0 or later shows them.
        /// </summary>
        private System.Version lowestFirmwareVersionWithDHCP = new System.Version("7.0");
        
        /*
         * Register containing information about communication protocol and dip switches.
         */
        private int specialRegisterPage = 2;

        /// <summary>
        /// Registers are created before controls because each editable text box later looks up
        /// specialRegisters by its own Name. CreateDHCPModule runs last and is given the names of
        /// the reload button and info label that createSpecialControls has just built.
        /// </summary>
        public Module4U4AHIP(USB usb) : base(usb, true)
        {
            createSpecialRegisters();
            createSpecialControls();
            this.CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", this.specialRegisterPage, "2");
        }

        /// <summary>
        /// Same order and the same reload control names as the USB constructor, for a module
        /// reached over TCP at address addr.
        /// </summary>
        public Module4U4AHIP(byte addr, TCP tcp) : base(addr, tcp, true)
        {
            createSpecialRegisters();
            createSpecialControls();
            this.CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", this.specialRegisterPage, "2");
        }

        /// <summary>
        /// The BACnet path creates no special registers and passes the reloadSettings and
        /// reloadSettingsInfoLabel names instead of the IP variants. createSpecialControls adds its
        /// tab only for the TCP or USB interface.
        /// </summary>
        public Module4U4AHIP(BacNode type, BacnetClient comm) : base(type, comm, true)
        {
            createSpecialControls();
            this.CreateDHCPModule(bacnetId, "reloadSettings", "reloadSettingsInfoLabel", this.specialRegisterPage, "2");
        }

        /// <summary>
        /// Static methods are not virtual, and `new` only hides the base getId. A call must name
        /// Module4U4AHIP to get 0x60; a call through Module4U4A resolves to the base version.
        /// </summary>
        new public static byte getId()
        {
            return 0x60;
        }

        /// <summary>
        /// Unlike the static getters, this override is chosen at run time, so it returns this name
        /// even through a base-typed reference.
        /// </summary>
        public override string getName()
        {
            return "4U4A-H-IP";
        }

        // because Module4U4'O' version has both methods, this one has to be here too
        new public static string getStaticString()
        {
            return "4U4A-H-IP";
        }

        /// <summary>
        /// Creates the registers behind the network tab. Every special register starts with a null
        /// value, and both update methods skip null values until a read fills them.
        /// </summary>
        protected void createSpecialRegisters()
        {
            if (this.devInterface != DeviceInterface.ModbusRTU)
            {
                // Read-only register whose value is shown in the deviceModbusAddress text box by
                // the update methods.
                registers.Add("MODBUS_DEVICE_ADDRESS", new Reg(3, 0x0001, RegisterSize.u16, RegisterType.RO, null, false));
                // Dictionary.Add throws ArgumentException on a duplicate key, so none of these
                // keys may already be present when this runs. Each key must equal the Name of a
                // control built in createSpecialControls, or the lookups in the update methods
                // fail.
                specialRegisters.Add("IP", new SpecialReg(3, null));
                specialRegisters.Add("SN", new SpecialReg(3, null));
                specialRegisters.Add("GW", new SpecialReg(3, null));
                specialRegisters.Add("MAC", new SpecialReg(3, null));
                specialRegisters.Add("MP", new SpecialReg(3, null));
                specialRegisters.Add("HP", new SpecialReg(3, null));
                specialRegisters.Add("CT", new SpecialReg(3, null));
                specialRegisters.Add("RT", new SpecialReg(3, null));
                specialRegisters.Add("BP", new SpecialReg(3, null));
                // CF is set through the indexer rather than Add, so an entry that already exists
                // is replaced instead of throwing.
                specialRegisters["CF"] = new SpecialReg(3, null);
            }
        }

        /// <summary>
        /// Builds the "IP Configuration" tab inside the first control named TabControl; Find
        /// returns an empty array when none exists, so indexing [0] throws. The table uses column 0
        /// for labels, column 1 for inputs and column 2 only for the reload info label.
        /// </summary>
        protected void createSpecialControls()
        {
            // Searches the whole control tree, because the second argument to Find is true.
            TabControl tc = GetControls().Controls.Find("TabControl", true)[0] as TabControl;

            if (this.devInterface == DeviceInterface.TCP ||
                this.devInterface == DeviceInterface.USB)
            {
                // Current table row. A label is placed at r and its input at r++, so each pair
                // shares one row before the counter moves on.
                int r = 0;
                TabPage tpNETCONFIG = new Widgets.Components.FocusableTabPage
                {
                    Name = "tpNETCONFIG",
                    Text = "IP Configuration"
                };
                tc.TabPages.Add(tpNETCONFIG);

                // Only the first 16 rows get the AutoSize styles added below. Rows beyond RowCount
                // are added by the panel as it grows and have no explicit RowStyle.
                TableLayoutPanel tlpNETCONFIG = new Widgets.Components.FocusableTableLayoutPanel
                {
                    Name = "tlpNETCONFIG",
                    AutoSize = true,
                    ColumnCount = 3,
                    Padding = new Padding(10),
                    Location = new Point(0, 0),
                    RowCount = 16
                };
                for (int i = 0; i < tlpNETCONFIG.ColumnCount; ++i)
                    tlpNETCONFIG.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                for (int i = 0; i < tlpNETCONFIG.RowCount; ++i)
                    tlpNETCONFIG.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                #region NETWORK SETTINGS
                Label nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = "Network Configuration",
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                // Section headings span the label and input columns, so the third column stays
                // free for the reload message.
                tlpNETCONFIG.SetColumnSpan(nl, 2);
                tlpNETCONFIG.Controls.Add(nl, 0, r++);

                // The DHCP helper adds its own rows and advances r through the ref parameter, so
                // the rows after it start below whatever it added.
                this.CreateDHCPControls(tlpNETCONFIG, ref r);

                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = "Ip Address",
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.Controls.Add(nl, 0, r);
                TextBox ip = new Widgets.Components.BackColorChangingTextBox
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    ReadOnly = false,
                    Name = "IP",
                    Text = "192.168.1.123",
                    MaxLength = 15
                };
                // Enter blocks the register and stores the current text; Leave compares against
                // that stored text to decide whether the value changed.
                ip.Enter += new EventHandler(this.textBoxEnter);
                ip.Leave += new EventHandler(this.textBoxLeave);
                tlpNETCONFIG.Controls.Add(ip, 1, r++);

                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = "Mask",
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.Controls.Add(nl, 0, r);
                TextBox sub = new Widgets.Components.BackColorChangingTextBox
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = "SN",
                    Text = "255.255.255.0",
                    MaxLength = 15
                };
                sub.Enter += new EventHandler(this.textBoxEnter);
                sub.Leave += new EventHandler(this.textBoxLeave);
                tlpNETCONFIG.Controls.Add(sub, 1, r++);

                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = "Gateway",
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.Controls.Add(nl, 0, r);
                TextBox gw = new Widgets.Components.BackColorChangingTextBox
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = "GW",
                    Text = "192.168.1.1",
                    MaxLength = 15
                };
                gw.Enter += new EventHandler(this.textBoxEnter);
                gw.Leave += new EventHandler(this.textBoxLeave);
                tlpNETCONFIG.Controls.Add(gw, 1, r++);

                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = "MAC Address",
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.Controls.Add(nl, 0, r);
                // A plain read-only TextBox with no Enter or Leave handlers, so the MAC is never
                // marked Changed from the UI. Its text only comes from the "MAC" register during
                // updates.
                TextBox mac = new TextBox
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = "MAC",
                    Text = "00:1E:C0:AF:8E:D1",
                    ReadOnly = true
                };
                tlpNETCONFIG.Controls.Add(mac, 1, r++);

                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = "Http Port",
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.Controls.Add(nl, 0, r);
                // MaxLength 5 fits the largest port number, 65535.
                TextBox hp = new Widgets.Components.BackColorChangingTextBox
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = "HP",
                    Text = "80",
                    MaxLength = 5
                };
                hp.Enter += new EventHandler(this.textBoxEnter);
                hp.Leave += new EventHandler(this.textBoxLeave);
                tlpNETCONFIG.Controls.Add(hp, 1, r++);

                // Unlabelled spacer that takes a full row to separate the network fields from the
                // protocol field.
                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.Controls.Add(nl, 0, r++);

                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = "Protocol Type",
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.Controls.Add(nl, 0, r);
                // Not a special register key, and it has no Enter or Leave handlers, which would
                // look that key up. Its text is set only in updateControls case 3, from
                // CFG_PROTOCOL_TYPE.
                TextBox pt = new TextBox
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = "ProtocolType",
                    Text = "Unknown",
                    ReadOnly = true,
                };
                tlpNETCONFIG.Controls.Add(pt, 1, r++);

                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.Controls.Add(nl, 0, r++);
                #endregion

                #region MODBUS SETTINGS
                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = "Modbus Configuration",
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.SetColumnSpan(nl, 2);
                tlpNETCONFIG.Controls.Add(nl, 0, r++);

                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = "Modbus TCP Port",
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.Controls.Add(nl, 0, r);
                // Same pattern as the other editable fields; the Name "MP" ties it to its special
                // register.
                TextBox mp = new Widgets.Components.BackColorChangingTextBox
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = "MP",
                    Text = "502",
                    MaxLength = 5
                };
                mp.Enter += new EventHandler(this.textBoxEnter);
                mp.Leave += new EventHandler(this.textBoxLeave);
                tlpNETCONFIG.Controls.Add(mp, 1, r++);

                // The open sockets helper receives the current label, the table and the row
                // counter by reference, and may advance r.
                this.CreateOpenSocketsControls(ref nl, ref tlpNETCONFIG, ref r);

                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = "Modbus Address",
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.Controls.Add(nl, 0, r);
                // Read-only, so typing cannot change the address. The update methods fill it from
                // MODBUS_DEVICE_ADDRESS.
                TextBox deviceModbusAddress = new TextBox
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = "deviceModbusAddress",
                    Text = "1",
                    MaxLength = 3,
                    ReadOnly = true
                };
                tlpNETCONFIG.Controls.Add(deviceModbusAddress, 1, r++);

                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = "Modbus TCP Timeout [s]",
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.Controls.Add(nl, 0, r);
                // MaxLength 10 allows up to ten characters. The value is stored as entered,
                // without parsing, when the box loses focus.
                TextBox ct = new Widgets.Components.BackColorChangingTextBox
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = "CT",
                    Text = "1000",
                    MaxLength = 10,
                };
                ct.Enter += new EventHandler(this.textBoxEnter);
                ct.Leave += new EventHandler(this.textBoxLeave);
                tlpNETCONFIG.Controls.Add(ct, 1, r++);

                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = "RS485 Timeout [ms]",
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.Controls.Add(nl, 0, r);
                TextBox rt = new Widgets.Components.BackColorChangingTextBox
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = "RT",
                    Text = "1000",
                    MaxLength = 10,
                };
                rt.Enter += new EventHandler(this.textBoxEnter);
                rt.Leave += new EventHandler(this.textBoxLeave);
                tlpNETCONFIG.Controls.Add(rt, 1, r++);

                // Unlike the other helpers, this one returns the next free row instead of taking r
                // by reference.
                r = this.CreateModbusErrorCheckbox(tlpNETCONFIG, r);
                
                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.Controls.Add(nl, 0, r++);
                #endregion

                #region BACNET SETTINGS
                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = "BACnet Configuration",
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.SetColumnSpan(nl, 2);
                tlpNETCONFIG.Controls.Add(nl, 0, r++);

                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = "BACnet Id",
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.Controls.Add(nl, 0, r);
                // Backed by the ordinary registers BACNET_DEVICE_ID_LO and BACNET_DEVICE_ID_HI
                // rather than a special register, so it uses its own handlers instead of
                // textBoxEnter and textBoxLeave.
                TextBox bacnetId = new Widgets.Components.BackColorChangingTextBox
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = "BacnetId",
                    ReadOnly = false,
                    Text = "0",
                };
                // Blocking both halves while the box has focus stops updateControls case 3 from
                // overwriting the text being typed, because that branch refreshes the id only when
                // both halves are Unchanged.
                bacnetId.Enter += (object s, EventArgs e) =>
                {
                    // simulate baustein 4U4A-H register
                    Reg regLo = registers["BACNET_DEVICE_ID_LO"];
                    // Each entry is read, given its new status and stored back into the
                    // dictionary, so later reads see the new status.
                    regLo.status = RegisterStatus.Blocked;
                    registers["BACNET_DEVICE_ID_LO"] = regLo;
                    Reg regHi = registers["BACNET_DEVICE_ID_HI"];
                    regHi.status = RegisterStatus.Blocked;
                    registers["BACNET_DEVICE_ID_HI"] = regHi;
                };
                // Marks both halves Changed on every Leave, even if the text is the same, and runs
                // regardless of silentUpdate.
                bacnetId.Leave += (object s, EventArgs e) =>
                {
                    Reg regLo = registers["BACNET_DEVICE_ID_LO"];
                    regLo.status = RegisterStatus.Changed;
                    Reg regHi = registers["BACNET_DEVICE_ID_HI"];
                    regHi.status = RegisterStatus.Changed;

                    // If parsing fails, val stays 0 and parseSuccess is false, which takes the
                    // 0xFFFF branch below.
                    uint val = 0;
                    bool parseSuccess = UInt32.TryParse((s as TextBox).Text, out val);
                    try
                    {
                        // A typed id equal to the DIP-derived id is stored as all ones. For
                        // example, with ADDR_DIP_BACNET 5 and isBacNetSlave false, typing 826005
                        // writes 0xFFFF to both halves. Any other number goes to the catch block.
                        // The catch also runs if evaluating this condition throws.
                        if ((int)val == (this.isBacNetSlave ? 826126 : 826000) + (ushort)registers["ADDR_DIP_BACNET"].value || !parseSuccess)
                        {
                            // Device should take Id from dip switches, but we make it clearer we write 0xFFFF value
                            regLo.value = (ushort)0xFFFF;
                            regHi.value = (ushort)0xFFFF;
                        }
                        else
                        {
                            // Fall in catch for custom behavior in IF condition
                            throw new Exception();
                        }
                    }
                    catch (Exception)
                    {
                        // Splits the 32-bit id into two 16-bit halves. For example, 70000 gives lo
                        // = 70000 & 0xFFFF = 4464 and hi = 70000 >> 16 = 1.
                        regLo.value = (ushort)(val & 0xFFFF);
                        regHi.value = (ushort)((val >> 16) & 0xFFFF);
                    }

                    // Both halves are stored back in every path, together with the Changed status
                    // set above.
                    registers["BACNET_DEVICE_ID_LO"] = regLo;
                    registers["BACNET_DEVICE_ID_HI"] = regHi;
                };
                tlpNETCONFIG.Controls.Add(bacnetId, 1, r++);

                nl = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Text = "BACnet UDP Port",
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                tlpNETCONFIG.Controls.Add(nl, 0, r);
                // Default 47808. The Name "BP" links it to its special register.
                TextBox bp = new Widgets.Components.BackColorChangingTextBox
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = "BP",
                    ReadOnly = false,
                    Text = "47808",
                    MaxLength = 10,
                };
                bp.Enter += new EventHandler(this.textBoxEnter);
                bp.Leave += new EventHandler(this.textBoxLeave);
                tlpNETCONFIG.Controls.Add(bp, 1, r++);
                #endregion

                #region semi-colorful
                // Its Name, reloadSettingsIP, is what textBoxLeave and the USB and TCP
                // constructors use to find this button.
                Button reloadButton = new Button
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Name = "reloadSettingsIP",
                    Text = "Reload Settings"
                };
                reloadButton.Click += (object s, EventArgs e) =>
                {
                    // In offline mode, a reload would run without the edited values having been
                    // written to the device. The user must either allow a full write first or
                    // abort.
                    if (!onlineSwitch.Checked) // if its turned off just ask if it should be on
                    {   // prompt user
                        if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device " +
                            "before performing reload action. Do you want to write data to the device and then reload " +
                            "settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            // he does, force write
                            if (!readWriteWorker.IsBusy)
                            {
                                // Starts the full read/write loop in the background only if the
                                // worker is idle. RunWorkerAsync on a busy BackgroundWorker
                                // throws, so the busy case shows a message and returns instead.
                                readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                                // Pauses the UI thread for 100 ms after starting the worker and
                                // then goes on to reloadModule. It does not wait for the worker to
                                // finish.
                                Thread.Sleep(100);
                            }
                            else
                            {
                                // too fast, another info just to catch
                                MessageBox.Show("Another read/write operation in progress. Please try again.",
                                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }
                        }
                        else
                        {
                            // he doesn't - aborting
                            MessageBox.Show("Reload module action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }
                    }
                    // After the reload, the red "changed" markers set by textBoxLeave are cleared.
                    // Only TextBoxes placed directly in this table are reset to black, along with
                    // the button text, its colour and the info label.
                    reloadModule();
                    foreach (var c in tlpNETCONFIG.Controls)
                    {
                        if (c is TextBox)
                        {
                            (c as TextBox).ForeColor = Color.Black;
                        }
                    }
                    (s as Button).Text = "Reload Settings";
                    (s as Button).ForeColor = Color.Black;
                    ((GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0] as Label)).Text = string.Empty;
                };
                // The button sits in column 1, and its warning label shares the row in column 2.
                tlpNETCONFIG.Controls.Add(reloadButton, 1, r);

                Label reloadLabel = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.Left,
                    Name = "reloadIPSettingsInfoLabel",
                    Text = string.Empty,
                    ForeColor = Color.Red
                };
                // The Name reloadIPSettingsInfoLabel is how textBoxLeave and the reload handler
                // find this label to set or clear the warning.
                tlpNETCONFIG.Controls.Add(reloadLabel, 2, r++);
                #endregion
                // The filled table is attached to the tab page last, after all rows have been
                // added.
                tpNETCONFIG.Controls.Add(tlpNETCONFIG);
            }
        }

        /// <summary>
        /// Marks the register matching the box's Name as Blocked, so updateControls skips it while
        /// the user edits. It also saves the text for textBoxLeave to compare. A box whose Name is
        /// not a specialRegisters key throws KeyNotFoundException here.
        /// </summary>
        private void textBoxEnter(object sender, EventArgs e)
        {
            TextBox t = sender as TextBox;
            SpecialReg dev = specialRegisters[t.Name];
            dev.status = RegisterStatus.Blocked;
            this.specialRegisters[t.Name] = dev;
            this.oldValue = t.Text;
        }

        /// <summary>
        /// Returns at once during silentUpdate, leaving the status as Enter set it.
        /// </summary>
        private void textBoxLeave(object sender, EventArgs e)
        {
            if (this.silentUpdate)
                return;

            TextBox t = sender as TextBox;

            // Only a real edit is recorded. Leaving with the same text keeps the Blocked status
            // from Enter and changes no colours.
            if (!t.Text.Equals(this.oldValue))
            {
                SpecialReg dev = specialRegisters[t.Name];
                dev.status = RegisterStatus.Changed;
                // The raw text is stored as the register value, with no parsing or range check at
                // this point.
                dev.value = t.Text;
                this.specialRegisters[t.Name] = dev;

                // mark as changed
                t.ForeColor = Color.Red;

                // Flags the reload button and shows the warning, because new settings take effect
                // only after data is written and the reload action runs.
                var controls = GetControls().Controls;
                ((controls.Find("reloadSettingsIP", true)[0]) as Button).ForeColor = Color.Red;
                ((controls.Find("reloadSettingsIP", true)[0]) as Button).Text = "! Reload Settings !";
                ((GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0] as Label)).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
            }
        }
        
        /// <summary>
        /// Page-by-page refresh. It stores the firmware version in the field, applies the version
        /// gates, and copies every non-null special register into the control with the same name,
        /// whatever the register's status.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            base.updateControlsPageByPage(page);
            // Set after the base call and cleared at the end, so textBoxLeave ignores Leave events
            // raised while controls are being filled.
            this.silentUpdate = true;

            this.version = this.GetFirmwareVersion();

            // Example: firmware 7.1 shows both the open sockets and the DHCP controls, and 6.0
            // hides both.
            this.ChangeOpenSocketsVisibility(this.version >= this.lowestFirmwareVersionWithDHCP);
            this.ChangeDHCPVisibility(this.version >= this.lowestFirmwareVersionWithDHCP);

            if (this.devInterface == DeviceInterface.TCP || this.devInterface == DeviceInterface.USB)
            {
                var controls = GetControls().Controls;

                // Firmware 4.0 or later enables the Modbus error option and makes the
                // UCI1..UCI{noOfUI} and ACI1..ACI{noOfAO} boxes editable. Below 4.0 they are
                // read-only. Every such name must exist as a control, or Find(...)[0] throws.
                sendModbusErrors.Enabled = this.version >= new System.Version("4.0") ? true : false;
                for (byte i = 1; i <= this.noOfUI; ++i)
                {
                    (controls.Find($"UCI{i}", true)[0] as TextBox).ReadOnly = !(this.version >= new System.Version("4.0"));
                }

                for (byte i = 1; i <= this.noOfAO; ++i)
                {
                    (controls.Find($"ACI{i}", true)[0] as TextBox).ReadOnly = !(this.version >= new System.Version("4.0"));
                }

                if (this.devInterface != DeviceInterface.ModbusRTU)
                {
                    // Iterates over a copy of the key list. Every key needs a control of the same
                    // name somewhere in the tree, or Find(...)[0] throws.
                    foreach (string name in new List<string>(this.specialRegisters.Keys))
                    {
                        if (this.specialRegisters[name].value != null)
                        {
                            if (controls.Find(name, true)[0] is TextBox)
                            {
                                (controls.Find(name, true)[0] as TextBox).Text = this.specialRegisters[name].value.ToString();
                            }
                            else if (controls.Find(name, true)[0] is CheckBox)
                            {
                                // DHCP checkboxes are checked only when the value is "2" and
                                // unchecked for anything else. Other checkboxes follow "1" or "0"
                                // and keep their state for any other value.
                                if (name.Contains("DHCP"))
                                {
                                    if (this.specialRegisters[name].value.ToString() == "2")
                                    {
                                        (controls.Find(name, true)[0] as CheckBox).Checked = true;
                                    }
                                    else if (this.specialRegisters[name].value.ToString() != "2")
                                    {
                                        (controls.Find(name, true)[0] as CheckBox).Checked = false;
                                    }
                                }
                                else
                                {
                                    if (this.specialRegisters[name].value.ToString() == "1")
                                    {
                                        (controls.Find(name, true)[0] as CheckBox).Checked = true;
                                    }
                                    else if (this.specialRegisters[name].value.ToString() == "0")
                                    {
                                        (controls.Find(name, true)[0] as CheckBox).Checked = false;
                                    }
                                }
                            }
                        }
                    }
                }

                // Both register values are checked for null before they are shown. The socket
                // counter is shown as "value/limit", so a value of 2 with a limit of 4 reads
                // "2/4".
                if (this.registers["MODBUS_DEVICE_ADDRESS"].value != null)
                    (controls.Find("deviceModbusAddress", true)[0] as TextBox).Text = this.registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                if (this.registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value != null)
                    (controls.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text =
                         this.registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();
                
            }

            // Cleared only here, after all controls are filled. An exception earlier in the method
            // would leave it set.
            this.silentUpdate = false;
        }

        /// <summary>
        /// Refresh for one page. Text boxes are overwritten only when their register is Unchanged,
        /// so values being edited or waiting to be written are kept.
        /// </summary>
        protected override void updateControls(int pageId)
        {
            base.updateControls(pageId);
            this.silentUpdate = true;

            // Local variable, so the version field keeps the value from the last page-by-page
            // refresh.
            Version version = this.GetFirmwareVersion();

            this.ChangeOpenSocketsVisibility(version >= this.lowestFirmwareVersionWithDHCP);
            this.ChangeDHCPVisibility(version >= this.lowestFirmwareVersionWithDHCP);

            if (this.devInterface == DeviceInterface.TCP || this.devInterface == DeviceInterface.USB)
            {
                var controls = GetControls().Controls;

                sendModbusErrors.Enabled = version >= new System.Version("4.0") ? true : false;
                for (byte i = 1; i <= this.noOfUI; ++i)
                {
                    (controls.Find($"UCI{i}", true)[0] as TextBox).ReadOnly = !(version >= new System.Version("4.0"));
                }

                for (byte i = 1; i <= this.noOfAO; ++i)
                {
                    (controls.Find($"ACI{i}", true)[0] as TextBox).ReadOnly = !(version >= new System.Version("4.0"));
                }

                // Page 0 refreshes UCI boxes, page 1 ACI boxes, and page 3 the network tab. Other
                // page ids only get the base update and the version gates above.
                switch (pageId)
                {
                    case 0:
                        if (version >= new System.Version("4.0"))
                        {
                            for (byte i = 1; i <= this.noOfUI; ++i)
                            {
                                // Blocked or Changed values stay as the user left them, so a
                                // periodic read does not undo an edit.
                                if (this.specialRegisters[$"UCI{i}"].status == RegisterStatus.Unchanged)
                                {
                                    (controls.Find($"UCI{i}", true)[0] as TextBox).Text = this.specialRegisters[$"UCI{i}"].value.ToString();
                                }
                            }
                        }
                        break;

                    case 1:
                        if (version >= new System.Version("4.0"))
                        {
                            for (byte i = 1; i <= this.noOfAO; ++i)
                            {
                                if (this.specialRegisters[$"ACI{i}"].status == RegisterStatus.Unchanged)
                                {
                                    (controls.Find($"ACI{i}", true)[0] as TextBox).Text = this.specialRegisters[$"ACI{i}"].value.ToString();
                                }
                            }
                        }
                        break;

                    case 3:     // SPECIAL REGISTERS
                        // Refreshes every non-null, Unchanged special register, with the same DHCP
                        // and checkbox value rules as updateControlsPageByPage.
                        foreach (string name in new List<string>(this.specialRegisters.Keys))
                        {
                            if (this.specialRegisters[name].value != null)
                            {
                                if (this.specialRegisters[name].status == RegisterStatus.Unchanged)
                                {
                                    if (controls.Find(name, true)[0] is TextBox)
                                    {
                                        (controls.Find(name, true)[0] as TextBox).Text = this.specialRegisters[name].value.ToString();
                                    }
                                    else if (controls.Find(name, true)[0] is CheckBox)
                                    {
                                        if (name.Contains("DHCP"))
                                        {
                                            if (this.specialRegisters[name].value.ToString() == "2")
                                            {
                                                (controls.Find(name, true)[0] as CheckBox).Checked = true;
                                            }
                                            else if (this.specialRegisters[name].value.ToString() != "2")
                                            {
                                                (controls.Find(name, true)[0] as CheckBox).Checked = false;
                                            }
                                        }
                                        else
                                        {
                                            if (this.specialRegisters[name].value.ToString() == "1")
                                            {
                                                (controls.Find(name, true)[0] as CheckBox).Checked = true;
                                            }
                                            else if (this.specialRegisters[name].value.ToString() == "0")
                                            {
                                                (controls.Find(name, true)[0] as CheckBox).Checked = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        (controls.Find("deviceModbusAddress", true)[0] as TextBox).Text = this.registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                        (controls.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text =
                            this.registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();

                        // The module address and socket counter just above are read without null
                        // checks, unlike the page-by-page refresh. The protocol type comes from
                        // bits 3 and 4 of CFG_PROTOCOL_TYPE, and isBacNetSlave is reset first so
                        // only value 3 sets it.
                        if (this.registers[$"CFG_PROTOCOL_TYPE"].value != null)
                        {
                            ushort regValue = (ushort)this.registers[$"CFG_PROTOCOL_TYPE"].value;
                            this.isBacNetSlave = false;
                            string protocolType;
                            // Example: register value 0x18 is 24; 24 >> 3 = 3, and 3 & 3 = 3,
                            // which gives BACnet with isBacNetSlave true. A value of 0x08 gives 1,
                            // which is BACnet with isBacNetSlave false.
                            switch((regValue >> 3) & 3)
                            {
                                case 0:
                                    protocolType = "Modbus RTU";
                                    break;
                                    
                                case 1:
                                    protocolType = "BACnet";
                                    break;

                                case 2:
                                    protocolType = "Modbus ASCII";
                                    break;

                                case 3:
                                    protocolType = "BACnet";
                                    this.isBacNetSlave = true;
                                    break;

                                default:
                                    protocolType = "Unknown";
                                    break;
                            }

                            (controls.Find($"ProtocolType", true)[0] as TextBox).Text = protocolType;
                        }

                        // The id is refreshed only while neither half has been blocked or changed
                        // by the BacnetId handlers.
                        if (this.registers[$"BACNET_DEVICE_ID_LO"].status == RegisterStatus.Unchanged &&
                            this.registers[$"BACNET_DEVICE_ID_HI"].status == RegisterStatus.Unchanged)
                        {
                            // Joins the halves into one id. For example, hi 1 and lo 4464 give
                            // 65536 + 4464 = 70000.
                            UInt32 val = ((UInt32)(ushort)this.registers[$"BACNET_DEVICE_ID_HI"].value << 16) + ((ushort)this.registers[$"BACNET_DEVICE_ID_LO"].value);
                            // All ones is the marker the Leave handler writes for the DIP-derived
                            // id. The box then shows 826126 or 826000, depending on isBacNetSlave,
                            // plus ADDR_DIP_BACNET; for example, DIP value 5 while not slave shows
                            // 826005.
                            if (val == 0xFFFFFFFF)
                            {
                                TextBox bacnetIdControl = (controls.Find($"BacnetId", true)[0] as TextBox);
                                bacnetIdControl.Text = ((this.isBacNetSlave ? 826126 : 826000) + (ushort)this.registers["ADDR_DIP_BACNET"].value).ToString();
                            }
                            else
                            {
                                (controls.Find($"BacnetId", true)[0] as TextBox).Text = val.ToString();
                            }
                        }
                        break;
                }
            }

            this.silentUpdate = false;
        }

        /// <summary>
        /// Reads the base controls and then, for the TCP or USB interface, the special controls,
        /// which both have the network tab built.
        /// </summary>
        protected override void readControls()
        {
            base.readControls();
            if (this.devInterface == DeviceInterface.TCP ||
                this.devInterface == DeviceInterface.USB)
            {
                var controls = GetControls().Controls;

                if (this.devInterface != DeviceInterface.ModbusRTU)
                {
                    ReadSpecialControls();
                }
            }
        }
    }
}
