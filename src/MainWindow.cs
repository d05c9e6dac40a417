/*
 * Builds a Windows Forms window by hand that connects over Modbus RTU, Modbus TCP, USB, BACnet
 * MS/TP or BACnet/IP, finds the modules on that link and shows the page of the one picked in the
 * list. Connect first calls Disconnect, so only one link's objects are live at a time. Modbus
 * links are scanned address by address on a BackgroundWorker, and each result is turned into a tag
 * on the UI thread through ReportProgress. BACnet devices arrive through I-Am answers, get their
 * model name on a pool thread and are added back on the UI thread with BeginInvoke. VAV14
 * controllers go to a separate list opened from the menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.BACnet;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EVMEMEX.ModulyModbus.Konfigurator;
using MixConfigurator.Communication;
using MixConfigurator.Modules;
using MixConfigurator.Widgets.Components;
using Module = MixConfigurator.Modules.Module;

namespace MixConfigurator
{
    /// <summary>
    /// The main window: connection on one link, the list of found modules and the page of the chosen one.
    /// </summary>
    public class MainWindow : Form
    {
        /// <summary>
        /// Set while the main window itself upgrades firmware, so that a device that comes back in its bootloader is not flashed again.
        /// </summary>
        public static bool upgradeInProgress;

        internal StatusStrip statusStrip1;
        internal ToolStripProgressBar toolStripProgressBar1;
        internal ToolStripStatusLabel toolStripStatusLabel1;
        internal TaskbarNotifier taskbarNotifier1;

        /// <summary>
        /// These strings are both the combo box items and the switch labels in Connect and
        /// ShowLinkFields, so changing one text changes what is shown and what is matched.
        /// </summary>
        private const string LinkRtu = "Modbus RTU", LinkTcp = "Modbus TCP", LinkUsb = "USB", LinkMstp = "BACnet MS/TP", LinkBacnetIp = "BACnet/IP";

        private softwareChecker checker;
        internal readonly ComboBox linkComboBox = new ComboBox();
        private readonly TextBox portTextBox = new TextBox();
        private readonly ComboBox baudComboBox = new ComboBox();
        private readonly ComboBox parityComboBox = new ComboBox();
        private readonly ComboBox dataBitsComboBox = new ComboBox();
        private readonly ComboBox stopBitsComboBox = new ComboBox();
        internal readonly TextBox ipTextBox = new TextBox();
        internal readonly TextBox ipPortTextBox = new TextBox();
        private readonly TextBox addressesTextBox = new TextBox();
        private readonly TextBox deviceIdTextBox = new TextBox();
        private readonly ComboBox variantComboBox = new ComboBox();
        private readonly Button connectButton = new Button();
        private readonly Button disconnectButton = new Button();
        internal readonly ListBox deviceList = new ListBox();
        private readonly Panel modulePanel = new Panel();
        private readonly FlowLayoutPanel connectionPanel = new FlowLayoutPanel();
        /// <summary>
        /// Each field added through AddField is mapped to its caption label, so SetFieldVisible can
        /// hide both together; a control that never went through AddField has no entry, and
        /// SetFieldVisible would throw KeyNotFoundException for it.
        /// </summary>
        private readonly Dictionary<Control, Label> fieldLabels = new Dictionary<Control, Label>();
        private readonly BackgroundWorker scanWorker = new BackgroundWorker();

        private Modbus modbus;
        private TCP tcp;
        private USB usb;
        private BacnetClient bacnetClient;
        /// <summary>
        /// One entry per started BACnet client, holding the devices already seen on that line;
        /// Client_OnIam ignores clients that are not in here, and Disconnect empties it.
        /// </summary>
        private readonly Dictionary<BacnetClient, BacnetDeviceLine> bacnetLines = new Dictionary<BacnetClient, BacnetDeviceLine>();
        private Module openModule;
        /// <summary>
        /// VAV14 and VAV14IP controllers found by I-Am, kept in arrival order and never put in
        /// deviceList; OpenVavList numbers its rows from this order.
        /// </summary>
        private readonly List<KeyValuePair<BacnetClient, BacNode>> vavDevices = new List<KeyValuePair<BacnetClient, BacNode>>();

        public MainWindow()
        {
            Name = "MainWindow";
            Text = "MixConfigurator";
            ClientSize = new Size(1100, 760);

            toolStripProgressBar1 = new ToolStripProgressBar();
            toolStripStatusLabel1 = new ToolStripStatusLabel();
            statusStrip1 = new StatusStrip();
            statusStrip1.Items.AddRange(new ToolStripItem[] { toolStripProgressBar1, toolStripStatusLabel1 });

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Save configuration...", null, (s, e) => SaveConfiguration());
            file.DropDownItems.Add("Load configuration...", null, (s, e) => LoadConfiguration());
            ToolStripMenuItem firmware = new ToolStripMenuItem("Firmware");
            firmware.DropDownItems.Add("Download Newest Firmwares", null, (s, e) => DownloadNewestFirmwares());
            ToolStripMenuItem vavList = new ToolStripMenuItem("VAV list", null, (s, e) => OpenVavList());
            menu.Items.AddRange(new ToolStripItem[] { file, firmware, vavList });

            linkComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            linkComboBox.Items.AddRange(new object[] { LinkRtu, LinkTcp, LinkUsb, LinkMstp, LinkBacnetIp });
            baudComboBox.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "76800", "115200" });
            baudComboBox.Text = "115200";
            parityComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            parityComboBox.Items.AddRange(Enum.GetNames(typeof(Parity)));
            parityComboBox.SelectedItem = Parity.None.ToString();
            dataBitsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            dataBitsComboBox.Items.AddRange(new object[] { "8", "7" });
            dataBitsComboBox.SelectedIndex = 0;
            stopBitsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            stopBitsComboBox.Items.AddRange(new object[] { "1", "2" });
            stopBitsComboBox.SelectedIndex = 0;
            ipTextBox.Text = "127.0.0.1";
            variantComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            variantComboBox.Items.AddRange(new object[] { "Automatic", "eldaLio-B-LP", "CP", "CP-VAV" });
            variantComboBox.SelectedIndex = 0;
            connectButton.Text = "Connect";
            connectButton.Click += (s, e) => Connect();
            disconnectButton.Text = "Disconnect";
            disconnectButton.Click += (s, e) => Disconnect();

            // Docking is laid out from the last added control back to the first, so adding the
            // Fill panel first and the docked-top, left and bottom controls after it lets the Fill
            // panel take only the space that is left over.
            connectionPanel.Dock = DockStyle.Top;
            connectionPanel.AutoSize = true;
            connectionPanel.Controls.Add(linkComboBox);
            AddField("Port", portTextBox, 110);
            AddField("Baud rate", baudComboBox, 80);
            AddField("Parity", parityComboBox, 70);
            AddField("Data bits", dataBitsComboBox, 45);
            AddField("Stop bits", stopBitsComboBox, 45);
            AddField("IP address", ipTextBox, 110);
            AddField("UDP/TCP port", ipPortTextBox, 60);
            AddField("Addresses", addressesTextBox, 70);
            AddField("Own device id", deviceIdTextBox, 50);
            AddField("LP variant", variantComboBox, 100);
            connectionPanel.Controls.Add(connectButton);
            connectionPanel.Controls.Add(disconnectButton);
            // The handler is attached before SelectedIndex is set, so setting index 0 runs
            // ShowLinkFields once and the fields start out matching Modbus RTU.
            linkComboBox.SelectedIndexChanged += (s, e) => ShowLinkFields();
            linkComboBox.SelectedIndex = 0;

            deviceList.Dock = DockStyle.Left;
            deviceList.Width = 260;
            deviceList.SelectedIndexChanged += (s, e) => OpenSelectedModule();
            modulePanel.Dock = DockStyle.Fill;
            modulePanel.AutoScroll = true;

            Controls.Add(modulePanel);
            Controls.Add(deviceList);
            Controls.Add(connectionPanel);
            Controls.Add(menu);
            Controls.Add(statusStrip1);
            MainMenuStrip = menu;

            scanWorker.WorkerReportsProgress = true;
            scanWorker.DoWork += ScanWorker_DoWork;
            // UserState is the Func built in ScanWorker_DoWork; calling it here, on the UI thread,
            // is what creates the tag and any controls it makes. A null state means nothing
            // answered at that address.
            scanWorker.ProgressChanged += (s, e) => { toolStripProgressBar1.Value = e.ProgressPercentage; if (e.UserState != null) AddModuleTag(((Func<ModuleTag>)e.UserState)()); };
            // e.Error is set when ScanWorker_DoWork throws, and its message replaces the count;
            // re-enabling Connect here ends the lock set in StartScan.
            scanWorker.RunWorkerCompleted += (s, e) => { toolStripProgressBar1.Value = 0; connectButton.Enabled = true; SetStatus(e.Error != null ? e.Error.Message : deviceList.Items.Count + " module(s) found"); };

            taskbarNotifier1 = new TaskbarNotifier();
            FormClosing += (s, e) => Disconnect();
            // The checker is created only once the window has loaded, not in the constructor.
            Load += (s, e) => checker = new softwareChecker();
        }

        private void AddField(string caption, Control field, int width)
        {
            Label label = new Label { Text = caption, AutoSize = true, Margin = new Padding(6, 7, 0, 0) };
            field.Width = width;
            fieldLabels[field] = label;
            connectionPanel.Controls.Add(label);
            connectionPanel.Controls.Add(field);
        }

        /// <summary>
        /// Shows only the fields that the chosen link reads and resets defaults on every change:
        /// port 47808 for BACnet/IP and 502 for the others, addresses 1-247 for RTU and 1
        /// otherwise, and for MS/TP 38400 baud and own device id 1. Typed values are lost when the
        /// link is switched.
        /// </summary>
        private void ShowLinkFields()
        {
            string link = (string)linkComboBox.SelectedItem;
            bool serial = link == LinkRtu || link == LinkMstp;
            bool ip = link == LinkTcp || link == LinkBacnetIp;
            SetFieldVisible(portTextBox, serial);
            SetFieldVisible(baudComboBox, serial);
            SetFieldVisible(parityComboBox, link == LinkRtu);
            SetFieldVisible(dataBitsComboBox, link == LinkRtu);
            SetFieldVisible(stopBitsComboBox, link == LinkRtu);
            SetFieldVisible(ipTextBox, ip);
            SetFieldVisible(ipPortTextBox, ip);
            SetFieldVisible(addressesTextBox, link == LinkRtu || link == LinkTcp);
            SetFieldVisible(deviceIdTextBox, link == LinkMstp);
            SetFieldVisible(variantComboBox, link != LinkUsb);
            ipPortTextBox.Text = link == LinkBacnetIp ? "47808" : "502";
            addressesTextBox.Text = link == LinkRtu ? "1-247" : "1";
            if (link == LinkMstp)
            {
                baudComboBox.Text = "38400";
                deviceIdTextBox.Text = "1";
            }
        }

        private void SetFieldVisible(Control field, bool visible)
        {
            field.Visible = visible;
            fieldLabels[field].Visible = visible;
        }

        private void SetStatus(string text)
        {
            toolStripStatusLabel1.Text = text;
        }

        /// <summary>
        /// Index 0 is "Automatic"; any other index means the user picked the module variant by hand
        /// instead of letting it be read from the device.
        /// </summary>
        private bool UseGivenSubtype
        {
            get { return variantComboBox.SelectedIndex > 0; }
        }

        private string VariantName
        {
            get { return UseGivenSubtype ? (string)variantComboBox.SelectedItem : ""; }
        }

        /// <summary>
        /// LP/CP/CP-VAV subtype number for a variant chosen by hand (register SUBTYPE).
        /// </summary>
        private int VariantSubtype
        {
            // Index 1 gives 0, "CP" gives 1 and "CP-VAV" gives 2; under "Automatic" it is -1,
            // which StartScan does not use.
            get { return variantComboBox.SelectedIndex - 1; }
        }

        #region Connect and find modules

        internal void Connect()
        {
            // Closing any earlier link and module first means the fields below only ever hold the
            // link being opened now.
            Disconnect();
            string link = (string)linkComboBox.SelectedItem;
            // Parse errors from the text fields (int.Parse, byte.Parse) and failed opens all end
            // in this catch, which logs, shows the message and leaves the window disconnected.
            try
            {
                switch (link)
                {
                    case LinkRtu: ConnectModbusRtu(); break;
                    case LinkTcp: ConnectModbusTcp(); break;
                    case LinkUsb: ConnectUsb(); break;
                    case LinkMstp: ConnectMstp(); break;
                    case LinkBacnetIp: ConnectBacnetIp(); break;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.LogErrorFile(ex.ToString());
                SetStatus(ex.Message);
                MessageBox.Show(ex.Message, "Connection", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Parses "first-last" or a single number into the addresses to scan, e.g. "1-247" gives 1,
        /// 2, ..., 247 and "5" gives only 5. A value over 255 or non-numeric text throws from
        /// byte.Parse, and first greater than last yields nothing, so the scan reports no progress
        /// and finds 0 modules.
        /// </summary>
        private IEnumerable<byte> Addresses()
        {
            string[] range = addressesTextBox.Text.Split('-');
            byte first = byte.Parse(range[0].Trim());
            byte last = range.Length > 1 ? byte.Parse(range[1].Trim()) : first;
            for (int a = first; a <= last; a++)
            {
                yield return (byte)a;
            }
        }

        private void ConnectModbusRtu()
        {
            modbus = new Modbus();
            // Index 1 is "2" in the stop bits list; every other index gives one stop bit.
            System.IO.Ports.StopBits stopBits = stopBitsComboBox.SelectedIndex == 1 ? System.IO.Ports.StopBits.Two : System.IO.Ports.StopBits.One;
            if (!modbus.Open(portTextBox.Text, int.Parse(baudComboBox.Text), (Parity)Enum.Parse(typeof(Parity), (string)parityComboBox.SelectedItem),
                int.Parse((string)dataBitsComboBox.SelectedItem), stopBits))
            {
                throw new Exception(modbus.modbusStatus);
            }
            // The lambdas capture this local rather than the field, so they keep the link they
            // were made for even after Disconnect sets modbus to null.
            Modbus mb = modbus;
            StartScan(Addresses().ToList(), (byte addr, ref short[] values, ushort start, ushort count) => mb.SendFc3(addr, start, count, ref values),
                (addr, type, subType) => new ModbusModuleTag(addr, type, mb, subType, 0, UseGivenSubtype));
        }

        private void ConnectModbusTcp()
        {
            tcp = new TCP();
            if (!tcp.Open(ipTextBox.Text, int.Parse(ipPortTextBox.Text)))
            {
                throw new Exception(tcp.tcpStatus);
            }
            // Captured as a local for the same reason as in ConnectModbusRtu: the delegates must
            // not follow the tcp field.
            TCP link = tcp;
            StartScan(Addresses().ToList(), (byte addr, ref short[] values, ushort start, ushort count) => link.SendFc3(addr, start, count, ref values),
                (addr, type, subType) => new TcpModuleTag(addr, type, link, subType, 0, UseGivenSubtype));
        }

        /// <summary>
        /// Fills values from count holding registers starting at start on the given address and
        /// returns false when the read fails; the scan treats false as "no module here".
        /// </summary>
        private delegate bool ReadRegisters(byte address, ref short[] values, ushort start, ushort count);

        /// <summary>
        /// Reads the module type (register 0, low byte) and, for the types that have one, the subtype (register 49) at each address.
        /// The tags, which create the module pages, are made on the UI thread.
        /// </summary>
        private void StartScan(List<byte> addresses, ReadRegisters read, Func<byte, byte, int, ModuleTag> makeTag)
        {
            // Stays disabled until RunWorkerCompleted, since RunWorkerAsync throws if the worker
            // is still busy.
            connectButton.Enabled = false;
            SetStatus("Scanning...");
            // The subtype argument is -1 under "Automatic", which tells ScanWorker_DoWork to read
            // it from the device instead.
            scanWorker.RunWorkerAsync(new object[] { addresses, read, makeTag, UseGivenSubtype ? VariantSubtype : -1 });
        }

        private void ScanWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread, so it only reads registers and passes a Func up; it builds
            // no tags or controls itself.
            object[] args = (object[])e.Argument;
            List<byte> addresses = (List<byte>)args[0];
            ReadRegisters read = (ReadRegisters)args[1];
            Func<byte, byte, int, ModuleTag> makeTag = (Func<byte, byte, int, ModuleTag>)args[2];
            int givenSubtype = (int)args[3];
            for (int i = 0; i < addresses.Count; i++)
            {
                byte addr = addresses[i];
                short[] values = new short[1];
                Func<ModuleTag> found = null;
                if (read(addr, ref values, 0, 1))
                {
                    // Only the low byte is the type, e.g. a register value of 0x0312 gives type
                    // 0x12.
                    byte type = (byte)(values[0] & 0xFF);
                    int subType = 0;
                    short[] sub = new short[1];
                    // A variant chosen by hand wins over the device's register; otherwise register
                    // 49 is read only for the FCU and eldaLio-B-LP types, and if that second read
                    // fails subType stays 0.
                    if (givenSubtype >= 0)
                    {
                        subType = givenSubtype;
                    }
                    else if ((type == ModuleFCU.getId() || type == Devices.GetDeviceId("eldaLio-B-LP")) && read(addr, ref sub, 49, 1))
                    {
                        // The cast through ushort keeps the register unsigned, e.g. a short of -1
                        // becomes 65535 rather than -1.
                        subType = (ushort)sub[0];
                    }
                    // addr, type and subType are declared inside the loop body, so each Func keeps
                    // the values of its own address.
                    found = () => makeTag(addr, type, subType);
                }
                // Progress is the share of addresses done, e.g. with 247 addresses the first
                // report is 1*100/247 = 0 and the last is 247*100/247 = 100; the division happens
                // only inside the loop, so an empty list never divides by zero.
                scanWorker.ReportProgress((i + 1) * 100 / addresses.Count, found);
            }
        }

        private void AddModuleTag(ModuleTag tag)
        {
            // A tag without a module is only reported in the status bar and never listed, so
            // OpenSelectedModule only sees tags that have one.
            if (tag.module != null)
            {
                deviceList.Items.Add(tag);
            }
            else
            {
                SetStatus("Unknown module type " + tag.Type);
            }
        }

        /// <summary>
        /// Opens the single USB device and picks a Module subclass for it by reflection. A class
        /// matches if it is concrete, its static getId returns the device's type byte, it has a
        /// constructor taking USB first with any further parameters optional, and either it has no
        /// getSubType, its getSubType equals the device subtype, or the device subtype is not
        /// FCU18's and the class is not ModuleFCU18.
        /// </summary>
        private void ConnectUsb()
        {
            usb = new USB();
            if (!usb.Open())
            {
                throw new Exception(usb.usbStatus);
            }
            ModuleTag tag = new ModuleTag();
            tag.Type = (short)usb.moduleType;
            // The first matching class in GetTypes order is used because of the break; if none
            // matches, tag.module stays null and AddModuleTag reports "Unknown module type" with
            // the device's type.
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsSubclassOf(typeof(Module))))
            {
                MethodInfo getId = type.GetMethod("getId");
                if (!type.IsAbstract && getId != null && (byte)getId.Invoke(null, null) == usb.moduleType && type.GetConstructors().Any(c => c.GetParameters().Length > 0 && c.GetParameters()[0].ParameterType == typeof(USB) && c.GetParameters().Skip(1).All(p => p.IsOptional))
                    && (type.GetMethod("getSubType") == null || (ushort)type.GetMethod("getSubType").Invoke(null, null) == usb.moduleSubtype
                        || (usb.moduleSubtype != ModuleFCU18.getSubtypeValue() && type != typeof(ModuleFCU18))))
                {
                    // the (USB) constructor where the class has one (Mono's binder would otherwise take (USB, bool = false))
                    tag.module = (Module)(type.GetConstructor(new[] { typeof(USB) }) != null ? Activator.CreateInstance(type, new object[] { usb })
                        : Activator.CreateInstance(type, BindingFlags.OptionalParamBinding | BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance, null, new object[] { usb }, null));
                    break;
                }
            }
            AddModuleTag(tag);
            SetStatus(usb.usbStatus);
        }

        private void ConnectMstp()
        {
            // The text is parsed before the settings check, so non-numeric baud or device id text
            // throws and is reported by Connect; problems the check finds are shown as a warning
            // and nothing is started.
            MSTPParameters parameters = new MSTPParameters { ComPort = portTextBox.Text, Baudrate = uint.Parse(baudComboBox.Text), SoftwareDeviceId = uint.Parse(deviceIdTextBox.Text) };
            string message = parameters.CheckTransmissionSettings();
            if (message != string.Empty)
            {
                SetStatus(message);
                MessageBox.Show(message, "BACnet MS/TP", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            StartBacnet(new BacnetClient(new BacnetMstpProtocolTransport(parameters.ComPort, (int)parameters.Baudrate, (byte)parameters.SoftwareDeviceId)));
        }

        private void ConnectBacnetIp()
        {
            uint port;
            // TryParse leaves port at 0 on bad text instead of throwing, so a bad port reaches
            // CheckTransmissionSettings rather than the catch in Connect.
            uint.TryParse(ipPortTextBox.Text, out port);
            IPParameters parameters = new IPParameters { IpAddress = ipTextBox.Text, Port = port };
            string message = parameters.CheckTransmissionSettings();
            if (message != string.Empty)
            {
                SetStatus(message);
                MessageBox.Show(message, "BACnet/IP", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            StartBacnet(new BacnetClient(new BacnetIpUdpProtocolTransport((int)parameters.Port, parameters.IpAddress)));
        }

        /// <summary>
        /// Starts the line, sends Who-Is and makes a tag of each device that answers with I-Am.
        /// </summary>
        private void StartBacnet(BacnetClient client)
        {
            bacnetClient = client;
            // Registering the line before Start and WhoIs means the line exists before any I-Am
            // answer can be looked up in Client_OnIam.
            bacnetLines[client] = new BacnetDeviceLine(client);
            client.OnIam += Client_OnIam;
            client.Start();
            client.WhoIs();
            SetStatus("Who-Is sent on " + client.Transport.Type);
        }

        /// <summary>
        /// Answers from clients not in bacnetLines, e.g. ones already removed by Disconnect, are
        /// dropped. The same address and device id pair is added only once per line, checked and
        /// added under the line's lock so two I-Am answers from one device cannot both get through.
        /// </summary>
        private void Client_OnIam(BacnetClient sender, BacnetAddress adr, uint deviceId, uint maxApdu, BacnetSegmentations segmentation, ushort vendorId)
        {
            BacnetDeviceLine line;
            if (!bacnetLines.TryGetValue(sender, out line))
            {
                return;
            }
            lock (line)
            {
                if (line.Devices.Any(d => d.Key.ToString() == adr.ToString() && d.Value == deviceId))
                {
                    return;
                }
                line.Devices.Add(new KeyValuePair<BacnetAddress, uint>(adr, deviceId));
            }
            // The model-name read waits for a reply, so it runs on a pool thread and does not hold
            // up the I-Am handler; if it fails or returns no value, the device is still added with
            // an empty model.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                IList<BacnetValue> values;
                string model = "";
                try
                {
                    if (sender.ReadPropertyRequest(adr, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, deviceId), BacnetPropertyIds.PROP_MODEL_NAME, out values, 0, uint.MaxValue) && values.Count > 0)
                    {
                        model = values[0].Value.ToString();
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.LogErrorFile(ex.ToString());
                }
                // AddBacnetDevice changes the list and status controls, so it is sent to the UI
                // thread with BeginInvoke.
                BeginInvoke((Action)(() => AddBacnetDevice(sender, adr, deviceId, model)));
            });
        }

        private void AddBacnetDevice(BacnetClient client, BacnetAddress adr, uint deviceId, string model)
        {
            BacNode node = new BacNode(adr, deviceId) { deviceName = model };
            if (model == "VAV14" || model == "VAV14IP")
            {
                vavDevices.Add(new KeyValuePair<BacnetClient, BacNode>(client, node));
                SetStatus(vavDevices.Count + " VAV14 controller(s) found: see VAV list");
                return;
            }
            // A variant picked by hand sets the type for every device on the line; otherwise the
            // model name reported by the device is used.
            byte type = Devices.GetDeviceId(UseGivenSubtype ? VariantName : model);
            if (client.Transport.Type == BacnetAddressTypes.MSTP)
            {
                AddModuleTag(new MSTPModuleTag(node, type, UseGivenSubtype ? VariantName : model, client, UseGivenSubtype));
            }
            else
            {
                AddModuleTag(new IPModuleTag(node, type, client, VariantName, UseGivenSubtype));
            }
        }

        /// <summary>
        /// Unsubscribing OnIam before disposing each client keeps late I-Am answers from reaching
        /// Client_OnIam; the module is closed first so its workers stop before the links they use
        /// are closed.
        /// </summary>
        private void Disconnect()
        {
            CloseModule();
            deviceList.Items.Clear();
            if (modbus != null) { modbus.Close(); modbus = null; }
            if (tcp != null) { tcp.Close(); tcp = null; }
            if (usb != null) { usb.Close(); usb = null; }
            foreach (BacnetClient client in bacnetLines.Keys)
            {
                client.OnIam -= Client_OnIam;
                client.Dispose();
            }
            bacnetLines.Clear();
            vavDevices.Clear();
            bacnetClient = null;
        }

        #endregion

        #region Module page

        private void OpenSelectedModule()
        {
            ModuleTag tag = deviceList.SelectedItem as ModuleTag;
            // Selecting the tag whose module is already open does nothing, so its page is not
            // rebuilt and its reading is not restarted.
            if (tag == null || tag.getModule() == openModule)
            {
                return;
            }
            CloseModule();
            openModule = tag.getModule();
            // The old page is removed in CloseModule before this one is added, so modulePanel
            // holds one page at a time, and reading starts only after the page is in place.
            Control page = openModule.GetControls();
            page.Dock = DockStyle.Fill;
            modulePanel.Controls.Add(page);
            openModule.StartReading();
            SetStatus(tag.ToString());
        }

        private void CloseModule()
        {
            // Stops the module's workers before its controls are removed from modulePanel and
            // before the reference is dropped.
            if (openModule != null)
            {
                openModule.StopWorkers();
                modulePanel.Controls.Clear();
                openModule = null;
            }
        }

        private void SaveConfiguration()
        {
            // Without an open module, Save and Load do nothing and show no dialog.
            if (openModule == null)
            {
                return;
            }
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Configuration (*.xml)|*.xml|All files|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    openModule.SaveToFile(dialog.FileName);
                    SetStatus("Saved " + dialog.FileName);
                }
            }
        }

        private void LoadConfiguration()
        {
            if (openModule == null)
            {
                return;
            }
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Configuration (*.xml)|*.xml|All files|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        openModule.LoadFromFile(dialog.FileName);
                        SetStatus("Loaded " + dialog.FileName);
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.LogErrorFile(ex.ToString());
                        SetStatus(ex.Message);
                        MessageBox.Show(ex.Message, "Load configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Changes the BACnet instance number of the selected device (0: ask for it) and finds the devices again.
        /// </summary>
        public bool ChangeDeviceBacnetId(bool silent, uint newId)
        {
            // Works only on a BACnet tag while a BACnet client is set; bacnetClient is the client
            // started last, which is the one the selected device was found on.
            ModuleTag tag = deviceList.SelectedItem as ModuleTag;
            if (tag == null || tag.BacnetAddress == null || bacnetClient == null)
            {
                return false;
            }
            // 0 means "ask the user", so a 0 passed in is never written directly; a 0 typed into
            // the box is accepted and written.
            if (newId == 0)
            {
                string text = tag.BacnetId.ToString();
                if (InputBox.ShowDialog("New BACnet device id", ref text) != DialogResult.OK)
                {
                    return false;
                }
                // Accepts 0 to 4194302; text that is not a number or is above that range is
                // refused, with a message unless silent.
                if (!uint.TryParse(text, out newId) || newId > 4194302)
                {
                    if (!silent)
                    {
                        MessageBox.Show("BACnet ID must be a number from 0 to 4194302.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }
            }
            bool written;
            try
            {
                // Writes the device object's identifier, addressed under its current id, with the
                // new instance number; a false result or an exception means the id was not
                // changed.
                written = bacnetClient.WritePropertyRequest(tag.BacnetAddress, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, tag.BacnetId), BacnetPropertyIds.PROP_OBJECT_IDENTIFIER,
                    new[] { new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_OBJECT_ID, new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, newId)) });
            }
            catch (Exception ex)
            {
                if (!silent)
                {
                    MessageBox.Show(ex.Message, "BACnet", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
            if (written)
            {
                // After a change the list and the line's seen devices are cleared so the
                // renumbered device's new I-Am answer is not dropped as a duplicate, then Who-Is
                // finds all devices again.
                CloseModule();
                deviceList.Items.Clear();
                bacnetLines[bacnetClient].Devices.Clear();
                bacnetClient.WhoIs();
            }
            SetStatus(written ? "BACnet id changed to " + newId : "BACnet id not changed");
            return written;
        }

        #endregion

        /// <summary>
        /// Opens the VAV list with the VAV14 controllers of the last BACnet discovery, numbered in the order they answered.
        /// </summary>
        private void OpenVavList()
        {
            List<IListable> rows = new List<IListable>();
            for (int i = 0; i < vavDevices.Count; i++)
            {
                BacNode node = vavDevices[i].Value;
                // VAV14IP models get the IP row type and all others the VAV14 row type; i + 1
                // numbers them from 1 in the order they answered.
                rows.Add(node.deviceName == "VAV14IP" ? new ModuleVAV14IP(node, vavDevices[i].Key, i + 1) : new ModuleVAV14(node, vavDevices[i].Key, i + 1));
            }
            new VavListWindow(rows).Show(this);
        }

        #region Firmware

        private void DownloadNewestFirmwares()
        {
            SetStatus("Downloading firmwares...");
            // The result arrives in FirmwaresDownloaded, and only the status bar reports success
            // or failure.
            new firmwareUpdater(FirmwaresDownloaded).check();
        }

        private void FirmwaresDownloaded(object sender, RunWorkerCompletedEventArgs e)
        {
            SetStatus(e.Error != null ? "Firmware download failed: " + e.Error.Message : "Firmware store updated");
        }

        #endregion
    }
}
