using System;
using System.IO;
using System.Security.Cryptography;
using FCU_Updater.Helpers;
using MixConfigurator.Communication;
using MixConfigurator.Modules;
using Xunit;

namespace MixConfigurator.Tests
{
    public class UsbTests
    {
        // 40 registers do not fit one report: USB splits them into several command-1 reports.
        [Fact]
        public void ReadsAndWritesRegistersOverHidReports()
        {
            using (PtyPair pty = new PtyPair("UsbHid"))
            {
                pty.StartStandIn("--type eldaLio-B-LP --subtype 3 --version 4.7 --usb");
                // The setting is written before the USB object is created and opened.
                Properties.Settings.Default["UsbDevicePath"] = pty.Near;
                USB usb = new USB();
                PtyPair.Wait(() => usb.Open());
                Assert.True(usb.usbPortOpen, usb.usbStatus);
                Assert.Equal((byte)111, usb.moduleType);
                Assert.Equal((ushort)3, usb.moduleSubtype);
                Assert.Equal(new byte[] { 111, 47 }, usb.ReadDevice(0, 2));

                short[] written = new short[40], read = new short[40];
                for (int i = 0; i < written.Length; i++)
                    written[i] = (short)(i * 1000 - 7);
                // Both calls cover the same range, registers 200 to 239, so read must equal
                // written element for element.
                Assert.True(usb.SendFc16(200, 40, written), usb.usbStatus);
                Assert.True(usb.SendFc3(200, 40, ref read), usb.usbStatus);
                Assert.Equal(written, read);
                usb.Close();
            }
        }

        // BootloaderModule pads the file to 256 bytes and sends it in 32-byte chunk reports; the stand-in prints what arrived.
        [Fact]
        public void BootloaderUploadArrivesWhole()
        {
            byte[] firmware = new byte[1000];
            new Random(7).NextBytes(firmware);
            firmware[999] = 0xFF;
            // The expected image is the firmware zero-padded to the next multiple of 256: 1000
            // becomes 1024, sent as 1024 / 32 = 32 chunks.
            byte[] image = new byte[1024];
            firmware.CopyTo(image, 0);
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, firmware);
            string store = Path.Combine(PathHelper.AppPath, "Firmware");
            Directory.CreateDirectory(store);
            string xml = Path.Combine(store, "firmwares.xml");
            // The catalog names module 8I and points its url at the temp firmware file.
            File.WriteAllText(xml, "<firmwares><module><name>8I</name><version>5.2</version><reqversion>0.0</reqversion><url>"
                + file + "</url><changesurl>/fw/8I.txt</changesurl></module></firmwares>");
            try
            {
                using (PtyPair pty = new PtyPair("UsbBoot"))
                {
                    pty.StartStandIn("--type eldaLio-B-8I-BOOT --version 1.0 --usb");
                    Properties.Settings.Default["UsbDevicePath"] = pty.Near;
                    USB usb = new USB();
                    PtyPair.Wait(() => usb.Open());
                    Assert.Equal((byte)209, usb.moduleType);

                    new Module8IBootloader(usb);
                    string sha;
                    using (SHA256 h = SHA256.Create())
                        sha = BitConverter.ToString(h.ComputeHash(image)).Replace("-", "").ToLowerInvariant();
                    PtyPair.Wait(() => pty.StandInPrinted("upload done"));
                    Assert.True(pty.StandInPrinted("upload done: 1024 bytes"), string.Join("\n", pty.StandInLog));
                    Assert.True(pty.StandInPrinted("sha256 " + sha + " (32 chunks; without trailing zero bytes: 1000 bytes"));
                    usb.Close();
                }
            }
            finally
            {
                // Removing the catalog keeps other tests from picking it up.
                File.Delete(xml);
                File.Delete(file);
            }
        }

        // The LP bootloader (239) names its firmware by the SUBTYPE register read at Open: subtype 1 (CP) gets the CP file.
        [Fact]
        public void LpBootloaderUploadsTheFirmwareOfItsSubtype()
        {
            string lp = Path.GetTempFileName(), cp = Path.GetTempFileName();
            File.WriteAllBytes(lp, new byte[] { 1, 2, 3 });
            byte[] cpImage = new byte[600];
            // A nonzero last byte keeps all 600 bytes in the stripped count. Padding gives 3 × 256
            // = 768, whereas the 3-byte LP file would pad to 256, so 768 shows the CP file was
            // sent.
            cpImage[599] = 9;
            File.WriteAllBytes(cp, cpImage);
            string xml = Path.Combine(PathHelper.AppPath, "Firmware", "firmwares.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(xml));
            File.WriteAllText(xml, "<firmwares><module><name>LP</name><version>2.4</version><reqversion>0.0</reqversion><url>" + lp
                + "</url><changesurl>/fw/LP.txt</changesurl></module><module><name>CP</name><version>2.2</version><reqversion>0.0</reqversion><url>"
                + cp + "</url><changesurl>/fw/CP.txt</changesurl></module></firmwares>");
            try
            {
                using (PtyPair pty = new PtyPair("UsbLpBoot"))
                {
                    // The quotes keep "CP BOOT" together as one --type argument.
                    pty.StartStandIn("--type \"CP BOOT\" --subtype 1 --usb");
                    Properties.Settings.Default["UsbDevicePath"] = pty.Near;
                    USB usb = new USB();
                    PtyPair.Wait(() => usb.Open());
                    new ModuleLPBootloader(usb);
                    PtyPair.Wait(() => pty.StandInPrinted("upload done"));
                    Assert.True(pty.StandInPrinted("upload done: 768 bytes"), string.Join("\n", pty.StandInLog));
                    Assert.True(pty.StandInPrinted("without trailing zero bytes: 600 bytes"));
                    usb.Close();
                }
            }
            finally
            {
                File.Delete(xml);
                File.Delete(lp);
                File.Delete(cp);
            }
        }
    }
}
