using Xunit;

namespace MixConfigurator.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void ModbusTcpConnectFindsTheStandInsModule()
        {
            using (TcpStandIn standIn = new TcpStandIn("eldaLio-B-8I", "5.2"))
            using (MainWindow window = new MainWindow())
            {
                window.linkComboBox.SelectedItem = "Modbus TCP";
                window.ipTextBox.Text = "127.0.0.1";
                window.ipPortTextBox.Text = standIn.Port.ToString();
                window.Connect();
                // The list may fill after Connect returns; Wait pumps events until it holds an
                // entry, at most 20 seconds.
                TcpStandIn.Wait(() => window.deviceList.Items.Count > 0, 20000);
                Assert.Equal("8I (127.0.0.1:" + standIn.Port + ":1)", window.deviceList.Items[0].ToString());

                // a port nobody listens on: the connection is refused, not opened
                window.ipPortTextBox.Text = TcpStandIn.NewPort().ToString();
                // ClosingMessageBoxes closes the box so Connect can return, and yields that box's
                // caption.
                Assert.Equal("Connection", TcpStandIn.ClosingMessageBoxes(window.Connect));
            }
        }

        [Fact]
        public void WrongBacnetIpParametersAreRefusedWithTheirMessage()
        {
            using (MainWindow window = new MainWindow())
            {
                window.linkComboBox.SelectedItem = "BACnet/IP";
                window.ipTextBox.Text = "300.1.1";
                window.ipPortTextBox.Text = "0";
                Assert.Equal("BACnet/IP", TcpStandIn.ClosingMessageBoxes(window.Connect));
                Assert.Equal("Wrong parameters: IP Address port ", window.toolStripStatusLabel1.Text);
                Assert.Empty(window.deviceList.Items);
            }
        }
    }
}
