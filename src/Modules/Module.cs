using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.BACnet;
using System.Linq;
using System.Windows.Forms;
using MixConfigurator.Communication;

namespace MixConfigurator.Modules
{
    /// <summary>
    /// Base of every module page: the register maps, the link to the device (Modbus RTU, Modbus TCP, USB or BACnet),
    /// the read/write and online workers and the page helpers the module classes share.
    /// </summary>
    public abstract partial class Module
    {
        public enum RegisterSize { u16 = 0, s16, u32, s32, str, flt }

        public enum RegisterType { RO, RW }

        /// <summary>Unblocked = in step with the device (every other synchronised name is an alias of it),
        /// Changed = waiting to be written, Blocked = the user is editing it, a read leaves it alone.</summary>
        public enum RegisterStatus
        {
            Unblocked, Changed, Blocked,
            Idle = Unblocked, Ok = Unblocked, OK = Unblocked, Normal = Unblocked, Actual = Unblocked, Unchanged = Unblocked,
            Updated = Unblocked, Read = Unblocked, None = Unblocked, Free = Unblocked
        }

        public const RegisterStatus NoError = RegisterStatus.Unblocked;

        public static class ModuleRegAttribute
        {
            public static class StatusEnum
            {
                public const RegisterStatus Actual = RegisterStatus.Unblocked;
            }
        }

        /// <summary>The link the module is reached through. USART (0) is the serial Modbus RTU link; BACnet is BACnet MS/TP
        /// (BACNET and BAC are its other spellings), BACnetIP is BACnet/IP.</summary>
        public enum DeviceInterface { USART = 0, ModbusRTU = USART, USB, TCP, BACnet, BACNET = BACnet, BAC = BACnet, BACnetIP, None }

        public static class DEVICE_INTERFACE
        {
            public const DeviceInterface BACNET_ETH = DeviceInterface.BACnetIP;
        }

        public enum LoopId { READ_WRITE_ALL = 1 }

        /// <summary>Tab (register page) numbers of the pages laid out as measurements, communication, Ethernet settings.</summary>
        protected enum Page { Measurements = 0, Communication = 1, EthernetSettings = 2 }

        /// <summary>Number of Modbus TCP sockets an IP module serves at once.</summary>
        public const int FREE_MODBUS_TCP_SOCKETS_COUNTER = 4;

        public enum DamperCommand
        {
            DAMPER_COMMAND_UNKNOWN = 0, DAMPER_COMMAND_SET_AUTO, DAMPER_COMMAND_SET_FULL_OPEN, DAMPER_COMMAND_SET_FULL_CLOSE,
            DAMPER_COMMAND_SET_MAX_FLOW, DAMPER_COMMAND_SET_MIN_FLOW, DAMPER_COMMAND_SET_FLOW, DAMPER_COMMAND_SET_POSITION,
            DAMPER_COMMAND_SET_CALIBRATE
        }

        /// <summary>One register: a Modbus holding register (or two/more for u32, s32, flt, str), a BACnet property,
        /// or (Reg(true)) a value kept only in the tool.</summary>
        public struct Reg
        {
            public object value;
            public RegisterStatus status;
            public RegisterSize size;
            internal int page;
            internal ushort address;
            internal RegisterType type;
            internal bool isBacnet;
            internal bool isVirtual;
            /// <summary>Last constructor argument. What it meant is not evident from the modules (AAC20 passes false for every
            /// register, settings included); kept, not used.</summary>
            internal bool flag;
            internal BacnetObjectId objectId;
            internal BacnetPropertyIds property;

            public Reg(bool special)
            {
                value = null; status = RegisterStatus.Unblocked; size = RegisterSize.str; page = -1; address = 0;
                type = RegisterType.RW; isBacnet = false; isVirtual = true; flag = true;
                objectId = new BacnetObjectId(); property = BacnetPropertyIds.PROP_PRESENT_VALUE;
            }

            public Reg(int page, int address, RegisterSize size = RegisterSize.u16, RegisterType type = RegisterType.RW, object value = null, bool flag = true)
            {
                this.value = value; status = RegisterStatus.Unblocked; this.size = size; this.page = page;
                this.address = (ushort)address; this.type = type; isBacnet = false; isVirtual = false; this.flag = flag;
                objectId = new BacnetObjectId(); property = BacnetPropertyIds.PROP_PRESENT_VALUE;
            }

            public Reg(int page, ulong address, RegisterSize size = RegisterSize.u16, RegisterType type = RegisterType.RW, object value = null, bool flag = true)
                : this(page, (int)address, size, type, value, flag)
            {
            }

            public Reg(int page, BacnetObjectId objectId, BacnetPropertyIds property, RegisterType type, RegisterSize size = RegisterSize.u16, object value = null, bool flag = true)
            {
                this.value = value; status = RegisterStatus.Unblocked; this.size = size; this.page = page; address = 0;
                this.type = type; isBacnet = true; isVirtual = false; this.flag = flag;
                this.objectId = objectId; this.property = property;
            }
        }

        /// <summary>A setting read and written as text through the device console (".get KEY" / ".set KEY VALUE").</summary>
        public struct SpecialReg
        {
            public string value;
            public RegisterStatus status;
            internal int page;

