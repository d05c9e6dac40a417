/*
 * Builds and drives the network settings page of the 24I-IP module on top of the 24-input base
 * module: it registers the IP, port, timeout and MAC values as special registers on page 2 and
 * lays out an "IP Configuration" tab whose text box names match those register keys. Enter and
 * Leave handlers on those boxes mark registers Blocked while the user edits and Changed once the
 * text differs, and the update methods then skip those entries when they copy device values back
 * into the boxes. The page and online update paths fill the boxes from the registers, decode the
 * protocol type bits and combine the two BACnet id halves, all under the silentUpdate flag. The
 * Reload Settings button can force a full write first and then calls reloadModule, because changed
 * network settings only take effect after a reload.
 */
using MixConfigurator.Communication;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

using MixConfigurator.Widgets.Components;
using System.IO.BACnet;

namespace MixConfigurator.Modules.IOModules.MIXModules
{
    /// <summary>
    /// Adds the network configuration registers, the controls that edit them and the reload
    /// workflow to the base 24-input module; the USB and TCP constructors build the tab, while the
    /// BACnet constructor only records the device id.
    /// </summary>
    public class ModuleMAX24IP : ModuleMAX24I
    {
        /// <summary>
        /// Page holding the network registers; updateControls refreshes the network boxes only when
        /// it is asked for this page, and the page update path calls it for this page.
        /// </summary>
        int specialRegisterPage = 2;
        /// <summary>
        /// Firmware threshold for both the DHCP controls and the open sockets counter; each is
        /// shown only when the firmware version read from the device is at least this value.
        /// </summary>
        Version lowestFirmwareVersionWithDHCP = new Version("7.0");
        /// <summary>
        /// Last firmware version read by updateControls.
        /// </summary>
        Version version = new Version();
        /// <summary>
        /// The order matters here: the special registers and the tab must exist before
        /// CreateDHCPModule, which refers to the reload button and the info label by name.
        /// </summary>
        public ModuleMAX24IP(USB usb) : base(usb, 24,false,true)
        {
            createSpecialRegisters();
            createSpecialControls();

            // The "2" passed here is the same value the update code treats as a checked DHCP box.
            CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", this.specialRegisterPage, "2");
        }

        /// <summary>
        /// Same setup as the USB constructor, for a device reached at the given address over TCP.
        /// </summary>
        public ModuleMAX24IP(byte addr, TCP tcp) : base(addr, tcp,true)
        {
            createSpecialRegisters();
            createSpecialControls();

            CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", this.specialRegisterPage, "2");
        }

        /// <summary>
        /// The BACnet path creates neither the special registers nor the IP tab; it only flags the
        /// module as BACnet and keeps the device id taken from the node.
        /// </summary>
        public ModuleMAX24IP(BacNode type, BacnetClient comm) : base(type, comm,true)
        {
            isBacnetModule = true;
            bacnetId = type.device_id;
        }

        /// <summary>
        /// Static type identifier for this module, used without an instance.
        /// </summary>
        public static byte getId()
        {
            return 99;
        }

        public override string getName()
        {
            return "24I-IP";
        }

        /// <summary>
        /// Returns the same text as getName so the type can be named without an instance.
        /// </summary>
        public static string getStaticString()
        {
            return "24I-IP";
        }

        /// <summary>
        /// Registers the network values that the tab edits; on a USB interface nothing is added, so
        /// the later lookups that expect these keys only run on the other interfaces.
        /// </summary>
        protected void createSpecialRegisters()
        {
            if (devInterface != DeviceInterface.USB)
            {             
                // Read-only 16-bit register at address 1 of the network page; its value is shown
                // in the read-only Modbus Address box.
                registers.Add("MODBUS_DEVICE_ADDRESS",                  new Reg(specialRegisterPage, 0x0001, RegisterSize.u16, RegisterType.RO, null, false));
              
                // Each key here must match the Name of a control on the tab, because the update
                // code looks controls up by key and takes the first match without checking that
                // one was found.
                specialRegisters.Add("IP", new SpecialReg(specialRegisterPage,null));
                specialRegisters.Add("SN", new SpecialReg(specialRegisterPage, null));
                specialRegisters.Add("GW", new SpecialReg(specialRegisterPage, null));
                specialRegisters.Add("MAC", new SpecialReg(specialRegisterPage, null));

                specialRegisters.Add("MP", new SpecialReg(specialRegisterPage, null));
                specialRegisters.Add("HP", new SpecialReg(specialRegisterPage, null));      

                specialRegisters.Add("CT", new SpecialReg(specialRegisterPage, null));
                specialRegisters.Add("RT", new SpecialReg(specialRegisterPage, null));                                  
                specialRegisters.Add("BP", new SpecialReg(specialRegisterPage, null));
                // The indexer assignment, unlike Add, does not throw if a CF entry is already
                // present.
                specialRegisters["CF"] =       new SpecialReg(specialRegisterPage, null);             
            }
        }

        

