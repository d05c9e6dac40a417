/*
 * Adds network settings to ModuleMAX12OH and shows them on an IP Configuration tab for TCP and USB
 * connections, while the BACnet constructor only records the node's device id. For TCP and USB,
 * the constructors register special registers on page 2 and then build the tab, whose editable
 * text boxes are named after those register keys so handlers and refresh code can move between a
 * control and its register by name. Editing a box blocks its register on Enter and stores the new
 * text as Changed on Leave. The update methods copy device values back into the controls with
 * silentUpdate set, so those refreshes are not taken as edits. The BACnet Id box is split across
 * low and high 16-bit registers, where all ones means an id derived from the DIP address. The
 * Reload Settings button calls reloadModule and, when online mode is off, can first start a full
 * read/write.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;
using System.Linq;
using System.ComponentModel;
using MixConfigurator.Communication;
using MixConfigurator.Widgets.Components;
using System.Drawing;
#endregion

namespace MixConfigurator.Modules.IOModules.MAXModules
{
    public class ModuleMAX12OHIP : ModuleMAX12OH
    {
        #region Fields

        /// <summary>
        /// Set only in updateControls, and true only when the protocol bits read 3. It picks 826126
        /// instead of 826000 as the base of the DIP-derived BACnet id, both when the id is shown
        /// and when the BacnetId Leave handler checks whether a typed id equals that default.
        /// </summary>
        protected bool isBacNetSlave = false;
        protected bool isIpModule = false;
        /// <summary>
        /// Set to true only by the BACnet constructor.
        /// </summary>
        protected bool isBacnetModule = false;
        /// <summary>
        /// Filled from the node's device_id by the BACnet constructor. The TCP and USB constructors
        /// pass it to CreateDHCPModule without assigning it, so there it still holds its initial 0.
        /// </summary>
        protected uint bacnetId = 0;

        #endregion

        protected bool _extendedAO = true;
        protected int noOfDO = 12;

        #region Constructors
        /// <summary>
        /// Registers come before controls because the text box handlers look up specialRegisters by
        /// control name. CreateDHCPModule runs last and receives the names of the Reload button and
        /// info label that createSpecialControls has just added.
        /// </summary>
        public ModuleMAX12OHIP(byte addr, TCP tcp)
            : base(addr, tcp, true)
        {
            createSpecialRegisters();
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "2");
        }
        /// <summary>
        /// Takes the same three steps as the TCP constructor, over a USB connection.
        /// </summary>
        public ModuleMAX12OHIP(USB usb)
            : base(usb, true)
        {
            createSpecialRegisters();
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "2");
        }
        /// <summary>
        /// Builds no special registers and no IP tab. It only flags the module as BACnet and keeps
        /// the node's device id.
        /// </summary>
        public ModuleMAX12OHIP(BacNode type, System.IO.BACnet.BacnetClient comm)
            : base(type, comm, true)
        {
            isBacnetModule = true;
            bacnetId = type.device_id;
        }
        #endregion

        #region Static methods

        /// <summary>
        /// Returns a fixed type identifier. Because it is static, no instance is needed to read it.
        /// </summary>
        public static byte getId()
        { 
            return 0x62;
        }

        #endregion

        #region Public Methods

        public override string getName()
        {
            return "12O-H-IP";
        }
    
        /// <summary>
        /// Static counterpart of getName that returns the same text without an instance; the two
        /// strings have to be kept in step.
        /// </summary>
        public static string getStaticString()
        {
            return "12O-H-IP";
        }
        #endregion

        #region Private and Protected Methods
        /// <summary>
        /// Text a box held when it received focus. textBoxLeave compares against it to detect an
        /// edit. All boxes share this one field, which works because only one box has focus at a
        /// time and its Enter runs before its Leave.
        /// </summary>
        internal string oldValue = String.Empty;
        private Version version = new Version();
        /// <summary>
        /// Both update methods show the DHCP and open-socket controls only when the firmware
        /// version is at least this one. For example, 6.9 hides them and 7.0 shows them.
        /// </summary>
        private Version lowestFirmwareVersionWithDHCP = new Version("7.0");
        /// <summary>
        /// Instance field initializers run before the base constructor, so this is already 2 when
        /// the constructors call createSpecialRegisters. updateControls tests pageId == 2
        /// literally, so the two values must stay equal.
        /// </summary>
        private int specialRegisterPage = 2;

        protected void createSpecialRegisters()
		{
            // USART gets none of these entries. MODBUS_DEVICE_ADDRESS is a read-only u16 at offset
            // 1 of page 2 and fills the deviceModbusAddress box rather than a box named after its
            // key.
            if (devInterface != DeviceInterface.USART)
            {
                registers.Add("MODBUS_DEVICE_ADDRESS", new Reg(specialRegisterPage, 1, RegisterSize.u16, RegisterType.RO, null, false));

                // Dictionary.Add throws ArgumentException on a duplicate key, so running this
                // method twice on one instance fails. The keys must match the Name of the boxes
                // built in createSpecialControls.
                specialRegisters.Add("IP", new SpecialReg(specialRegisterPage,null));
                specialRegisters.Add("SN", new SpecialReg(specialRegisterPage, null));
                specialRegisters.Add("GW", new SpecialReg(specialRegisterPage, null));
                specialRegisters.Add("MAC", new SpecialReg(specialRegisterPage, null));
                specialRegisters.Add("MP", new SpecialReg(specialRegisterPage, null));
                specialRegisters.Add("HP", new SpecialReg(specialRegisterPage, null));
                specialRegisters.Add("CT", new SpecialReg(specialRegisterPage, null));
                specialRegisters.Add("RT", new SpecialReg(specialRegisterPage, null));
                specialRegisters.Add("BP", new SpecialReg(specialRegisterPage, null));
                // CF is set through the indexer, which replaces an existing entry instead of
                // throwing. No box named CF is created in this file, yet the refresh methods call
                // Find(key)[0] for every key that has a value, and that throws when no control
                // carries the name.
                specialRegisters["CF"] = new SpecialReg(specialRegisterPage, null);
            }
		}

        protected void createSpecialControls()
		{
            // Searches all child controls by name. Indexing [0] throws IndexOutOfRangeException if
            // the base form holds no control named TabControl, and this lookup runs for every
            // interface, before the TCP/USB check.
            TabControl tc = (TabControl)this.GetControls().Controls.Find("TabControl", true)[0];
            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                // Index of the next free row. Each caption goes in column 0 without advancing the
                // index, and its value box goes in column 1 with a post-increment, so the pair
                // shares one row. The helpers advance the index through ref or return it, which
                // keeps the rows consecutive.
                int controlSection = 0;
                TabPage page = new FocusableTabPage();
                page.Name = "tpNETCONFIG";
                page.Text = "IP Configuration";
                tc.TabPages.Add(page);

                TableLayoutPanel tlpNETCONFIG = new FocusableTableLayoutPanel();
                tlpNETCONFIG.Name = "tlpNETCONFIG";
                tlpNETCONFIG.AutoSize = true;

                // Column 0 holds captions and column 1 holds values. Column 2 is used only by the
                // red info label beside the Reload button.
                tlpNETCONFIG.ColumnCount = 3;
                for (int i = 0; i < tlpNETCONFIG.ColumnCount; i++)
                {
                    tlpNETCONFIG.ColumnStyles.Add(
                        new ColumnStyle(SizeType.AutoSize));
                }

                tlpNETCONFIG.Padding = new Padding(10);
                tlpNETCONFIG.Location = new Point(0, 0);

                tlpNETCONFIG.RowCount = 16; // 10 + 6
                for (int i = 0; i < tlpNETCONFIG.RowCount; i++)
                {
                    tlpNETCONFIG.RowStyles.Add(
                        new RowStyle(SizeType.AutoSize));
                }

                Label tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.Text = "Network Configuration";
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                // Section headers span the caption and value columns and take a row of their own.
                tlpNETCONFIG.SetColumnSpan(tmpLabel, 2);
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection++);

                // Adds the DHCP rows and moves controlSection past them through the ref argument.
                CreateDHCPControls(tlpNETCONFIG, ref controlSection);

                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.Text = "Ip Address";
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection);

                TextBox tmpTextBox1 = new BackColorChangingTextBox();
                tmpTextBox1.AutoSize = true;
                tmpTextBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Each editable box is named after a specialRegisters key (IP, SN, GW, HP, MP, CT,
                // RT, BP). textBoxEnter and textBoxLeave index the dictionary with tb.Name, and
                // the refresh methods find the box by key, so renaming one side breaks the other.
                tmpTextBox1.Name = "IP";
                tmpTextBox1.Text = "192.168.1.123";
                tmpTextBox1.MaxLength = 15;
                tmpTextBox1.Enter += new EventHandler(textBoxEnter);
                tmpTextBox1.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(tmpTextBox1, 1, controlSection++);

                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.Text = "Mask";
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection);

                TextBox tmpTextBox2 = new BackColorChangingTextBox();
                tmpTextBox2.AutoSize = true;
                tmpTextBox2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpTextBox2.Name = "SN";
                tmpTextBox2.Text = "255.255.255.0";
                tmpTextBox2.MaxLength = 15;
                tmpTextBox2.Enter += new EventHandler(textBoxEnter);
                tmpTextBox2.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(tmpTextBox2, 1, controlSection++);

                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.Text = "Gateway";
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection);

                TextBox tmpTextBox3 = new BackColorChangingTextBox();
                tmpTextBox3.AutoSize = true;
                tmpTextBox3.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpTextBox3.Name = "GW";
                tmpTextBox3.Text = "192.168.1.1";
                tmpTextBox3.MaxLength = 15;
                tmpTextBox3.Enter += new EventHandler(textBoxEnter);
                tmpTextBox3.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(tmpTextBox3, 1, controlSection++);

                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.Text = "MAC Address";
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection);

                // A plain read-only TextBox with no Enter or Leave handlers, so the user can never
                // mark MAC as changed. The refresh methods still fill it because its name matches
                // the MAC key.
                TextBox tmpTextBox4 = new TextBox();
                tmpTextBox4.AutoSize = true;
                tmpTextBox4.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpTextBox4.Name = "MAC";
                tmpTextBox4.Text = "00:1E:C0:AF:8E:D1";
                tmpTextBox4.ReadOnly = true;
                tlpNETCONFIG.Controls.Add(tmpTextBox4, 1, controlSection++);

                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.Text = "Http Port";
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection);

                TextBox tmpTextBox5 = new BackColorChangingTextBox();
                tmpTextBox5.AutoSize = true;
                tmpTextBox5.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpTextBox5.Name = "HP";
                tmpTextBox5.Text = "80";
                // Five digits fit the largest port number, 65535.
                tmpTextBox5.MaxLength = 5;
                tmpTextBox5.Enter += new EventHandler(textBoxEnter);
                tmpTextBox5.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(tmpTextBox5, 1, controlSection++);

                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                // A caption with no text, used as an empty spacer row between sections.
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection++);

                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.Text = "Protocol Type";
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection);

                TextBox tmpTextBox13 = new TextBox();
                tmpTextBox13.AutoSize = true;
                tmpTextBox13.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // ProtocolType is not a special register key. Only updateControls fills it,
                // decoding CFG_PROTOCOL_TYPE.
                tmpTextBox13.Name = "ProtocolType";
                tmpTextBox13.Text = "Unknown";
                tmpTextBox13.ReadOnly = true;
                tlpNETCONFIG.Controls.Add(tmpTextBox13, 1, controlSection++);

                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection++);

                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.Text = "Modbus Configuration";
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.SetColumnSpan(tmpLabel, 2);
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection++);

                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.Text = "Modbus TCP Port";
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection);

                TextBox tmpTextBox6 = new BackColorChangingTextBox();
                tmpTextBox6.AutoSize = true;
                tmpTextBox6.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpTextBox6.Name = "MP";
                tmpTextBox6.Text = "502";
                tmpTextBox6.MaxLength = 5;
                tmpTextBox6.Enter += new EventHandler(textBoxEnter);
                tmpTextBox6.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(tmpTextBox6, 1, controlSection++);

                // Adds the open-socket rows and advances controlSection through ref. The update
                // methods hide these rows for firmware below 7.0.
                CreateOpenSocketsControls(ref tmpLabel, ref tlpNETCONFIG, ref controlSection);

                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.Text = "Modbus Address";
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection);

                TextBox tmpTextBox7 = new TextBox();
                tmpTextBox7.AutoSize = true;
                tmpTextBox7.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Read-only. It is filled from the ordinary MODBUS_DEVICE_ADDRESS register, not
                // from specialRegisters.
                tmpTextBox7.Name = "deviceModbusAddress";
                tmpTextBox7.Text = "1";
                tmpTextBox7.MaxLength = 3;
                tmpTextBox7.ReadOnly = true;
                tlpNETCONFIG.Controls.Add(tmpTextBox7, 1, controlSection++);


                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.Text = "Modbus TCP Timeout [s]";
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection);

                TextBox tmpTextBox8 = new BackColorChangingTextBox();
                tmpTextBox8.AutoSize = true;
                tmpTextBox8.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpTextBox8.Name = "CT";
                tmpTextBox8.Text = "1000";
                tmpTextBox8.MaxLength = 10;
                tmpTextBox8.Enter += new EventHandler(textBoxEnter);
                tmpTextBox8.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(tmpTextBox8, 1, controlSection++);

                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.Text = "RS485 Timeout [ms]";
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection);

                TextBox tmpTextBox9 = new BackColorChangingTextBox();
                tmpTextBox9.AutoSize = true;
                tmpTextBox9.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpTextBox9.Name = "RT";
                tmpTextBox9.Text = "1000";
                tmpTextBox9.MaxLength = 10;
                tmpTextBox9.Enter += new EventHandler(textBoxEnter);
                tmpTextBox9.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(tmpTextBox9, 1, controlSection++);

                // Unlike the other helpers, this one returns the next free row instead of taking
                // controlSection by ref.
                controlSection = CreateModbusErrorCheckbox(tlpNETCONFIG, controlSection);

                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection++);

                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.Text = "BACnet Configuration";
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.SetColumnSpan(tmpLabel, 2);
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection++);

                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.Text = "BACnet Id";
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection);

                TextBox tmpTextBox10 = new BackColorChangingTextBox();
                tmpTextBox10.AutoSize = true;
                tmpTextBox10.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Not a special register key. The id is kept in two 16-bit registers,
                // BACNET_DEVICE_ID_LO and BACNET_DEVICE_ID_HI, and is handled by the lambdas below
                // instead of textBoxEnter and textBoxLeave.
                tmpTextBox10.Name = "BacnetId";
                tmpTextBox10.Text = "0";
                tmpTextBox10.Enter += (object s, EventArgs e) =>
                {
                    // block modbus register
                    Reg reg = registers["BACNET_DEVICE_ID_LO"];
                    // Each entry is read, changed and stored back. Blocking both halves stops
                    // updateControls, which writes the id only when both are OK, from replacing
                    // the text while the user types.
                    reg.status = RegisterStatus.Blocked;
                    registers["BACNET_DEVICE_ID_LO"] = reg;
                    reg = registers["BACNET_DEVICE_ID_HI"];
                    reg.status = RegisterStatus.Blocked;
                    registers["BACNET_DEVICE_ID_HI"] = reg;
                };
                tmpTextBox10.Leave += (object s, EventArgs e) =>
                {
                    // Both halves are marked Changed on every Leave, even when the text was not
                    // edited.
                    Reg reg_lo = registers["BACNET_DEVICE_ID_LO"];
                    reg_lo.status = RegisterStatus.Changed;
                    Reg reg_hi = registers["BACNET_DEVICE_ID_HI"];
                    reg_hi.status = RegisterStatus.Changed;

                    uint res = 0;
                    // TryParse fails on empty, non-numeric or negative text, and on values above
                    // 4294967295. On failure res stays 0 and check is false.
                    bool check = UInt32.TryParse(((TextBox)s).Text, out res);
                    try
                    {
                        // If the typed id equals the DIP-derived default, or the text did not
                        // parse, both halves become 0xFFFF. For example, with DIP address 5 on a
                        // non-slave, typing 826005 is stored as 0xFFFFFFFF, which updateControls
                        // shows again as the DIP-based id.
                        if ((int)res == (isBacNetSlave ? 826126 : 826000) + (ushort)registers["ADDR_DIP_BACNET"].value || !check)
                        {
                            reg_lo.value = (ushort)0xffff;
                            reg_hi.value = (ushort)0xffff;
                        }
                        else {
                            // The throw sends control to the catch block, which stores the typed
                            // number. Any other exception raised while evaluating the test ends up
                            // in the same place.
                            throw new Exception();
                        }
                    }
                    catch (Exception)
                    {
                        // Splits the 32-bit id into two halves. For example, 900000 is 0x000DBBA0,
                        // giving lo 0xBBA0 (48032) and hi 0x000D (13).
                        reg_lo.value = (ushort)(res & 0xffff);
                        reg_hi.value = (ushort)((res >> 16) & 0xffff);
                    }

                    // Storing the entries back is what makes the new status and values visible in
                    // the dictionary.
                    registers["BACNET_DEVICE_ID_LO"] = reg_lo;
                    registers["BACNET_DEVICE_ID_HI"] = reg_hi;
                };

                tlpNETCONFIG.Controls.Add(tmpTextBox10, 1, controlSection++);

                tmpLabel = new Label();
                tmpLabel.AutoSize = true;
                tmpLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpLabel.Text = "BACnet UDP Port";
                tmpLabel.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(tmpLabel, 0, controlSection);

                TextBox tmpTextBox11 = new BackColorChangingTextBox();
                tmpTextBox11.AutoSize = true;
                tmpTextBox11.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tmpTextBox11.Name = "BP";
                tmpTextBox11.Text = "47808";
                tmpTextBox11.MaxLength = 10;
                tmpTextBox11.Enter += new EventHandler(textBoxEnter);
                tmpTextBox11.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(tmpTextBox11, 1, controlSection++);


                Button tmpButton1 = new Button();
                tmpButton1.AutoSize = true;
                tmpButton1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // The name must match the lookups in textBoxLeave and the name passed to
                // CreateDHCPModule.
                tmpButton1.Name = "reloadSettingsIP";
                tmpButton1.Text = "Reload Settings";
                tmpButton1.Click += (object s, EventArgs e) =>
                {

                    // With online mode off, the user is asked whether to force a full read/write
                    // before the reload.
                    if (!onlineSwitch.Checked)
                    {
                        if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?",
                        "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            if (!readWriteWorker.IsBusy)
                            {
                                // Starts the full read/write on the background worker, pauses the
                                // UI thread for 100 ms, then continues to reloadModule without
                                // waiting for the worker to report completion.
                                readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                                System.Threading.Thread.Sleep(100);
                            }
                            else
                            {
                                // If the worker is already busy, the reload is abandoned instead
                                // of starting a second operation.
                                MessageBox.Show(
                                "Another read/write operation in progress. Please try again.",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Reload module action aborted.", "Abort", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }
                    }

                    // After the reload, every red edit marker is cleared: all box colours, the
                    // button text and colour, and the info label.
                    reloadModule();

                    // Resets the text colour of every TextBox in the panel, including boxes that
                    // were never edited.
                    foreach (Object to in tlpNETCONFIG.Controls)
                    {
                        if (to is TextBox)
                            ((TextBox)to).ForeColor = Color.Black;
                    }
                    ((Button)s).Text = "Reload Settings";
                    ((Button)s).ForeColor = Color.Black;
                    ((Label)GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0]).Text =
                            String.Empty;
                };
                // The button sits in column 1 and its info label in column 2 of the same row, so
                // the row index advances only after the label.
                tlpNETCONFIG.Controls.Add(tmpButton1, 1, controlSection);

                Label lbl = new Label();
                lbl.AutoSize = true;
                lbl.Anchor = AnchorStyles.Left;
                lbl.Name = "reloadIPSettingsInfoLabel";
                lbl.Text = String.Empty;
                lbl.ForeColor = Color.Red;
                tlpNETCONFIG.Controls.Add(lbl, 2, controlSection++);

                page.Controls.Add(tlpNETCONFIG);
            }
		}
        private void textBoxEnter(Object sender, EventArgs e)
        {
            // Used only for boxes whose Name is a specialRegisters key; any other name makes the
            // indexer throw KeyNotFoundException.
            TextBox tb = sender as TextBox;
            SpecialReg reg = specialRegisters[tb.Name];
            // A Blocked entry is skipped by updateControls, which refreshes only OK entries, so a
            // background refresh cannot overwrite the text being edited.
            reg.status = RegisterStatus.Blocked;
            specialRegisters[tb.Name] = reg;
            oldValue = tb.Text;
        }
        private void textBoxLeave(Object sender, EventArgs e)
        {
            // silentUpdate is true while the update methods set Text. Returning here keeps
            // programmatic refreshes from being recorded as user edits.
            if (silentUpdate)
                return;
            TextBox tb = sender as TextBox;
            // Comparing with the text held at focus means tabbing through a box without typing
            // marks nothing. The register receives the raw text string.
            if (!tb.Text.Equals(oldValue))
            {
                SpecialReg reg = specialRegisters[tb.Name];
                reg.status = RegisterStatus.Changed;
                reg.value = tb.Text;
                specialRegisters[tb.Name] = reg;
                // The box stays red until the Reload Settings handler turns every box black again.
                tb.ForeColor = Color.Red;

                Control.ControlCollection tlp = GetControls().Controls;
                ((Button)tlp.Find("reloadSettingsIP", true)[0]).ForeColor = Color.Red;
                ((Button)tlp.Find("reloadSettingsIP", true)[0]).Text =
                    "! Reload Settings !";
                ((Label)GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0]).Text =
                    "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
            }
        }
        /// <summary>
        /// Unlike updateControls, this ignores the page argument and the register status. It writes
        /// every special register that has a value into its control, including entries that are
        /// Blocked or Changed.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            base.updateControlsPageByPage(page);

            // Set after the base call and cleared at the end, so text changes made here are not
            // taken as edits by textBoxLeave.
            silentUpdate = true;

            Version fwVer = GetFirmwareVersion();

            // Open sockets and DHCP share the same 7.0 threshold.
            ChangeOpenSocketsVisibility(fwVer >= lowestFirmwareVersionWithDHCP);
            ChangeDHCPVisibility(fwVer >= lowestFirmwareVersionWithDHCP);

            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                Control.ControlCollection tlp = GetControls().Controls;

                // The Modbus error option is enabled only from firmware 4.0. For example, 3.9
                // disables it and 4.0 enables it.
                sendModbusErrors.Enabled = fwVer >= new Version("4.0") ? true : false;
                
                if (devInterface != DeviceInterface.USART)
                {
                    // Loops over a copied list of keys, so the loop does not depend on the live
                    // key collection.
                    foreach (string key in new List<string>(specialRegisters.Keys))
                    {
                                if (specialRegisters[key].value != null)
                                {
                                    // Find(key)[0] throws if no control carries the key's name. A
                                    // text box simply shows the value's ToString().
                                    if (tlp.Find(key, true)[0] is TextBox)
                                    {
                                        (tlp.Find(key, true)[0] as TextBox).Text = specialRegisters[key].value.ToString();
                                    }
                                    else if (tlp.Find(key, true)[0] is CheckBox)
                                    {
                                        // A DHCP checkbox is checked only for "2", and any other
                                        // value unchecks it. Other checkboxes are checked for "1"
                                        // and unchecked for "0", and any other value leaves them
                                        // as they are.
                                        if (key.Contains("DHCP"))
                                        {
                                            if (specialRegisters[key].value.ToString() == "2")
                                            {
                                                (tlp.Find(key, true)[0] as CheckBox).Checked = true;
                                            }
                                            else if (specialRegisters[key].value.ToString() != "2")
                                            {
                                                (tlp.Find(key, true)[0] as CheckBox).Checked = false;
                                            }
                                        }
                                        else if (specialRegisters[key].value.ToString() == "1")
                                        {
                                            (tlp.Find(key, true)[0] as CheckBox).Checked = true;
                                        }
                                        else if (specialRegisters[key].value.ToString() == "0")
                                        {
                                            (tlp.Find(key, true)[0] as CheckBox).Checked = false;
                                        }
                                    }
                                }

                    }
                }
                // These two are ordinary registers, so they are read from registers instead of
                // specialRegisters.
                if (registers["MODBUS_DEVICE_ADDRESS"].value != null)
                    ((TextBox)tlp.Find("deviceModbusAddress", true)[0]).Text = registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                // Shows the register value, a slash, then FREE_MODBUS_TCP_SOCKETS_COUNTER. For
                // example, 3 and 8 display as "3/8".
                if (registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value != null)
                    ((TextBox)tlp.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0]).Text = registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + '/' + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();
            }

            silentUpdate = false;
		}
        /// <summary>
        /// Refreshes the IP tab only when page 2 is updated, and only from special registers whose
        /// status is OK. Values being edited or waiting to be written therefore keep what the user
        /// typed.
        /// </summary>
        protected override void updateControls(int pageId)
        {
            base.updateControls(pageId);
            silentUpdate = true;
            Version fwVer = GetFirmwareVersion();

            ChangeOpenSocketsVisibility(fwVer >= lowestFirmwareVersionWithDHCP);
            ChangeDHCPVisibility(fwVer >= lowestFirmwareVersionWithDHCP);

            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                Control.ControlCollection tlp = GetControls().Controls;

                sendModbusErrors.Enabled = fwVer >= new Version("4.0") ? true : false;

                // This literal must equal specialRegisterPage.
                if (pageId == 2)
                {
                    foreach (string key in new List<string>(specialRegisters.Keys))
                    {
                        // The OK test skips entries Blocked by textBoxEnter and entries Changed by
                        // textBoxLeave.
                        if (specialRegisters[key].value != null && specialRegisters[key].status == RegisterStatus.OK)
                        {
                            if (tlp.Find(key, true)[0] is TextBox)
                            {
                                (tlp.Find(key, true)[0] as TextBox).Text = specialRegisters[key].value.ToString();
                            }
                            else if (tlp.Find(key, true)[0] is CheckBox)
                            {
                                if (key.Contains("DHCP"))
                                {
                                    if (specialRegisters[key].value.ToString() == "2")
                                    {
                                        (tlp.Find(key, true)[0] as CheckBox).Checked = true;
                                    }
                                    else if (specialRegisters[key].value.ToString() != "2")
                                    {
                                        (tlp.Find(key, true)[0] as CheckBox).Checked = false;
                                    }
                                }
                                else if (specialRegisters[key].value.ToString() == "1")
                                {
                                    (tlp.Find(key, true)[0] as CheckBox).Checked = true;
                                }
                                else if (specialRegisters[key].value.ToString() == "0")
                                {
                                    (tlp.Find(key, true)[0] as CheckBox).Checked = false;
                                }
                            }
                        }
                    }

                    if (registers["MODBUS_DEVICE_ADDRESS"].value != null)
                        ((TextBox)tlp.Find("deviceModbusAddress", true)[0]).Text = registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                    if (registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value != null)
                        ((TextBox)tlp.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0]).Text = registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + '/' + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();

                    // The protocol type is decoded on every page-2 refresh, before the BACnet id,
                    // because the id display depends on isBacNetSlave.
                    if (registers[String.Format("CFG_PROTOCOL_TYPE")].value != null)
                    {
                        ushort val = (ushort)registers[String.Format("CFG_PROTOCOL_TYPE")].value;
                        // Reset first so that only case 3 leaves it true.
                        isBacNetSlave = false;
                        string protocolType = "";

                        // Takes bits 3 and 4 of the register. For example, 0x08 gives 1 (BACnet),
                        // 0x10 gives 2 (Modbus ASCII), and 0x18 gives 3 (BACnet with isBacNetSlave
                        // set).
                        switch ((val >> 3) & 0x03)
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
                                isBacNetSlave = true;
                                break;
                            default:
                                protocolType = "Unknown";
                                break;
                        }

                        ((TextBox)tlp.Find(String.Format("ProtocolType"), true)[0]).Text = protocolType;
                    }

                    // Both halves need a value and OK status, so the box is not overwritten while
                    // it is focused or while the id is Changed.
                    if (registers[String.Format("BACNET_DEVICE_ID_LO")].value != null &&
                        registers[String.Format("BACNET_DEVICE_ID_LO")].status == RegisterStatus.OK &&
                    registers[String.Format("BACNET_DEVICE_ID_HI")].value != null &&
                        registers[String.Format("BACNET_DEVICE_ID_HI")].status == RegisterStatus.OK)
                    {

                        // Joins the halves as hi << 16 | lo. For example, hi 13 and lo 48032 give
                        // 900000.
                        uint deviceId = (((uint)(ushort)registers[String.Format("BACNET_DEVICE_ID_HI")].value) << 16)
                            | (uint)(ushort)registers[String.Format("BACNET_DEVICE_ID_LO")].value;

                        // All ones stands for the DIP-derived id. For a slave with DIP address 5
                        // the box shows 826126 + 5 = 826131. If the DIP register has no value, the
                        // box keeps its current text.
                        if (deviceId == 0xffffffff)
                        {
                            if (registers[String.Format("ADDR_DIP_BACNET")].value != null)
                            {
                                ((TextBox)tlp.Find(String.Format("BacnetId"), true)[0]).Text =
                                    ((isBacNetSlave ? 826126 : 826000) + (ushort)registers[String.Format("ADDR_DIP_BACNET")].value).ToString();
                            }
                        }
                        else
                        {
                            ((TextBox)tlp.Find(String.Format("BacnetId"), true)[0]).Text = deviceId.ToString();
                        }
                    }

                }
            }

            // Cleared so that later focus changes count as edits again.
            silentUpdate = false;
        }
        /// <summary>
        /// Special controls are read back only for TCP and USB, the only interfaces for which
        /// createSpecialControls builds the IP tab.
        /// </summary>
        protected override void readControls()
        {
            base.readControls();

            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                ReadSpecialControls();
            }
        }
        #endregion

    }
}
