using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace MixConfigurator.Modules
{
    /// <summary>Configuration files: one "kind TAB name TAB value" line per register (R), console setting (S) and BACnet mirror
    /// (B), after a header naming the module and whether it was reached over Modbus or over BACnet.</summary>
    public abstract partial class Module
    {
        private const string FileHeader = "# MixConfigurator module configuration";

        /// <summary>Writes every writable or tool-only register (and every console setting and BACnet mirror) that has a value;
        /// read-only registers (measurements, counters, type) are not settings and stay out.</summary>
        public virtual void SaveToFile(string path)
        {
            var sb = new StringBuilder();
            sb.AppendLine(FileHeader);
            sb.AppendLine("module\t" + Escape(getName()));
            sb.AppendLine("link\t" + (IsBacnetLink ? "BACnet" : "Modbus"));
            foreach (var pair in registers)
                if (IsSetting(pair.Value) && pair.Value.value != null)
                    sb.AppendLine("R\t" + Escape(pair.Key) + "\t" + Escape(ToText(pair.Value.value)));
            foreach (var pair in specialRegisters)
                if (pair.Value.value != null)
                    sb.AppendLine("S\t" + Escape(pair.Key) + "\t" + Escape(pair.Value.value));
            foreach (var pair in bacnetSpecialRegisters)
                if (pair.Value.value != null)
                    sb.AppendLine("B\t" + Escape(pair.Key) + "\t" + Escape(ToText(pair.Value.value)));
            File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>Reads a file written by SaveToFile into the registers of this module (names it does not have, and console
        /// settings shown read-only such as the MAC address, are skipped); writable values become Changed. Then every page
        /// is shown through updateControlsWithDataFromFile.</summary>
        public virtual void LoadFromFile(string path)
        {
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            if (lines.Length == 0 || lines[0] != FileHeader)
                throw new InvalidDataException(path + " is not a MixConfigurator module configuration");
            bool fromModbus = true;
            Status = "Loaded " + Path.GetFileName(path);
            foreach (string line in lines.Skip(1))
            {
                string[] f = line.Split('\t');
                if (f.Length == 2 && f[0] == "link") fromModbus = f[1] != "BACnet";
                if (f.Length != 3) continue;
                string name = Unescape(f[1]), text = Unescape(f[2]);
                if (f[0] == "R" && registers.ContainsKey(name) && IsSetting(registers[name]))
                {
                    Reg reg = registers[name];
                    reg.value = FromText(reg, text);
                    reg.status = reg.isVirtual ? RegisterStatus.Unblocked : RegisterStatus.Changed;
                    registers[name] = reg;
                }
                else if (f[0] == "S" && specialRegisters.ContainsKey(name) && !(FindControl<TextBox>(name)?.ReadOnly ?? false))
                {
                    SpecialReg sr = specialRegisters[name];
                    sr.value = text;
                    sr.status = RegisterStatus.Changed;
                    specialRegisters[name] = sr;
                }
                else if (f[0] == "B" && bacnetSpecialRegisters.ContainsKey(name))
                {
                    Reg reg = bacnetSpecialRegisters[name];
                    reg.value = FromText(reg, text);
                    bacnetSpecialRegisters[name] = reg;
                }
            }
            var pages = registers.Values.Select(r => r.page).Concat(specialRegisters.Values.Select(s => s.page))
                .Where(p => p >= 0).Distinct().OrderBy(p => p);
            foreach (int page in pages)
            {
                silentUpdate = true;
                try
                {
                    updateControlsWithDataFromFile(fromModbus, page);
                }
                catch (Exception ex)
                {
                    ErrorLogger.LogErrorFile(ex.ToString());
                    Status = "Error showing page " + page + " of " + Path.GetFileName(path) + ": " + ex.Message;
                }
                finally
                {
                    silentUpdate = false;
                    pageShown = true;
                }
            }
        }

        private static bool IsSetting(Reg reg)
        {
            return reg.type == RegisterType.RW || reg.isVirtual;
        }

        private static string ToText(object value)
        {
            if (value is float) return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is double) return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>File text → the boxed type the modules' updateControlsWithDataFromFile unbox: int for u16, s16 and s32
        /// (float for a BACnet value with a fraction), uint for u32, float for flt, string for str; tool-only values are int
        /// when they are whole numbers, else text.</summary>
        private static object FromText(Reg reg, string text)
        {
            int i;
            if (reg.isVirtual)
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? (object)i : text;
            bool b;
            if (reg.isBacnet && bool.TryParse(text, out b)) return b;
            try
            {
                switch (reg.size)
                {
                    case RegisterSize.u32: return (uint)ToLong(text);
                    case RegisterSize.flt: return (float)ToDouble(text);
                    case RegisterSize.str: return text;
                    default: return reg.isBacnet && ToDouble(text) % 1 != 0 ? (object)(float)ToDouble(text) : (int)ToLong(text);
                }
            }
            catch (FormatException)
            {
                return text;
            }
        }

        private static string Escape(string s)
        {
            return (s ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'r' ? '\r' : c == 'n' ? '\n' : c);
            }
            return sb.ToString();
        }
    }
}
