// Stands in for the outside USB HID component "UsbLibrary" (UsbHidPort, SpecifiedDevice) that the
// vendor program drives its USB modules with. Only the members src/Communication/USB.cs calls.
// Instead of looking a device up by vendor/product id it opens a device file whose path is given:
// a /dev/hidrawN on a Linux desktop, or here the pty that the device stand-in serves.
using System.ComponentModel;

namespace UsbLibrary
{
    public class UsbHidPort : Component
    {
        private SpecifiedDevice specifiedDevice;

        /// <summary>Path of the HID device file (e.g. /dev/hidraw0 or a pty).</summary>
        public string DevicePath { get; set; }

        /// <summary>The open device, null when there is none.</summary>
        public SpecifiedDevice SpecifiedDevice
        {
            get { return specifiedDevice; }
        }

        /// <summary>Opens DevicePath (closing a device opened before). False when it cannot be opened.</summary>
        public bool CheckDevicePresent()
        {
            CloseDevice();
            specifiedDevice = SpecifiedDevice.FindSpecifiedDevice(DevicePath);
            return specifiedDevice != null;
        }

        public void CloseDevice()
        {
            if (specifiedDevice != null)
            {
                specifiedDevice.Dispose();
                specifiedDevice = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                CloseDevice();
            base.Dispose(disposing);
        }
    }
}