        /// <summary>
        /// Finds the module's tab control and adds the IP tab to it, except on USB, matching the
        /// interface check in createSpecialRegisters.
        /// </summary>
        protected void createSpecialControls()
        {
            // Indexing the Find result assumes a control named "TabControl" exists; with none, the
            // index throws.
            TabControl TC = GetControls().Controls.Find("TabControl", true)[0] as TabControl;
            if (devInterface != DeviceInterface.USB)
            {
                AddRowsToIPConfigurationTab(TC);
            }
        }

        /// <summary>
        /// Lays out the IP tab as a table: column 0 holds labels, column 1 the editors and column 2
        /// only the reload info label. Each row is placed with the running row counter, and the
        /// helper calls take that counter and leave it on the next free row.
        /// </summary>
        private void AddRowsToIPConfigurationTab(TabControl tc)
        {
            // Next free table row; every add that ends a row post-increments it so the next label
            // lands below.
            int row = 0;
            TabPage tp_ipconfig = new FocusableTabPage();
            tp_ipconfig.Name = "tpNETCONFIG";
            tp_ipconfig.Text = "IP Configuration";
            tc.TabPages.Add(tp_ipconfig);

            TableLayoutPanel tlpNETCONFIG = new FocusableTableLayoutPanel();
            tlpNETCONFIG.Name = "tlpNETCONFIG";
            tlpNETCONFIG.AutoSize = true;

            tlpNETCONFIG.ColumnCount = 3;
            for (int col = 0; col < tlpNETCONFIG.ColumnCount; ++col)
            {
                tlpNETCONFIG.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tlpNETCONFIG.Padding = new Padding(10);
            tlpNETCONFIG.Location = new Point(0, 0);
            // Only pre-sizes the AutoSize row styles; rows beyond this count are still added by
            // the row counter, which places each control.
            tlpNETCONFIG.RowCount = 16;

            for (int r = 0; r < tlpNETCONFIG.RowCount; r++)
            {
                tlpNETCONFIG.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.AutoSize));
            }            

            //network conf
            Label lNetConfTitle = new Label();
            lNetConfTitle.AutoSize = true;
            lNetConfTitle.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lNetConfTitle.Text = "Network Configuration";
            lNetConfTitle.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.SetColumnSpan(lNetConfTitle, 2);
            tlpNETCONFIG.Controls.Add(lNetConfTitle, 0, row++);

            // Inserts the DHCP controls directly under the title and advances row past them
            // through the ref argument.
            CreateDHCPControls(tlpNETCONFIG, ref row);

            //IP - Text box            
            Label lIP = new Label();
            lIP.AutoSize = true;
            lIP.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lIP.Text = "Ip Address";
            lIP.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.Controls.Add(lIP, 0, row);
            // Editable boxes get Enter/Leave handlers that look up specialRegisters by the box
            // Name, so the Name must be an existing special register key; the preset text stays
            // only until the device values are loaded.
            TextBox tb_IP = new BackColorChangingTextBox();
            tb_IP.AutoSize = true;
            tb_IP.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            tb_IP.Name = "IP";
            tb_IP.Text = "192.168.1.123";
            // Fifteen characters fit the longest dotted IPv4 text, for example 255.255.255.255.
            tb_IP.MaxLength = 15;
            tb_IP.Enter += textBoxEnter;
            tb_IP.Leave += textBoxLeave;
            tlpNETCONFIG.Controls.Add(tb_IP, 1, row++);

