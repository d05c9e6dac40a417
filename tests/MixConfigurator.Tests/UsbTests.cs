using MixConfigurator.Communication;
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
                Assert.True(usb.SendFc16(200, 40, written), usb.usbStatus);
                Assert.True(usb.SendFc3(200, 40, ref read), usb.usbStatus);
                Assert.Equal(written, read);
                usb.Close();
            }
        }
    }
}
