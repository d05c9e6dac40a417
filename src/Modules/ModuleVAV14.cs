/*
 * Reads and writes configuration, setpoints and live values on one VAV14 controller over BACnet,
 * holding one object per device plus some list-view state. Each public getter picks a BACnet
 * object type and instance from the register enums and calls ReadFromDevice, which returns the
 * property as text or " " on failure; the getter then parses that text into its own return type,
 * with its own fallback value. Each setter wraps its value in a one-element BacnetValue array and
 * passes it to WriteToDevice. Both helpers update the shared status field, so status reflects the
 * last device exchange. Most device calls do nothing unless isBacnetModule is set, and only the
 * two BacNode constructors set it.
 */
using MixConfigurator.Settings;
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.IO.BACnet;
using MixConfigurator.Communication;
using System.Globalization;

namespace MixConfigurator.Modules
{
    /// <summary>
    /// Plays the VAV14 role in the module hierarchy and the IListable list. On the Modbus, USB and
    /// TCP paths it keeps the base class's transport but drives no device, because every gated
    /// method falls back to its default value.
    /// </summary>
    public class ModuleVAV14 : Module, IListable
    {
        #region Variables
        protected bool isBacNetSlave = false;
        protected bool isIpModule = false;
        /// <summary>
        /// Gate for nearly every device call below. When false, getters return their fallbacks
        /// ("Unknown", "0.0", -1, null, int.MaxValue or 95) and setters return false or do nothing.
        /// </summary>
        protected bool isBacnetModule = false;
        /// <summary>
        /// Copied from the node's device_id by one BacNode constructor. The methods in this class
        /// address the device through bacDevice.device_id instead.
        /// </summary>
        protected uint bacnetId = 0;
        /// <summary>
        /// "Unknown" marks a name that has not been read yet, and " " marks a read that failed in
        /// ReadFromDevice. getName and GetName treat both as a reason to read again, so a failed
        /// read is retried on the next call instead of being kept.
        /// </summary>
        protected string name = "Unknown";
        /// <summary>
        /// "0.0" means not yet read and " " means the last read failed. GetSWVersion re-reads in
        /// both cases, and ReadStatus overwrites the value on every call.
        /// </summary>
        protected string swVersion = "0.0";
        /// <summary>
        /// List selection flag kept only in memory. SetChecked and IsChecked never talk to the
        /// device.
        /// </summary>
        protected bool isChecked = false;
        /// <summary>
        /// Second in-memory selection flag, handled through SetBalChecked and IsBalChecked. Like
        /// isChecked, it causes no device traffic.
        /// </summary>
        protected bool isBalChecked = false;
        /// <summary>
        /// Same lazy-read scheme as name: "Unknown" or " " makes GetVendor query the device again.
        /// </summary>
        protected string vendor = "Unknown";
        /// <summary>
        /// Set by the positional BacNode constructor and SetPosition. This class stores it and
        /// returns it, but uses it for nothing else.
        /// </summary>
        protected int position;
        /// <summary>
        /// Text of the last exchange: "OK" or "DOWN" after reads, "No response" or "OK" after
        /// failed writes. Only the positional BacNode constructor gives it a starting value before
        /// any device call.
        /// </summary>
        protected string status;
        protected int retries;
        #endregion

        /// <summary>
        /// Modbus-addressed module. Both BACnet flags stay false, so the gated methods here only
        /// return fallbacks.
        /// </summary>
        public ModuleVAV14(byte addr, Modbus mb)
            : base(addr, mb)
        {
        }

        /// <summary>
        /// USB module. A call that passes only a USB argument binds here rather than to the
        /// overload with the optional ipModule, because C# prefers the candidate that needs no
        /// default arguments.
        /// </summary>
        public ModuleVAV14(USB usb)
            : base(usb)
        {
        }

        /// <summary>
        /// TCP module with a bus address. Calls without the third argument bind here, so isIpModule
        /// stays false.
        /// </summary>
        public ModuleVAV14(byte addr, TCP tcp)
            : base(addr, tcp)
        {
        }

        /// <summary>
        /// Reached only when ipModule is passed explicitly. Otherwise the one-parameter USB
        /// constructor wins overload resolution.
        /// </summary>
        public ModuleVAV14(USB usb, bool ipModule = false)
            : base(usb)
        {
            this.isIpModule = ipModule;
        }

        /// <summary>
        /// Reached only when ipModule is passed explicitly. It records the flag but leaves the
        /// BACnet flags false.
        /// </summary>
        public ModuleVAV14(byte addr, TCP tcp, bool ipModule = false)
            : base(addr, tcp)
        {
            this.isIpModule = ipModule;
        }

        /// <summary>
        /// BACnet module built from a discovered node. It enables the gated device calls, copies
        /// the node's device_id into bacnetId, and lets the caller choose the IP flag, which
        /// defaults to false.
        /// </summary>
        public ModuleVAV14(BacNode type, BacnetClient comm, bool ipModule = false)
            : base(type, comm)
        {
            this.isIpModule = ipModule;
            this.isBacnetModule = true;
            this.bacnetId = type.device_id;
        }

        /// <summary>
        /// BACnet module for a positioned list entry. It always counts as IP and BACnet, and starts
        /// with status "OK" before any exchange.
        /// </summary>
        public ModuleVAV14(BacNode bac, BacnetClient comm, int pos)
            : base(bac, comm)
        {
            this.isIpModule = true;
            this.isBacnetModule = true;
            this.position = pos;
            this.status = "OK";
        }

        #region IListable Members

