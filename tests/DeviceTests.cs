/*
 * Board starts a Python script that serves a pseudo-terminal link at a fresh /tmp path and waits
 * for its ready line, so a test can open the link right away; Dispose ends the script. The tests
 * point either the shared CommPort or a private Uart at that link, then write command frames and
 * check the bytes that come back, or check how the receive callback is entered.
 */
using System.Diagnostics;
using Communication;
using Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs stubs/device/board.py on a pty link for the length of a test.
    /// </summary>
    public sealed class Board : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so two boards get different link
        /// paths.
        /// </summary>
        public string Link { get; } = $"/tmp/tpcaps-test-{Guid.NewGuid():N}";
        private readonly Process process;

        public Board(params string[] sensors)
        {
            // BaseDirectory is the test output folder, and the script is looked up four levels
            // above it.
            string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/device/board.py"));
            process = Process.Start(new ProcessStartInfo("python3", $"{script} {Link} {string.Join(" ", sensors)}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            })!;
            // ReadLine blocks until the script writes its first line; if the script fails before
            // that, the line is null and the assertion fails.
            Assert.StartsWith("board ready", process.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            // WaitForExit after Kill means the script has stopped before Dispose returns.
            process.Kill();
            process.WaitForExit();
        }
    }

    [Collection("ui")]
    public class DeviceTests
    {
        [Fact]
        public void OpenedPortReceivesFramesAndReadGetsTheWrittenValue()
        {
            using var board = new Board("3:2");
            var port = CommPort.Singleton;
            string oldName = port.uart.PortName;
            var received = new List<byte>();
            // The handler runs on the port's receive thread, so the list is locked here and again
            // where it is read.
            recvDataHandler onData = bytes => { lock (received) received.AddRange(bytes); };
            port.ComRcvDataHandler += onData;
            port.uart.PortName = board.Link;
            try
            {
                port.Open();
                Assert.Equal(State.OPENED, port.State);
                Assert.False(port.MenuItem.DropDownItems[0].Enabled);
                Assert.True(port.MenuItem.DropDownItems[1].Enabled);
                Assert.EndsWith("is opened ", port.StatusLabel.Text);
                // GetBytes gives the four little-endian bytes 55-12-00-00, which the READ answer
                // must carry back.
                port.Write(CmdParam.Collect(EParam.TouchDbInThreshold, 3, CmdParam.ExType.WRITE, BitConverter.GetBytes(0x1255)));
                Thread.Sleep(200);
                port.Write(CmdParam.Collect(EParam.TouchDbInThreshold, 3, CmdParam.ExType.READ, new byte[4]));
                Thread.Sleep(500);
                string hex;
                // BitConverter.ToString joins the bytes with dashes, so each Contains below looks
                // for the start of one reply frame, beginning with 55-AA.
                lock (received) hex = BitConverter.ToString(received.ToArray());
                Assert.Contains("55-AA-0A-01-03-01-", hex);
                Assert.Contains("55-AA-08-00-03-", hex);
                Assert.Contains("55-AA-09-85-00-03-55-12-00-00-", hex);
                // Clicking item 1 closes the port, which the re-enabled item 0 and the status text
                // then confirm.
                port.MenuItem.DropDownItems[1].PerformClick();
                Assert.True(port.MenuItem.DropDownItems[0].Enabled);
                Assert.EndsWith("is closed ", port.StatusLabel.Text);
            }
            finally
            {
                port.Close();
                port.ComRcvDataHandler -= onData;
                // The pause gives the receive thread time to stop before the shared name is
                // restored.
                Thread.Sleep(300);
                port.uart.PortName = oldName;
            }
        }

        [Fact]
        public void ASlowDataHandlerIsNeverEnteredTwiceAtOnce()
        {
            using var board = new Board("0:4");
            // A private Uart keeps this test off the shared singleton.
            var uart = (Uart)Activator.CreateInstance(typeof(Uart), true)!;
            uart.PortName = board.Link;
            int inside = 0, most = 0, calls = 0;
            uart.DataReceived = bytes =>
            {
                // most holds the highest number of callbacks inside at once; the 100 ms sleep
                // gives overlapping calls time to push it above 1.
                most = Math.Max(most, Interlocked.Increment(ref inside));
                Thread.Sleep(100);
                calls++;
                Interlocked.Decrement(ref inside);
            };
            uart.Open();
            Thread.Sleep(1000);
            uart.Close();
            Thread.Sleep(300);
            // More than one call within the second shows the board kept sending while the handler
            // slept.
            Assert.True(calls > 1);
            Assert.Equal(1, most);
        }
    }
}
