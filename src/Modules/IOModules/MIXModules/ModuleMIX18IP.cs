/*
 * Builds and refreshes the configuration view for a MIX18-IP device, a ModuleMIX18 variant that
 * adds an "IP Configuration" tab for network, Modbus and BACnet settings. The USB and TCP
 * constructors register the extra special registers, build the tab and then call CreateDHCPModule;
 * the BACnet constructors skip the first two steps. While the user edits a field, its Enter/Leave
 * handlers mark the matching register Blocked and then Changed. updateControls and
 * updateControlsPageByPage copy read values back into the controls, gated by firmware version, and
 * readControls adds ReadSpecialControls for USB and TCP. The shared silentUpdate flag makes
 * textBoxLeave ignore events raised during those refreshes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using MixConfigurator.Communication;
using System.ComponentModel;
using MixConfigurator.Widgets.Components;
using System.IO.BACnet;

namespace MixConfigurator.Modules.IOModules.MIXModules
{
    public class ModuleMIX18IP : ModuleMIX18
    {
        /// <summary>
        /// Firmware version fetched by GetFirmwareVersion on every refresh. It starts as an empty
        /// Version (0.0), so every version check fails until the first refresh.
        /// </summary>
        System.Version version = new System.Version();
        /// <summary>
        /// A single threshold that gates both the open-sockets controls and the DHCP checkbox in
        /// both refresh methods.
        /// </summary>
        System.Version lowestFirmwareVersionWithDHCP = new System.Version("7.0");

        /// <summary>
        /// Passed to the "CF" special register and to every CreateDHCPModule call. The USB and TCP
        /// network registers get 5 instead.
        /// </summary>
        private int specialRegisterPage = 2;

        /// <summary>
        /// The positional arguments 5, 5, 4, 4 sit where the overload below takes noDI, noUI, noAO
        /// and noDO. The call order builds registers first, then the tab, and only then the DHCP
        /// module, using the button and label names that createSpecialControls gives those
        /// controls.
        /// </summary>
        public ModuleMIX18IP(USB usb) : base(usb, 5, 5, 4, 4, true, true)
        {
            createSpecialRegisters();
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettingsIP","reloadIPSettingsInfoLabel", specialRegisterPage, "2");
        }

        /// <summary>
        /// Same setup as the USB constructor; only the base connection differs. Both pass the
        /// "reloadSettingsIP" button name and its "reloadIPSettingsInfoLabel" label name to
        /// CreateDHCPModule.
        /// </summary>
        public ModuleMIX18IP(byte addr, TCP tcp) : base(addr, tcp, 5, 5, 4, 4, true, true)
        {
            createSpecialRegisters();
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "2");
        }


        /// <summary>
        /// Takes channel counts from the caller instead of the fixed 5/5/4/4, but otherwise runs
        /// the same three setup steps.
        /// </summary>
        public ModuleMIX18IP(USB usb, int noDI, int noUI, int noAO, int noDO) : base(usb, noDI, noUI, noAO, noDO, true, true)
        {
            createSpecialRegisters();
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "2");
        }

        /// <summary>
        /// TCP counterpart of the custom-count USB constructor, with the same three setup calls in
        /// the same order.
        /// </summary>
        public ModuleMIX18IP(byte addr, TCP tcp, int noDI, int noUI, int noAO, int noDO) : base(addr, tcp, noDI, noUI, noAO, noDO, true, true)
        {
            createSpecialRegisters();
            createSpecialControls();
            CreateDHCPModule(bacnetId, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "2");
        }

        /// <summary>
        /// BACnet path. It builds no special registers and no IP tab, so createSpecialControls'
        /// network controls don't exist here. It passes "reloadSettings" names to CreateDHCPModule
        /// instead of the IP ones.
        /// </summary>
        public ModuleMIX18IP(BacNode type, BacnetClient comm) : base(type, comm, true)
        {
            isBacnetModule = true;
            bacnetId = type.device_id;
            CreateDHCPModule(bacnetId, "reloadSettings", "reloadSettingsInfoLabel", specialRegisterPage, "2");
        }

        /// <summary>
        /// Copies the four counts into the noOf fields after the base constructor has run. The base
        /// call itself always passes true, true, whatever exAO and ipModule hold.
        /// </summary>
        public ModuleMIX18IP(BacNode type, BacnetClient comm, int noDI, int noUI, int noAO, int noDO, bool exAO = true, bool ipModule = true)
            : base(type, comm, noDI, noUI, noAO, noDO, true, true)
        {
            isBacnetModule = true;
            bacnetId = type.device_id;
            noOfDI = noDI;
            noOfUI = noUI;
            noOfAO = noAO;
            noOfDO = noDO;
            CreateDHCPModule(bacnetId, "reloadSettings", "reloadSettingsInfoLabel", specialRegisterPage, "2");
        }

        /// <summary>
        /// Static, and hidden with new rather than overridden. A call made through the ModuleMIX18
        /// type therefore gets that type's id, not 52.
        /// </summary>
        public static new byte getId()
        {
            return 52;
        }

        /// <summary>
        /// Instance override, so it returns this name even when the object is referenced through a
        /// base type.
        /// </summary>
        public override string getName()
        {
            return "MIX18-IP";
        }

        /// <summary>
        /// Static companion to getName, also hidden with new, so which string a caller gets depends
        /// on the type named in the call.
        /// </summary>
        public static new string getStaticString()
        {
            return "MIX18-IP";
        }

        /// <summary>
        /// Adds entries only for the USB and TCP interfaces. Every key added to specialRegisters
        /// here must also name a control in the view, because both refresh methods look each key up
        /// with Find(key, true)[0].
        /// </summary>
        protected void createSpecialRegisters()
        {
            // Register map for MIX18-IP does not have a unique High/Low registers so we cannot use method that 
            // is used by default so it have to have all of the registers set manually.
            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                // The read-only device address entry. It feeds the read-only "deviceModbusAddress"
                // text box in both refresh methods.
                registers.Add("MODBUS_DEVICE_ADDRESS", new Reg(5, 0x01, RegisterSize.u16, RegisterType.RO, null));
                // Each key doubles as the Name of the text box that edits or shows it (IP, SN, GW,
                // MAC, MP, HP, CT, RT, BP). textBoxEnter and textBoxLeave rely on that match to
                // find the register.
                specialRegisters.Add("IP", new SpecialReg(5));
                specialRegisters.Add("SN", new SpecialReg(5));
                specialRegisters.Add("GW", new SpecialReg(5));
                specialRegisters.Add("MAC", new SpecialReg(5));
                specialRegisters.Add("MP", new SpecialReg(5));
                specialRegisters.Add("HP", new SpecialReg(5));
                specialRegisters.Add("CT", new SpecialReg(5));
                specialRegisters.Add("RT", new SpecialReg(5));
                specialRegisters.Add("BP", new SpecialReg(5));
                // Set through the indexer rather than Add. It uses specialRegisterPage (2), while
                // the network keys above use 5.
                specialRegisters["CF"] = new SpecialReg(specialRegisterPage);
            }
        }

        /// <summary>
        /// Builds the "IP Configuration" tab row by row in a three-column table. Column 0 holds
        /// labels, column 1 holds editors, and column 2 holds only the reload info label. The row
        /// counter i is shared with the helper calls, which add their own rows and advance it.
        /// </summary>
        protected void createSpecialControls()
        {
            // Requires a control named "TabControl" somewhere under GetControls(). Find(...)[0]
            // throws IndexOutOfRangeException when none is found.
            TabControl basicTabControl = GetControls().Controls.Find("TabControl", true)[0] as TabControl;
            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                // Running row index. A label goes in at (0, i) and its editor at (1, i++), so each
                // pair shares one row before the counter moves on.
                int i = 0;
                //Tab page for network configuration
                TabPage NETCONFIG = new MixConfigurator.Widgets.Components.FocusableTabPage();
                NETCONFIG.Name = "tpNETCONFIG";
                NETCONFIG.Text = "IP Configuration";
                basicTabControl.TabPages.Add(NETCONFIG);

                TableLayoutPanel tlpNETCONFIG = new MixConfigurator.Widgets.Components.FocusableTableLayoutPanel();
                tlpNETCONFIG.Name = "tlpNETCONFIG";
                tlpNETCONFIG.AutoSize = true;

                // Column 2 only carries the reload info label, and headline labels span columns 0
                // and 1.
                tlpNETCONFIG.ColumnCount = 3;
                for (int j = 0; j < tlpNETCONFIG.ColumnCount; j++)
                {
                    tlpNETCONFIG.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                }

                tlpNETCONFIG.Padding = new Padding(10);
                tlpNETCONFIG.Location = new Point(0, 0);
                // RowCount only seeds sixteen AutoSize row styles. With the table's default
                // AddRows grow style, rows past that are added as i grows.
                tlpNETCONFIG.RowCount = 16;

                for (int j = 0; j < tlpNETCONFIG.RowCount; j++)
                {
                    tlpNETCONFIG.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                }

                Label lblNETConfiguration = new Label();
                lblNETConfiguration.AutoSize = true;
                lblNETConfiguration.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
                lblNETConfiguration.Text = "Network Configuration";
                lblNETConfiguration.TextAlign = ContentAlignment.MiddleCenter;
                // The span keeps the headline across the label and editor columns.
                tlpNETCONFIG.SetColumnSpan(lblNETConfiguration, 2);
                tlpNETCONFIG.Controls.Add(lblNETConfiguration, 0, i++);

                // Create DHCP selection
                CreateDHCPControls(tlpNETCONFIG, ref i);

                // Create IP configuration
                Label lblIp = new Label();
                lblIp.AutoSize = true;
                lblIp.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
                lblIp.Text = "Ip Address";
                lblIp.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(lblIp, 0, i);

                // BackColorChangingTextBox is used for editable fields that are wired to
                // textBoxEnter/textBoxLeave. The read-only MAC, protocol and address boxes use a
                // plain TextBox.
                TextBox tbIp = new BackColorChangingTextBox();
                tbIp.AutoSize = true;
                tbIp.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
                // The Name must equal the specialRegisters key, or the Enter/Leave handlers and
                // the refresh loops won't find its register.
                tbIp.Name = "IP";
                tbIp.Text = "192.168.1.123";
                // Fifteen characters fit a dotted IPv4 address with three digits in every part.
                tbIp.MaxLength = 15;
                tbIp.Enter += new EventHandler(textBoxEnter);
                tbIp.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(tbIp, 1, i++);

                // create mask configuration
                Label lblMask = new Label();
                lblMask.AutoSize = true;
                lblMask.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                lblMask.Text = "Mask";
                lblMask.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(lblMask, 0, i);

                TextBox tbMask = new BackColorChangingTextBox();
                tbMask.AutoSize = true;
                tbMask.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
                tbMask.Name = "SN";
                tbMask.Text = "255.255.255.0";
                tbMask.MaxLength = 15;
                tbMask.Enter += new EventHandler(textBoxEnter);
                tbMask.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(tbMask, 1, i++);

                //gateway
                Label lblGate = new Label();
                lblGate.AutoSize = true;
                lblGate.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                lblGate.Text = "Gateway";
                lblGate.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(lblGate, 0, i);

                TextBox tbGate = new BackColorChangingTextBox();
                tbGate.AutoSize = true;
                tbGate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
                tbGate.Name = "GW";
                tbGate.Text = "192.168.1.1";
                tbGate.MaxLength = 15;
                tbGate.Enter += new EventHandler(textBoxEnter);
                tbGate.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(tbGate, 1, i++);

                //mac address
                Label lblMAC = new Label();
                lblMAC.AutoSize = true;
                lblMAC.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                lblMAC.Text = "MAC Address";
                lblMAC.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(lblMAC, 0, i);

                // Read-only and without Enter/Leave handlers, so only the refresh methods ever
                // change its text, from specialRegisters["MAC"].
                TextBox tbMAC = new TextBox();
                tbMAC.AutoSize = true;
                tbMAC.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
                tbMAC.Name = "MAC";
                tbMAC.Text = "00:1E:C0:AF:8E:D1";
                tbMAC.ReadOnly = true;
                tlpNETCONFIG.Controls.Add(tbMAC, 1, i++);

                //HTTP Port
                Label lblHP = new Label();
                lblHP.AutoSize = true;
                lblHP.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                lblHP.Text = "Http Port";
                lblHP.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(lblHP, 0, i);

                TextBox tbHP = new BackColorChangingTextBox();
                tbHP.AutoSize = true;
                tbHP.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
                tbHP.Name = "HP";
                tbHP.Text = "80";
                tbHP.MaxLength = 5;
                tbHP.Enter += new EventHandler(textBoxEnter);
                tbHP.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(tbHP, 1, i++);

                // Spacer
                Label lblProtocolType = new Label();
                // An unnamed, textless label used as a blank spacer row. It takes a row of its
                // own, since i is advanced here.
                lblProtocolType.AutoSize = true;
                lblProtocolType.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                lblProtocolType.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(lblProtocolType, 0, i++);

                Label lblProtocolTypeEntry = new Label();
                lblProtocolTypeEntry.AutoSize = true;
                lblProtocolTypeEntry.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
                lblProtocolTypeEntry.Text = "Protocol Type";
                lblProtocolTypeEntry.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(lblProtocolTypeEntry, 0, i);

                // Filled in only by updateControls page 5, which decodes CFG_PROTOCOL_TYPE.
                // "Unknown" stays until that register has a value.
                TextBox tbProtocolType = new TextBox();
                tbProtocolType.AutoSize = true;
                tbProtocolType.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
                tbProtocolType.Name = "ProtocolType";
                tbProtocolType.Text = "Unknown";
                tbProtocolType.ReadOnly = true;
                tlpNETCONFIG.Controls.Add(tbProtocolType, 1, i++);

                // Spacer
                Label odd = new Label();
                // Another empty spacer row that separates the network block from the Modbus block.
                odd.AutoSize = true;
                odd.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                odd.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(odd, 0, i++);

                // Modbus configuration headline
                Label lblModbusConfiguration = new Label();
                lblModbusConfiguration.AutoSize = true;
                lblModbusConfiguration.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                lblModbusConfiguration.Text = "Modbus Configuration";
                lblModbusConfiguration.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.SetColumnSpan(lblModbusConfiguration, 2);
                tlpNETCONFIG.Controls.Add(lblModbusConfiguration, 0, i++);

                //Modbus TCP
                Label lblTCP = new Label();
                lblTCP.AutoSize = true;
                lblTCP.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                lblTCP.Text = "Modbus TCP Port";
                lblTCP.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(lblTCP, 0, i);

                TextBox tbTCP = new BackColorChangingTextBox();
                tbTCP.AutoSize = true;
                tbTCP.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
                tbTCP.Name = "MP";
                tbTCP.Text = "502";
                tbTCP.MaxLength = 5;
                tbTCP.Enter += new EventHandler(textBoxEnter);
                tbTCP.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(tbTCP, 1, i++);

                // The label, the table and the row counter are passed by reference, so the helper
                // can add rows and advance i before the Modbus address row.
                CreateOpenSocketsControls(ref lblTCP, ref tlpNETCONFIG, ref i);

                //Modbus Address
                Label lblADDR = new Label();
                lblADDR.AutoSize = true;
                lblADDR.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                lblADDR.Text = "Modbus Address";
                lblADDR.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(lblADDR, 0, i);

                // Read-only and not wired to a special register. Its text comes from
                // registers["MODBUS_DEVICE_ADDRESS"] during refresh.
                TextBox tbADDR = new TextBox();
                tbADDR.AutoSize = true;
                tbADDR.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
                tbADDR.Name = "deviceModbusAddress";
                tbADDR.Text = "1";
                tbADDR.MaxLength = 3;
                tbADDR.ReadOnly = true;
                tlpNETCONFIG.Controls.Add(tbADDR, 1, i++);

                // Modbus TCP Timeout
                Label lblCT = new Label();
                lblCT.AutoSize = true;
                lblCT.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                lblCT.Text = "Modbus TCP Timeout [s]";
                lblCT.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(lblCT, 0, i);

                TextBox tbCT = new BackColorChangingTextBox();
                tbCT.AutoSize = true;
                tbCT.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
                tbCT.Name = "CT";
                tbCT.Text = "1000";
                tbCT.MaxLength = 10;
                tbCT.Enter += new EventHandler(textBoxEnter);
                tbCT.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(tbCT, 1, i++);

                // RS485 Timeout
                Label lblRT = new Label();
                lblRT.AutoSize = true;
                lblRT.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                lblRT.Text = "RS485 Timeout [ms]";
                lblRT.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(lblRT, 0, i);

                TextBox tbRT = new BackColorChangingTextBox();
                tbRT.AutoSize = true;
                tbRT.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
                tbRT.Name = "RT";
                tbRT.Text = "1000";
                tbRT.MaxLength = 10;
                tbRT.Enter += new EventHandler(textBoxEnter);
                tbRT.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(tbRT, 1, i++);

                // Unlike the ref helpers, this one returns the next free row index, which must be
                // stored back into i.
                i = CreateModbusErrorCheckbox(tlpNETCONFIG, i);

                // Spacer
                Label emptyLbl = new Label();
                emptyLbl.AutoSize = true;
                emptyLbl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
                emptyLbl.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(emptyLbl, 0, i++);

                // Bacnet configuration headline
                Label lblBacnetConfiguration = new Label();
                lblBacnetConfiguration.AutoSize = true;
                lblBacnetConfiguration.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                lblBacnetConfiguration.Text = "BACnet Configuration";
                lblBacnetConfiguration.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.SetColumnSpan(lblBacnetConfiguration, 2);
                tlpNETCONFIG.Controls.Add(lblBacnetConfiguration, 0, i++);

                // BacnetId
                Label lblBacnetIdEntry = new Label();
                lblBacnetIdEntry.AutoSize = true;
                lblBacnetIdEntry.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                lblBacnetIdEntry.Text = "BACnet Id";
                lblBacnetIdEntry.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(lblBacnetIdEntry, 0, i);

                // Edits the BACnet device id, which the handlers below map onto two 16-bit
                // registers, BACNET_DEVICE_ID_LO and BACNET_DEVICE_ID_HI, instead of a special
                // register.
                TextBox tbBacnetId = new BackColorChangingTextBox();
                tbBacnetId.AutoSize = true;
                tbBacnetId.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
                tbBacnetId.Name = "BacnetId";
                tbBacnetId.Text = "0";
                // Marks both halves Blocked while editing. updateControls page 5 only rewrites
                // this box when both halves are OK, so a refresh can't overwrite text being typed.
                // Reg is copied, changed and stored back, which is why each write-back is needed.
                tbBacnetId.Enter += new EventHandler(delegate(object s, EventArgs e)
                {
                    Reg reg = registers["BACNET_DEVICE_ID_LO"];
                    reg.status = RegisterStatus.Blocked;
                    registers["BACNET_DEVICE_ID_LO"] = reg;
                    reg = registers["BACNET_DEVICE_ID_HI"];
                    reg.status = RegisterStatus.Blocked;
                    registers["BACNET_DEVICE_ID_HI"] = reg;
                });
                // Always marks both halves Changed, even when the text is unchanged, and works out
                // their new values from the text.
                tbBacnetId.Leave += new EventHandler(delegate(object s, EventArgs e)
                {
                    Reg loReg = registers["BACNET_DEVICE_ID_LO"];
                    loReg.status = RegisterStatus.Changed;
                    Reg hiReg = registers["BACNET_DEVICE_ID_HI"];
                    hiReg.status = RegisterStatus.Changed;
                    // TryParse leaves dev_id at 0 and result false for empty, non-numeric or
                    // out-of-range text such as a negative number.
                    uint dev_id = 0;
                    bool result = uint.TryParse((s as TextBox).Text, out dev_id);

                    // The explicit throw sends a non-default id into the catch block. Any
                    // exception raised while the default is being computed also ends up there and
                    // splits dev_id in the same way.
                    try
                    {
                        // device_id equal to the default derived from the DIP-switches, or non-numeric:
                        // register will be set to 0xFFFF - which means "Follow DIP-switches"
                        if (dev_id == ((isBacNetSlave ? 826126 : 826000) + (ushort)registers["ADDR_DIP_BACNET"].value) || !result)
                        {
                            // Both halves hold 0xFFFF, so updateControls reads 0xFFFFFFFF and
                            // shows the computed default again. Example: DIP value 5, not a slave,
                            // entered 826005: the result is 0xFFFF/0xFFFF, and the box still shows
                            // 826005 on the next refresh.
                            loReg.value = (ushort)0xFFFF;
                            hiReg.value = (ushort)0xFFFF;
                        }
                        else
                        {
                            // Reaching here means the id parsed and differs from the computed
                            // default.
                            throw new Exception();
                        }
                    }
                    catch (Exception)
                    {
                        // Splits the id into low and high words. Example: 1000000 = 0x000F4240
                        // gives lo 0x4240 (16960) and hi 0x000F (15), which updateControls
                        // rebuilds as 15 << 16 + 16960.
                        loReg.value = (ushort)(dev_id & 0xFFFF);
                        hiReg.value = (ushort)((dev_id >> 16) & 0xFFFF);
                    }
                    // Reg values are stored back explicitly, since the edited copies don't update
                    // the collection on their own.
                    registers["BACNET_DEVICE_ID_LO"] = loReg;
                    registers["BACNET_DEVICE_ID_HI"] = hiReg;
                });
                tlpNETCONFIG.Controls.Add(tbBacnetId, 1, i++);

                // BACnet UDP port
                Label lblBP = new Label();
                lblBP.AutoSize = true;
                lblBP.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                lblBP.Text = "BACnet UDP Port";
                lblBP.TextAlign = ContentAlignment.MiddleCenter;
                tlpNETCONFIG.Controls.Add(lblBP, 0, i);

                TextBox tbBP = new BackColorChangingTextBox();
                tbBP.AutoSize = true;
                tbBP.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
                tbBP.Name = "BP";
                tbBP.Text = "47808";
                tbBP.MaxLength = 10;
                tbBP.Enter += new EventHandler(textBoxEnter);
                tbBP.Leave += new EventHandler(textBoxLeave);
                tlpNETCONFIG.Controls.Add(tbBP, 1, i++);

                // reload settings
                Button reloadSettingsButton = new Button();
                reloadSettingsButton.AutoSize = true;
                reloadSettingsButton.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                reloadSettingsButton.Name = "reloadSettingsIP";
                reloadSettingsButton.Text = "Reload Settings";
                // Offline, the changed values must first reach the device, so the handler offers a
                // READ_WRITE_ALL pass before reloading. Declining, or a busy worker, returns
                // without calling reloadModule.
                reloadSettingsButton.Click += new EventHandler(delegate(object s, EventArgs e)
                {
                    // Online mode skips the prompt and goes straight to reloadModule.
                    if (!onlineSwitch.Checked)
                    {
                        if (MessageBox.Show("Online mode is not turned on - it is needed to force write data to the device before performing reload action. Do you want to write data to the device and then reload settings?",
                            "Online Mode", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            // Starting a busy BackgroundWorker would throw
                            // InvalidOperationException, so the handler checks IsBusy first.
                            if (!readWriteWorker.IsBusy)
                            {
                                // RunWorkerAsync returns at once. The 100 ms pause below is the
                                // only delay before reloadModule runs on this UI thread.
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

                    // After the reload, the change markers set by textBoxLeave are cleared: red
                    // text boxes, the "! Reload Settings !" caption and the info text.
                    reloadModule();

                    // Only the direct children of this table are reset. Controls that the helper
                    // calls placed inside nested containers wouldn't be reached.
                    foreach (Control control in tlpNETCONFIG.Controls)
                    {
                        if (control is TextBox)
                        {
                            (control as TextBox).ForeColor = Color.Black;
                        }
                    }

                    (s as Button).Text = "Reload Settings";
                    (s as Button).ForeColor = Color.Black;
                    (GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0] as Label).Text = String.Empty;
                });
                // Shares its row with the info label in column 2 and is the last row of the table.
                tlpNETCONFIG.Controls.Add(reloadSettingsButton, 1, i);

                // Named to match the name passed to CreateDHCPModule and the lookups in
                // textBoxLeave and the reload handler.
                Label reloadInfoLabel = new Label();
                reloadInfoLabel.AutoSize = true;
                reloadInfoLabel.Anchor = AnchorStyles.Left;
                reloadInfoLabel.Name = "reloadIPSettingsInfoLabel";
                reloadInfoLabel.Text = String.Empty;
                reloadInfoLabel.ForeColor = Color.Red;
                tlpNETCONFIG.Controls.Add(reloadInfoLabel, 2, i++);

                NETCONFIG.Controls.Add(tlpNETCONFIG);
            }
        }

        /// <summary>
        /// Blocks the register named after the text box, so a refresh that checks for OK status
        /// skips it. It also records the text so textBoxLeave can tell whether anything changed.
        /// oldValue is shared by every box, which works because only one box has focus at a time.
        /// </summary>
        void textBoxEnter(object sender, EventArgs e)
        {
            TextBox sendingTextBox = sender as TextBox;
            SpecialReg register = specialRegisters[sendingTextBox.Name];
            register.status = RegisterStatus.Blocked;
            specialRegisters[sendingTextBox.Name] = register;
            oldValue = sendingTextBox.Text;
        }

        /// <summary>
        /// Leaving without an edit doesn't touch the status set by textBoxEnter. An edit stores the
        /// raw text as the register value with Changed status and flags the reload button.
        /// </summary>
        void textBoxLeave(object sender, EventArgs e)
        {
            // Leave events raised while a refresh is setting controls are ignored, so programmatic
            // updates aren't taken as user edits.
            if (silentUpdate) return;

            TextBox sendingTextBox = sender as TextBox;
            // Compares against the text saved on Enter. Typing a value and then restoring it
            // therefore counts as no change.
            if (!sendingTextBox.Text.Equals(oldValue))
            {
                SpecialReg register = specialRegisters[sendingTextBox.Name];
                register.status = RegisterStatus.Changed;
                register.value = sendingTextBox.Text;
                specialRegisters[sendingTextBox.Name] = register;

                // The red text marks which fields still need the reload; the reload button handler
                // turns them black again.
                sendingTextBox.ForeColor = Color.Red;
                Control.ControlCollection controls = GetControls().Controls;
                (controls.Find("reloadSettingsIP", true)[0] as Button).ForeColor = Color.Red;
                (controls.Find("reloadSettingsIP", true)[0] as Button).Text = "! Reload Settings !";
                (GetControls().Controls.Find("reloadIPSettingsInfoLabel", true)[0] as Label).Text = "It is necessary to perform reload settings action AFTER writing information to the module in order to save changed settings.";
            }
        }

        /// <summary>
        /// Runs after the base refresh for a page. Unlike updateControls, it copies every special
        /// register that has a non-null value whatever its status, so an OK status isn't required.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            base.updateControlsPageByPage(page);
            // Raised before any control is touched and cleared at the very end, so that
            // textBoxLeave ignores events raised while controls change.
            silentUpdate = true;
            // Read again on each call, so visibility and read-only states follow the firmware of
            // the connected device.
            version = GetFirmwareVersion();

            //display OpenSockets
            ChangeOpenSocketsVisibility(version >= lowestFirmwareVersionWithDHCP);
            //display DHCP checkbox
            ChangeDHCPVisibility(version >= lowestFirmwareVersionWithDHCP);

            // The BACnet path builds no IP tab, so the lookups below would find nothing; this
            // guard keeps them from running.
            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                Control.ControlCollection controls = GetControls().Controls;


                // Firmware 4.0 or later enables the Modbus error checkbox and unlocks the UCI and
                // ACI boxes. Below that, those boxes are read-only.
                sendModbusErrors.Enabled = version >= new Version("4.0") ? true : false;

                // Expects controls named UCI1 to UCI{noOfUI} and ACI1 to ACI{noOfAO}. Find(...)[0]
                // throws on a missing name.
                for (byte i = 1; i <= noOfUI; i++)
                {
                    (controls.Find(String.Format("UCI{0}", i), true)[0] as TextBox).ReadOnly = (version >= new Version("4.0") ? false : true);
                }
                for (byte i = 1; i <= noOfAO; i++)
                {
                    (controls.Find(String.Format("ACI{0}", i), true)[0] as TextBox).ReadOnly = (version >= new Version("4.0") ? false : true);
                }

                if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
                {
                    // Iterates over a snapshot of the keys so the loop doesn't depend on the live
                    // key collection.
                    foreach (string key in new List<string>(specialRegisters.Keys))
                    {
                        if (specialRegisters[key].value != null)
                        {
                            // Each key must name a control. Text boxes show the value's string
                            // form, and check boxes are set from it.
                            if (controls.Find(key, true)[0] is TextBox)
                            {
                                (controls.Find(key, true)[0] as TextBox).Text = specialRegisters[key].value.ToString();
                            }
                            else if (controls.Find(key, true)[0] is CheckBox)
                            {
                                // DHCP keys are checked only for the value "2" and unchecked for
                                // anything else. Other check boxes react to "1" and "0" only, and
                                // any other value leaves them as they were.
                                if (key.Contains("DHCP"))
                                {
                                    if (specialRegisters[key].value.ToString() == "2") (controls.Find(key, true)[0] as CheckBox).Checked = true;
                                    else if (specialRegisters[key].value.ToString() != "2") (controls.Find(key, true)[0] as CheckBox).Checked = false;
                                }
                                else
                                {
                                    if (specialRegisters[key].value.ToString() == "1") (controls.Find(key, true)[0] as CheckBox).Checked = true;
                                    else if (specialRegisters[key].value.ToString() == "0") (controls.Find(key, true)[0] as CheckBox).Checked = false;
                                }
                            }
                        }
                    }
                }
                // Null values are skipped here, while updateControls page 5 reads these two
                // registers without a null check.
                if (registers["MODBUS_DEVICE_ADDRESS"].value != null)
                    (controls.Find("deviceModbusAddress", true)[0] as TextBox).Text = registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                // Shown as "current/limit", where the limit is the FREE_MODBUS_TCP_SOCKETS_COUNTER
                // member. Example: register 3 with a limit of 8 shows "3/8".
                if (registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value != null)
                    (controls.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text = registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER;
            }
            // Cleared only on normal exit. An exception above would leave it set, and textBoxLeave
            // would keep ignoring edits.
            silentUpdate = false;
        }

        /// <summary>
        /// Same version gating as updateControlsPageByPage, but only the page given by pageId gets
        /// values, and only from registers whose status is OK. Blocked or Changed entries keep the
        /// text the user typed.
        /// </summary>
        protected override void updateControls(int pageId)
        {
            base.updateControls(pageId);
            silentUpdate = true;
            version = GetFirmwareVersion();

            //display OpenSockets
            ChangeOpenSocketsVisibility(version >= lowestFirmwareVersionWithDHCP);
            //display DHCP checkbox
            ChangeDHCPVisibility(version >= lowestFirmwareVersionWithDHCP);

            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                Control.ControlCollection controls = GetControls().Controls;


                sendModbusErrors.Enabled = version >= new Version("4.0") ? true : false;

                for (byte i = 1; i <= noOfUI; i++)
                {
                    (controls.Find(String.Format("UCI{0}", i), true)[0] as TextBox).ReadOnly = (version >= new Version("4.0") ? false : true);
                }
                for (byte i = 1; i <= noOfAO; i++)
                {
                    (controls.Find(String.Format("ACI{0}", i), true)[0] as TextBox).ReadOnly = (version >= new Version("4.0") ? false : true);
                }

                // Page 2 fills the UCI boxes, page 3 the ACI boxes (both only on firmware 4.0 or
                // later) and page 5 the IP tab. Any other page updates only the version-gated
                // states above.
                switch (pageId)
                {
                    // The UCI special registers must exist for 1..noOfUI, and their values must be
                    // non-null whenever their status is OK.
                    case 2:
                        if (version >= new Version("4.0"))
                        {
                            for (byte i = 1; i <= noOfUI; i++)
                            {
                                if (specialRegisters[String.Format("UCI{0}", i)].status == RegisterStatus.OK)
                                    (controls.Find(String.Format("UCI{0}", i), true)[0] as TextBox).Text = specialRegisters[String.Format("UCI{0}", i)].value.ToString();
                            }
                        }
                        break;
                    // Same pattern as page 2 for the analogue-output keys ACI1..ACI{noOfAO}.
                    case 3:
                        if (version >= new Version("4.0"))
                        {
                            for (byte i = 1; i <= noOfAO; i++)
                            {
                                if (specialRegisters[String.Format("ACI{0}", i)].status == RegisterStatus.OK)
                                    (controls.Find(String.Format("ACI{0}", i), true)[0] as TextBox).Text = specialRegisters[String.Format("ACI{0}", i)].value.ToString();
                            }
                        }
                        break;
                    // Refreshes the IP tab. It requires a TCP or USB interface, and the registers
                    // used below must be present.
                    case 5:
                        // special registers network config
                        foreach (string key in new List<string>(specialRegisters.Keys))
                        {
                            // An OK status is required as well as a value, so fields the user is
                            // editing (Blocked) or has edited (Changed) aren't overwritten.
                            if (specialRegisters[key].value != null && specialRegisters[key].status == RegisterStatus.OK)
                            {
                                if (controls.Find(key, true)[0] is TextBox)
                                {
                                    (controls.Find(key, true)[0] as TextBox).Text = specialRegisters[key].value.ToString();
                                }
                                else if (controls.Find(key, true)[0] is CheckBox)
                                {
                                    if (key.Contains("DHCP"))
                                    {
                                        if (specialRegisters[key].value.ToString() == "2") (controls.Find(key, true)[0] as CheckBox).Checked = true;
                                        else if (specialRegisters[key].value.ToString() != "2") (controls.Find(key, true)[0] as CheckBox).Checked = false;
                                    }
                                    else
                                    {
                                        if (specialRegisters[key].value.ToString() == "1") (controls.Find(key, true)[0] as CheckBox).Checked = true;
                                        else if (specialRegisters[key].value.ToString() == "0") (controls.Find(key, true)[0] as CheckBox).Checked = false;
                                    }
                                }
                            }
                        }
                        // regular registers
                        (controls.Find("deviceModbusAddress", true)[0] as TextBox).Text = registers["MODBUS_DEVICE_ADDRESS"].value.ToString();
                        (controls.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text =
                            registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER.ToString();
                        
                        //ProtocolTypeEntry
                        if (registers[String.Format("CFG_PROTOCOL_TYPE")].value != null)
                        {
                            // Takes bits 3 and 4 of the protocol register. Example: 0x18 (24) >> 3
                            // = 3, so "BACnet" with the slave flag set; 8 >> 3 = 1, so "BACnet"
                            // without it.
                            ushort value = (ushort) registers[String.Format("CFG_PROTOCOL_TYPE")].value;
                            // Reset before decoding, so every refresh recomputes the flag. It must
                            // run before the BacnetId display below, which uses it to choose the
                            // default base.
                            isBacNetSlave = false;
                            string protocol = "";
                            // The mask limits the result to 0..3, so one of the four numbered
                            // cases always matches.
                            switch (((value >> 3) & 3))
                            {
                                case 0: protocol = "Modbus RTU"; break;
                                case 1: protocol = "BACnet"; break;
                                case 2: protocol = "Modbus ASCII"; break;
                                // Only this case sets isBacNetSlave. The flag moves the default id
                                // base from 826000 to 826126, both here and in the BacnetId Leave
                                // handler.
                                case 3: protocol = "BACnet"; isBacNetSlave = true; break;
                                default: protocol = "Unknown"; break;
                            }

                            (controls.Find(String.Format("ProtocolType"), true)[0] as TextBox).Text = protocol;
                        }
                        // Both halves must be OK, so a pending BacnetId edit (Blocked or Changed)
                        // keeps the typed text.
                        if (registers[String.Format("BACNET_DEVICE_ID_LO")].status == RegisterStatus.OK && registers[String.Format("BACNET_DEVICE_ID_HI")].status == RegisterStatus.OK)
                        {
                            // Rebuilds the 32-bit id as HI << 16 + LO, the reverse of the split in
                            // the BacnetId Leave handler.
                            uint val = (((uint)(ushort)registers[String.Format("BACNET_DEVICE_ID_HI")].value) << 16) + (ushort)registers[String.Format("BACNET_DEVICE_ID_LO")].value;
                            // The value written for "follow the DIP switches" is shown as the
                            // computed default. Example: DIP 5, slave: 826126 + 5 = 826131.
                            if (val == 0xFFFFFFFF)
                            {
                                (controls.Find(String.Format("BacnetId"), true)[0] as TextBox).Text = ((isBacNetSlave ? 826126 : 826000) + (ushort) registers[String.Format("ADDR_DIP_BACNET")].value).ToString();
                            }
                            else
                            {
                                (controls.Find(String.Format("BacnetId"), true)[0] as TextBox).Text = val.ToString();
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
        /// Collects the base controls first. For USB and TCP only, it then collects the IP tab
        /// through ReadSpecialControls, which the BACnet path never builds.
        /// </summary>
        protected override void readControls()
        {
            base.readControls();

            Control.ControlCollection controls = GetControls().Controls;
            if (devInterface == DeviceInterface.TCP || devInterface == DeviceInterface.USB)
            {
                ReadSpecialControls();
            }
        }
    }
}
