/*
 * Maps a device name string to the byte id that the tag classes compare against each Module
 * subclass's getId, using one switch with a fixed default. Names and their aliases are the only
 * input, and nothing is stored.
 */
namespace MixConfigurator
{
    static class Devices
    {
        /// <summary>
        /// Matching is exact and case-sensitive; any name not listed, null included, falls to the
        /// default.
        /// </summary>
        public static byte GetDeviceId(string deviceName)
        {
            switch (deviceName)
            {
                // Each base name and its IP and BOOT variants get separate ids; BOOT ids lie
                // between 178 and 241, while the others all stay below 114.
                case "eldaLio-B-W0202": return 80;
                case "eldaLio-B-12O-H": return 88;
                case "eldaLio-B-12O-H-IP": return 98;
                case "eldaLio-B-24I": return 89;
                case "eldaLio-B-24I-IP": return 99;
                case "eldaLio-B-8I": return 81;
                case "eldaLio-B-4O-H": return 82;
                case "eldaLio-B-4I4O-H": return 83;
                case "eldaLio-B-8U": return 84;
                case "eldaLio-B-4U4O-H": return 85;
                case "eldaLio-B-4U4A-H": return 86;
                case "eldaLio-B-4TO-H": return 87;
                case "eldaLio-B-8I-IP": return 91;
                case "eldaLio-B-4O-H-IP": return 92;
                case "eldaLio-B-4I4O-H-IP": return 93;
                case "eldaLio-B-8U-IP": return 94;
                case "eldaLio-B-4U4O-H-IP": return 95;
                case "eldaLio-B-4U4A-H-IP": return 96;
                case "eldaLio-B-4TO-H-IP": return 97;
                case "eldaLio-B-MIX18": return 50;
                case "eldaLio-B-MIX38": return 51;
                case "eldaLio-B-MIX18-IP": return 52;
                case "eldaLio-B-MIX38-IP": return 53;
                case "eldaLio-B-FCU": return 110;
                // Three names share id 111, the id the tag classes test before passing a subtype
                // string to the module constructor; callers comparing ids alone cannot tell these
                // names apart.
                case "eldaLio-B-LP": case "CP": case "CP-VAV": return 111;
                case "eldaLio-B-TP": case "TP": return 112;
                case "FP": return 113;
                case "AAC20": return 100;
                // Both names return 0, the lowest value in the table.
                case "VAV14": case "VAV14IP": return 0;
                case "eldaLio-B-W0202-BOOT": return 208;
                case "eldaLio-B-8I-BOOT": return 209;
                case "eldaLio-B-4O-H-BOOT": return 210;
                case "eldaLio-B-4I4O-H-BOOT": return 211;
                case "eldaLio-B-8U-BOOT": return 212;
                case "eldaLio-B-4U4O-H-BOOT": return 213;
                case "eldaLio-B-4U4A-H-BOOT": return 214;
                case "eldaLio-B-4TO-H-BOOT": return 215;
                case "eldaLio-B-8I-IP-BOOT": return 219;
                case "eldaLio-B-4O-H-IP-BOOT": return 220;
                case "eldaLio-B-4I4O-H-IP-BOOT": return 221;
                case "eldaLio-B-8U-IP-BOOT": return 222;
                case "eldaLio-B-4U4O-H-IP-BOOT": return 223;
                case "eldaLio-B-4U4A-H-IP-BOOT": return 224;
                case "eldaLio-B-4TO-H-IP-BOOT": return 225;
                case "eldaLio-B-MIX18-BOOT": return 178;
                case "eldaLio-B-MIX38-BOOT": return 179;
                case "eldaLio-B-MIX18-IP-BOOT": return 180;
                case "eldaLio-B-MIX38-IP-BOOT": return 181;
                case "eldaLio-B-12O-H-BOOT": return 216;
                case "eldaLio-B-24I-BOOT": return 217;
                case "eldaLio-B-12O-H-IP-BOOT": return 226;
                case "eldaLio-B-24I-IP-BOOT": return 227;
                case "CP-VAV BOOT": case "eldaLio-B-LP BOOT": case "CP BOOT": return 239;
                case "eldaLio-B-TP BOOT": case "TP BOOT": return 240;
                case "FP BOOT": return 241;
                // No listed name returns 2, so 2 marks an unmatched name.
                default: return 2;
            }
        }
    }
}
