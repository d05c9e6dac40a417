// Device stand-in: a plain stand-in for one eldaLio I/O module (the real hardware cannot be had here).
// It is not the vendor's firmware: it keeps a plain register memory (writes are stored and read back, nothing is a
// canned answer), register 0 = (firmware version << 8) | module type, and serves the links given on the command line:
//   mono DeviceStandIn.exe --type <name|id> [--version 5.2] [--address 1] [--subtype N]
//        [--tcp PORT] [--rtu /tmp/ttyMIX1] [--usb /tmp/ttyUSB1] [--bridge]
//        [--bacnet-ip PORT] [--mstp /tmp/ttyMST1 --mac N] [--device-id N]
// Serial links (--rtu, --usb) open one end of a socat pty pair (stubs/serial/pty-pair.sh) with a plain FileStream
// (socat already makes the pty raw), so no LD_PRELOAD shim is needed here (checked: Python raw-tty client and
// Mono's SerialPort with stubs/serial/modemshim.so at the other end).
// Every served request is printed as one line on stdout (flushed).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace DeviceStandIn
{
    static class Program
    {
        /// <summary>--name value pairs; an option without a value (e.g. --bridge) maps to "".</summary>
        public static Dictionary<string, string> Options = new Dictionary<string, string>();

        static int Usage(string why)
        {
            Console.Error.WriteLine(why);
            Console.Error.WriteLine("usage: mono DeviceStandIn.exe --type <name|id> [--version 5.2] [--address 1] [--subtype N]");
            Console.Error.WriteLine("         [--tcp PORT] [--rtu PTY] [--usb PTY] [--bridge] [--bacnet-ip PORT] [--mstp PTY --mac N] [--device-id N]");
            Console.Error.WriteLine("types: " + string.Join(", ", Array.ConvertAll(DeviceTypes.Names, p => p.Key + "=" + p.Value)));
            return 2;
        }

        static int Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--")) return Usage("unexpected argument: " + args[i]);
                string name = args[i].Substring(2);
                string value = "";
                if (i + 1 < args.Length && !args[i + 1].StartsWith("--")) value = args[++i];
                Options[name] = value;
            }
            string typeText;
            if (!Options.TryGetValue("type", out typeText) || typeText == "") return Usage("--type is required");
            byte type; string typeName;
            if (!DeviceTypes.Resolve(typeText, out type, out typeName) && !byte.TryParse(typeText, out type))
                return Usage("unknown type: " + typeText);

            byte version = ParseVersion(Get("version", "5.2"));
            byte address = byte.Parse(Get("address", "1"));
            bool boot = DeviceTypes.IsBootName(typeName) || DeviceTypes.IsBootId(type);
            var device = new Device(type, version, typeName, boot, address);
            device.Subtype = ushort.Parse(Get("subtype", "0"));
            Bridge bridge = Options.ContainsKey("bridge") ? new Bridge() : null;

            Device.Log(string.Format("stand-in for {0} (type {1}, firmware {2}.{3}, register 0 = 0x{4:X4}{5}), Modbus address {6}{7}",
                typeName, type, version / 10, version % 10, device.GetRegister(0), boot ? ", bootloader mode" : "",
                address, device.HasSubtype ? ", subtype " + device.Subtype : ""));
            if (bridge != null)
                Device.Log("also eldaLio Bridge at unit 1" + (address == Bridge.UNIT ? " (the module's address 1 is hidden by it on TCP: use --address)" : ""));

            int links = 0;
            try
            {
                if (Options.ContainsKey("tcp")) { new ModbusTcpServer(int.Parse(Options["tcp"]), device, bridge).Start(); links++; }
                if (Options.ContainsKey("rtu")) { new ModbusRtuLink(Options["rtu"], device, bridge).Start(); links++; }
                if (Options.ContainsKey("usb")) { new UsbHidLink(Options["usb"], device).Start(); links++; }

                links += BacnetServer.StartLinks(device);   // --bacnet-ip PORT, --mstp PTY --mac N, --device-id N
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("cannot open a link: " + e.Message);
                return 1;
            }

            if (links == 0) return Usage("no link given (--tcp, --rtu, --usb, ...)");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public static string Get(string name, string fallback)
        {
            string v;
            return Options.TryGetValue(name, out v) && v != "" ? v : fallback;
        }

        /// <summary>"5.2" -> 52 (major * 10 + minor), "52" -> 52.</summary>
        static byte ParseVersion(string text)
        {
            string[] p = text.Split('.');
            if (p.Length == 2) return (byte)(int.Parse(p[0]) * 10 + int.Parse(p[1]));
            return byte.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