        /// <summary>
        /// Fetches the device's object name on first use and caches it in name. A failed read
        /// stores " ", which makes the next call try again; a module that is not BACnet keeps
        /// "Unknown" for good.
        /// </summary>
        public override string getName()
        {
            if (this.name == "Unknown" || this.name == " ")
            {
                if (isBacnetModule)
                {
                    // The device object's instance number is the device id itself, so this reads
                    // PROP_OBJECT_NAME of the device object.
                    this.name = this.ReadFromDevice(BacnetObjectTypes.OBJECT_DEVICE, bacDevice.device_id,
                        BacnetPropertyIds.PROP_OBJECT_NAME);
                }
            }

            return this.name;
        }

        /// <summary>
        /// Same lazy read as getName, working on the same cached name field. A name fetched by
        /// either method is therefore seen by both.
        /// </summary>
        public string GetName()
        {
            if (this.name == "Unknown" || this.name == " ")
            {
                if (isBacnetModule)
                {
                    this.name = this.ReadFromDevice(BacnetObjectTypes.OBJECT_DEVICE, bacDevice.device_id,
                        BacnetPropertyIds.PROP_OBJECT_NAME);
                }
            }

            return this.name;
        }

        /// <summary>
        /// Fixed numeric type id for this module class, used without an instance.
        /// </summary>
        public static byte getId()
        {
            return 0;
        }
        /// <summary>
        /// Fixed type label for this module class. It does not change with the device's reported
        /// model or name.
        /// </summary>
        public static string getStaticString()
        {
            return "VAV14";
        }

        #endregion

        /// <summary>
        /// Empty override: switching pages changes no controls for this module.
        /// </summary>
        protected override void updateControlsPageByPage(int page)
        {

        }

        /// <summary>
        /// Empty override: no controls are refreshed for this module.
        /// </summary>
        protected override void updateControls(int pageId)
        {

        }

        /// <summary>
        /// Empty override: no control values are read back into the module.
        /// </summary>
        protected override void readControls()
        {

        }


        /// <summary>
        /// Formats the base class's BACnet address of the device as IP text. No request goes to the
        /// device.
        /// </summary>
        public String GetMacAddress()
        {
            return this.bacDevice.adr.ToString(BacnetAddressTypes.IP);
        }

        /// <summary>
        /// Returns the in-memory selection flag only.
        /// </summary>
        public bool IsChecked()
        {
            return this.isChecked;
        }

        public void SetChecked(bool check)
        {
            this.isChecked = check;
        }

        public bool IsBalChecked()
        {
            return this.isBalChecked;
        }

        public void SetBalChecked(bool check)
        {
            this.isBalChecked = check;
        }

        /// <summary>
        /// Taken from bacDevice, not from bacnetId, and involves no network request.
        /// </summary>
        public uint GetDeviceId()
        {
            return this.bacDevice.device_id;
        }

        /// <summary>
        /// Returns the cached status without contacting the device. Call ReadStatus to refresh it.
        /// </summary>
        public string GetStatus()
        {
            return this.status;
        }

        /// <summary>
        /// Refreshes status as a side effect: the version read sets status to "OK" or "DOWN" inside
        /// ReadFromDevice. It also always overwrites swVersion, so a failed read leaves " " there
        /// and makes GetSWVersion retry. For a module that is not BACnet it returns the stored
        /// status unchanged.
        /// </summary>
        public string ReadStatus()
        {

            if (isBacnetModule)
            {
                this.swVersion = this.ReadFromDevice(BacnetObjectTypes.OBJECT_DEVICE, bacDevice.device_id,
                    BacnetPropertyIds.PROP_APPLICATION_SOFTWARE_VERSION);
            }

            return this.status;
        }

        /// <summary>
        /// Lazy read like getName, with "0.0" as the not-yet-read marker. Example: if the first
        /// read fails, swVersion becomes " ", the method returns " ", and the next call queries
        /// again.
        /// </summary>
        public string GetSWVersion()
        {
            if (this.swVersion == "0.0" || this.swVersion == " ")
            {
                if (isBacnetModule)
                {
                    this.swVersion = this.ReadFromDevice(BacnetObjectTypes.OBJECT_DEVICE, bacDevice.device_id,
                        BacnetPropertyIds.PROP_APPLICATION_SOFTWARE_VERSION);
                }
            }
            return this.swVersion;
        }

        #region BACnet Specific Parameters
        /// <summary>
        /// Returns the write result, or false for a module that is not BACnet. Exceptions from
        /// WriteToDevice are not caught here and reach the caller.
        /// </summary>
        public bool SetMeasuredFlow(float flow)
        {
            if (isBacnetModule)
            {
                BacnetValue[] bac_value = new BacnetValue[1];
                // The float is turned into text and parsed back in the current culture before
                // being wrapped as a BACnet REAL.
                bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL, float.Parse(flow.ToString()));
                return WriteToDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                    (uint)SANAnalogValueBacnetRegisters.MEASURED_FLOW, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
            }
            return false;
        }