            //SN mask
            Label lSN = new Label();
            lSN.AutoSize = true;
            lSN.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lSN.Text = "Mask";
            lSN.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.Controls.Add(lSN, 0, row);
            TextBox tb_SN = new BackColorChangingTextBox();
            tb_SN.AutoSize = true;
            tb_SN.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            tb_SN.Name = "SN";
            tb_SN.Text = "255.255.255.0";
            tb_SN.MaxLength = 15;
            tb_SN.Enter += textBoxEnter;
            tb_SN.Leave += textBoxLeave;
            tlpNETCONFIG.Controls.Add(tb_SN, 1, row++);

            //GW gateway
            Label lGW = new Label();
            lGW.AutoSize = true;
            lGW.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lGW.Text = "Gateway";
            lGW.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.Controls.Add(lGW, 0, row);
            TextBox tb_GW = new BackColorChangingTextBox();
            tb_GW.AutoSize = true;
            tb_GW.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            tb_GW.Name = "GW";
            tb_GW.Text = "192.168.1.1";
            tb_GW.MaxLength = 15;
            tb_GW.Enter += textBoxEnter;
            tb_GW.Leave += textBoxLeave;
            tlpNETCONFIG.Controls.Add(tb_GW, 1, row++);

            //MAC
            Label lMAC = new Label();
            lMAC.AutoSize = true;
            lMAC.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lMAC.Text = "MAC Address";
            lMAC.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.Controls.Add(lMAC, 0, row);
            // The MAC box is a plain read-only TextBox without Enter/Leave handlers, so it can
            // show the MAC register but not mark it changed.
            TextBox tb_MAC = new TextBox();
            tb_MAC.AutoSize = true;
            tb_MAC.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            tb_MAC.Name = "MAC";
            tb_MAC.Text = "00:1E:C0:AF:8E:D1";
            tb_MAC.ReadOnly = true;
            tlpNETCONFIG.Controls.Add(tb_MAC, 1, row++);

            //HP http port
            Label lHP = new Label();
            lHP.AutoSize = true;
            lHP.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lHP.Text = "Http Port";
            lHP.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.Controls.Add(lHP, 0, row);
            TextBox tb_HP = new BackColorChangingTextBox();
            tb_HP.AutoSize = true;
            tb_HP.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            tb_HP.Name = "HP";
            tb_HP.Text = "80";
            // Five characters fit the largest port number, 65535.
            tb_HP.MaxLength = 5;
            tb_HP.Enter += textBoxEnter;
            tb_HP.Leave += textBoxLeave;
            tlpNETCONFIG.Controls.Add(tb_HP, 1, row++);

            // protocol type
            Label lprotocol = new Label();
            lprotocol.AutoSize = true;
            lprotocol.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lprotocol.TextAlign = ContentAlignment.MiddleCenter;
            // A label with no text placed alone on a row, giving an empty gap before the protocol
            // row.
            tlpNETCONFIG.Controls.Add(lprotocol, 0, row++);

            Label lProtocolType = new Label();
            lProtocolType.AutoSize = true;
            lProtocolType.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lProtocolType.Text = "Protocol Type";
            lProtocolType.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.Controls.Add(lProtocolType, 0, row);
            // Read-only box whose text is replaced by the decoded CFG_PROTOCOL_TYPE bits in
            // updateControls; "Unknown" is also the text used for unmatched bit values.
            TextBox tb_ProtocolType = new TextBox();
            tb_ProtocolType.AutoSize = true;
            tb_ProtocolType.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            tb_ProtocolType.Name = "ProtocolType";
            tb_ProtocolType.Text = "Unknown";
            tb_ProtocolType.ReadOnly = true;
            tlpNETCONFIG.Controls.Add(tb_ProtocolType, 1, row++);

            Label lMODBUS = new Label();
            lMODBUS.AutoSize = true;
            lMODBUS.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lMODBUS.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.Controls.Add(lMODBUS, 0, row++);

            //Modbus communication
            Label lModbusConfiguration = new Label();
            lModbusConfiguration.AutoSize = true;
            lModbusConfiguration.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lModbusConfiguration.Text = "Modbus Configuration";
            lModbusConfiguration.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.SetColumnSpan(lModbusConfiguration, 2);
            tlpNETCONFIG.Controls.Add(lModbusConfiguration, 0, row++);