            public SpecialReg(int page, string value = null)
            {
                this.page = page; this.value = value; status = RegisterStatus.Unblocked;
            }
        }

        protected const int DeviceInformationWidth = 450;
        protected const string DeviceVendorName = "eldaLio";

        protected Dictionary<string, Reg> registers = new Dictionary<string, Reg>();
        protected Dictionary<string, SpecialReg> specialRegisters = new Dictionary<string, SpecialReg>();
        protected Dictionary<string, Reg> bacnetSpecialRegisters = new Dictionary<string, Reg>();

        protected bool silentUpdate;
        protected int currentPage;
        protected CheckBox onlineSwitch;
        protected CheckBox sendModbusErrors;
        protected ReadWriteWorker readWriteWorker;
        protected BackgroundWorker onlineWorker;
        protected DeviceInterface devInterface;
        protected BacNode bacDevice;
        protected BacnetClient bacnetClient;
        protected string[] universalInputTemperatureUnits;

        private readonly Modbus modbus;
        private readonly TCP tcp;
        private readonly USB usb;
        private readonly byte address;

        protected Module(byte addr, Modbus mb) : this()
        {
            address = addr;
            modbus = mb;
            devInterface = DeviceInterface.USART;
        }

        protected Module(byte addr, TCP tcp) : this()
        {
            address = addr;
            this.tcp = tcp;
            devInterface = DeviceInterface.TCP;
        }

        protected Module(USB usb) : this()
        {
            this.usb = usb;
            devInterface = DeviceInterface.USB;
        }

        protected Module(BacNode node, BacnetClient comm) : this()
        {
            bacDevice = node;
            bacnetClient = comm;
            devInterface = comm != null && comm.Transport != null && comm.Transport.Type == BacnetAddressTypes.MSTP
                ? DeviceInterface.BACnet : DeviceInterface.BACnetIP;
        }

        protected Module()
        {
            devInterface = DeviceInterface.None;
            readWriteWorker = new ReadWriteWorker(this);
            onlineWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            onlineWorker.DoWork += OnlineWorker_DoWork;
            onlineWorker.RunWorkerCompleted += OnlineWorker_RunWorkerCompleted;
        }

        /// <summary>The firmware version of the device (MODULE_TYPE_VERSION high byte, or the BACnet firmware revision).</summary>
        protected Version firmwareVersion
        {
            get { return GetFirmwareVersion(); }
        }

        public abstract string getName();

        /// <summary>Controls → registers (values only; edited controls mark their registers Changed themselves).</summary>
        protected virtual void readControls()
        {
        }

        /// <summary>Registers → controls after an online read of one page; registers not in step are left alone.</summary>
        protected virtual void updateControls(int pageId)
        {
        }

        /// <summary>Registers → controls after a full read, page by page.</summary>
        protected virtual void updateControlsPageByPage(int page)
        {
        }

        /// <summary>Registers → controls after a configuration file was loaded. fileLoadedFromModbusDevice tells whether the
        /// file was saved from a module reached over Modbus (RTU/TCP/USB) rather than over BACnet. Unless a module shows files
        /// itself, the page is shown as after a full read, with the loaded values in the types a read gives.</summary>
        protected virtual void updateControlsWithDataFromFile(bool fileLoadedFromModbusDevice, int page)
        {
            foreach (string name in registers.Keys.Where(n => registers[n].page == page).ToList())
            {
                Reg reg = registers[name];
                reg.value = Typed(reg, reg.value);
                registers[name] = reg;
            }
            updateControlsPageByPage(page);
        }

        protected virtual void OnCreateModule()
        {
        }

        /// <summary>True while a read, a write or the online loop is running.</summary>
        public bool IsBusy
        {
            get { return readWriteWorker.IsBusy || onlineWorker.IsBusy; }
        }

        /// <summary>Result of the last read or write ("Read successful", or what went wrong).</summary>
        public string Status { get; private set; }

        /// <summary>Raised on the UI thread when a read or a write started by StartReading/WriteToDevice has ended.</summary>
        public event EventHandler OperationCompleted;

        /// <summary>Reads every page of the device and shows it; then goes on polling if the online switch is on.</summary>
        public void StartReading()
        {
            if (!readWriteWorker.IsBusy)
                readWriteWorker.RunWorkerAsync();
        }

        /// <summary>Takes the controls into the registers, writes what changed and reads the device back.</summary>
        public void WriteToDevice()
        {
            if (!readWriteWorker.IsBusy)
                readWriteWorker.RunWorkerAsync((int)LoopId.READ_WRITE_ALL);
        }

        /// <summary>Stops the online loop and any running read/write (on page close or disconnect); does not wait.</summary>
        public void StopWorkers()
        {
            onlineRestart = false;
            onlineActive = false;
            if (onlineSwitch != null && onlineSwitch.Checked)
                onlineSwitch.Checked = false;
            if (onlineWorker.IsBusy)
                onlineWorker.CancelAsync();
            if (readWriteWorker.IsBusy)
                readWriteWorker.CancelAsync();
        }
    }
}