        /// <summary>
        /// Returns -1 when the module is not BACnet, when the read fails (" " does not parse), or
        /// when anything throws. Parsing uses the current culture, the same culture in which
        /// ReadFromDevice formatted the value.
        /// </summary>
        public float GetMeasuredFlow()
        {
            if (isBacnetModule)
            {
                try
                {
                    string resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)SANAnalogValueBacnetRegisters.MEASURED_FLOW,
                            BacnetPropertyIds.PROP_PRESENT_VALUE);
                    float result;
                    // On success the text is parsed a second time with float.Parse, which gives
                    // the same number as TryParse.
                    if (float.TryParse(resVal, out result))
                        return float.Parse(resVal);
                }
                catch
                {
                    return (float)-1;
                }
            }
            return (float)-1;
        }


        /// <summary>
        /// Reads the present value of the analog output whose instance is the DAMPER register. It
        /// returns null instead of a number when the module is not BACnet, the read fails, or the
        /// text does not parse.
        /// </summary>
        public float? GetDamper()
        {
            if (isBacnetModule)
            {
                try
                {
                    string resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT, (uint)SANAnalogValueBacnetRegisters.DAMPER,
                            BacnetPropertyIds.PROP_PRESENT_VALUE);
                    float result;
                    if (float.TryParse(resVal, out result))
                        return float.Parse(resVal);
                }
                catch
                {
                    return default(float?);
                }
            }
            return default(float?);
        }

        /// <summary>
        /// Sets the damper.
        /// </summary>
        /// <param name="damper">The damper value.</param>
        public void SetDamper(float damper)
        {
            // No result is returned: a false from WriteToDevice is dropped, and its exceptions
            // reach the caller. The value round-trips through text before being sent as a REAL.
            if (isBacnetModule)
            {
                BacnetValue[] bac_value = new BacnetValue[1];
                bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL, float.Parse(damper.ToString()));
                WriteToDevice(BacnetObjectTypes.OBJECT_ANALOG_OUTPUT,
                    (uint)SANAnalogValueBacnetRegisters.DAMPER, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
            }
        }

        /// <summary>
        /// Lazy read of the vendor name, cached like name. If the read throws, the cached value
        /// ("Unknown" or " ") is returned and the next call tries again.
        /// </summary>
        public string GetVendor()
        {
            if (this.vendor == "Unknown" || this.vendor == " ")
            {
                if (this.isBacnetModule)
                {
                    try
                    {
                        this.vendor = this.ReadFromDevice(BacnetObjectTypes.OBJECT_DEVICE, bacDevice.device_id,
                            BacnetPropertyIds.PROP_VENDOR_NAME);
                    }
                    catch
                    {
                        return this.vendor;
                    }
                }
            }
            return this.vendor;
        }

        /// <summary>
        /// Comes from bacDevice's deviceName without a network read. It can differ from the object
        /// name that getName fetches.
        /// </summary>
        public string GetModel()
        {
            return this.bacDevice.deviceName;
        }

        public int GetPosition()
        {
            return this.position;
        }

        public void SetPosition(int pos)
        {
            this.position = pos;
        }

        /// <summary>
        /// Reads the damper command multi-state value and maps it to a display label. If the read
        /// fails, the text is " " and does not parse, so mode stays DAMPER_COMMAND_UNKNOWN and
        /// "Unknown" is returned.
        /// </summary>
        public string GetMode()
        {
            DamperCommand mode = DamperCommand.DAMPER_COMMAND_UNKNOWN;
            if (isBacnetModule)
            {
                short currentCommand;
                string command = this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE, (uint)SANMultiStateValueBacnetRegisters.DAMPER_COMMAND,
                        BacnetPropertyIds.PROP_PRESENT_VALUE);
                // The upper bound keeps values above 8 out of the enum cast. A negative number
                // passes the test and casts to a value that no case matches, so it also ends in
                // "Unknown".
                if (short.TryParse(command, out currentCommand) && currentCommand <= 8)
                    mode = (DamperCommand)currentCommand;
            }


            // Only the eight named commands get labels. Any other enum value, including the
            // initial unknown one, falls to default.
            switch (mode)
            {
                case DamperCommand.DAMPER_COMMAND_SET_AUTO:
                    return "Auto";
                case DamperCommand.DAMPER_COMMAND_SET_FULL_OPEN:
                    return "Full open";
                case DamperCommand.DAMPER_COMMAND_SET_FULL_CLOSE:
                    return "Full close";
                case DamperCommand.DAMPER_COMMAND_SET_MAX_FLOW:
                    return "Max flow";
                case DamperCommand.DAMPER_COMMAND_SET_MIN_FLOW:
                    return "Min flow";
                case DamperCommand.DAMPER_COMMAND_SET_FLOW:
                    return "User flow";
                case DamperCommand.DAMPER_COMMAND_SET_POSITION:
                    return "User position";
                case DamperCommand.DAMPER_COMMAND_SET_CALIBRATE:
                    return "Calibrate";
                default:
                    return "Unknown";
            }


        }

        /// <summary>
        /// Writes the command first, as an unsigned integer into the damper command multi-state
        /// value. The optional value is sent only for the flow and position commands and is ignored
        /// for the others. Write results are not checked. If the command write throws, the
        /// exception leaves the method before any setpoint is written.
        /// </summary>
        public void SetMode(DamperCommand command, float? value)
        {
            if (isBacnetModule)
            {
                BacnetValue[] bac_value = new BacnetValue[1];
                bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, (uint)command);
                WriteToDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                    (uint)SANMultiStateValueBacnetRegisters.DAMPER_COMMAND, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);

                // With a flow command, for example SetMode(DAMPER_COMMAND_SET_FLOW, 250f), 250
                // goes to FLOW_SETPOINT as a REAL. With a null value only the command is written.
                if (command == DamperCommand.DAMPER_COMMAND_SET_FLOW && value.HasValue)
                {
                    bac_value = new BacnetValue[1];
                    bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL, (float)value);
                    WriteToDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                        (uint)SANAnalogValueBacnetRegisters.FLOW_SETPOINT, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                }

                // A position command writes its value to POSITION_SETPOINT instead. The two
                // branches are exclusive because command matches at most one of them.
                if (command == DamperCommand.DAMPER_COMMAND_SET_POSITION && value.HasValue)
                {
                    bac_value = new BacnetValue[1];
                    bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL, (float)value);
                    WriteToDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                        (uint)SANAnalogValueBacnetRegisters.POSITION_SETPOINT, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                }
            }
        }

        /// <summary>
        /// Routes one configuration parameter to its BACnet object. Choice parameters go to
        /// multi-state values as unsigned integers, on/off parameters go to binary objects as
        /// enumerated values, and ranges and setpoints go to analog values as REALs. A parameter
        /// with no case, or a module that is not BACnet, gives false. Exceptions from WriteToDevice
        /// are not caught and reach the caller.
        /// </summary>
        public bool SetConfigPrameter(global::MixConfigurator.Settings.ConfigParameters parameter, float value)
        {
            BacnetValue[] bac_value = new BacnetValue[1];
            if (isBacnetModule)
            {
                switch (parameter)
                {
                    case Settings.ConfigParameters.ReheaterType:
                        // The float cast to uint drops the fraction: 2.7f is written as 2.
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, (uint)value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                            (uint)SANMultiStateValueBacnetRegisters.CONFIG_REHEATER_TYPE, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.PerimeterType:
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, (uint)value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                            (uint)SANMultiStateValueBacnetRegisters.CONFIG_PERIMETER_TYPE, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.FanType:
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, (uint)value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                            (uint)SANMultiStateValueBacnetRegisters.CONFIG_FAN_TYPE, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.U1DischargeTemperatureType:
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, (uint)value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                            (uint)SANMultiStateValueBacnetRegisters.CONFIG_DISCHARGE_TEMP, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.U2SpaceTemperatureType:
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, (uint)value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                            (uint)SANMultiStateValueBacnetRegisters.CONFIG_SPACE_TEMP, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.OccupancyContactType:
                        // Binary objects take an enumerated value, normally 0 or 1. The cast
                        // truncates, so 0.9f is sent as 0.
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, (uint)value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                            (uint)SANBinaryValueBacnetRegisters.OCCUPANCY_CONTACT_TYPE, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.WindowContactType:
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, (uint)value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                            (uint)SANBinaryValueBacnetRegisters.WINDOW_CONTACT_TYPE, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.DeviceType:
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, (uint)value);
                        // DeviceType is stored in the CONFIG_INCLUDE_HEATER binary value.
                        // GetConfigPrameter reads it back from the same object.
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                            (uint)SANBinaryValueBacnetRegisters.CONFIG_INCLUDE_HEATER, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.DualHeat:
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, (uint)value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                            (uint)SANBinaryValueBacnetRegisters.CONFIG_DUAL_HEATING, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.Airflow:
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, (uint)value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                            (uint)SANBinaryValueBacnetRegisters.CONFIG_AIR_FLOW, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.SetpointOffsetRange:
                        // Analog parameters keep their fraction: 1.5f is written as 1.5.
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL, value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                            (uint)SANAnalogValueBacnetRegisters.SETPOINT_OFFSET_RANGE, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.MaxFlowSetpoint:
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL, value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                            (uint)SANAnalogValueBacnetRegisters.MAX_FLOW_SETPOINT, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.MinFlowSetpoint:
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL, value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                            (uint)SANAnalogValueBacnetRegisters.MIN_FLOW_SETPOINT, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.CO2Range:
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL, value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                            (uint)SANAnalogValueBacnetRegisters.CO2_RANGE, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    // Units lives in a binary output, not a binary value, in both this setter and
                    // the matching getter.
                    case Settings.ConfigParameters.Units:
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, (uint)value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_BINARY_OUTPUT,
                            (uint)SANBinaryOutputBacnetRegisters.UNIT_SETUP, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.HeaterPriority:
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, (uint)value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                            (uint)SANMultiStateValueBacnetRegisters.CONFIG_HEATER_PRIORITY, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.DamperDirection:
                        // Here the value goes through text in the current culture, so it must be a
                        // whole number: 1f formats as "1" and parses to 1, while 1.5f formats as
                        // "1.5" and uint.Parse throws a FormatException.
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, uint.Parse(value.ToString()));
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                            (uint)SANBinaryValueBacnetRegisters.CONFIG_DAMPER_DIR, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.SpaceTemperatureSource:
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, (uint)value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                            (uint)SANMultiStateValueBacnetRegisters.SPACE_TEMPERATURE_SOURCE, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.SetpointOffsetSource:
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, (uint)value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                            (uint)SANMultiStateValueBacnetRegisters.SETPOINT_OFFSET_SOURCE, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    case Settings.ConfigParameters.CO2Source:
                        bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, (uint)value);
                        return this.WriteToDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                            (uint)SANMultiStateValueBacnetRegisters.CO2_SOURCE, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                }
            }
            return false;
        }

        /// <summary>
        /// Reads one configuration parameter back as an int, with int.MaxValue as the "no value"
        /// result. That result comes back when the module is not BACnet, the parameter has no case,
        /// the text does not parse, or something throws. After a case's break, control leaves the
        /// try block and reaches the final return int.MaxValue.
        /// </summary>
        public int GetConfigPrameter(ConfigParameters parameter)
        {
            if (isBacnetModule)
            {
                try
                {
                    string resVal;
                    short result;
                    float floatResult;
                    switch (parameter)
                    {
                        case Settings.ConfigParameters.ReheaterType:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                    (uint)SANMultiStateValueBacnetRegisters.CONFIG_REHEATER_TYPE, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            // Multi-state text parses as a short; a failed read (" ") does not
                            // parse and ends in int.MaxValue.
                            if (short.TryParse(resVal, out result)) return result;
                            break;
                        case Settings.ConfigParameters.PerimeterType:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                    (uint)SANMultiStateValueBacnetRegisters.CONFIG_PERIMETER_TYPE, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            if (short.TryParse(resVal, out result)) return result;
                            break;
                        case Settings.ConfigParameters.FanType:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                    (uint)SANMultiStateValueBacnetRegisters.CONFIG_FAN_TYPE, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            if (short.TryParse(resVal, out result)) return result;
                            break;
                        case Settings.ConfigParameters.U1DischargeTemperatureType:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                    (uint)SANMultiStateValueBacnetRegisters.CONFIG_DISCHARGE_TEMP, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            if (short.TryParse(resVal, out result)) return result;
                            break;
                        case Settings.ConfigParameters.U2SpaceTemperatureType:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                    (uint)SANMultiStateValueBacnetRegisters.CONFIG_SPACE_TEMP, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            if (short.TryParse(resVal, out result)) return result;
                            break;
                        case Settings.ConfigParameters.OccupancyContactType:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                                    (uint)SANBinaryValueBacnetRegisters.OCCUPANCY_CONTACT_TYPE, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            // A binary present value may come back as a boolean name or a digit,
                            // so both spellings are accepted. Any other text, including " " after
                            // a failed read, falls through to int.MaxValue.
                            if (resVal == "False" || resVal == "0") return 0;
                            if (resVal == "True" || resVal == "1") return 1;
                            break;
                        case Settings.ConfigParameters.WindowContactType:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                                    (uint)SANBinaryValueBacnetRegisters.WINDOW_CONTACT_TYPE, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            if (resVal == "False" || resVal == "0") return 0;
                            if (resVal == "True" || resVal == "1") return 1;
                            break;
                        // MaxFlowSetpoint has no matching read for SetpointOffsetRange here;
                        // GetFloatConfigPrameter reads that one.
                        case Settings.ConfigParameters.MaxFlowSetpoint:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                    (uint)SANAnalogValueBacnetRegisters.MAX_FLOW_SETPOINT, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            // Analog setpoints are rounded to the nearest int with Math.Round,
                            // which uses banker's rounding: "123.6" becomes 124, "12.5" becomes 12
                            // and "13.5" becomes 14.
                            if (float.TryParse(resVal, out floatResult)) return (int)Math.Round(floatResult);
                            break;
                        case Settings.ConfigParameters.MinFlowSetpoint:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                    (uint)SANAnalogValueBacnetRegisters.MIN_FLOW_SETPOINT, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            if (float.TryParse(resVal, out floatResult)) return (int)Math.Round(floatResult);
                            break;
                        case Settings.ConfigParameters.CO2Range:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                    (uint)SANAnalogValueBacnetRegisters.CO2_RANGE, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            // CO2Range is parsed as a short even though it is an analog value.
                            // "2000" gives 2000, but text with a fraction such as "2000.5" does
                            // not parse and ends in int.MaxValue.
                            if (short.TryParse(resVal, out result)) return result;
                            break;
                        case Settings.ConfigParameters.Units:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_BINARY_OUTPUT,
                                    (uint)SANBinaryOutputBacnetRegisters.UNIT_SETUP, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            if (resVal == "False" || resVal == "0") return 0;
                            if (resVal == "True" || resVal == "1") return 1;
                            break;
                        case Settings.ConfigParameters.DeviceType:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                                    (uint)SANBinaryValueBacnetRegisters.CONFIG_INCLUDE_HEATER, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            if (resVal == "False" || resVal == "0") return 0;
                            if (resVal == "True" || resVal == "1") return 1;
                            break;
                        case Settings.ConfigParameters.HeaterPriority:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                    (uint)SANMultiStateValueBacnetRegisters.CONFIG_HEATER_PRIORITY, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            if (short.TryParse(resVal, out result)) return result;
                            break;
                        case Settings.ConfigParameters.DualHeat:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                                    (uint)SANBinaryValueBacnetRegisters.CONFIG_DUAL_HEATING, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            if (resVal == "False" || resVal == "0") return 0;
                            if (resVal == "True" || resVal == "1") return 1;
                            break;
                        case Settings.ConfigParameters.Airflow:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                                    (uint)SANBinaryValueBacnetRegisters.CONFIG_AIR_FLOW, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            if (resVal == "False" || resVal == "0") return 0;
                            if (resVal == "True" || resVal == "1") return 1;
                            break;
                        case Settings.ConfigParameters.DamperDirection:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                                    (uint)SANBinaryValueBacnetRegisters.CONFIG_DAMPER_DIR, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            if (resVal == "False" || resVal == "0") return 0;
                            if (resVal == "True" || resVal == "1") return 1;
                            break;
                        case Settings.ConfigParameters.SpaceTemperatureSource:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                    (uint)SANMultiStateValueBacnetRegisters.SPACE_TEMPERATURE_SOURCE, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            if (short.TryParse(resVal, out result)) return result;
                            break;
                        case Settings.ConfigParameters.SetpointOffsetSource:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                    (uint)SANMultiStateValueBacnetRegisters.SETPOINT_OFFSET_SOURCE, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            if (short.TryParse(resVal, out result)) return result;
                            break;
                        case Settings.ConfigParameters.CO2Source:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                    (uint)SANMultiStateValueBacnetRegisters.CO2_SOURCE, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            if (short.TryParse(resVal, out result)) return result;
                            break;
                        // Only the getter handles DeviceConfigurationSource. SetConfigPrameter has
                        // no case for it and returns false.
                        case Settings.ConfigParameters.DeviceConfigurationSource:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                                    (uint)SANBinaryValueBacnetRegisters.CONFIG_INFO_SOURCE, BacnetPropertyIds.PROP_PRESENT_VALUE);
                            if (resVal == "False" || resVal == "0") return 0;
                            if (resVal == "True" || resVal == "1") return 1;
                            break;
                        // Parameters with no case here, such as SetpointOffsetRange, return the
                        // sentinel at once without any read.
                        default:
                            return int.MaxValue;
                    }
                }
                catch
                {
                    return int.MaxValue;
                }
            }
            return int.MaxValue;
        }

        /// <summary>
        /// Handles SetpointOffsetRange only; every other parameter, a failed parse or a module that
        /// is not BACnet yields int.MaxValue converted to float, which is 2147483648f. Example: a
        /// device text "2,5" becomes "2.5" and parses to 2.5.
        /// </summary>
        public float GetFloatConfigPrameter(ConfigParameters parameter)
        {
            if (isBacnetModule)
            {
                try
                {
                    if (parameter == Settings.ConfigParameters.SetpointOffsetRange)
                    {
                        float result;
                        string resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                (uint)SANAnalogValueBacnetRegisters.SETPOINT_OFFSET_RANGE, BacnetPropertyIds.PROP_PRESENT_VALUE);
                        // Commas become dots and the text is parsed with the invariant culture, so
                        // "2,5" and "2.5" both give 2.5 whatever the current culture. An empty or
                        // " " text does not parse and falls through to the sentinel.
                        if (float.TryParse(resVal.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result)) return result;
                    }
                    else
                    {
                        return int.MaxValue;
                    }
                }
                catch
                {
                    return int.MaxValue;
                }
            }
            return int.MaxValue;
        }

        /// <summary>
        /// Writes one flow or fan setting as a REAL present value. The value is built before the
        /// module check, so it is formatted and parsed even when nothing is sent. Parameters with
        /// no case, for example ActualFlow, SetFlow and SetPosition, fall out of the switch and
        /// return false. Exceptions are passed on to the caller.
        /// </summary>
        public bool SetSettingParameter(SettingsParameters parameter, float value)
        {
            BacnetValue[] bac_value = new BacnetValue[1];
            // Round trip through current-culture text: 12.5f becomes "12.5" and parses back to
            // 12.5 before being wrapped.
            bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL, float.Parse(value.ToString()));
            if (isBacnetModule)
            {
                try
                {
                    switch (parameter)
                    {
                        case SettingsParameters.KFactor:
                            return WriteToDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                (uint)SANAnalogValueBacnetRegisters.K_FACTOR, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                        case SettingsParameters.MaxFlowCool:
                            // MaxFlowCool shares the MAX_FLOW_SETPOINT object with the
                            // configuration parameter MaxFlowSetpoint, so writing either one
                            // changes the other's read-back.
                            return WriteToDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                (uint)SANAnalogValueBacnetRegisters.MAX_FLOW_SETPOINT, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                        case SettingsParameters.MinFlowCool:
                            // MinFlowCool likewise shares MIN_FLOW_SETPOINT with the configuration
                            // parameter MinFlowSetpoint.
                            return WriteToDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                (uint)SANAnalogValueBacnetRegisters.MIN_FLOW_SETPOINT, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                        case SettingsParameters.MaxFlowHeat:
                            return WriteToDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                (uint)SANAnalogValueBacnetRegisters.MAX_FLOW_SETPOINT_HEAT, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                        case SettingsParameters.MinFlowHeat:
                            return WriteToDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                (uint)SANAnalogValueBacnetRegisters.MIN_FLOW_SETPOINT_HEAT, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                        case SettingsParameters.MinFlowStandby:
                            return WriteToDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                (uint)SANAnalogValueBacnetRegisters.MIN_FLOW_SETPOINT_STANDBY, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                        case SettingsParameters.MinFlowUnoccupied:
                            return WriteToDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                (uint)SANAnalogValueBacnetRegisters.MIN_FLOW_SETPOINT_UNOCCUPIED, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                        case SettingsParameters.FanStart:
                            return WriteToDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                (uint)SANAnalogValueBacnetRegisters.FAN_START_PROC, BacnetPropertyIds.PROP_PRESENT_VALUE, bac_value);
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads one setting as a nullable float. The switch only picks the object, and a single
        /// parse after it converts the text. The result is null when the module is not BACnet, the
        /// parameter has no case, the read fails, or the text does not parse.
        /// </summary>
        public float? GetSettingParameter(SettingsParameters parameter)
        {
            if (isBacnetModule)
            {
                try
                {
                    // Starts empty so the parse after the switch always has text to work on.
                    string resVal = "";
                    switch (parameter)
                    {
                        case SettingsParameters.KFactor:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)SANAnalogValueBacnetRegisters.K_FACTOR,
                                    BacnetPropertyIds.PROP_PRESENT_VALUE);
                            break;
                        case SettingsParameters.MaxFlowCool:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)SANAnalogValueBacnetRegisters.MAX_FLOW_SETPOINT,
                                    BacnetPropertyIds.PROP_PRESENT_VALUE);
                            break;
                        case SettingsParameters.MinFlowCool:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)SANAnalogValueBacnetRegisters.MIN_FLOW_SETPOINT,
                                    BacnetPropertyIds.PROP_PRESENT_VALUE);
                            break;
                        case SettingsParameters.MaxFlowHeat:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)SANAnalogValueBacnetRegisters.MAX_FLOW_SETPOINT_HEAT,
                                    BacnetPropertyIds.PROP_PRESENT_VALUE);
                            break;
                        case SettingsParameters.MinFlowHeat:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)SANAnalogValueBacnetRegisters.MIN_FLOW_SETPOINT_HEAT,
                                    BacnetPropertyIds.PROP_PRESENT_VALUE);
                            break;
                        case SettingsParameters.MinFlowStandby:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)SANAnalogValueBacnetRegisters.MIN_FLOW_SETPOINT_STANDBY,
                                    BacnetPropertyIds.PROP_PRESENT_VALUE);
                            break;
                        case SettingsParameters.MinFlowUnoccupied:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)SANAnalogValueBacnetRegisters.MIN_FLOW_SETPOINT_UNOCCUPIED,
                                    BacnetPropertyIds.PROP_PRESENT_VALUE);
                            break;
                        case SettingsParameters.FanStart:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)SANAnalogValueBacnetRegisters.FAN_START_PROC,
                                    BacnetPropertyIds.PROP_PRESENT_VALUE);
                            break;
                        case SettingsParameters.ActualFlow:
                            // ActualFlow is read from an analog input, with its instance number
                            // taken from the analog value register enum.
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)SANAnalogValueBacnetRegisters.ACTUAL_FLOW,
                                    BacnetPropertyIds.PROP_PRESENT_VALUE);
                            break;
                        case SettingsParameters.SetFlow:
                            // SetFlow and SetPosition read back the setpoints that SetMode writes
                            // for the flow and position commands.
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)SANAnalogValueBacnetRegisters.FLOW_SETPOINT,
                                    BacnetPropertyIds.PROP_PRESENT_VALUE);
                            break;
                        case SettingsParameters.SetPosition:
                            resVal = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)SANAnalogValueBacnetRegisters.POSITION_SETPOINT,
                                    BacnetPropertyIds.PROP_PRESENT_VALUE);
                            break;
                        default:
                            return default(float?);
                    }
                    float result;
                    // The parse uses the current culture. A failed read returns " ", which does
                    // not parse, so the method ends in null.
                    if (float.TryParse(resVal, out result))
                        return result;

                }
                catch (Exception e)
                {
                    // Exceptions are written to the error log by message before null is returned.
                    ErrorLogger.LogErrorFile(e.Message);
                    return default(float?);
                }
            }
            return default(float?);
        }
        #endregion
        /// <summary>
        /// The single read path for every getter. It asks for one property with invoke id 0 and
        /// array index uint.MaxValue, then returns the first returned value as text. On success
        /// status becomes "OK". A false result sets "DOWN" and returns " ", the marker the lazy
        /// getters test for. An empty result list throws at index 0 and is handled by the catch.
        /// </summary>
        private string ReadFromDevice(BacnetObjectTypes bacnetObjectId, uint id, BacnetPropertyIds propertyIds)
        {
            IList<BacnetValue> bacnetResult;

            try
            {
                if (!bacnetClient.ReadPropertyRequest(bacDevice.adr, new BacnetObjectId(bacnetObjectId, id),
                    propertyIds, out bacnetResult, 0, uint.MaxValue))
                {
                    this.status = "DOWN";
                    return " ";
                }
                this.status = "OK";
                return bacnetResult[0].Value.ToString();
            }
            catch (Exception e)
            {
                // An unknown-object error leaves status as it was, since the device did answer.
                // Any other exception marks the device "DOWN". Either way the caller gets " ".
                if (e.Message != "Error from device: ERROR_CLASS_OBJECT - ERROR_CODE_UNKNOWN_OBJECT")
                {
                    this.status = "DOWN";
                }
                return " ";
            }
        }

        /// <summary>
        /// The single write path. It sends the values with invoke id 0 and returns true on success
        /// without touching status. A false result sets "No response" and returns false. An
        /// exception first sets status from its message and is then thrown again, so callers
        /// without their own catch pass it on.
        /// </summary>
        private bool WriteToDevice(BacnetObjectTypes bacnetObjectId, uint id, BacnetPropertyIds propertyIds, IEnumerable<BacnetValue> value_list)
        {
            try
            {
                if (!bacnetClient.WritePropertyRequest(bacDevice.adr, new BacnetObjectId(bacnetObjectId, id), propertyIds, value_list, 0))
                {
                    this.status = "No response";
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                // An unknown-object error or a write-access-denied error still counts as an
                // answer, so status becomes "OK" even though the write failed. Each message must
                // match exactly, including the second one's leading space.
                if (e.Message == "Error from device: ERROR_CLASS_OBJECT - ERROR_CODE_UNKNOWN_OBJECT")
                {
                    this.status = "OK";
                }
                else if (e.Message == " Error from device: ERROR_CLASS_PROPERTY - ERROR_CODE_WRITE_ACCESS_DENIED")
                {
                    this.status = "OK";
                }
                else
                {
                    this.status = "No response";
                }
                throw e;
            }
        }

        /// <summary>
        /// Reads the position setpoint as a whole number without checking isBacnetModule. It
        /// returns -1 when the read fails or the text is not an integer in short range: "45" gives
        /// 45, while "45.5" and "40000" give -1.
        /// </summary>
        public short GetSetPosition()
        {
            string comm = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE, (uint)SANAnalogValueBacnetRegisters.POSITION_SETPOINT,
                    BacnetPropertyIds.PROP_PRESENT_VALUE);
            short res;
            if (short.TryParse(comm, out res))
                return short.Parse(comm);
            return -1;
        }

        /// <summary>
        /// Starts zeroing by writing enumerated 1 to the ZEROING binary value. There is no
        /// isBacnetModule check and no result check, and exceptions from WriteToDevice reach the
        /// caller.
        /// </summary>
        public void SetZeroing()
        {
            BacnetValue[] bac_value = new BacnetValue[1];
            bac_value[0] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, 1u);
            WriteToDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                (uint)SANBinaryValueBacnetRegisters.ZEROING,
                BacnetPropertyIds.PROP_PRESENT_VALUE,
                bac_value);
        }

        /// <summary>
        /// Reads the ZEROING binary value without checking isBacnetModule. It returns true with "1"
        /// giving result 1. Text that is not an unsigned integer, such as " " after a failed read
        /// or "True", returns false with result 0.
        /// </summary>
        public bool GetZeroing(out uint result)
        {
            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                    (uint)SANBinaryValueBacnetRegisters.ZEROING, BacnetPropertyIds.PROP_PRESENT_VALUE), out result))
            {
                return true;
            }
            result = 0;
            return false;
        }

        /// <summary>
        /// Reads the PROP_UNITS of the object behind a configuration parameter, using the same
        /// parameter-to-object mapping as the setter. The fixed value 95 is returned when the
        /// module is not BACnet, the parameter has no case (DeviceConfigurationSource included),
        /// the text is not an unsigned integer, or something throws.
        /// </summary>
        public uint GetConfigUnits(ConfigParameters parameter)
        {
            if (isBacnetModule)
            {
                try
                {
                    uint result;
                    switch (parameter)
                    {
                        case Settings.ConfigParameters.ReheaterType:
                            // After a failed parse the case breaks, leaves the try block and
                            // reaches the final return of 95.
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                (uint)SANMultiStateValueBacnetRegisters.CONFIG_REHEATER_TYPE, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.PerimeterType:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                (uint)SANMultiStateValueBacnetRegisters.CONFIG_PERIMETER_TYPE, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.FanType:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                (uint)SANMultiStateValueBacnetRegisters.CONFIG_FAN_TYPE, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.U1DischargeTemperatureType:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                (uint)SANMultiStateValueBacnetRegisters.CONFIG_DISCHARGE_TEMP, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.U2SpaceTemperatureType:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                (uint)SANMultiStateValueBacnetRegisters.CONFIG_SPACE_TEMP, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.OccupancyContactType:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                                (uint)SANBinaryValueBacnetRegisters.OCCUPANCY_CONTACT_TYPE, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.WindowContactType:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                                (uint)SANBinaryValueBacnetRegisters.WINDOW_CONTACT_TYPE, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        // SetpointOffsetRange has a units case here even though GetConfigPrameter
                        // does not read its value.
                        case Settings.ConfigParameters.SetpointOffsetRange:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                (uint)SANAnalogValueBacnetRegisters.SETPOINT_OFFSET_RANGE, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.MaxFlowSetpoint:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                (uint)SANAnalogValueBacnetRegisters.MAX_FLOW_SETPOINT, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.MinFlowSetpoint:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                (uint)SANAnalogValueBacnetRegisters.MIN_FLOW_SETPOINT, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.CO2Range:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                (uint)SANAnalogValueBacnetRegisters.CO2_RANGE, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.Units:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_BINARY_OUTPUT,
                                (uint)SANBinaryOutputBacnetRegisters.UNIT_SETUP, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.DeviceType:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                                (uint)SANBinaryValueBacnetRegisters.CONFIG_INCLUDE_HEATER, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.HeaterPriority:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                (uint)SANMultiStateValueBacnetRegisters.CONFIG_HEATER_PRIORITY, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.DualHeat:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                                (uint)SANBinaryValueBacnetRegisters.CONFIG_DUAL_HEATING, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.Airflow:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                                (uint)SANBinaryValueBacnetRegisters.CONFIG_AIR_FLOW, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.DamperDirection:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_BINARY_VALUE,
                                (uint)SANBinaryValueBacnetRegisters.CONFIG_DAMPER_DIR, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.SpaceTemperatureSource:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                (uint)SANMultiStateValueBacnetRegisters.SPACE_TEMPERATURE_SOURCE, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.SetpointOffsetSource:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                (uint)SANMultiStateValueBacnetRegisters.SETPOINT_OFFSET_SOURCE, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case Settings.ConfigParameters.CO2Source:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_MULTI_STATE_VALUE,
                                (uint)SANMultiStateValueBacnetRegisters.CO2_SOURCE, BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        default:
                            return 95;
                    }
                }
                catch
                {
                    return 95;
                }
            }
            return 95;
        }
        /// <summary>
        /// Settings counterpart of GetConfigUnits. It reads PROP_UNITS from the same objects
        /// GetSettingParameter uses and falls back to 95 in the same situations.
        /// </summary>
        public uint GetSettingUnits(SettingsParameters parameter)
        {
            if (isBacnetModule)
            {
                try
                {
                    uint result;
                    switch (parameter)
                    {
                        case SettingsParameters.KFactor:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                 (uint)SANAnalogValueBacnetRegisters.K_FACTOR,
                                   BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case SettingsParameters.MaxFlowCool:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                 (uint)SANAnalogValueBacnetRegisters.MAX_FLOW_SETPOINT,
                                   BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case SettingsParameters.MinFlowCool:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                 (uint)SANAnalogValueBacnetRegisters.MIN_FLOW_SETPOINT,
                                   BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case SettingsParameters.MaxFlowHeat:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                 (uint)SANAnalogValueBacnetRegisters.MAX_FLOW_SETPOINT_HEAT,
                                   BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case SettingsParameters.MinFlowHeat:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                 (uint)SANAnalogValueBacnetRegisters.MIN_FLOW_SETPOINT_HEAT,
                                   BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case SettingsParameters.MinFlowStandby:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                 (uint)SANAnalogValueBacnetRegisters.MIN_FLOW_SETPOINT_STANDBY,
                                   BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case SettingsParameters.MinFlowUnoccupied:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                 (uint)SANAnalogValueBacnetRegisters.MIN_FLOW_SETPOINT_UNOCCUPIED,
                                   BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case SettingsParameters.FanStart:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                 (uint)SANAnalogValueBacnetRegisters.FAN_START_PROC,
                                   BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case SettingsParameters.ActualFlow:
                            // The actual-flow units come from the analog input, matching where
                            // GetSettingParameter reads the flow value.
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_INPUT,
                                 (uint)SANAnalogValueBacnetRegisters.ACTUAL_FLOW,
                                   BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case SettingsParameters.SetFlow:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                 (uint)SANAnalogValueBacnetRegisters.FLOW_SETPOINT,
                                   BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        case SettingsParameters.SetPosition:
                            if (uint.TryParse(this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_VALUE,
                                 (uint)SANAnalogValueBacnetRegisters.POSITION_SETPOINT,
                                   BacnetPropertyIds.PROP_UNITS), out result))
                                return result;
                            break;
                        default:
                            return 95;
                    }
                }
                catch (Exception)
                {
                    return 95;
                }
            }
            return 95;
        }

        /// <summary>
        /// Reads the ASV analog input as a float. It returns -1 when the module is not BACnet,
        /// because the empty text does not parse, and also when the read fails and returns " ".
        /// Parsing uses the current culture.
        /// </summary>
        public float GetASV()
        {
            string res = string.Empty;
            if (isBacnetModule)
            {
                res = this.ReadFromDevice(BacnetObjectTypes.OBJECT_ANALOG_INPUT, (uint)SANAnalogValueBacnetRegisters.ASV,
                        BacnetPropertyIds.PROP_PRESENT_VALUE);
            }

            float result2;
            if (float.TryParse(res, out result2))
                return result2;
            return -1;
        }

    }

}
