using System;
using System.IO;
using FCU_Updater.Helpers;
using Xunit;

namespace MixConfigurator.Tests
{
    public class FirmwareTests
    {
        [Fact]
        public void FirmwareStoreGivesNewestFirmwareForModuleAndNothingForUnknownModule()
        {
            string store = Path.Combine(PathHelper.AppPath, "Firmware");
            Directory.CreateDirectory(store);
            string xml = Path.Combine(store, "firmwares.xml");
            File.WriteAllText(xml, "<firmwares>"
                + "<module><name>8I</name><version>5.2</version><reqversion>0.0</reqversion><url>/fw/8I_5.2.bin</url><changesurl>/fw/8I.txt</changesurl></module>"
                + "<module><name>MIX18</name><version>3.9</version><reqversion>1.0</reqversion><url>/fw/MIX18B.bin</url><changesurl>/fw/b.txt</changesurl></module>"
                + "<module><name>MIX18</name><version>5.3</version><reqversion>2.0</reqversion><url>/fw/MIX18C.bin</url><changesurl>/fw/c.txt</changesurl></module>"
                + "</firmwares>");
            try
            {
                Assert.Equal("5.2", firmwareUpdater.newestFirmwareVersionFor("8I", new Version("5.0")));
                Assert.Equal("/fw/8I_5.2.bin", firmwareUpdater.newestFirmwareFileFor("8I", new Version("1.0"), true));
                // MIX18: firmware 4.x runs on the C processor, a bootloader 1.5 is a B processor
                Assert.Equal("/fw/MIX18C.bin", firmwareUpdater.newestFirmwareFileFor("MIX18", new Version("4.2"), false));
                Assert.Equal("3.9", firmwareUpdater.newestFirmwareVersionFor("MIX18", new Version("1.5"), true));
                Assert.Equal("/fw/MIX18B.bin", firmwareUpdater.newestFirmwareFileFor("MIX18", new Version("1.5"), true));
                Assert.Equal("0.0", firmwareUpdater.newestFirmwareVersionFor("4TO-H", new Version("5.0")));
                Assert.Equal(string.Empty, firmwareUpdater.newestFirmwareFileFor("4TO-H", new Version("5.0"), true));
            }
            finally
            {
                File.Delete(xml);
            }
        }
    }
}
