using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.BACnet;
using System.Linq;
using System.Text;

namespace MixConfigurator.Modules
{
    /// <summary>Register transfer over the module's link: Modbus FC3/FC16 (RTU, TCP, USB), console .get/.set, BACnet properties.</summary>
    public abstract partial class Module
    {
        /// <summary>Registers a str register spans on Modbus (two characters each, high byte first).</summary>
        private const int StringRegisterCount = 16;

        private object LinkLock
        {
            get { return (object)modbus ?? (object)tcp ?? (object)usb ?? (object)bacnetClient ?? this; }
        }

        private bool IsBacnetLink
        {
            get { return bacnetClient != null; }
        }

        private string LinkStatus()
        {
            if (modbus != null) return modbus.modbusStatus;
            if (tcp != null) return tcp.tcpStatus;
            if (usb != null) return usb.usbStatus;
            return "no link";
        }

        private bool Fc3(ushort start, ushort count, short[] values)
        {
            lock (LinkLock)
            {
                if (modbus != null) return modbus.SendFc3(address, start, count, ref values);
                if (tcp != null) return tcp.SendFc3(address, start, count, ref values);
                if (usb != null) return usb.SendFc3(start, count, ref values);
            }
            return false;
        }

        private bool Fc16(ushort start, short[] values)
        {
            lock (LinkLock)
            {
                if (modbus != null) return modbus.SendFc16(address, start, (ushort)values.Length, values);
                if (tcp != null) return tcp.SendFc16(address, start, (ushort)values.Length, values);
                if (usb != null) return usb.SendFc16(start, (ushort)values.Length, values);
            }
            return false;
        }

        private string ConsoleGet(string key)
        {
            string text = null;
            lock (LinkLock)
            {
                if (modbus != null) text = modbus.FC_SFAR_CMD_CONSOLE_GET(address, key);
                else if (tcp != null) text = tcp.FC_SFAR_CMD_CONSOLE_GET(address, key);
                else if (usb != null) text = usb.FC_SFAR_CMD_CONSOLE_GET(key);
            }
            return text == null ? null : text.Trim('\0', ' ', '\r', '\n', '\t');
        }

        private bool ConsoleSet(string key, string value)
        {
            lock (LinkLock)
            {
                if (modbus != null) return modbus.FC_SFAR_CMD_CONSOLE_SET(address, key, value) != null;
                if (tcp != null) return tcp.FC_SFAR_CMD_CONSOLE_SET(address, key, value) != null;
                if (usb != null) return usb.FC_SFAR_CMD_CONSOLE_SET(key, value) != null;
            }
            return false;
        }

        private static int RegisterCount(RegisterSize size)
        {
            switch (size)
            {
                case RegisterSize.u32:
                case RegisterSize.s32:
                case RegisterSize.flt:
                    return 2;
                case RegisterSize.str:
                    return StringRegisterCount;
                default:
                    return 1;
            }
        }

        /// <summary>Modbus words → the boxed value the modules unbox: ushort, short, uint, int, float or string.
        /// 32-bit values are low word first (the word at the lower address holds the low 16 bits, as *_LO/*_HI pairs do).</summary>
        internal static object FromWords(RegisterSize size, short[] w)
        {
            uint u32 = (uint)(ushort)w[0] | (w.Length > 1 ? (uint)(ushort)w[1] << 16 : 0u);
            switch (size)
            {
                case RegisterSize.s16: return w[0];
                case RegisterSize.u32: return u32;
                case RegisterSize.s32: return (int)u32;
                case RegisterSize.flt: return BitConverter.ToSingle(BitConverter.GetBytes(u32), 0);
                case RegisterSize.str:
                    var sb = new StringBuilder();
                    foreach (short word in w)
                    {
                        char hi = (char)((ushort)word >> 8), lo = (char)(word & 0xFF);
                        if (hi == 0) break;
                        sb.Append(hi);
                        if (lo == 0) break;
                        sb.Append(lo);
                    }
                    return sb.ToString();
                default: return (ushort)w[0];
            }
        }

