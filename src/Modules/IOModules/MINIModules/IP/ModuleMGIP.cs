/*
 * Models the MG-IP module for the configurator. It holds a fixed register map and a set of named
 * special registers, and it builds a tabbed panel with an RS485 tab, an optional IP tab and an
 * M-Bus tab. Every constructor runs the same steps in order: fill both register dictionaries,
 * build the controls, then attach DHCP handling. User edits reach the registers through Enter,
 * Leave and change handlers. These mark a register Blocked while its control has focus and Changed
 * once the edit is committed. Refreshes go the other way, through the update methods. Those
 * methods raise silentUpdate so the handlers ignore the control changes they make. Controls and
 * registers are linked by name: special register keys equal control Names, and every lookup goes
 * through Find on the module's control tree.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using MixConfigurator.Communication;
using MixConfigurator.Widgets.Components;
using MixConfigurator.Classes;
using MixConfigurator.Controls;

namespace MixConfigurator.Modules.IOModules.MINIModules.IP
{
    /// <summary>
    /// The module is driven through the registers and specialRegisters dictionaries, the
    /// silentUpdate flag, currentPage and the control helpers such as GetControls, FindControl and
    /// reloadHighlightTrigger. Page numbers 0, 1 and 2 stand for the RS485, IP and M-Bus tabs in
    /// every update method below.
    /// </summary>
    public class ModuleMGIP : Module
    {
        /// <summary>
        /// Starts true, and only the two constructors that take an explicit flag change it. It
        /// decides whether the RS485 tab gets the extra device configuration rows, which name
        /// protocol bits 0x3 get in GetProtocolName, and whether readControls adds the biasing bit.
        /// createControls reads it, so it must be assigned before that call.
        /// </summary>
        protected bool isIpModule = true;
        /// <summary>
        /// Holds the firmware version decoded from the high byte of MODULE_TYPE_VERSION on each
        /// refresh. It is compared with the threshold below to show or hide the DHCP and
        /// open-socket controls.
        /// </summary>
        private Version version = new Version();
        /// <summary>
        /// Versions at or above this show the DHCP and open-socket controls. A decoded 2.9 hides
        /// them; 3.0 or 3.1 shows them, since Version compares major before minor.
        /// </summary>
        private Version lowestFirmwareVersionWithDHCP = new Version("3.0");
        /// <summary>
        /// Page number handed to CreateDHCPModule by every constructor.
        /// </summary>
        private int specialRegisterPage = 2;

        /// <summary>
        /// Every constructor runs registers, special registers, controls, then DHCP setup. The DHCP
        /// call comes last because it names the reload button "reloadSettingsIP" and the info label
        /// "reloadIPSettingsInfoLabel", and createControls makes both. The "202" passed here is the
        /// same string the update methods treat as DHCP on.
        /// </summary>
        public ModuleMGIP(byte addr, Modbus mb) : base(addr, mb)
        {
            createRegisters();
            createSpecialRegisters();
            createControls();
            this.CreateDHCPModule(0, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "202");
        }

        /// <summary>
        /// A call with only a USB argument binds to this overload, not to the one with the optional
        /// flag. C# prefers the candidate that needs no omitted optional parameters, so isIpModule
        /// keeps its initial true here.
        /// </summary>
        public ModuleMGIP(USB usb) : base(usb)
        {
            createRegisters();
            createSpecialRegisters();
            createControls();
            this.CreateDHCPModule(0, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "202");
        }

        /// <summary>
        /// TCP counterpart of the address-based Modbus constructor. isIpModule keeps its initial
        /// true, so the RS485 tab leaves out the device configuration rows.
        /// </summary>
        public ModuleMGIP(byte addr, TCP tcp) : base(addr, tcp)
        {
            createRegisters();
            createSpecialRegisters();
            createControls();
            this.CreateDHCPModule(0, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "202");
        }

        /// <summary>
        /// Only reached when the flag is passed explicitly. The flag is stored before
        /// createControls so that the RS485 tab layout, protocol naming and register packing all
        /// follow it.
        /// </summary>
        public ModuleMGIP(USB usb, bool ipModule = false) : base(usb)
        {
            this.isIpModule = ipModule;
            createRegisters();
            createSpecialRegisters();
            createControls();
            this.CreateDHCPModule(0, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "202");
        }

        /// <summary>
        /// Same as the USB variant: the flag must be set before createControls. Passing false adds
        /// the Device Configuration rows to the RS485 tab and makes readControls leave out the
        /// biasing bit.
        /// </summary>
        public ModuleMGIP(byte addr, TCP tcp, bool ipModule = false) : base(addr, tcp)
        {
            this.isIpModule = ipModule;
            createRegisters();
            createSpecialRegisters();
            createControls();
            this.CreateDHCPModule(0, "reloadSettingsIP", "reloadIPSettingsInfoLabel", specialRegisterPage, "202");
        }

        /// <summary>
        /// Static, so the numeric module identifier can be read without creating an instance. The
        /// value 59 is fixed.
        /// </summary>
        public static byte getId()
        {
            return 59;
        }

        public override string getName()
        {
            return "MG-IP";
        }

        /// <summary>
        /// Returns the same text as getName, so the name can be read with or without an instance.
        /// Keep the two in step when changing either.
        /// </summary>
        public static string getStaticString()
        {
            return "MG-IP";
        }

        /// <summary>
        /// createRegisters creates a '.dll' representation of module registers.
        /// These need to be created manually, based on information provided form producer.
        /// </summary>
        protected void createRegisters()
        {
            // Each entry maps a key to a register description. The first argument lines up with
            // the tab index whose update code shows the value: 0 for RS485, 1 for IP, 2 for M-Bus.
            // Keys are looked up literally by the handlers, the update methods and readControls,
            // so renaming a key means renaming every lookup. Only this entry gets a fifth
            // argument, default(UInt16), which is 0. updateControlsPageByPage casts its value
            // without a null check.
            registers.Add("MODULE_TYPE_VERSION", new Reg(0x00, 0, RegisterSize.u16, RegisterType.RO, default(UInt16)));
            registers.Add("ADDR_DIP_SWITCH", new Reg(0x01, 1, RegisterSize.u16, RegisterType.RO));
            registers.Add("CFG_DIP_SWITCH", new Reg(0x00, 2, RegisterSize.u16, RegisterType.RO));

            // These u32 counters sit two numbers apart (14, 16, 18), as do the RS485 counters at
            // 3, 5 and 7, matching their 32-bit size. The update methods unbox their values as
            // uint before showing them.
            registers.Add("MBUS_RECEIVED_FRAMES_COUNTER", new Reg(0x2, 14, RegisterSize.u32, RegisterType.RO));
            registers.Add("MBUS_TRANSMITTED_FRAMES_COUNTER", new Reg(0x2, 16, RegisterSize.u32, RegisterType.RO));
            registers.Add("MBUS_ALARMS_COUNTER", new Reg(0x2, 18, RegisterSize.u32, RegisterType.RO));

            registers.Add("RECEIVED_FRAMES_COUNTER", new Reg(0x0, 3, RegisterSize.u32, RegisterType.RO));
            registers.Add("ERROR_FRAMES_COUNTER", new Reg(0x0, 5, RegisterSize.u32, RegisterType.RO));
            registers.Add("TRANSMITTED_FRAME_COUNTER", new Reg(0x0, 7, RegisterSize.u32, RegisterType.RO));

            // The RW group holds the serial settings edited on the RS485 tab. Their controls set
            // status to Blocked on Enter and to Changed on Leave or on selection change.
            // readControls rebuilds all five from the controls.
            registers.Add("BOUD_RATE", new Reg(0x0, 135, RegisterSize.u16, RegisterType.RW));
            registers.Add("STOP_BITS", new Reg(0x0, 136, RegisterSize.u16, RegisterType.RW));
            registers.Add("DATA_BITS", new Reg(0x0, 137, RegisterSize.u16, RegisterType.RW));
            registers.Add("PARITY_BITS", new Reg(0x0, 138, RegisterSize.u16, RegisterType.RW));
            registers.Add("RESPONSE_DELAY", new Reg(0x0, 139, RegisterSize.u16, RegisterType.RW));

            // Shown on the IP tab as this value followed by a slash, then the
            // FREE_MODBUS_TCP_SOCKETS_COUNTER member.
            registers.Add("FREE_MODBUS_TCP_SOCKETS_COUNTER", new Reg(0x1, 292, RegisterSize.u16, RegisterType.RO));

            // Uptime is split across two 16-bit registers. The update methods combine them as HI *
            // 65536 + LO seconds.
            registers.Add("LIVE_TIME_LO", new Reg(0x0, 11, RegisterSize.u16, RegisterType.RO));
            registers.Add("LIVE_TIME_HI", new Reg(0x0, 12, RegisterSize.u16, RegisterType.RO));
            // Read on the IP tab, where bits 3 and 4 are decoded into a protocol name.
            registers.Add("CFG_PROTOCOL_TYPE", new Reg(0x1, 2, RegisterSize.u16, RegisterType.RO));
        }
        /// <summary>
        /// Creates special registers, that aren't accessible via usual 'SaveSingle()'
        /// method, since they are handled in an entirely differend way.
        /// 
        /// Special registers are of 3 basic types:  
        ///     - 'Normal' register, that utilizes 'writeRegister()' associated command
        ///     - 'Packed' register, that packs string of text into form accepted via 'writeMultipleRegisters()'
        ///     - 'Unpacked' register, that works just like 'normal' register, but represents part of a packed one
        /// </summary>
        protected void createSpecialRegisters()
        {
            //IP, Gateway, Subnet Mask and MAC address are entirely handled by 'normal' registers
            specialRegisters.Add("IP", new SpecialReg(0x1, null));
            // Every key must equal the Name of a control. textBoxEnter and textBoxLeave index this
            // dictionary with the sender's Name, and the IP page loops call Find(key)[0] for every
            // key, which throws IndexOutOfRangeException if no control has that Name.
            specialRegisters.Add("SN", new SpecialReg(0x1, null));
            specialRegisters.Add("GW", new SpecialReg(0x1, null));
            specialRegisters.Add("MAC", new SpecialReg(0x1, null));

            //Http port, modbus port, client connect timeout and read timeout registers are utilizing 'normal' registers
            specialRegisters.Add("MP", new SpecialReg(0x1, null));
            // None of these entries passes anything but null as the second argument. Values are
            // later stored as control text and written back to controls through ToString.
            specialRegisters.Add("HP", new SpecialReg(0x1, null));
            specialRegisters.Add("CT", new SpecialReg(0x1, null));
            specialRegisters.Add("RT", new SpecialReg(0x1, null));
            specialRegisters.Add("CF", new SpecialReg(0x1, null));
            specialRegisters.Add("SP", new SpecialReg(0x1, null));

            //'M-Bus Baud Rate' and 'M-Bus Response Timeout' are handled by normal registers
            specialRegisters.Add("SB", new SpecialReg(0x2, null));
            specialRegisters.Add("ST", new SpecialReg(0x2, null));
        }

        /// <summary>
        /// createControls creates controls displayed on 'Device Information' field.
        /// These are the 'RS485 Configuration' tab page, the optional 'IP Configuration'
        /// tab page and the 'M-Bus Configuration' tab page.
        /// </summary>
        protected void createControls()
        {
            // CreatePanel runs first, and the finished TabControl is passed to AddControl only at
            // the end. So any lookup through GetControls or FindControl finds these controls only
            // after construction has finished.
            CreatePanel();

            var tab = new TabControl();

            // Add magic tab to track the tab index of the current active page
            tab.Name = "TabControl";
            tab.Dock = DockStyle.Fill;
            // Keeps currentPage equal to the selected tab index. That index is the page number the
            // update methods switch on.
            tab.SelectedIndexChanged += (s, a) =>
            {
                currentPage = tab.SelectedIndex;
            };

            TabPage tpRS485 = new FocusableTabPage();
            tpRS485.Name = "tpCOMM"; // Be extremely carefull when editing names. These are used as identifiers by the UI and configuration loading/storing
            tpRS485.Text = "RS485 Configuration";
            tab.TabPages.Add(tpRS485);

            TableLayoutPanel tlpRS485 = new FocusableTableLayoutPanel();
            tlpRS485.Name = "tlpCOMM"; // Be extremely carefull when editing names. These are used as identifiers by the UI and configuration loading/storing
            tlpRS485.AutoSize = true;
            tlpRS485.Width = DeviceInformationWidth;
            // Column 0 holds captions and column 1 holds inputs. Column 2 is used only by the
            // converted baud rate label next to the user baud rate box.
            tlpRS485.ColumnCount = 3;
            for (int i = 0; i < tlpRS485.ColumnCount; i++)
            {
                tlpRS485.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tlpRS485.Padding = new Padding(10);
            tlpRS485.Location = new System.Drawing.Point(0, 0);

            // Specify Rows
            tlpRS485.RowCount = 20;
            // With isIpModule true, the rows used run from 0 to 18 of these 20 styled rows. The
            // non-IP block adds four more rows before the reload button.
            for (int i = 0; i < tlpRS485.RowCount; i++)
            {
                tlpRS485.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            // Specify controls and their positions
            int loc = 0;
            Label communicationConfiguration = new Label();
            communicationConfiguration.AutoSize = true;
            communicationConfiguration.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            communicationConfiguration.Text = "Communication Configuration";
            communicationConfiguration.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // A caption goes at loc and its input at loc++, so both share one row and the counter
            // moves on once per row. Full-width headers use loc++ directly and span two columns.
            tlpRS485.Controls.Add(communicationConfiguration, 0, loc++);
            tlpRS485.SetColumnSpan(communicationConfiguration, 2);

            Label actualBaudrateLbl = new Label();
            actualBaudrateLbl.AutoSize = true;
            actualBaudrateLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            actualBaudrateLbl.Text = "Actual baud rate";
            actualBaudrateLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpRS485.Controls.Add(actualBaudrateLbl, 0, loc);

            TextBox actualBaudrateValue = new TextBox();
            actualBaudrateValue.AutoSize = true;
            actualBaudrateValue.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            actualBaudrateValue.Name = "actualBaudrate";
            actualBaudrateValue.Text = "0 baud";
            actualBaudrateValue.ReadOnly = true;
            // Read-only. UpdateRS485Tab fills it from the DIP switch baud option, or from
            // BOUD_RATE when that option is 0. It never comes from user input.
            tlpRS485.Controls.Add(actualBaudrateValue, 1, loc++);

            // Baudrate
            Label baudrateLbl = new Label();
            baudrateLbl.AutoSize = true;
            baudrateLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            baudrateLbl.Text = "User baud rate";
            baudrateLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpRS485.Controls.Add(baudrateLbl, 0, loc);

            // The user value is in tens of baud, as the TextChanged handler and GetBaudRateString
            // both multiply it by 10.
            TextBox baudrateTb = new BackColorChangingTextBox();
            baudrateTb.AutoSize = true;
            baudrateTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            baudrateTb.Name = "baudrate";
            baudrateTb.Text = "0";
            // Calculate and update baud rate
            baudrateTb.TextChanged += (s, e) =>
            {
                // Mirrors the typed value times ten into the label named "baudrateLbl"; for
                // example 960 becomes "9600 baud". Non-numeric text and a missing label both land
                // in the empty catch, which leaves the label's previous text. There is no
                // silentUpdate check, so a refresh that writes this box also updates the label.
                try
                {
                    (GetControls().Controls.Find("baudrateLbl", true)[0] as Label).Text = String.Format("{0} baud", Convert.ToUInt32((s as TextBox).Text) * 10);
                }
                catch { }
            };
            // Blocking the register while the box has focus tells refresh code that honours the
            // lock to leave the half-typed text alone. updateControls passes ignoreLocked as false
            // for exactly this reason.
            baudrateTb.Enter += (s, e) =>
            {
                var x = registers["BOUD_RATE"];
                x.status = RegisterStatus.Blocked;
                registers["BOUD_RATE"] = x;
            };
            // On leaving, the register is marked Changed even if the text did not parse. Valid
            // text from 0 to 65535, such as 960, is stored. Anything else, such as "abc" or 70000,
            // is replaced by the last stored value. reloadHighlightTrigger then gets the control
            // so the highlight can reflect the change.
            baudrateTb.Leave += (s, e) =>
            {
                var x = registers["BOUD_RATE"];
                x.status = RegisterStatus.Changed;
                UInt16 val = 0x00;
                if (UInt16.TryParse((s as TextBox).Text, out val))
                    x.value = val;
                else
                    (s as TextBox).Text = Convert.ToString(x.value);
                registers["BOUD_RATE"] = x;
                reloadHighlightTrigger(s);
            };
            tlpRS485.Controls.Add(baudrateTb, 1, loc);

            Label baudrateLbl2 = new Label();
            baudrateLbl2.AutoSize = true;
            baudrateLbl2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // The baud rate TextChanged handler finds this label by this Name. The caption label
            // above has no Name, so the lookup resolves only to this one.
            baudrateLbl2.Name = "baudrateLbl";
            baudrateLbl2.Text = "0 baud";
            baudrateLbl2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpRS485.Controls.Add(baudrateLbl2, 2, loc++);

            // Stop bits
            Label stopBitsLbl = new Label();
            stopBitsLbl.AutoSize = true;
            stopBitsLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            stopBitsLbl.Text = "Stop bits";
            stopBitsLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpRS485.Controls.Add(stopBitsLbl, 0, loc);

            // Index 0 means one stop bit and index 1 means two. CalcStopBitsReg and readControls
            // add one to the index to get the register's low bits.
            ComboBox stopBitsTb = new ComboBox();
            stopBitsTb.Items.Add("1");
            stopBitsTb.Items.Add("2");
            stopBitsTb.AutoSize = true;
            stopBitsTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            stopBitsTb.SelectedIndex = 0;
            stopBitsTb.Name = "stopbits";
            // Only the Enter handler is lambda-based. Selection changes go through
            // DoStopBitsRegUpdate so that the biasing checkbox, which shares the STOP_BITS
            // register, is included in every write.
            stopBitsTb.Enter += (s, e) =>
            {
                var x = registers["STOP_BITS"];
                x.status = RegisterStatus.Blocked;
                registers["STOP_BITS"] = x;
            };
            stopBitsTb.SelectedIndexChanged += DoStopBitsRegUpdate;            
            tlpRS485.Controls.Add(stopBitsTb, 1, loc++);

            // Data bits
            Label databitsLbl = new Label();
            databitsLbl.AutoSize = true;
            databitsLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            databitsLbl.Text = "Data bits";
            databitsLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpRS485.Controls.Add(databitsLbl, 0, loc);

            ComboBox dataBitsTb = new ComboBox();
            dataBitsTb.Items.Add("7");
            dataBitsTb.Items.Add("8");
            dataBitsTb.AutoSize = true;
            dataBitsTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Index 1, 8 data bits, is the default. The stored DATA_BITS value is the index plus
            // 7, so only 7 or 8 can be stored.
            dataBitsTb.SelectedIndex = 1;
            dataBitsTb.Name = "databits";
            dataBitsTb.Enter += (s, e) =>
            {
                var x = registers["DATA_BITS"];
                x.status = RegisterStatus.Blocked;
                registers["DATA_BITS"] = x;
            };
            dataBitsTb.SelectedIndexChanged += (s, e) =>
            {
                // Skipped during programmatic refreshes. Those set SelectedIndex themselves, and
                // without this guard they would mark the register Changed and trigger
                // highlighting.
                if (silentUpdate)
                    return;
                var x = registers["DATA_BITS"];
                x.status = RegisterStatus.Changed;
                // For example, index 1 stores 8 and index 0 stores 7. UpdateRS485Tab reverses this
                // with an offset of -7.
                UInt16 val = (ushort)((s as ComboBox).SelectedIndex + 7);
                x.value = val;
                registers["DATA_BITS"] = x;
                reloadHighlightTrigger(s);
            };
            tlpRS485.Controls.Add(dataBitsTb, 1, loc++);

            // Parity
            Label parityLbl = new Label();
            parityLbl.AutoSize = true;
            parityLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            parityLbl.Text = "Parity bits";
            parityLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpRS485.Controls.Add(parityLbl, 0, loc);

            ComboBox parityTb = new ComboBox();
            // Item order matters: the stored PARITY_BITS value is the item index. None is 0, Odd
            // 1, Even 2, Force 1 is 3 and Force 0 is 4.
            parityTb.Items.Add("None");
            parityTb.Items.Add("Odd");
            parityTb.Items.Add("Even");
            parityTb.Items.Add("Force 1");
            parityTb.Items.Add("Force 0");
            parityTb.AutoSize = true;
            parityTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            parityTb.SelectedIndex = 0;
            parityTb.Name = "parity";
            parityTb.Enter += (s, e) =>
            {
                var x = registers["PARITY_BITS"];
                x.status = RegisterStatus.Blocked;
                registers["PARITY_BITS"] = x;
            };
            parityTb.SelectedIndexChanged += (s, e) =>
            {
                if (silentUpdate)
                    return;
                var x = registers["PARITY_BITS"];
                x.status = RegisterStatus.Changed;
                UInt16 val = (UInt16)((s as ComboBox).SelectedIndex);
                x.value = val;
                registers["PARITY_BITS"] = x;
                reloadHighlightTrigger(s);
            };
            tlpRS485.Controls.Add(parityTb, 1, loc++);

            // Response delay
            Label response_delay_lbl_comm = new Label();
            response_delay_lbl_comm.AutoSize = true;
            response_delay_lbl_comm.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            response_delay_lbl_comm.Text = "Intermessage delay [ms]";
            response_delay_lbl_comm.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpRS485.Controls.Add(response_delay_lbl_comm, 0, loc);

            TextBox response_tb_comm = new BackColorChangingTextBox();
            response_tb_comm.AutoSize = true;
            response_tb_comm.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            response_tb_comm.Name = "response";
            response_tb_comm.Text = "0";
            response_tb_comm.Enter += (s, e) =>
            {
                var x = registers["RESPONSE_DELAY"];
                x.status = RegisterStatus.Blocked;
                registers["RESPONSE_DELAY"] = x;
            };
            // Here an entry that does not parse is stored as 0, because TryParse sets val to 0 on
            // failure; for example "abc" stores 0. The text box keeps showing what was typed. This
            // differs from the baud rate box, which restores the previous value.
            response_tb_comm.Leave += (s, e) =>
            {
                var x = registers["RESPONSE_DELAY"];
                x.status = RegisterStatus.Changed;
                UInt16 val = 0x00;
                UInt16.TryParse((s as TextBox).Text, out val);
                x.value = val;
                registers["RESPONSE_DELAY"] = x;
                reloadHighlightTrigger(s);
            };
            tlpRS485.Controls.Add(response_tb_comm, 1, loc++);

            //Biasing resistors
            Label biasingResLbl = new Label();
            biasingResLbl.AutoSize = true;
            biasingResLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            biasingResLbl.Text = "Biasing Resistors";
            biasingResLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpRS485.Controls.Add(biasingResLbl, 0, loc);

            CheckBox biasing_resistors_cb = new CheckBox();
            biasing_resistors_cb.Name = "biasingResistor";
            // Toggling the checkbox rebuilds the whole STOP_BITS value from both controls. The
            // stop-bit choice is kept and only bit 0x0100 changes.
            biasing_resistors_cb.CheckedChanged += DoStopBitsRegUpdate;
            tlpRS485.Controls.Add(biasing_resistors_cb, 1, loc++);

            // Evaluated once, during construction. The module variant fixes which rows the RS485
            // tab has for the life of the instance.
            if (!isIpModule)
            {
                Label stitlabel = new Label();
                stitlabel.AutoSize = true;
                stitlabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                tlpRS485.Controls.Add(stitlabel, 0, loc++);
                tlpRS485.SetColumnSpan(stitlabel, 2);

                Label devConfLbl = new Label();
                devConfLbl.AutoSize = true;
                devConfLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                devConfLbl.Text = "Device Configuration";
                devConfLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpRS485.Controls.Add(devConfLbl, 0, loc++);
                tlpRS485.SetColumnSpan(devConfLbl, 2);

                // Modbus address
                Label modbusAddrLbl = new Label();
                modbusAddrLbl.AutoSize = true;
                modbusAddrLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                modbusAddrLbl.Text = "Modbus Address";
                modbusAddrLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpRS485.Controls.Add(modbusAddrLbl, 0, loc);

                TextBox modbus_adr = new TextBox();
                modbus_adr.AutoSize = true;
                modbus_adr.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                modbus_adr.Name = "ModbusAddress";
                modbus_adr.Text = "0";
                modbus_adr.ReadOnly = true;
                tlpRS485.Controls.Add(modbus_adr, 1, loc++);

                // Protocol
                Label protocolTypeLbl = new Label();
                protocolTypeLbl.AutoSize = true;
                protocolTypeLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                protocolTypeLbl.Text = "Protocol Type";
                protocolTypeLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpRS485.Controls.Add(protocolTypeLbl, 0, loc);

                TextBox protocolTypeTb = new TextBox();
                protocolTypeTb.AutoSize = true;
                protocolTypeTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Shares the "ProtocolType" Name with the text box on the IP tab. A lookup that
                // takes Find(...)[0] gets whichever of the two the search meets first.
                protocolTypeTb.Name = "ProtocolType";
                protocolTypeTb.Text = "Unknown";
                protocolTypeTb.ReadOnly = true;
                tlpRS485.Controls.Add(protocolTypeTb, 1, loc++);
            }

            #region "Button fields"

            // Reload Settings Button
            Button button1 = new ReloadButton();
            button1.AutoSize = true;
            button1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            button1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            button1.Name = "reloadSettings_comm";    // The suffix '_comm' is needed for radio button
            // Clicking runs reloadButton_OnClick, which reloads the module and then normalizes the
            // RS485 and IP tables.
            button1.Click += reloadButton_OnClick;
            tlpRS485.Controls.Add(button1, 1, loc++);

            // Reload Settings Info
            Label reloadSettingInfoLabel_comm = new ReloadLabel();            
            reloadSettingInfoLabel_comm.AutoSize = true;
            reloadSettingInfoLabel_comm.Anchor = AnchorStyles.Left;
            reloadSettingInfoLabel_comm.Name = "reloadSettingsInfoLabel_comm";
            // Spans all three columns so the reload status text is not cut to the width of one
            // column.
            tlpRS485.SetColumnSpan(reloadSettingInfoLabel_comm, 3);
            tlpRS485.Controls.Add(reloadSettingInfoLabel_comm, 0, loc++);
            #endregion
            // Empty Row
            Label empty1 = new Label();
            empty1.AutoSize = true;
            empty1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tlpRS485.Controls.Add(empty1, 0, loc++);
            tlpRS485.SetColumnSpan(empty1, 2);

            // Statistics header
            Label statisticsLbl = new Label();
            statisticsLbl.AutoSize = true;
            statisticsLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            statisticsLbl.Text = "Statistics";
            statisticsLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpRS485.Controls.Add(statisticsLbl, 0, loc++);
            tlpRS485.SetColumnSpan(statisticsLbl, 2);

            // Received frames
            Label receivedFramesLbl = new Label();
            receivedFramesLbl.AutoSize = true;
            receivedFramesLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            receivedFramesLbl.Text = "Received Frames";
            receivedFramesLbl.Name = "ReceivedFrames";
            receivedFramesLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpRS485.Controls.Add(receivedFramesLbl, 0, loc);

            TextBox receivedFramesTb = new TextBox();
            receivedFramesTb.AutoSize = true;
            receivedFramesTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // The counter text boxes are named after their register keys. The update methods find
            // each box with the same string they use to index registers.
            receivedFramesTb.Name = "RECEIVED_FRAMES_COUNTER";
            receivedFramesTb.Text = "0";
            receivedFramesTb.ReadOnly = true;
            tlpRS485.Controls.Add(receivedFramesTb, 1, loc++);

            // Error frames
            Label errorFramesLbl = new Label();
            errorFramesLbl.AutoSize = true;
            errorFramesLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            errorFramesLbl.Text = "Error Frames";
            errorFramesLbl.Name = "ErrorFrames";
            errorFramesLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpRS485.Controls.Add(errorFramesLbl, 0, loc);

            TextBox errorFramesTb = new TextBox();
            errorFramesTb.AutoSize = true;
            errorFramesTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            errorFramesTb.Name = "ERROR_FRAMES_COUNTER";
            errorFramesTb.Text = "0";
            errorFramesTb.ReadOnly = true;
            tlpRS485.Controls.Add(errorFramesTb, 1, loc++);

            // Transmitted frames
            Label transmittedFramesLbl = new Label();
            transmittedFramesLbl.AutoSize = true;
            transmittedFramesLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            transmittedFramesLbl.Text = "Transmitted Frames";
            transmittedFramesLbl.Name = "TransmittedFrames";
            transmittedFramesLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpRS485.Controls.Add(transmittedFramesLbl, 0, loc);

            TextBox transmittedFramesTb = new TextBox();
            transmittedFramesTb.AutoSize = true;
            transmittedFramesTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            transmittedFramesTb.Name = "TRANSMITTED_FRAME_COUNTER";
            transmittedFramesTb.Text = "0";
            transmittedFramesTb.ReadOnly = true;
            tlpRS485.Controls.Add(transmittedFramesTb, 1, loc++);

            // Empty Row
            Label empty2 = new Label();
            empty2.AutoSize = true;
            empty2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tlpRS485.Controls.Add(empty2, 0, loc++);
            tlpRS485.SetColumnSpan(empty2, 2);

            // Info header
            Label infoLbl = new Label();
            infoLbl.AutoSize = true;
            infoLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            infoLbl.Text = "Info";
            infoLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpRS485.Controls.Add(infoLbl, 0, loc++);
            tlpRS485.SetColumnSpan(infoLbl, 2);

            // Uptime
            Label uptimeLbl = new Label();
            uptimeLbl.AutoSize = true;
            uptimeLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            uptimeLbl.Text = "Uptime";
            uptimeLbl.Name = "LiveTime";
            uptimeLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpRS485.Controls.Add(uptimeLbl, 0, loc);

            TextBox uptimeTb = new TextBox();
            uptimeTb.AutoSize = true;
            uptimeTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // No register is named LIVE_TIME. Refreshes fill this box from the LIVE_TIME_HI and
            // LIVE_TIME_LO halves.
            uptimeTb.Name = "LIVE_TIME";
            uptimeTb.Text = "0";
            uptimeTb.ReadOnly = true;
            tlpRS485.Controls.Add(uptimeTb, 1, loc++);

            // Firmware version
            Label fwLbl = new Label();
            fwLbl.AutoSize = true;
            fwLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            fwLbl.Text = "Firmware Version";
            fwLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpRS485.Controls.Add(fwLbl, 0, loc);

            Label fwValue = new Label();
            fwValue.AutoSize = true;
            fwValue.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // "?.?" stays until UpdateRS485Tab writes the decoded firmware version.
            fwValue.Text = "?.?";
            fwValue.Name = "FirmwareVersion";
            fwValue.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpRS485.Controls.Add(fwValue, 1, loc++);

            tpRS485.Controls.Add(tlpRS485);

            // The IP tab is built only when devInterface is not BACNET_ETH, checked once at the
            // time the constructor calls createControls. When it is left out, the M-Bus tab
            // becomes the second tab.
            if (this.devInterface != DEVICE_INTERFACE.BACNET_ETH)
            {
                // x is the row counter for the network table. It is passed by ref to
                // CreateDHCPControls and CreateOpenSocketsControls, and CreateModbusErrorCheckbox
                // returns it, so each helper adds rows at the current position and leaves the next
                // free row behind.
                var x = 0;
                TabPage tpNETCONFIG = new FocusableTabPage();
                tpNETCONFIG.Name = "tpNETCONFIG"; // Be extremely carefull when editing names. These are used as identifiers by the UI and configuration loading/storing
                tpNETCONFIG.Text = "IP Configuration";
                tab.TabPages.Add(tpNETCONFIG);
                // Initial IP configuration layout
                TableLayoutPanel tlpNETWORK = new FocusableTableLayoutPanel();
                tlpNETWORK.Name = "tlpNETCONFIG";
                tlpNETWORK.AutoSize = true;
                tlpNETWORK.ColumnCount = 3;
                for (int i = 0; i < tlpNETWORK.ColumnCount; i++)
                {
                    tlpNETWORK.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                }
                tlpNETWORK.Padding = new Padding(10);
                tlpNETWORK.Location = new System.Drawing.Point(0, 0);

                // Add rows
                tlpNETWORK.RowCount = 16;
                // Sixteen auto-sized rows are styled here. Rows that the helpers add beyond them
                // still take their place in sequence through x.
                for (int i = 0; i < tlpNETWORK.RowCount; i++)
                {
                    tlpNETWORK.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                }

                var l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Network Configuration";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.SetColumnSpan(l, 2);
                tlpNETWORK.Controls.Add(l, 0, x++);

                // Set dhcp on/off
                CreateDHCPControls(tlpNETWORK, ref x);

                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Ip Address";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.Controls.Add(l, 0, x);

                var ipAddrTb = new BackColorChangingTextBox();
                ipAddrTb.AutoSize = true;
                ipAddrTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ipAddrTb.Name = "IP";
                ipAddrTb.Text = "192.168.1.123";
                // Fifteen characters is exactly the longest dotted IPv4 address, such as
                // 255.255.255.255.
                ipAddrTb.MaxLength = 15;
                // Enter and Leave look up the special register by the box Name "IP", so the Name
                // and the key must stay identical.
                ipAddrTb.Enter += textBoxEnter;
                ipAddrTb.Leave += textBoxLeaveHighlightReload;
                tlpNETWORK.Controls.Add(ipAddrTb, 1, x++);

                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Mask";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.Controls.Add(l, 0, x);

                var maskTb = new BackColorChangingTextBox();
                maskTb.AutoSize = true;
                maskTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                maskTb.Name = "SN";
                maskTb.Text = "255.255.255.0";
                maskTb.MaxLength = 15;
                maskTb.Enter += textBoxEnter;
                maskTb.Leave += textBoxLeaveHighlightReload;
                tlpNETWORK.Controls.Add(maskTb, 1, x++);

                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Gateway";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.Controls.Add(l, 0, x);

                var gatewayTb = new BackColorChangingTextBox();
                gatewayTb.AutoSize = true;
                gatewayTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                gatewayTb.Name = "GW";
                gatewayTb.Text = "192.168.1.1";
                gatewayTb.MaxLength = 15;
                gatewayTb.Enter += textBoxEnter;
                gatewayTb.Leave += textBoxLeaveHighlightReload;
                tlpNETWORK.Controls.Add(gatewayTb, 1, x++);

                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "MAC Address";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.Controls.Add(l, 0, x);

                // A plain read-only box with no handlers, so the MAC is shown but never written
                // back as an edit.
                var macTb = new TextBox();
                macTb.AutoSize = true;
                macTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                macTb.Name = "MAC";
                macTb.Text = "00:1E:C0:AF:8E:D1";
                macTb.ReadOnly = true;
                tlpNETWORK.Controls.Add(macTb, 1, x++);

                // Http port
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Http Port";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.Controls.Add(l, 0, x);

                var httpTb = new BackColorChangingTextBox();
                httpTb.AutoSize = true;
                httpTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                httpTb.Name = "HP";
                httpTb.Text = "80";
                // Five characters allow port numbers up to 65535.
                httpTb.MaxLength = 5;
                httpTb.Enter += textBoxEnter;
                httpTb.Leave += textBoxLeaveHighlightReload;
                tlpNETWORK.Controls.Add(httpTb, 1, x++);

                // Empty Row
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.Controls.Add(l, 0, x++);

                // Empty Row
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.Controls.Add(l, 0, x++);

                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "M-Bus Configuration";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.SetColumnSpan(l, 2);
                tlpNETWORK.Controls.Add(l, 0, x++);

                // M-Bus port
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "M-Bus Port";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.Controls.Add(l, 0, x);

                var mbTb = new BackColorChangingTextBox();
                mbTb.AutoSize = true;
                mbTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Named SP, so edits land in special register SP. On this tab it appears under the
                // M-Bus Configuration heading.
                mbTb.Name = "SP";
                mbTb.Text = "6021";
                mbTb.MaxLength = 10;
                mbTb.Enter += textBoxEnter;
                mbTb.Leave += textBoxLeaveHighlightReload;
                tlpNETWORK.Controls.Add(mbTb, 1, x++);

                // Empty Row
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.Controls.Add(l, 0, x++);

                // Empty Row
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.Controls.Add(l, 0, x++);

                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Modbus Configuration";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.SetColumnSpan(l, 2);
                tlpNETWORK.Controls.Add(l, 0, x++);

                // Modbus TCP port
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Modbus TCP Port";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.Controls.Add(l, 0, x);

                var mpTb = new BackColorChangingTextBox();
                mpTb.AutoSize = true;
                mpTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                mpTb.Name = "MP";
                mpTb.Text = "502";
                mpTb.MaxLength = 5;
                mpTb.Enter += textBoxEnter;
                mpTb.Leave += textBoxLeaveHighlightReload;
                tlpNETWORK.Controls.Add(mpTb, 1, x++);

                // Open sockets infolabel
                CreateOpenSocketsControls(ref l, ref tlpNETWORK, ref x);
                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Modbus Address";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.Controls.Add(l, 0, x);

                var maTb = new BackColorChangingTextBox();
                maTb.AutoSize = true;
                maTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // Named after the ADDR_DIP_SWITCH register and read-only.
                // UpdateIpConfigurationPage writes the register value into it.
                maTb.Name = "ADDR_DIP_SWITCH";
                maTb.Text = "1";
                maTb.MaxLength = 3;
                maTb.ReadOnly = true;
                maTb.Enter += textBoxEnter;
                maTb.Leave += textBoxLeaveHighlightReload;
                tlpNETWORK.Controls.Add(maTb, 1, x++);

                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Protocol Type";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.Controls.Add(l, 0, x);

                TextBox protocolType = new TextBox();
                protocolType.AutoSize = true;
                protocolType.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                protocolType.Name = "ProtocolType";
                protocolType.Text = "Unknown";
                protocolType.ReadOnly = true;
                tlpNETWORK.Controls.Add(protocolType, 1, x++);

                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "Modbus TCP Timeout [s]";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.Controls.Add(l, 0, x);

                // The CT value is stored in special register CT as typed. Its caption gives
                // seconds, while the RS485 timeout below is captioned in milliseconds.
                var ctTb = new BackColorChangingTextBox();
                ctTb.AutoSize = true;
                ctTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ctTb.Name = "CT";
                ctTb.Text = "1000";
                ctTb.MaxLength = 10;
                ctTb.Enter += textBoxEnter;
                ctTb.Leave += textBoxLeaveHighlightReload;
                tlpNETWORK.Controls.Add(ctTb, 1, x++);

                l = new Label();
                l.AutoSize = true;
                l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                l.Text = "RS485 Timeout [ms]";
                l.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                tlpNETWORK.Controls.Add(l, 0, x);

                var rtTb = new BackColorChangingTextBox();
                rtTb.AutoSize = true;
                rtTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                rtTb.Name = "RT";
                rtTb.Text = "1000";
                rtTb.MaxLength = 10;
                rtTb.Enter += textBoxEnter;
                rtTb.Leave += textBoxLeaveHighlightReload;
                tlpNETWORK.Controls.Add(rtTb, 1, x++);

                // Returns the next free row, which the reload button then uses.
                x = CreateModbusErrorCheckbox(tlpNETWORK, x);

                // Reload button
                var button2 = new ReloadButton();
                button2.AutoSize = true;
                button2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                button2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // This Name is passed to CreateDHCPModule in every constructor, so it must stay in
                // step with those calls.
                button2.Name = "reloadSettingsIP";
                button2.Click += reloadButton_OnClick;
                tlpNETWORK.Controls.Add(button2, 1, x++);

                // Reload Settings Info
                var reloadSettingInfoLabel2 = new ReloadLabel();
                reloadSettingInfoLabel2.AutoSize = true;
                reloadSettingInfoLabel2.Anchor = AnchorStyles.Left;
                // Also named in the CreateDHCPModule calls, so changing this Name needs the same
                // change there.
                reloadSettingInfoLabel2.Name = "reloadIPSettingsInfoLabel";
                tlpNETWORK.SetColumnSpan(reloadSettingInfoLabel2, 3);
                tlpNETWORK.Controls.Add(reloadSettingInfoLabel2, 0, x++);

                tpNETCONFIG.Controls.Add(tlpNETWORK);
            }

            TabPage tpMBUSCONFIG = new FocusableTabPage();
            tpMBUSCONFIG.Name = "tpCOMM"; // Be extremely carefull when editing names. These are used as identifiers by the UI and configuration loading/storing
            tpMBUSCONFIG.Text = "M-Bus Configuration";
            tab.TabPages.Add(tpMBUSCONFIG);

            // Built for every variant and every interface. It comes after the IP tab in tab order,
            // so its index is 2 when the IP tab exists.
            TableLayoutPanel tlpMBUS = new FocusableTableLayoutPanel();
            tlpMBUS.Name = "tlpMBUSIP"; // Be extremely carefull when editing names. These are used as identifiers by the UI and configuration loading/storing
            tlpMBUS.AutoSize = true;
            tlpMBUS.Width = DeviceInformationWidth;
            tlpMBUS.ColumnCount = 3;
            for (int i = 0; i < tlpMBUS.ColumnCount; i++)
            {
                tlpMBUS.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tlpMBUS.Padding = new Padding(10);
            tlpMBUS.Location = new System.Drawing.Point(0, 0);

            // Specify Rows
            tlpMBUS.RowCount = 20;
            for (int i = 0; i < tlpMBUS.RowCount; i++)
            {
                tlpMBUS.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            loc = 0;
            Label mBusConfiguration = new Label();
            mBusConfiguration.AutoSize = true;
            mBusConfiguration.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mBusConfiguration.Text = "M-Bus Configuration";
            mBusConfiguration.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpMBUS.Controls.Add(mBusConfiguration, 0, loc++);
            tlpMBUS.SetColumnSpan(mBusConfiguration, 2);

            // Baudrate
            Label mBusBaudrateLbl = new Label();
            mBusBaudrateLbl.AutoSize = true;
            mBusBaudrateLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mBusBaudrateLbl.Text = "Baudrate";
            mBusBaudrateLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpMBUS.Controls.Add(mBusBaudrateLbl, 0, loc);

            // The list offers the M-Bus baud rates. The value stored in SB is the combobox Text,
            // so a value read from the device that is not in the list can still be shown as text.
            ComboBox mBusBrCb = new ComboBox();
            mBusBrCb.Items.AddRange(new object[] {
                "300",
                "600",
                "1200",
                "2400",
                "4800",
                "9600",
                "19200",
                "38400"});
            mBusBrCb.AutoSize = true;
            mBusBrCb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mBusBrCb.SelectedIndex = 0;
            mBusBrCb.Name = "SB";
            mBusBrCb.Text = "2400";
            mBusBrCb.Enter += (s, e) =>
            {
                var x = specialRegisters["SB"];
                x.status = RegisterStatus.Blocked;
                specialRegisters["SB"] = x;
            };
            // Stores the combobox Text as a string such as "2400", not an index. Unlike the RS485
            // fields, it does not call reloadHighlightTrigger.
            mBusBrCb.Leave += (s, e) =>
            {
                if (silentUpdate)
                    return;
                var x = specialRegisters["SB"];
                x.status = RegisterStatus.Changed;
                x.value = (s as ComboBox).Text;
                specialRegisters["SB"] = x;
            };
            tlpMBUS.Controls.Add(mBusBrCb, 1, loc++);

            // Response timeout
            Label mbustTimeout = new Label();
            mbustTimeout.AutoSize = true;
            mbustTimeout.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mbustTimeout.Text = "M-Bus Response Timeout[ms]";
            mbustTimeout.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpMBUS.Controls.Add(mbustTimeout, 0, loc);

            TextBox mbusTimeoutTb = new BackColorChangingTextBox();
            mbusTimeoutTb.AutoSize = true;
            mbusTimeoutTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mbusTimeoutTb.Name = "ST";
            mbusTimeoutTb.Text = "2000";
            mbusTimeoutTb.MaxLength = 10;
            mbusTimeoutTb.Enter += textBoxEnter;
            // Uses textBoxLeave directly, so ST is stored without the highlight reload used by the
            // IP tab fields.
            mbusTimeoutTb.Leave += textBoxLeave;
            tlpMBUS.Controls.Add(mbusTimeoutTb, 1, loc++);

            Label empty3 = new Label();
            empty3.AutoSize = true;
            empty3.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tlpMBUS.Controls.Add(empty3, 0, loc++);
            tlpMBUS.SetColumnSpan(empty3, 2);

            // Statistics header
            Label mbusstatisticsLbl = new Label();
            mbusstatisticsLbl.AutoSize = true;
            mbusstatisticsLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mbusstatisticsLbl.Text = "M-Bus Statistics";
            mbusstatisticsLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpMBUS.Controls.Add(mbusstatisticsLbl, 0, loc++);
            tlpMBUS.SetColumnSpan(mbusstatisticsLbl, 2);

            // Received frames
            Label mBusReceivedFramesLbl = new Label();
            mBusReceivedFramesLbl.AutoSize = true;
            mBusReceivedFramesLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mBusReceivedFramesLbl.Text = "Received Frames";
            mBusReceivedFramesLbl.Name = "MBUS_RECEIVED_FRAMES_COUNTER_LABEL";
            mBusReceivedFramesLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpMBUS.Controls.Add(mBusReceivedFramesLbl, 0, loc);

            TextBox mBusReceivedFramesTb = new TextBox();
            mBusReceivedFramesTb.AutoSize = true;
            mBusReceivedFramesTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mBusReceivedFramesTb.Name = "MBUS_RECEIVED_FRAMES_COUNTER";
            mBusReceivedFramesTb.Text = "0";
            mBusReceivedFramesTb.ReadOnly = true;
            tlpMBUS.Controls.Add(mBusReceivedFramesTb, 1, loc++);

            // Transmitted frames
            Label mBusTransmittedFramesLbl = new Label();
            mBusTransmittedFramesLbl.AutoSize = true;
            mBusTransmittedFramesLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mBusTransmittedFramesLbl.Text = "Transmitted Frames";
            mBusTransmittedFramesLbl.Name = "MBUS_TRANSMITTED_FRAMES_COUNTER_LABEL";
            mBusTransmittedFramesLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpMBUS.Controls.Add(mBusTransmittedFramesLbl, 0, loc);

            TextBox mBusTransmittedFramesTb = new TextBox();
            mBusTransmittedFramesTb.AutoSize = true;
            mBusTransmittedFramesTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mBusTransmittedFramesTb.Name = "MBUS_TRANSMITTED_FRAMES_COUNTER";
            mBusTransmittedFramesTb.Text = "0";
            mBusTransmittedFramesTb.ReadOnly = true;
            tlpMBUS.Controls.Add(mBusTransmittedFramesTb, 1, loc++);

            // Alarms
            Label mbusAlarmsLbl = new Label();
            mbusAlarmsLbl.AutoSize = true;
            mbusAlarmsLbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mbusAlarmsLbl.Text = "Alarms";
            mbusAlarmsLbl.Name = "MBUS_ALARMS_COUNTER_LABEL";
            mbusAlarmsLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            tlpMBUS.Controls.Add(mbusAlarmsLbl, 0, loc);

            TextBox mbusAlarmsTb = new TextBox();
            mbusAlarmsTb.AutoSize = true;
            mbusAlarmsTb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mbusAlarmsTb.Name = "MBUS_ALARMS_COUNTER";
            mbusAlarmsTb.Text = "0";
            mbusAlarmsTb.ReadOnly = true;
            tlpMBUS.Controls.Add(mbusAlarmsTb, 1, loc++);

            tpMBUSCONFIG.Controls.Add(tlpMBUS);
            
            AddControl(tab);
        }
        
        /// <summary>
        /// Supplements base class' 'Reload Settings' button handling with additional
        /// RS485 Tab logic
        /// </summary>
        private void reloadButton_OnClick(object sender, EventArgs e)
        {
            // Normalization runs only when SafeReloadModule returns true. The broadcast goes to
            // the whole control tree. The two tables are then normalized, found by their Names
            // tlpCOMM and tlpNETCONFIG.
            if (SafeReloadModule())
            {
                //Broadcast
                var ctrl = GetControls();
                ControlBroadcast.Broadcast(BroadcastType.ReloadNormalize, ctrl);

                //Expected fields in respective subtabs
                var rs485 = this.FindControl<Control>("tlpCOMM");
                var tcpip = this.FindControl<Control>("tlpNETCONFIG");

                //Fine tunes the view
                this.normalizeInputFields(new Control[] { rs485, tcpip });
            }
        }

        /// <summary>
        /// Called when biasing resistor checkbox or stop bits combobox were changed.
        /// Calculates stop bits register value and updates it.
        /// </summary>
        private void DoStopBitsRegUpdate(object sender, EventArgs e)
        {
            // Returns during refreshes so that a programmatic change of the combobox or checkbox
            // does not mark STOP_BITS Changed. For example, two stop bits with biasing checked
            // store (1 + 1) | 0x0100 = 0x0102.
            if (silentUpdate)
                return;
            var x = registers["STOP_BITS"];
            x.status = RegisterStatus.Changed;
            UInt16 val = CalcStopBitsReg();
            x.value = val;
            registers["STOP_BITS"] = x;
            reloadHighlightTrigger(sender);
        }

        /// <summary>
        /// All visual logic related to any of the special registers on all subviews (IP configuration or M-BUS Configuration).
        ///     Assuming naming convention: 'Register Name' : 'UI Control name' - identical
        /// </summary>
        private void textBoxEnter(object sender, EventArgs e)
        {
            // The sender must be a TextBox whose Name is a specialRegisters key. For any other
            // sender, tb is null and reading Name throws.
            var tb = sender as TextBox;
            var x = specialRegisters[tb.Name];
            x.status = RegisterStatus.Blocked;
            specialRegisters[tb.Name] = x;
        }

        /// <summary>
        /// All visual logic related to any of the special registers on all subviews (IP configuration or M-BUS Configuration).
        ///     Assuming naming convention: 'Register Name' : 'UI Control name' - identical;
        ///     The automated parameter change highlighting works out of the box.
        /// </summary>
        private void textBoxLeave(object sender, EventArgs e)
        {
            // Returns during refreshes so that controls filled in by code are not taken as edits.
            // Otherwise the raw text is stored unvalidated as the special register's value and the
            // status becomes Changed.
            if (silentUpdate)
                return;

            var tb = sender as TextBox;
            var x = specialRegisters[tb.Name];
            x.status = RegisterStatus.Changed;
            x.value = tb.Text;
            specialRegisters[tb.Name] = x;
        }

        /// <summary>
        /// Encapsulates a frequently used pair of methods
        /// </summary>
        private void textBoxLeaveHighlightReload(object sender, EventArgs e)
        {
            // The value is stored first, so reloadHighlightTrigger sees the register already
            // marked Changed.
            textBoxLeave(sender, e);
            reloadHighlightTrigger(sender);
        }

        /// <summary>
        /// Module implementation of abstract updateControlsPageByPage().
        /// Updates all controls, reading values from related registers/specialRegisters
        /// that fall into one of the three main classes (three tabpages).
        /// This is a module version of updateControl(), a fundamental method of UI communication;
        /// with some tweaks (located in lower level implementations of this abstraction) to
        /// optimize loading times.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {
            // Set before any control is written so that SelectedIndexChanged, CheckedChanged and
            // Leave handlers return early instead of marking registers Changed.
            silentUpdate = true; // Do not trigger events
            Control.ControlCollection ctrlCollection = GetControls().Controls;        

            //Fetch module version (has to determine if modern DHCP controls should be visible or not)
            int value = ((UInt16)registers["MODULE_TYPE_VERSION"].value & 0xFF00) >> 8;
            // The high byte of MODULE_TYPE_VERSION holds the version times ten. 0x1F00 gives 31,
            // written as "3.1", which meets the 3.0 threshold. 0x1D00 gives 29, "2.9", which hides
            // the DHCP and open-socket rows.
            this.version = new Version($"{value / 10}.{value % 10}");
            // Both visibility toggles use the same comparison, so the DHCP and open-socket
            // controls always appear or disappear together.
            this.ChangeOpenSocketsVisibility(this.version >= this.lowestFirmwareVersionWithDHCP);
            this.ChangeDHCPVisibility(this.version >= this.lowestFirmwareVersionWithDHCP);

            switch (page)
            {
                case 0: //RS485 Tab
                    // Passing true lets UpdateFromStopBitsRegister write even while STOP_BITS is
                    // Blocked. updateControls passes false so it respects the lock.
                    UpdateRS485Tab(true);    // Update base communication fields
                    // The protocol label on the RS485 tab is refreshed only on this path.
                    // updateControls leaves it unchanged.
                    UpdateProtocolLabel();   // Translates cfg_dip protocol byte into understandable representation

                    //Receive/transmit information (this assumes safety of registers dictionary regarding common registers)
                    (ctrlCollection.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = ((uint)registers["RECEIVED_FRAMES_COUNTER"].value).ToString();
                    (ctrlCollection.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = ((uint)registers["ERROR_FRAMES_COUNTER"].value).ToString();
                    (ctrlCollection.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = ((uint)registers["TRANSMITTED_FRAME_COUNTER"].value).ToString();

                    //Uptime and baudrate
                    TimeSpan time_span = TimeSpan.FromSeconds((uint)((((UInt16)registers["LIVE_TIME_HI"].value) << 16) + (UInt16)registers["LIVE_TIME_LO"].value));
                    (ctrlCollection.Find("LIVE_TIME", true)[0] as TextBox).Text = time_span.CustomTimeSpan();

                    // The M-Bus counters are copied only once they hold a value.
                    // UpdateMbusConfigurationPage refreshes the same boxes on page 2.
                    if (registers["MBUS_RECEIVED_FRAMES_COUNTER"].value != null)
                        (ctrlCollection.Find("MBUS_RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = ((uint)registers["MBUS_RECEIVED_FRAMES_COUNTER"].value).ToString();
                    if (registers["MBUS_TRANSMITTED_FRAMES_COUNTER"].value != null)
                        (ctrlCollection.Find("MBUS_TRANSMITTED_FRAMES_COUNTER", true)[0] as TextBox).Text = ((uint)registers["MBUS_TRANSMITTED_FRAMES_COUNTER"].value).ToString();
                    if (registers["MBUS_ALARMS_COUNTER"].value != null)
                        (ctrlCollection.Find("MBUS_ALARMS_COUNTER", true)[0] as TextBox).Text = ((uint)registers["MBUS_ALARMS_COUNTER"].value).ToString();
                    break;

                // UpdateIpConfigurationPage checks for null values itself, so both refresh paths
                // can share it unchanged.
                case 1: //Network configuration tab (optional, varying layout)
                    UpdateIpConfigurationPage();
                    break;

                case 2: // Communication configuration
                    UpdateMbusConfigurationPage();
                    break;
            }

            // Cleared last, so user edits made after the refresh are tracked again.
            silentUpdate = false;
            return;
        }

        /// <summary>
        /// Performs the same operations as updateControlsPageByPage(), but skips
        /// registers that hold no value yet.
        /// </summary>
        protected override void updateControls(int pageId)
        {
            // Meant for refreshes where only some registers may have been read. Each value is
            // checked for null before use, and UpdateRS485Tab gets false so fields the user has
            // Blocked keep their text.
            silentUpdate = true; // Do not trigger events
            Control.ControlCollection ctrlCollection = GetControls().Controls;

            //Fetch module version (has to determine if modern DHCP controls should be visible or not)
            if(registers["MODULE_TYPE_VERSION"].value != null)
            {
                // Same decoding as in updateControlsPageByPage. While the register is still null,
                // the previous version and visibility stay in place.
                int value = ((UInt16)registers["MODULE_TYPE_VERSION"].value & 0xFF00) >> 8;
                this.version = new Version($"{value / 10}.{value % 10}");
                this.ChangeOpenSocketsVisibility(this.version >= this.lowestFirmwareVersionWithDHCP);
                this.ChangeDHCPVisibility(this.version >= this.lowestFirmwareVersionWithDHCP);
            }

            switch (pageId)
            {
                case 0: //RS485 Tab
                    UpdateRS485Tab(false);    // Update base communication fields

                    //Receive/transmit information (this assumes safety of registers dictionary regarding common registers)
                    if (registers["RECEIVED_FRAMES_COUNTER"].value != null)
                    {
                        (ctrlCollection.Find("RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = ((uint)registers["RECEIVED_FRAMES_COUNTER"].value).ToString();
                    }
                    if (registers["ERROR_FRAMES_COUNTER"].value != null)
                    {   
                        (ctrlCollection.Find("ERROR_FRAMES_COUNTER", true)[0] as TextBox).Text = ((uint)registers["ERROR_FRAMES_COUNTER"].value).ToString();
                    }
                    if(registers["TRANSMITTED_FRAME_COUNTER"].value != null)
                    {
                        (ctrlCollection.Find("TRANSMITTED_FRAME_COUNTER", true)[0] as TextBox).Text = ((uint)registers["TRANSMITTED_FRAME_COUNTER"].value).ToString();
                    }
                    // Uptime in seconds is HI * 65536 + LO. For example, HI 1 and LO 3600 give
                    // 69136 s, a little over 19 hours. CustomTimeSpan formats the result.
                    if (registers["LIVE_TIME_LO"].value != null)
                    {
                        //Uptime and baudrate
                        TimeSpan time_span = TimeSpan.FromSeconds((uint)((((UInt16)registers["LIVE_TIME_HI"].value) << 16) + (UInt16)registers["LIVE_TIME_LO"].value));
                        (ctrlCollection.Find("LIVE_TIME", true)[0] as TextBox).Text = time_span.CustomTimeSpan();
                    }
                    break;

                case 1: //Network configuration tab (optional, varying layout)
                    UpdateIpConfigurationPage();
                    break;

                case 2: // Communication configuration
                    UpdateMbusConfigurationPage();
                    break;
            }

            silentUpdate = false;
            return;
        }
        
        /// <summary>
        /// Handles of all UI controls visual logic responsible of IP settings.
        /// Called by updateControlsPageByPage() and updateControls(). 
        /// </summary>
        private void UpdateIpConfigurationPage()
        {
            // Fills the IP tab and the other special-register controls from stored values. Only
            // non-null values are copied, and only special registers the user has not touched are
            // copied.
            Control.ControlCollection ctrlCollection = GetControls().Controls;

            // Free Modbus TCP sockets
            if (registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value != null)
            {
                (ctrlCollection.Find("FREE_MODBUS_TCP_SOCKETS_COUNTER", true)[0] as TextBox).Text = registers["FREE_MODBUS_TCP_SOCKETS_COUNTER"].value.ToString() + "/" + FREE_MODBUS_TCP_SOCKETS_COUNTER;
            }

            // Loops over a copy of the keys, so the loop stays valid even if a handler run by
            // setting a control writes back into specialRegisters.
            foreach (string key in new List<string>(specialRegisters.Keys))
            {
                // A key is skipped when its value is null or its status is Blocked or Changed, so
                // a field being edited, or edited and not yet saved, keeps the user's text.
                if (specialRegisters[key].value != null && specialRegisters[key].status == RegisterStatus.Unchanged)
                {
                    // Each key is routed by the type of its control. Text boxes get the value as
                    // text, check boxes a checked state, and combo boxes their Text.
                    if ((ctrlCollection.Find(key, true)[0] is TextBox))
                    {
                        (ctrlCollection.Find(key, true)[0] as TextBox).Text = specialRegisters[key].value.ToString();
                    }
                    else if ((ctrlCollection.Find(key, true)[0] is CheckBox))
                    {
                        // DHCP keys are checked only when the value's text is "202". Any other
                        // text, such as "0" or "201", unchecks the box.
                        if (key.Contains("DHCP"))
                        {
                            if (specialRegisters[key].value.ToString() == "202")
                            {
                                (ctrlCollection.Find(key, true)[0] as CheckBox).Checked = true;
                            }
                            else if(specialRegisters[key].value.ToString() != "202")
                            {
                                (ctrlCollection.Find(key, true)[0] as CheckBox).Checked = false;
                            }
                        }
                        else
                        {
                            // For the other check boxes, "1" checks and "0" unchecks. Any other
                            // value leaves the box as it was.
                            if (specialRegisters[key].value.ToString() == "1")
                            {
                                (ctrlCollection.Find(key, true)[0] as CheckBox).Checked = true;
                            }
                            else if (specialRegisters[key].value.ToString() == "0")
                            {
                                (ctrlCollection.Find(key, true)[0] as CheckBox).Checked = false;
                            }
                        }
                    }
                    else if ((ctrlCollection.Find(key, true)[0] is ComboBox))
                    {
                        (ctrlCollection.Find(key, true)[0] as ComboBox).Text = specialRegisters[key].value.ToString();
                    }
                }
            }

            // Protocol label
            if(registers["CFG_PROTOCOL_TYPE"].value != null)
            {
                // Bits 3 and 4 choose the name. For example, 0x0010 gives (16 >> 3) & 3 = 2,
                // Modbus ASCII, and 0x0018 gives 3. On this path case 3 is "BACnet SLAVE" whatever
                // isIpModule is, unlike GetProtocolName.
                UInt16 value = (UInt16)registers["CFG_PROTOCOL_TYPE"].value;
                String protocol = "";
                int idx = (value >> 3) & 0x3;
                switch (idx)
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
                        protocol = "BACnet SLAVE";
                        break;

                    default:
                        protocol = "Unknown";
                        break;
                }
                (ctrlCollection.Find("ProtocolType", true)[0] as TextBox).Text = protocol;
            }

            // Modbus address display
            if (registers["ADDR_DIP_SWITCH"].value != null)
            {
                (ctrlCollection.Find("ADDR_DIP_SWITCH", true)[0] as TextBox).Text = registers["ADDR_DIP_SWITCH"].value.ToString();
            }

        }
        
        /// <summary>
        /// Handles of all UI controls visual logic responsible of MBUS Configuration.
        /// Called by updateControlsPageByPage() and updateControls(). 
        /// </summary>
        private void UpdateMbusConfigurationPage()
        {
            // SB and ST are refreshed only when non-null and Unchanged, like the IP page loop. The
            // counters need only a non-null value.
            Control.ControlCollection ctrlCollection = GetControls().Controls;

            // M-Bus Baudrate
            if (specialRegisters["SB"].value != null && specialRegisters["SB"].status == RegisterStatus.Unchanged)
            {
                (ctrlCollection.Find("SB", true)[0] as ComboBox).Text = specialRegisters["SB"].value.ToString();
            }

            // M-Bus Response timeout
            if (specialRegisters["ST"].value != null && specialRegisters["ST"].status == RegisterStatus.Unchanged)
            {
                (ctrlCollection.Find("ST", true)[0] as TextBox).Text = specialRegisters["ST"].value.ToString();
            }

            // Received Frames
            if (registers["MBUS_RECEIVED_FRAMES_COUNTER"].value != null)
            {
                (ctrlCollection.Find("MBUS_RECEIVED_FRAMES_COUNTER", true)[0] as TextBox).Text = ((uint)registers["MBUS_RECEIVED_FRAMES_COUNTER"].value).ToString();
            }

            // Transmitted Frames
            if (registers["MBUS_TRANSMITTED_FRAMES_COUNTER"].value != null)
            {
                (ctrlCollection.Find("MBUS_TRANSMITTED_FRAMES_COUNTER", true)[0] as TextBox).Text = ((uint)registers["MBUS_TRANSMITTED_FRAMES_COUNTER"].value).ToString();
            }

            // Alarms
            if (registers["MBUS_ALARMS_COUNTER"].value != null)
            {
                (ctrlCollection.Find("MBUS_ALARMS_COUNTER", true)[0] as TextBox).Text = ((uint)registers["MBUS_ALARMS_COUNTER"].value).ToString();
            }

        }

        /// <summary>
        /// Reads the controls of the "RS485" tabpage into their registers,
        /// then reads the special controls.
        /// </summary>
        protected override void readControls()
        {
            // Rebuilds the RS485 registers from the controls as they are now, whatever their
            // status. Nothing here changes status; ReadSpecialControls handles the special
            // registers last.
            Control.ControlCollection ctrlcol = GetControls().Controls;

            Reg x = registers["BOUD_RATE"];
            UInt16 val = 0x00;
            // Text that does not parse stores 0. For example, an empty box gives BOUD_RATE 0.
            UInt16.TryParse((ctrlcol.Find("baudrate", true)[0] as TextBox).Text, out val);
            x.value = val;
            registers["BOUD_RATE"] = x;

            x = registers["STOP_BITS"];
            // Combobox index plus one, so 1 or 2 stop bits go in the low bits.
            x.value = (UInt16)((ctrlcol.Find("stopbits", true)[0] as ComboBox).SelectedIndex + 1);

            // In this path the biasing bit 0x0100 is added only when isIpModule is true.
            // CalcStopBitsReg, used by the change handlers, adds it whenever the box is checked.
            if (isIpModule && (ctrlcol.Find("biasingResistor", true)[0] as CheckBox).Checked)
                x.value = (UInt16)x.value | 0x0100;
            
            registers["STOP_BITS"] = x;

            x = registers["DATA_BITS"];
            x.value = (ctrlcol.Find("databits", true)[0] as ComboBox).SelectedIndex + 7;
            registers["DATA_BITS"] = x;

            x = registers["PARITY_BITS"];
            x.value = ((ctrlcol.Find("parity", true)[0] as ComboBox).SelectedIndex);
            registers["PARITY_BITS"] = x;

            x = registers["RESPONSE_DELAY"];
            val = 0x00;
            UInt16.TryParse((ctrlcol.Find("response", true)[0] as TextBox).Text, out val);
            x.value = val;
            registers["RESPONSE_DELAY"] = x;
            
            // Read special controls (can use base call method)
            this.ReadSpecialControls();
        }

        /// <summary>
        /// Loads register values read from a file or from the device into the controls
        /// of the given page.
        /// </summary>
        protected override void updateControlsWithDataFromFile(bool fileLoadedFromModbusDevice, int page)
        {
            // Unlike the refresh path, this copies every non-null special register whatever its
            // status, so loaded data replaces edits in progress.
            silentUpdate = true;    // Disable events while loading data to controls
            Control.ControlCollection ctrlCollection = GetControls().Controls;

            switch (page)
            {
                case 0: //RS485 Tab
                    // Page 0 writes the RS485 fields even while they are Blocked. Page numbers
                    // other than 0 and 1 only switch silentUpdate on and off.
                    UpdateRS485Tab(true);    // Update base communication fields
                    break;

                case 1: //Network configuration tab
                    // Same routing by control type as UpdateIpConfigurationPage, without the
                    // Unchanged filter. SB and ST on the M-Bus tab are filled here too, because
                    // Find searches the whole tree.
                    foreach (string key in new List<string>(specialRegisters.Keys))
                    {
                        if (specialRegisters[key].value != null)
                        {
                            if ((ctrlCollection.Find(key, true)[0] is TextBox))
                            {
                                (ctrlCollection.Find(key, true)[0] as TextBox).Text = specialRegisters[key].value.ToString();
                            }
                            else if ((ctrlCollection.Find(key, true)[0] is CheckBox))
                            {
                                if (key.Contains("DHCP"))
                                {
                                    if (specialRegisters[key].value.ToString() == "202")
                                    {
                                        (ctrlCollection.Find(key, true)[0] as CheckBox).Checked = true;
                                    }
                                    else if (specialRegisters[key].value.ToString() != "202")
                                    {
                                        (ctrlCollection.Find(key, true)[0] as CheckBox).Checked = false;
                                    }
                                }
                                else
                                {
                                    if (specialRegisters[key].value.ToString() == "1")
                                    {
                                        (ctrlCollection.Find(key, true)[0] as CheckBox).Checked = true;
                                    }
                                    else if (specialRegisters[key].value.ToString() == "0")
                                    {
                                        (ctrlCollection.Find(key, true)[0] as CheckBox).Checked = false;
                                    }
                                }
                            }
                            else if ((ctrlCollection.Find(key, true)[0] is ComboBox))
                            {
                                (ctrlCollection.Find(key, true)[0] as ComboBox).Text = specialRegisters[key].value.ToString();
                            }
                        }
                    }
                    break;
            }

            silentUpdate = false;
        }

        #region Logic handling methods
        /// <summary>
        /// Shared by all three refresh paths; ignoreLocked is passed through to each helper. The
        /// actual rate comes first, decoded from the DIP switch option or from BOUD_RATE, then the
        /// editable fields, then the firmware label.
        /// </summary>
        private void UpdateRS485Tab(bool ignoreLocked)
        {
            ushort cfg = GetUShort("CFG_DIP_SWITCH");
            ushort br = GetUShort("BOUD_RATE");
            SetTextBoxValue("actualBaudrate", GetBaudRateOptionName(cfg, br));
            UpdateTextBox("baudrate", "BOUD_RATE", ignoreLocked);
            UpdateTextBox("baudrate", "BOUD_RATE", ignoreLocked);
            UpdateFromStopBitsRegister("STOP_BITS", ignoreLocked);
            // The -7 undoes the +7 applied when data bits are stored, so 8 selects index 1. Parity
            // uses its value as the index directly.
            UpdateComboBox("databits", "DATA_BITS", ignoreLocked, -7);
            UpdateComboBox("parity", "PARITY_BITS", ignoreLocked, 0);
            UpdateTextBox("response", "RESPONSE_DELAY", ignoreLocked);
            this.FindControl<Label>("FirmwareVersion").Text = GetFirmwareVersion();
        }

        /// <summary>
        /// Translates cfg_dip protocol bits into a readable protocol name
        /// </summary>
        private void UpdateProtocolLabel()
        {
            // Reads CFG_DIP_SWITCH, not CFG_PROTOCOL_TYPE, which the IP page decodes.
            ushort cfg = GetUShort("CFG_DIP_SWITCH");
            string protocol = GetProtocolName(cfg);
            SetTextBoxValue("ProtocolType", protocol);
        }

        private string GetProtocolName(ushort registerValue)
        {
            // Bits 3 and 4 of the value pick the name. For example, 0x0008 gives 1, BACnet.
            switch ((registerValue >> 3) & 0x3)
            {
                case 0x0:
                    return "Modbus RTU";

                case 0x1:
                    return "BACnet";

                case 0x2:
                    return "Modbus ASCII";

                case 0x3:
                    // For value 3, only the non-IP variant reports "BACnet SLAVE"; the IP variant
                    // reports plain "BACnet".
                    if (!isIpModule)
                        return "BACnet SLAVE";
                    return "BACnet";

                default:
                    return "Unknown";
            }
        }

        // Translates cfg_dip value into communication bauderate
        //     cfg_dip & 7 == 0 -> baudrate is described in BOUD_RATE register [x 10]
        //     cfg_dip & 7 == others -> all values known and tested by producer
        private string GetBaudRateOptionName(ushort regValue, ushort fallbackValue)
        {
            // The low three bits choose a fixed rate. For example, cfg 0x0006 gives "9600 baud".
            // When they are 0, as in cfg 0x0008, BOUD_RATE is used instead: a value of 960 also
            // gives "9600 baud".
            int baudrateOption = regValue & 0x7;
            switch (baudrateOption)
            {
                case 0x1:
                    return "19200 baud";

                case 0x2:
                    return "4800 baud";

                case 0x3:
                    return "57600 baud";

                case 0x4:
                    return "76800 baud";

                case 0x5:
                    return "38400 baud";

                case 0x6:
                    return "9600 baud";

                case 0x7:
                    return "115200 baud";

                default:      // Take BAUDRATE_REG value if selectioin is unknown
                    return GetBaudRateString(fallbackValue);
            }
        }

        private string GetBaudRateString(UInt16 regValue)
        {
            // The register holds tens of baud, so 1152 is shown as "11520 baud". The largest
            // value, 65535, gives 655350.
            return String.Format("{0} baud", regValue * 10);
        }

        // Called by "normal" variant of stop bits decoding
        private void UpdateFromStopBitsRegister(string registerName, bool ignoreLocked)
        {
            ushort biasingBitMask = 0x0100;
            // Returns without touching the controls while STOP_BITS is Blocked, unless
            // ignoreLocked is set.
            if (!ignoreLocked && registers["STOP_BITS"].status == RegisterStatus.Blocked)
                return;
            // Splits the register into its two fields. 0x0102 gives 2 stop bits, so index 1, with
            // biasing checked. 0x0001 gives index 0 with biasing unchecked.
            ushort regValue = GetUShort("STOP_BITS");

            // Set biasing checkbox
            bool biasingPattern = ((regValue & biasingBitMask) != 0);

            // Set StopBits DD
            int stopBitsCount = (regValue & 0x3);
            SetComboBoxIndex("stopbits", stopBitsCount - 1);
            SetCheckBoxChecked("biasingResistor", biasingPattern);
        }

        ///<summary>
        /// Reads firmware version and returns contents as a string
        ///</summary>
        private string GetFirmwareVersion()
        {
            // Same formula as the version field. 0x1E00 gives 30, shown as "3.0".
            int value = (GetUShort("MODULE_TYPE_VERSION") & 0xFF00) >> 8;
            return String.Format("{0}.{1}", value / 10, value % 10);
        }

        /// <summary>
        /// This method calculates a value of a STOP_BITS register from scratch, based on a values
        /// of "Stop bits" combobox and 'Biasing Resistors" checkbox values.
        /// Called by 'Biasing Resistors' and stop bits comboboxes ActionEvents.
        /// </summary>
        /// <returns>STOP_BITS register value</returns>
        private UInt16 CalcStopBitsReg()
        {
            // Reads the live control state, so it has to run after the change has reached the
            // control, which holds inside SelectedIndexChanged and CheckedChanged. Both controls
            // must exist; FindControl is given their Names "stopbits" and "biasingResistor".
            ComboBox stopBitsTb = this.FindControl<ComboBox>("stopbits");
            CheckBox biasingTb = this.FindControl<CheckBox>("biasingResistor");
            return (UInt16)((stopBitsTb.SelectedIndex + 1) | (biasingTb.Checked ? 0x0100 : 0));
        }
        #endregion
    }
}
