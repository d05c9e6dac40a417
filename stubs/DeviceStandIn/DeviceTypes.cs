// Part of the device stand-in (stubs/DeviceStandIn), which stands in for one eldaLio I/O module.
// Module names and type ids, copied from src/Devices.cs (GetDeviceId), plus the bootloader rule:
// a "-BOOT" / " BOOT" name or a bootloader id means the module is in bootloader mode.
using System.Collections.Generic;
using System.Linq;

namespace DeviceStandIn
{
    static class DeviceTypes
    {
        public static readonly KeyValuePair<string, byte>[] Names =
        {
            P("eldaLio-B-W0202", 80), P("eldaLio-B-12O-H", 88), P("eldaLio-B-12O-H-IP", 98),
            P("eldaLio-B-24I", 89), P("eldaLio-B-24I-IP", 99), P("eldaLio-B-8I", 81), P("eldaLio-B-4O-H", 82),
            P("eldaLio-B-4I4O-H", 83), P("eldaLio-B-8U", 84), P("eldaLio-B-4U4O-H", 85), P("eldaLio-B-4U4A-H", 86),
            P("eldaLio-B-4TO-H", 87), P("eldaLio-B-8I-IP", 91), P("eldaLio-B-4O-H-IP", 92),
            P("eldaLio-B-4I4O-H-IP", 93), P("eldaLio-B-8U-IP", 94), P("eldaLio-B-4U4O-H-IP", 95),
            P("eldaLio-B-4U4A-H-IP", 96), P("eldaLio-B-4TO-H-IP", 97), P("eldaLio-B-MIX18", 50),
            P("eldaLio-B-MIX38", 51), P("eldaLio-B-MIX18-IP", 52), P("eldaLio-B-MIX38-IP", 53),
            P("eldaLio-B-FCU", 110), P("eldaLio-B-LP", 111), P("CP", 111), P("CP-VAV", 111),
            P("eldaLio-B-TP", 112), P("TP", 112), P("FP", 113), P("AAC20", 100), P("VAV14", 0), P("VAV14IP", 0),
            P("eldaLio-B-W0202-BOOT", 208), P("eldaLio-B-8I-BOOT", 209), P("eldaLio-B-4O-H-BOOT", 210),
            P("eldaLio-B-4I4O-H-BOOT", 211), P("eldaLio-B-8U-BOOT", 212), P("eldaLio-B-4U4O-H-BOOT", 213),
            P("eldaLio-B-4U4A-H-BOOT", 214), P("eldaLio-B-4TO-H-BOOT", 215), P("eldaLio-B-8I-IP-BOOT", 219),
            P("eldaLio-B-4O-H-IP-BOOT", 220), P("eldaLio-B-4I4O-H-IP-BOOT", 221), P("eldaLio-B-8U-IP-BOOT", 222),
            P("eldaLio-B-4U4O-H-IP-BOOT", 223), P("eldaLio-B-4U4A-H-IP-BOOT", 224),
            P("eldaLio-B-4TO-H-IP-BOOT", 225), P("eldaLio-B-MIX18-BOOT", 178), P("eldaLio-B-MIX38-BOOT", 179),
            P("eldaLio-B-MIX18-IP-BOOT", 180), P("eldaLio-B-MIX38-IP-BOOT", 181), P("eldaLio-B-12O-H-BOOT", 216),
            P("eldaLio-B-24I-BOOT", 217), P("eldaLio-B-12O-H-IP-BOOT", 226), P("eldaLio-B-24I-IP-BOOT", 227),
            P("eldaLio-B-LP BOOT", 239), P("CP BOOT", 239), P("CP-VAV BOOT", 239),
            P("eldaLio-B-TP BOOT", 240), P("TP BOOT", 240), P("FP BOOT", 241),
        };

        static KeyValuePair<string, byte> P(string name, byte id) { return new KeyValuePair<string, byte>(name, id); }

        public static bool IsBootName(string name) { return name.EndsWith("-BOOT") || name.EndsWith(" BOOT"); }

        public static bool IsBootId(byte id) { return Names.Any(p => p.Value == id && IsBootName(p.Key)); }

        /// <summary>Name or decimal id -> (id, name). False when unknown.</summary>
        public static bool Resolve(string text, out byte id, out string name)
        {
            foreach (var p in Names)
                if (p.Key == text) { id = p.Value; name = p.Key; return true; }
            if (byte.TryParse(text, out id))
            {
                byte wanted = id;
                var hit = Names.FirstOrDefault(p => p.Value == wanted);
                name = hit.Key ?? ("type " + id);
                return hit.Key != null;
            }
            name = null;
            return false;
        }
    }
}
