/*
 * Checks the messages that the BACnet/IP and MS/TP parameter classes give for their settings,
 * where an empty string means the settings are accepted.
 */
using Xunit;

namespace MixConfigurator.Tests
{
    public class ConnectionSettingsTests
    {
        [Fact]
        public void BacnetIpSettingsRefuseWrongAddressAndZeroPort()
        {
            Assert.Equal(string.Empty, new IPParameters { IpAddress = "127.0.0.1", Port = 47808 }.CheckTransmissionSettings());
            // 300.1.1 has a part above 255 and only three parts.
            Assert.Equal("Wrong parameters: IP Address ", new IPParameters { IpAddress = "300.1.1", Port = 47808 }.CheckTransmissionSettings());
            Assert.Equal("Wrong parameters: port ", new IPParameters { IpAddress = "127.0.0.1", Port = 0 }.CheckTransmissionSettings());
        }

        [Fact]
        public void MstpSettingsRefuseZeroBaudrateAndEmptyPort()
        {
            // Both faults found in one check come out in one message, with the baudrate part
            // first.
            Assert.Equal("Wrong parameters: baudrate (must be positive number greater than 0) empty COM port.",
                new MSTPParameters { ComPort = string.Empty, Baudrate = 0 }.CheckTransmissionSettings());
        }
    }
}
