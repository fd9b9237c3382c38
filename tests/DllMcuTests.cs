/*
 * Tests of the McuDes.Mcu singleton and the sensors held by TSensorMgr: binding a sensor channel
 * to an MCU port through the bind grid or OnPortBound, unbinding when the sensor is removed or the
 * device changes, generating C files into a temporary folder, and parsing an answer frame. The
 * singleton and the manager outlive each test, so every test puts back the settings it changed and
 * clears TSensorMgr in finally.
 */
using System.Text.RegularExpressions;
using DllMcu;
using Utils;
using Xunit;

namespace Tests
{
    [Collection("ui")]
    public class DllMcuTests
    {
        [Fact]
        public void ChoosingAChannelInTheBindTableLinksPortAndRemovingTheSensorUnbindsIt()
        {
            var mcu = McuDes.Mcu;
            try
            {
                var s = new FakeSensor(2) { Title = "Keys" };
                TSensorMgr.AddSensor(s);
                // Single fails unless the form holds exactly one grid, which has one row per MCU
                // port.
                var grid = mcu.form.Controls.OfType<DataGridView>().Single();
                Assert.Equal(mcu.Ports.Count, grid.Rows.Count);

                var rx = s.RXMgr.RXs[1]!;
                // Mono's combo cell hands back the chosen item's text.
                grid[1, 3].Value = rx.ToString();
                Assert.Same(rx, mcu.Ports[3].ConnectedX);
                Assert.Same(mcu.Ports[3], rx.ConnectedPort);

                TSensorMgr.RemoveSensor(s);
                Assert.Null(mcu.Ports[3].ConnectedX);
                // After the sensor is removed the cell holds an empty string, not null.
                Assert.Equal("", grid[1, 3].Value);
            }
            finally
            {
                TSensorMgr.Clear();
            }
        }

        [Fact]
        public void ChoosingAnotherDeviceUnbindsTheChannelsSoSaveWritesNoPort()
        {
            var mcu = McuDes.Mcu;
            var first = mcu.Device;
            try
            {
                var s = new DllBtnGrp.BtnGrpDes(2);
                TSensorMgr.AddSensor(s);
                var rx = s.RXMgr.RXs[0]!;
                // Binding without the grid still shows up in the saved XML as portid="2".
                TSensorMgr.OnPortBound(mcu.Ports[2], rx);
                Assert.Contains("portid=\"2\"", s.Serialize().ToString());

                // Last picks a device other than the current one, so Reset really changes device;
                // it throws if there is no other device.
                mcu.Reset(DeviceMgr.Devices.Values.Last(d => d != first));
                Assert.Null(rx.ConnectedPort);
                Assert.DoesNotContain("portid", s.Serialize().ToString());
            }
            finally
            {
                // Putting the first device back leaves the singleton as the next test expects it.
                mcu.Reset(first);
                TSensorMgr.Clear();
            }
        }

        [Fact]
        public void GenerateWritesHeaderAndSourceForTwoSensors()
        {
            var mcu = McuDes.Mcu;
            var dir = Path.Combine(Path.GetTempPath(), "mcugen-" + Guid.NewGuid().ToString("N"));
            try
            {
                TSensorMgr.AddSensor(new FakeSensor(3) { Title = "Keys" });
                TSensorMgr.AddSensor(new FakeSensor(4) { Title = "Slide" });
                mcu.CodeGen.Uart = "2";
                mcu.CodeGen.Timer = "TIMER3";
                mcu.NoiseImunity.Enabled = true;
                // InitCodeGen runs after the settings change, and again in finally once they have
                // been put back.
                mcu.form.InitCodeGen();

                mcu.form.Generate(dir);

                var h = File.ReadAllText(Path.Combine(dir, "src", "tp_tpsensor_userConfig.h"));
                var c = File.ReadAllText(Path.Combine(dir, "src", "tp_tpsensor_userConfig.c"));
                // The \s+ in each pattern allows any spacing between a macro name and its value.
                Assert.Matches(@"#define TPSENSOR_SENSOR_COUNT\s+\(2\)", h);
                Assert.Matches(@"#define TPSENSOR_SCAN_FREQ_CNT\s+\(4\)", h);
                Assert.Matches(@"#define TPSENSOR_CONDUCTED_NOISE_IMMUNITY_ENABLE\s+\(true\)", h);
                Assert.Matches(@"#define TPSENSOR_UART_INTERFACE\s+\(true\)", h);
                // The UART setting "2" appears inside the instance macro, as does TIMER3 in the
                // timer macro below.
                Assert.Matches(@"#define TPSENSOR_UART_INSTANCE\s+__TPSENSOR_UART_2__", h);
                Assert.Matches(@"#define TPSENSOR_TIMER_INSTANCE\s+__TPSENSOR_TIMER3__", h);
                Assert.Contains("extern tp_tpsensor_t Keys;", h);
                Assert.Contains("extern tp_tpsensor_t Slide;", h);
                Assert.EndsWith("#endif" + Environment.NewLine, h);
                Assert.Contains("tp_tpsensor_t Keys;", c);
                Assert.Contains("tp_tpsensor_t Slide;", c);
                // Generate records the output folder as the newest entry of Codepaths, which
                // finally removes again.
                Assert.Equal(dir, mcu.Codepaths.Last());
            }
            finally
            {
                mcu.NoiseImunity.Enabled = false;
                mcu.CodeGen.Uart = "NONE";
                mcu.CodeGen.Timer = "TIMER0";
                mcu.form.InitCodeGen();
                mcu.Codepaths.Remove(dir);
                TSensorMgr.Clear();
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ActiveScanRateAnswerFrameUpdatesConvertCtrl()
        {
            var mcu = McuDes.Mcu;
            var old = mcu.ConvertCtrl.ActiveScanRate;
            try
            {
                // 0xB2 ActiveModeScanRate, READ answer, mcu id, 300 little-endian, checksum.
                mcu.ParseData([0xB2, 0x00, mcu.Id, 0x2C, 0x01, 0x00, 0x00, 0x00, 0x00]);
                // Only the first two value bytes are non-zero: 0x2C + 0x01 * 256 = 300.
                Assert.Equal(300, mcu.ConvertCtrl.ActiveScanRate);
            }
            finally
            {
                mcu.ConvertCtrl.ActiveScanRate = old;
                TSensorMgr.Clear();
            }
        }
    }
}
