using System.Configuration;

namespace MixConfigurator.Properties
{
    /// <summary>
    /// The program's settings (App.config, section MixConfigurator.Properties.Settings).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Modbus TCP send and receive timeout in milliseconds.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("1000")]
        public string ModbusTCPTimeout
        {
            get { return (string)this["ModbusTCPTimeout"]; }
        }

        /// <summary>
        /// Scheme and host (e.g. http://127.0.0.1:8765) that replace those of the update server's URLs; empty = the vendor's.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string UpdateServer
        {
            get { return (string)this["UpdateServer"]; }
        }

        /// <summary>
        /// Device file of the USB HID module (stubs/UsbLibrary): a /dev/hidrawN, or the device stand-in's pty.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("/dev/hidraw0")]
        public string UsbDevicePath
        {
            get { return (string)this["UsbDevicePath"]; }
        }
    }
}