        /// <summary>A value (as the modules store it: number, numeric text or bool) → the Modbus words of the register.</summary>
        internal static short[] ToWords(RegisterSize size, object value)
        {
            switch (size)
            {
                case RegisterSize.u32:
                case RegisterSize.s32:
                case RegisterSize.flt:
                    uint u = size == RegisterSize.flt
                        ? BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToSingle(ToDouble(value))), 0)
                        : unchecked((uint)ToLong(value));
                    return new short[] { unchecked((short)(u & 0xFFFF)), unchecked((short)(u >> 16)) };
                case RegisterSize.str:
                    var words = new short[StringRegisterCount];
                    byte[] text = Encoding.ASCII.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");
                    for (int i = 0; i < text.Length && i < 2 * StringRegisterCount; i++)
                        words[i / 2] |= (short)(i % 2 == 0 ? text[i] << 8 : text[i]);
                    return words;
                default:
                    return new short[] { unchecked((short)ToLong(value)) };
            }
        }

        /// <summary>Number of a stored value: numbers, bools and numeric text ("12", "0x1F", "1.5", "True").</summary>
        internal static long ToLong(object value)
        {
            return (long)Math.Round(ToDouble(value));
        }

        internal static double ToDouble(object value)
        {
            if (value == null) return 0;
            if (value is bool) return (bool)value ? 1 : 0;
            string s = value as string;
            if (s == null) return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            s = s.Trim();
            bool b;
            if (bool.TryParse(s, out b)) return b ? 1 : 0;
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return Convert.ToInt64(s.Substring(2), 16);
            return double.Parse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>A value → the boxed type a read of this register gives (ushort, short, uint, int, float, string;
        /// a BACnet register keeps the type its last read gave). The value itself is returned when it does not convert.</summary>
        internal static object Typed(Reg reg, object value)
        {
            if (value == null || reg.isVirtual) return value;
            try
            {
                if (reg.isBacnet && reg.value != null && !(value.GetType() == reg.value.GetType()))
                {
                    if (reg.value is bool) return ToLong(value) != 0;
                    if (reg.value is string) return Convert.ToString(value, CultureInfo.InvariantCulture);
                    if (reg.value is float) return (float)ToDouble(value);
                    if (reg.value is double) return ToDouble(value);
                    if (reg.value is uint) return (uint)ToLong(value);
                    if (reg.value is int) return (int)ToLong(value);
                }
                if (reg.isBacnet && reg.value != null) return value;
                switch (reg.size)
                {
                    case RegisterSize.u16: return unchecked((ushort)ToLong(value));
                    case RegisterSize.s16: return unchecked((short)ToLong(value));
                    case RegisterSize.u32: return unchecked((uint)ToLong(value));
                    case RegisterSize.s32: return unchecked((int)ToLong(value));
                    case RegisterSize.flt: return (float)ToDouble(value);
                    default: return Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
                return value;
            }
        }

        /// <summary>Reads one register from the device into value (not stored). False and a Status on failure.</summary>
        private bool ReadRegister(string name, Reg reg, out object value)
        {
            value = null;
            if (reg.isBacnet)
            {
                if (!IsBacnetLink) return Fail("no BACnet link for " + name);
                IList<BacnetValue> values;
                try
                {
                    bool ok;
                    lock (LinkLock)
                        ok = bacnetClient.ReadPropertyRequest(bacDevice.adr, reg.objectId, reg.property, out values);
                    if (!ok || values == null || values.Count == 0)
                        return Fail("Error reading " + name);
                }
                catch (Exception ex)
                {
                    return Fail("Error reading " + name + ": " + ex.Message);
                }
                value = values[0].Value;
                return true;
            }
            short[] words = new short[RegisterCount(reg.size)];
            if (!Fc3(reg.address, (ushort)words.Length, words))
                return Fail("Error reading " + name + ": " + LinkStatus());
            value = FromWords(reg.size, words);
            return true;
        }

        /// <summary>Writes the register's value to the device.</summary>
        private bool WriteRegister(string name, Reg reg)
        {
            try
            {
                if (reg.isBacnet)
                {
                    if (!IsBacnetLink) return Fail("no BACnet link for " + name);
                    BacnetValue bv = ToBacnetValue(reg);
                    lock (LinkLock)
                    {
                        if (!bacnetClient.WritePropertyRequest(bacDevice.adr, reg.objectId, reg.property, new[] { bv }))
                            return Fail("Error writing " + name);
                    }
                    return true;
                }
                if (!Fc16(reg.address, ToWords(reg.size, reg.value)))
                    return Fail("Error writing " + name + ": " + LinkStatus());
                return true;
            }
            catch (Exception ex)
            {
                return Fail("Error writing " + name + ": " + ex.Message);
            }
        }

        /// <summary>The BACnet value of a register: the type of its last read, else REAL for flt, analog present values and COV increments,
        /// CHARACTER_STRING for str, ENUMERATED for binary objects, SIGNED_INT for s16/s32, UNSIGNED_INT otherwise.</summary>
        private static BacnetValue ToBacnetValue(Reg reg)
        {
            object v = Typed(reg, reg.value);
            if (v is bool) return new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_BOOLEAN, v);
            if (v is float || v is double) return new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL, Convert.ToSingle(v));
            BacnetObjectTypes t = reg.objectId.type;
            bool analog = t == BacnetObjectTypes.OBJECT_ANALOG_INPUT || t == BacnetObjectTypes.OBJECT_ANALOG_OUTPUT || t == BacnetObjectTypes.OBJECT_ANALOG_VALUE;
            bool binary = t == BacnetObjectTypes.OBJECT_BINARY_INPUT || t == BacnetObjectTypes.OBJECT_BINARY_OUTPUT || t == BacnetObjectTypes.OBJECT_BINARY_VALUE;
            bool presentValue = reg.property == BacnetPropertyIds.PROP_PRESENT_VALUE || reg.property == BacnetPropertyIds.PROP_RELINQUISH_DEFAULT
                || reg.property == BacnetPropertyIds.PROP_HIGH_LIMIT || reg.property == BacnetPropertyIds.PROP_LOW_LIMIT;
            if (reg.size == RegisterSize.flt || (analog && presentValue && !(v is string)) || reg.property == BacnetPropertyIds.PROP_COV_INCREMENT)
                return new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL, (float)ToDouble(v));
            if (reg.size == RegisterSize.str || v is string && !IsNumber((string)v))
            {
                string s = Convert.ToString(v, CultureInfo.InvariantCulture);
                bool b;
                if (bool.TryParse(s, out b)) return new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_BOOLEAN, b);
                return new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING, s);
            }
            if (binary && presentValue)
                return new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, (uint)ToLong(v));
            if (reg.size == RegisterSize.s16 || reg.size == RegisterSize.s32)
                return new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT, (int)ToLong(v));
            return new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, (uint)ToLong(v));
        }

        private static bool IsNumber(string s)
        {
            double d;
            return double.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        private bool Fail(string message)
        {
            Status = message;
            return false;
        }

        private bool IsTransferred(Reg reg)
        {
            return !reg.isVirtual && (reg.isBacnet ? IsBacnetLink : !IsBacnetLink);
        }

        /// <summary>Reads the registers (and console settings) of one page. Registers being edited (Blocked) or waiting to be
        /// written (Changed) keep their value. Stops at the first failure.</summary>
        protected bool ReadPage(int page)
        {
            lock (LinkLock)
            {
                foreach (string name in registers.Keys.ToList())
                {
                    Reg reg = registers[name];
                    if (reg.page != page || !IsTransferred(reg)) continue;
                    object value;
                    if (!ReadRegister(name, reg, out value)) return false;
                    reg = registers[name];
                    if (reg.status == RegisterStatus.Blocked || reg.status == RegisterStatus.Changed)
                    {
                        reg.value = Typed(reg, reg.value);
                    }
                    else
                    {
                        reg.value = value;
                        reg.status = RegisterStatus.Unblocked;
                    }
                    registers[name] = reg;
                }
                if (IsBacnetLink) return true;
                foreach (string key in specialRegisters.Keys.ToList())
                {
                    if (specialRegisters[key].page != page) continue;
                    string text = ConsoleGet(key);
                    if (text == null) return Fail("Error reading " + key + ": " + LinkStatus());
                    SpecialReg sr = specialRegisters[key];
                    if (sr.status == RegisterStatus.Blocked || sr.status == RegisterStatus.Changed) continue;
                    sr.value = text;
                    sr.status = RegisterStatus.Unblocked;
                    specialRegisters[key] = sr;
                }
                return true;
            }
        }

        /// <summary>Writes every register and console setting that is Changed; each written one is then in step.
        /// Read-only and tool-only registers just lose the mark. False if any write failed (those stay Changed).</summary>
        protected bool WriteChanged()
        {
            lock (LinkLock)
            {
                bool ok = true;
                foreach (string name in registers.Keys.ToList())
                {
                    Reg reg = registers[name];
                    if (reg.status != RegisterStatus.Changed) continue;
                    if (reg.type == RegisterType.RW && IsTransferred(reg) && reg.value != null)
                    {
                        reg.value = Typed(reg, reg.value);
                        registers[name] = reg;
                        if (!WriteRegister(name, reg)) { ok = false; continue; }
                    }
                    reg = registers[name];
                    reg.status = RegisterStatus.Unblocked;
                    registers[name] = reg;
                }
                if (!IsBacnetLink)
                {
                    foreach (string key in specialRegisters.Keys.ToList())
                    {
                        SpecialReg sr = specialRegisters[key];
                        if (sr.status != RegisterStatus.Changed || sr.value == null) continue;
                        if (!ConsoleSet(key, sr.value)) { ok = false; Fail("Error writing " + key + ": " + LinkStatus()); continue; }
                        sr = specialRegisters[key];
                        sr.status = RegisterStatus.Unblocked;
                        specialRegisters[key] = sr;
                    }
                }
                return ok;
            }
        }

        /// <summary>Writes one register now (a command), whatever its status; in step afterwards.</summary>
        protected bool writeCommandTo2D1B(string regKey)
        {
            Reg reg = registers[regKey];
            reg.value = Typed(reg, reg.value);
            if (!WriteRegister(regKey, reg)) return false;
            reg.status = RegisterStatus.Unblocked;
            registers[regKey] = reg;
            return true;
        }

        /// <summary>Pages that hold registers or console settings, in order.</summary>
        protected List<int> Pages()
        {
            return registers.Values.Where(r => !r.isVirtual).Select(r => r.page)
                .Concat(specialRegisters.Values.Select(s => s.page))
                .Where(p => p >= 0).Distinct().OrderBy(p => p).ToList();
        }

        private ushort ReadOne(string name, ushort addr)
        {
            short[] w = new short[1];
            return Fc3(addr, 1, w) ? (ushort)w[0] : (ushort)0;
        }

        /// <summary>Reads one holding register straight from the Modbus RTU link (0 on failure).</summary>
        protected ushort modbusReadRegisterValue(string name, ushort address)
        {
            if (modbus == null) throw new InvalidOperationException("not a Modbus RTU module");
            return ReadOne(name, address);
        }

        protected ushort tcpReadRegisterValue(string name, ushort address)
        {
            if (tcp == null) throw new InvalidOperationException("not a Modbus TCP module");
            return ReadOne(name, address);
        }

        protected ushort usbReadRegisterValue(string name, ushort address)
        {
            if (usb == null) throw new InvalidOperationException("not a USB module");
            return ReadOne(name, address);
        }
    }
}
