/*
 * Two UI tests of the serial layer work on the Uart held by CommPort.Singleton, which every test
 * in the "ui" collection shares, so each one restores its PortName in finally. The first fills the
 * UartForm combo boxes and clicks OK, then checks the uartCfg.xml that this writes and a fresh
 * Uart that reads the file back. The second points the port at a missing device and checks that a
 * failed Open leaves the port closed and the menu unchanged.
 */
using System.IO.Ports;
using System.Reflection;
using System.Xml;
using Communication;
using Xunit;

namespace Tests
{
    [Collection("ui")]
    public class CommunicationTests
    {
        [Fact]
        public void UartFormOkWritesUartCfgThatANewUartReadsBack()
        {
            // The form edits this shared instance, so its old name is kept to be put back
            // afterwards.
            var uart = CommPort.Singleton.uart;
            string oldName = uart.PortName;
            using var form = new UartForm(uart);
            form.Show();
            ((ComboBox)form.Controls["cb_port"]).Text = "/tmp/tpcaps-test-tty";
            ((ComboBox)form.Controls["cb_baud"]).Text = "115200";
            ((ComboBox)form.Controls["cb_parity"]).SelectedItem = Parity.Even;
            ((ComboBox)form.Controls["cb_stop"]).SelectedItem = StopBits.Two;
            ((ComboBox)form.Controls["cb_data"]).SelectedItem = 7;
            ((Button)form.Controls["bt_ok"]).PerformClick();
            try
            {
                var xml = new XmlDocument();
                xml.Load("uartCfg.xml");
                Assert.Equal("/tmp/tpcaps-test-tty", xml.SelectSingleNode("/uart/PortName")!.InnerText);
                // Passing true lets Activator reach the non-public constructor; the new instance
                // gets its settings from the file, not from the form.
                var again = (Uart)Activator.CreateInstance(typeof(Uart), true)!;
                // Disp lists port, baud rate, parity, stop bits and data bits in the order the
                // form set them, followed by a last field that is None here.
                Assert.Equal("(/tmp/tpcaps-test-tty,115200,Even,Two,7,None)", again.Disp);
            }
            finally
            {
                // Removing the file stops Uarts built later in the run from loading this test's
                // settings.
                File.Delete("uartCfg.xml");
                uart.PortName = oldName;
            }
        }

        [Fact]
        public void FailedOpenRaisesNoPortOpenedAndMenuStaysClosed()
        {
            var port = CommPort.Singleton;
            var uart = port.uart;
            string oldName = uart.PortName;
            uart.PortName = "/tmp/no-such-tty";
            bool opened = false;
            Action onOpen = () => opened = true;
            port.PortOpened += onOpen;
            try
            {
                // ThrowsAny accepts any exception type that Open raises for the missing device.
                Assert.ThrowsAny<Exception>(() => port.Open());
                Assert.False(opened);
                Assert.Equal(State.CLOSED, port.State);
                // After the failure item 0 is enabled and item 1 disabled, the reverse of what
                // DeviceTests checks after a successful open.
                Assert.True(port.MenuItem.DropDownItems[0].Enabled);
                Assert.False(port.MenuItem.DropDownItems[1].Enabled);
            }
            finally
            {
                port.PortOpened -= onOpen;
                uart.PortName = oldName;
            }
        }
    }
}