            Label lModbusTCPPort = new Label();
            lModbusTCPPort.AutoSize = true;
            lModbusTCPPort.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lModbusTCPPort.Text = "Modbus TCP Port";
            lModbusTCPPort.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.Controls.Add(lModbusTCPPort, 0, row);
            TextBox tb_MP = new BackColorChangingTextBox();
            tb_MP.AutoSize = true;
            tb_MP.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            tb_MP.Name = "MP";
            tb_MP.Text = "502";
            tb_MP.MaxLength = 5;
            tb_MP.Enter += textBoxEnter;
            tb_MP.Leave += textBoxLeave;
            tlpNETCONFIG.Controls.Add(tb_MP, 1, row++);

            // Adds the open sockets row beneath the Modbus TCP port and advances row; its
            // visibility is later switched by firmware version.
            CreateOpenSocketsControls(ref lModbusTCPPort, ref tlpNETCONFIG, ref row);

            Label lModbusAddress = new Label();
            lModbusAddress.AutoSize = true;
            lModbusAddress.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lModbusAddress.Text = "Modbus Address";
            lModbusAddress.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.Controls.Add(lModbusAddress, 0, row);
            // Read-only display of MODBUS_DEVICE_ADDRESS; it is found by the name
            // deviceModbusAddress, not through specialRegisters.
            TextBox tb_ModbusAddress = new TextBox();
            tb_ModbusAddress.AutoSize = true;
            tb_ModbusAddress.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            tb_ModbusAddress.Name = "deviceModbusAddress";
            tb_ModbusAddress.Text = "1";
            tb_ModbusAddress.MaxLength = 3;
            tb_ModbusAddress.ReadOnly = true;
            tlpNETCONFIG.Controls.Add(tb_ModbusAddress, 1, row++);

            Label lModbusTCPTimeout = new Label();
            lModbusTCPTimeout.AutoSize = true;
            lModbusTCPTimeout.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lModbusTCPTimeout.Text = "Modbus TCP Timeout [s]";
            lModbusTCPTimeout.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.Controls.Add(lModbusTCPTimeout, 0, row);
            TextBox tb_CT = new BackColorChangingTextBox();
            tb_CT.AutoSize = true;
            tb_CT.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            tb_CT.Name = "CT";
            tb_CT.Text = "1000";
            tb_CT.MaxLength = 10;
            tb_CT.Enter += textBoxEnter;
            tb_CT.Leave += textBoxLeave;
            tlpNETCONFIG.Controls.Add(tb_CT, 1, row++);

            Label lModbusRTUTimeout = new Label();
            lModbusRTUTimeout.AutoSize = true;
            lModbusRTUTimeout.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lModbusRTUTimeout.Text = "RS485 Timeout [ms]";
            lModbusRTUTimeout.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.Controls.Add(lModbusRTUTimeout, 0, row);
            TextBox tb_RT = new BackColorChangingTextBox();
            tb_RT.AutoSize = true;
            tb_RT.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            tb_RT.Name = "RT";
            tb_RT.Text = "1000";
            tb_RT.MaxLength = 10;
            tb_RT.Enter += textBoxEnter;
            tb_RT.Leave += textBoxLeave;
            tlpNETCONFIG.Controls.Add(tb_RT, 1, row++);

            // Unlike the other helpers, this one returns the next free row, which must be assigned
            // back to row.
            row = CreateModbusErrorCheckbox(tlpNETCONFIG, row);

            Label lBACNET = new Label();
            lBACNET.AutoSize = true;
            lBACNET.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lBACNET.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.Controls.Add(lBACNET, 0, row++);

            //BACNET Communication
            Label lBACnetConfiguration = new Label();
            lBACnetConfiguration.AutoSize = true;
            lBACnetConfiguration.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lBACnetConfiguration.Text = "BACnet Configuration";
            lBACnetConfiguration.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.SetColumnSpan(lBACnetConfiguration, 2);
            tlpNETCONFIG.Controls.Add(lBACnetConfiguration, 0, row++);

            Label lBacnetId = new Label();
            lBacnetId.AutoSize = true;
            lBacnetId.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lBacnetId.Text = "BACnet Id";
            lBacnetId.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.Controls.Add(lBacnetId, 0, row);
            // The tb_ProtocolType variable is reused here for a new box named BacnetId; the
            // protocol box added above keeps its place in the table.
            tb_ProtocolType = new BackColorChangingTextBox();
            tb_ProtocolType.AutoSize = true;
            tb_ProtocolType.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            tb_ProtocolType.Name = "BacnetId";
            tb_ProtocolType.Text = "0";
            // The BACnet id is stored in the two BACNET_DEVICE_ID registers instead of a special
            // register, so it uses its own handlers: entering blocks both halves from being
            // refreshed, and leaving parses the text and marks both halves Changed.
            tb_ProtocolType.Enter += (s, e) => { BlockRegistryOnTextEnterInBacnetIdField(); };
            tb_ProtocolType.Leave += (s, e) => { SaveBacnetIdInRegistry(s); };
            
