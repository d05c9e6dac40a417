/*
 * Names a bootloader as LP or CP and, for USB connections, starts firmware lookup. A USB-connected
 * module adds a SUBTYPE register read from address 49 through usbReadRegisterValue, then starts
 * the base updater with firmware name "LP" or "CP" taken from the USB subtype. A BACnet module
 * keeps the node's device name instead. getName and getStaticString both use that name or the
 * register value.
 */
using System;
using System.IO.BACnet;
using MixConfigurator.Communication;

namespace MixConfigurator.Modules {
    public class ModuleLPBootloader : BootloaderModule {
        protected bool isBacnetModule;
        protected string deviceName = "";

        /// <summary>
        /// On this path GetLpBootloaderName reads the SUBTYPE register, so it must be added here
        /// before any name is requested.
        /// </summary>
        public ModuleLPBootloader(USB usb) : base(usb) {
            InitSubtypeRegister(usbReadRegisterValue);
            updater.RunWorkerAsync(LPSubtypeToFirmwareName(usb.moduleSubtype));
        }

        /// <summary>
        /// No SUBTYPE register is created here, so naming uses deviceName alone.
        /// </summary>
        public ModuleLPBootloader(BacNode node, BacnetClient comm, bool ipModule = false) : base(node, comm) {
            isBacnetModule = true;
            deviceName = node.deviceName;
        }

        public static byte getId() { return 239; }

        public override string getName() {
            return GetLpBootloaderName();
        }

        public string getStaticString() {
            return GetLpBootloaderName();
        }

        private string GetLpBootloaderName() {
            if (isBacnetModule) {

                // Unrecognized names, including the empty default, give "LP Bootloader".
                switch (deviceName) {
                    case "eldaLio-B-LP BOOT":
                        return "LP Bootloader";
                    case "CP BOOT":
                        return "CP Bootloader";
                    case "CP-VAV BOOT":
                        return "CP Bootloader";
                    default:
                        return "LP Bootloader";
                }

            } else {

                // For example, a stored 2 gives "CP Bootloader", while 3 or more falls back to LP.
                switch (Convert.ToUInt32(registers["SUBTYPE"].value)) {
                    case 0:
                        return "LP Bootloader";
                    case 1:
                        return "CP Bootloader";
                    case 2:
                        return "CP Bootloader";
                    default:
                        return "LP Bootloader";
                }

            }
        }

        /// <summary>
        /// Uses the same mapping as the register switch: 1 and 2 select CP firmware and every other
        /// subtype selects LP.
        /// </summary>
        private string LPSubtypeToFirmwareName(ushort subtype) {
            switch (subtype) {
                case 0:
                    return "LP";
                case 1:
                    return "CP";
                case 2:
                    return "CP";
                default:
                    return "LP";
            }
        }

       /// <summary>
       /// readFunc receives the register name and address 49, and its result replaces the value of
       /// 0 set at creation.
       /// </summary>
       private void InitSubtypeRegister(Func<string, ushort, ushort> readFunc) {
            registers.Add("SUBTYPE", new Reg(0, 49, RegisterSize.u16, RegisterType.RO, null, false));
            Reg tempReg = registers["SUBTYPE"];
            tempReg.status = RegisterStatus.Changed;
            tempReg.value = readFunc("SUBTYPE", 49);
            registers["SUBTYPE"] = tempReg;
        }
    }
}
