using System;

namespace MixConfigurator
{
    /// <summary>
    /// One firmware of firmwares.xml: module name, firmware version, required hardware version, file and changelog URLs.
    /// </summary>
    public class Firmware
    {
        public string name;
        public Version fv;
        public Version reqFv;
        public string url;
        public string changesurl;
    }
}