            tlpNETCONFIG.Controls.Add(tb_ProtocolType, 1, row++);

            Label lBP = new Label();
            lBP.AutoSize = true;
            lBP.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            lBP.Text = "BACnet UDP Port";
            lBP.TextAlign = ContentAlignment.MiddleCenter;
            tlpNETCONFIG.Controls.Add(lBP, 0, row);
            TextBox tb_BP = new BackColorChangingTextBox();
            tb_BP.AutoSize = true;
            tb_BP.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            tb_BP.Name = "BP";
            tb_BP.Text = "47808";
            tb_BP.MaxLength = 10;
            tb_BP.Enter += textBoxEnter;
            tb_BP.Leave += textBoxLeave;
            tlpNETCONFIG.Controls.Add(tb_BP, 1, row++);

            Button bReload = new Button();
            bReload.AutoSize = true;
            bReload.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            bReload.Name = "reloadSettingsIP";
            bReload.Text = "Reload Settings";
            // In online mode the click reloads at once. Offline, the user must accept a forced
            // full read/write first; declining, or a busy worker, ends the click before
            // reloadModule.
            bReload.Click += delegate (object s, EventArgs e)
           {
               // The offline case is shown as needing the pending values written to the device
               // before the reload.
               if (onlineSwitch.Checked == false)
               {
                   if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?", "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                   {
                       if (readWriteWorker.IsBusy == false)
                       {
                           // Starts the full read/write cycle on the background worker; the click
                           // handler does not wait for the cycle to complete.
                           readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
                           // Waits 100 ms after starting the worker before the reload runs.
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
               // After the reload, every text box in the table is reset to black text and the
               // button and info label drop the pending-reload markers that textBoxLeave set.
               reloadModule();

               // Resets every TextBox in the table, including read-only ones, not only those
               // marked red.
               foreach (var item in tlpNETCONFIG.Controls)
               {
                   if (item is TextBox)
                   {
                       (item as TextBox).ForeColor = Color.Black;
                   }
               }

               (s as Button).Text = "Reload Settings";
               (s as Button).ForeColor = Color.Black;
               (GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0] as Label).Text = String.Empty;


           };
            // The button and its info label share a row, which is the only row that uses column 2.
            tlpNETCONFIG.Controls.Add(bReload, 1,row);
            Label lReloadInfo = new Label();
            lReloadInfo.AutoSize = true;
            lReloadInfo.Anchor = (AnchorStyles.Left);
            lReloadInfo.Name = "reloadIPSettingsInfoLabel";
            lReloadInfo.Text = String.Empty;
            lReloadInfo.ForeColor = Color.Red;
            tlpNETCONFIG.Controls.Add(lReloadInfo, 2, row++);

            tp_ipconfig.Controls.Add(tlpNETCONFIG);
        }

        /// <summary>
        /// Turns the BACnet id text into the LO and HI registers and marks both Changed. A value
        /// equal to the default derived from the DIP switch, or text that is not a number, is
        /// stored as 0xFFFF in both halves; any other value is split into its low and high 16 bits.
        /// </summary>
        private void SaveBacnetIdInRegistry(object s)
        {
            Reg low = registers["BACNET_DEVICE_ID_LO"];
            low.status = RegisterStatus.Changed;
            Reg high = registers["BACNET_DEVICE_ID_HI"];
            high.status = RegisterStatus.Changed;
            uint val = 0;

            // On failure TryParse leaves val at 0 and success false.
            bool success = uint.TryParse((s as TextBox).Text, out val);

            try
            {
                // Default id is 826000 plus the DIP value, or 826126 plus it when the protocol
                // bits marked a BACnet slave; with DIP 5 and no slave, typing 826005 stores 0xFFFF
                // in both halves.
                if (val == ((isBacNetSlave ? 826126 : 826000) + (ushort)registers["ADDR_DIP_BACNET"].value) || !success)
                {
                    low.value = 0xffff;
                    high.value = 0xffff;
                }
                else
                {
                    // Any other value leaves through this throw to the catch block, which stores
                    // the split value; any exception raised while evaluating the condition takes
                    // the same path.
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                // Splits the id into two 16-bit words; 826200 is 0x000C9B58, giving LO 0x9B58 and
                // HI 0x000C.
                low.value = (ushort)(val & 0x0000ffff);
                high.value = (ushort)((val >> 16) & 0x0000ffff);
            }

            // The modified entries are stored back under the same keys.
            registers["BACNET_DEVICE_ID_LO"] = low;
            registers["BACNET_DEVICE_ID_HI"] = high;

        }

        /// <summary>
        /// Sets both BACnet id halves to Blocked while the box has focus; updateControls only
        /// rewrites the box when both halves are Unchanged, so polling cannot overwrite what the
        /// user is typing.
        /// </summary>
        private void BlockRegistryOnTextEnterInBacnetIdField()
        {
            Reg low = registers["BACNET_DEVICE_ID_LO"];
            low.status = RegisterStatus.Blocked;
            registers["BACNET_DEVICE_ID_LO"] = low;
            Reg high = registers["BACNET_DEVICE_ID_HI"];
            high.status = RegisterStatus.Blocked;
            registers["BACNET_DEVICE_ID_HI"] = high;
        }


        /// <summary>
        /// Marks the box's special register Blocked, which keeps updateControls from rewriting it,
        /// and records the text on entry so textBoxLeave can tell whether it was edited.
        /// </summary>
        private void textBoxEnter(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            SpecialReg temp = specialRegisters[tb.Name];
            temp.status = RegisterStatus.Blocked;
            specialRegisters[tb.Name] = temp;
            oldValue = tb.Text;
        }

        /// <summary>
        /// Compares the text with the value saved on Enter; on a difference it stores the text in
        /// the register as Changed and flags the tab as needing a reload.
        /// </summary>
        private void textBoxLeave(object sender, EventArgs e)
        {
            // While the update methods are filling controls this handler does nothing, so their
            // writes are never recorded as user edits.
            if (silentUpdate)
            {
                return;
            }

            TextBox tb = sender as TextBox;
            // If the text is unchanged, the register keeps the Blocked status set on Enter.
            if (!tb.Text.Equals(oldValue))
            {
                // The value is stored as the text string itself; the update methods later write it
                // back to the box with ToString.
                SpecialReg temp = specialRegisters[tb.Name];
                temp.status = RegisterStatus.Changed;
                temp.value = tb.Text;
                specialRegisters[tb.Name] = temp;

                // Red marks the edited box, and the button and info label announce that a reload
                // is needed; the Reload Settings click turns them back to black.
                tb.ForeColor = Color.Red;
                Control.ControlCollection controls = GetControls().Controls;
                (controls.Find("reloadSettingsIP", true)[0] as Button).ForeColor = Color.Red;
                (controls.Find("reloadSettingsIP", true)[0] as Button).Text = "! Reload Settings !";
                (GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
            }
        }

        /// <summary>
        /// After the base page update, this shows or hides the firmware-gated controls and copies
        /// every special register with a value into its control whatever its status, then, for the
        /// network page, runs updateControls as well.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            base.updateControlsPageByPage(page);
                       
            // Set for the whole update so that textBoxLeave ignores the control changes made here.
            silentUpdate = true;
            Version firmwareVersion = GetFirmwareVersion();
            // Both the open sockets and the DHCP controls share the 7.0 threshold; on 6.x firmware
            // both are hidden.
            ChangeOpenSocketsVisibility(firmwareVersion >= lowestFirmwareVersionWithDHCP);
            ChangeDHCPVisibility(firmwareVersion >= lowestFirmwareVersionWithDHCP);
            if (devInterface == DeviceInterface.TCP)
            {
                Control.ControlCollection controls = GetControls().Controls;
                // Sending Modbus errors can be enabled only on firmware 4.0 or later; for example
                // 3.9 leaves the checkbox disabled.
                if (firmwareVersion >= new Version("4.0"))
                {
                    sendModbusErrors.Enabled = true;
                }
                else
                {
                    sendModbusErrors.Enabled = false;
                }

                if (devInterface != DeviceInterface.USB)

                {
                    // Iterates over a copy of the keys, so the loop does not enumerate the
                    // dictionary's own key collection while it works.
                    foreach (string key in new List<string>(specialRegisters.Keys))
                    {
                        if (specialRegisters[key].value != null)
                        {
                            // Text boxes receive the value as text; checkboxes are handled below
                            // according to their key.
                            if (controls.Find(key, true)[0] is TextBox)
                            {
                                (controls.Find(key, true)[0] as TextBox).Text = specialRegisters[key].value.ToString();
                            }
                            else
                                if (controls.Find(key, true)[0] is CheckBox)
                                {
                                    // DHCP boxes are checked only for the value "2"; any other
                                    // value unchecks them. Other boxes follow "1" for checked and
                                    // "0" for unchecked, and any other value leaves them as they
                                    // are.
                                    if (key.Contains("DHCP"))
                                    {
                                        if (specialRegisters[key].value.ToString() == "2")
                                        {
                                            (controls.Find(key, true)[0] as CheckBox).Checked = true;
                                        }
                                        else
                                      if (specialRegisters[key].value.ToString() != "2")
                                        {
                                            (controls.Find(key, true)[0] as CheckBox).Checked = false;
                                        }
                                    }
                                    else if (specialRegisters[key].value.ToString() == "1")
                                    {
                                        (controls.Find(key, true)[0] as CheckBox).Checked = true;
                                    }
                                    else
                                    if (specialRegisters[key].value.ToString() == "0")
                                    {
                                        (controls.Find(key, true)[0] as CheckBox).Checked = false;
                                    }
                                }
                        }
                    }
                }

                // The device address has no special register, so it is copied from its regular
                // register here.
                if (registers["MODBUS_DEVICE_ADDRESS"].value != null)
                {
                    (controls.Find("deviceModbusAddress", true)[0] as TextBox).Text = registers["MODBUS_DEVICE_ADDRESS"].value.ToString(); ;
                }
              
                // Shows the counter register and the FREE_MODBUS_TCP_SOCKETS_COUNTER field joined
                // by a slash, for example a register value of 3 and a field of 8 shows "3/8".
                if (registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value != null)
                {
                    (controls.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text = registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();
                }
                
            }

            // Cleared before the trailing updateControls call, which sets and clears the flag
            // again on its own.
            silentUpdate = false;
            // the protocol type and BACnet id of this page are shown as in online mode
            if (page == specialRegisterPage)
                updateControls(page);
        }

        /// <summary>
        /// Online refresh: after the base update it gates the error checkbox by firmware and, only
        /// for the network page over TCP, copies special registers whose status is Unchanged into
        /// their controls, decodes the protocol type and fills the BACnet id box.
        /// </summary>
        protected override void updateControls(int pageId)
        {
            // updating control
            base.updateControls(pageId);

            silentUpdate = true;
            if (devInterface == DeviceInterface.TCP)
            {
                // when control page is updated
                Control.ControlCollection controls = GetControls().Controls;
                // Firmware version saved in the version field and compared with the 4.0 threshold
                // below.
                version = GetFirmwareVersion();

                if (version >= new Version("4.0"))
                {
                    sendModbusErrors.Enabled = true;
                }
                else
                {
                    sendModbusErrors.Enabled = false;
                }

                // Other pages only get the base update and the firmware gating.
                if (pageId == specialRegisterPage)
                {
                    foreach (string key in new List<string>(specialRegisters.Keys))
                    {
                        if (specialRegisters[key].value != null)
                        {
                            // Blocked or Changed registers are skipped so a box being edited, or
                            // holding an unsent edit, keeps the user's text.
                            if (specialRegisters[key].status == RegisterStatus.Unchanged)
                            {
                                if (controls.Find(key, true)[0] is TextBox)
                                {
                                    (controls.Find(key, true)[0] as TextBox).Text = specialRegisters[key].value.ToString();
                                }
                                else
                            if (controls.Find(key, true)[0] is CheckBox)
                                    {
                                        if (key.Contains("DHCP"))
                                        {
                                            if (specialRegisters[key].value.ToString() == "2")
                                            {
                                                (controls.Find(key, true)[0] as CheckBox).Checked = true;
                                            }
                                            else
                                          if (specialRegisters[key].value.ToString() != "2")
                                            {
                                                (controls.Find(key, true)[0] as CheckBox).Checked = false;
                                            }
                                        }
                                        else if (specialRegisters[key].value.ToString() == "1")
                                        {
                                            (controls.Find(key, true)[0] as CheckBox).Checked = true;
                                        }
                                        else
                                        if (specialRegisters[key].value.ToString() == "0")
                                        {
                                            (controls.Find(key, true)[0] as CheckBox).Checked = false;
                                        }
                                    }
                            }
                        }
                    }


                    if (registers["MODBUS_DEVICE_ADDRESS"].value != null)
                    {
                        (controls.Find("deviceModbusAddress", true)[0] as TextBox).Text = registers["MODBUS_DEVICE_ADDRESS"].value.ToString(); ;
                    }


                    if (registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value != null)
                    {
                        (controls.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text = registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();
                    }

                    // Decoding the protocol register also resets and sets isBacNetSlave, which
                    // SaveBacnetIdInRegistry and the default BACnet id below read.
                    if (registers[string.Format("CFG_PROTOCOL_TYPE")].value != null)
                    {
                        ushort temp = (ushort)registers[string.Format("CFG_PROTOCOL_TYPE")].value;
                        // Reset here so that only a protocol value of 3 sets the slave flag.
                        isBacNetSlave = false;
                        string protocol = "";

                        // Masks bits 3 and 4 and shifts them down, giving a value from 0 to 3; for
                        // example 0x18 gives 3 and 0x08 gives 1.
                        switch ((ushort)((temp & 24) >> 3))
                        {
                            case (int)ProtocolUsed.ModbusRTU://ModbusRTU     
                                protocol = "Modbus RTU";
                                break;
                            case (int)ProtocolUsed.BACnet://BACnet 
                                protocol = "BACnet";
                                break;
                            case (int)ProtocolUsed.ModbusASCII://ModbusASCII  
                                protocol = "Modbus ASCII";
                                break;
                            // Value 3 is also shown as BACnet but sets the slave flag, which moves
                            // the default id base from 826000 to 826126.
                            case 3:
                                protocol = "BACnet";
                                isBacNetSlave = true;
                                break;
                            default:
                                protocol = "Unknown";
                                break;
                        }

                        (controls.Find(string.Format("ProtocolType"), true)[0] as TextBox).Text = protocol;

                    }

                    // The id is shown only when both halves have values and neither is Blocked or
                    // Changed, so it stays as typed while edited or pending.
                    if (registers[string.Format("BACNET_DEVICE_ID_LO")].value != null &&
                        registers[string.Format("BACNET_DEVICE_ID_LO")].status == RegisterStatus.Unchanged &&
                        registers[string.Format("BACNET_DEVICE_ID_HI")].value != null &&
                        registers[string.Format("BACNET_DEVICE_ID_HI")].status == RegisterStatus.Unchanged)
                    {
                        // HI forms the upper 16 bits and LO the lower; HI 0x000C and LO 0x9AF0
                        // give 826096.
                        uint bacnetDevId = ((uint)(ushort)registers[string.Format("BACNET_DEVICE_ID_HI")].value) << 16;
                        bacnetDevId += (ushort)registers[string.Format("BACNET_DEVICE_ID_LO")].value;

                        // Both halves at 0xFFFF mean no explicit id is set, which is what
                        // SaveBacnetIdInRegistry stores for the default; the box then shows the
                        // default from the DIP switch, for example 826126 + 5 = 826131 for a
                        // BACnet slave with DIP 5.
                        if (bacnetDevId == uint.MaxValue)
                        {
                            if (registers[string.Format("ADDR_DIP_BACNET")].value != null)
                            {
                                (controls.Find(string.Format("BacnetId"), true)[0] as TextBox).Text = "" + ((isBacNetSlave ? 826126 : 826000) + (ushort)registers[string.Format("ADDR_DIP_BACNET")].value);
                            }
                        }
                        else
                        {
                            (controls.Find(string.Format("BacnetId"), true)[0] as TextBox).Text = bacnetDevId.ToString();
                        }
                    }

                    
                }
                
            }
            // Cleared after filling, so that later focus changes are handled by textBoxLeave
            // again.
            silentUpdate = false;
        }

        /// <summary>
        /// After the base read, it also reads the network controls for the TCP and USB interfaces.
        /// </summary>
        protected override void readControls()
        {
            base.readControls();
            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                // when special controls are updated
                ReadSpecialControls();
            }
        }


    }
}
