/*
 * End-to-end tests of the application. One TApp, built through its non-public constructor and
 * shown once, serves every test, and Dispose, which xUnit calls after each test, clears the
 * sensors and the dirty flag so the next test starts with an empty list. The tests cover the
 * toolbar and the Delete key, saving a project and reading it back through the private
 * CreateDevices, save prompts answered by a timer, frame reassembly in TListView and live frames
 * from the board script.
 */
using System.Reflection;
using System.Xml;
using Communication;
using DllBtnGrp;
using DllMcu;
using DllSlider;
using TPCaps;
using Utils;
using Xunit;

namespace Tests
{
    [Collection("ui")]
    public class TPCapsTests : IDisposable
    {
        /// <summary>
        /// Static, so the window is created once and shared by every test in the class.
        /// </summary>
        private static readonly TApp app = NewApp();

        private static TApp NewApp()
        {
            var a = (TApp)Activator.CreateInstance(typeof(TApp), true)!;
            a.Form.Show();
            return a;
        }

        public void Dispose()
        {
            app.ClearSensors();
            TProjectMgr.IsDirty = false;
        }

        [Fact]
        public void ToolbarButtonListsTheSensorAndGrowsTheMcuElements()
        {
            int before = McuDes.Mcu.Elements.Count;
            // The toolbar button adds a four-element button group, which adds four MCU elements
            // and marks the project dirty.
            BtnGrpDes.Button.PerformClick();
            var item = Assert.Single(app.Form.sensorList.Items.Cast<ListViewItem>());
            var sensor = Assert.IsType<BtnGrpDes>(item.Tag);
            Assert.Contains(sensor, TSensorMgr.Sensors);
            Assert.Equal(before + 4, McuDes.Mcu.Elements.Count);
            Assert.True(TProjectMgr.IsDirty);
        }

        [Fact]
        public void DeleteKeyRemovesTheSelectedSensorWhileThePortIsClosed()
        {
            var sensor = new SliderDes();
            app.addSensor(sensor);
            var list = app.Form.sensorList;
            list.Items[0].Selected = true;
            // OnKeyUp is protected, so reflection calls it to deliver Delete without a real key
            // press.
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(list, new object[] { new KeyEventArgs(Keys.Delete) });
            Assert.Empty(list.Items);
            Assert.DoesNotContain(sensor, TSensorMgr.Sensors);
            Assert.True(sensor.baseForm!.IsDisposed);
        }

        [Fact]
        public void SavedProjectLoadsBackWhole()
        {
            var mcu = McuDes.Mcu;
            // The last device is chosen so that the load has to restore a device other than the
            // first one.
            var device = DeviceMgr.Devices.Values.Last();
            mcu.Reset(device);
            var btn = new BtnGrpDes(6);
            app.addSensor(btn);
            // 6 elements over 3 RX and 2 TX; element 4 sits at RX 4 / 2 = 2 and TX 4 % 2 = 0,
            // which the load must keep.
            btn.Reset(6, CapMode.MUTUAL, 3, 2);
            btn.Elements[4].TouchThreshold = 321;
            btn.Tune.TouchdinThrold = 12;
            var slider = new SliderDes();
            app.addSensor(slider);
            slider.Tune.Range.DesiredResolution = 512;
            TSensorMgr.OnPortBound(mcu.Ports[5], btn.TXMgr.Get(1));
            TSensorMgr.OnPortBound(mcu.Ports[2], slider.RXMgr.Get(3));
            mcu.CodeGen.Uart = "2";
            mcu.CodeGen.Timer = "TIMER3";
            mcu.ConvertCtrl.ActiveScanRate = 50;
            mcu.ConvertCtrl.SleepScanRate = 3;
            // GetTempFileName creates an empty file, which Save then writes to.
            string file = Path.GetTempFileName();
            TProjectMgr.CurrentFile = file;
            TProjectMgr.Save();

            // Everything saved is reset to other values, so the checks below can only pass if the
            // load restores them.
            app.ClearSensors();
            mcu.Reset(DeviceMgr.Devices.Values.First());
            mcu.ConvertCtrl.Reset();
            mcu.CodeGen.Uart = "NONE";
            var createDevices = typeof(TProjectMgr).GetMethod("CreateDevices", BindingFlags.NonPublic | BindingFlags.Static)!;
            // Each Device start tag goes to CreateDevices with its type attribute and the reader
            // still on that element, the same as a load but without the file dialog.
            using (var reader = XmlReader.Create(file))
                while (reader.Read())
                    if (reader.Name == "Device" && reader.NodeType == XmlNodeType.Element)
                        createDevices.Invoke(null, new object?[] { reader.GetAttribute("type"), reader });
            File.Delete(file);

            Assert.Equal(device, mcu.Device);
            Assert.Equal(("2", "TIMER3", 50, 3), (mcu.CodeGen.Uart, mcu.CodeGen.Timer, mcu.ConvertCtrl.ActiveScanRate, mcu.ConvertCtrl.SleepScanRate));
            Assert.Equal(2, TSensorMgr.Sensors.Count);
            var btn2 = Assert.IsType<BtnGrpDes>(TSensorMgr.Sensors[0]);
            Assert.Equal((CapMode.MUTUAL, 3, 2, 6), (btn2.CapMode, btn2.ElecTrode.RowCount, btn2.ElecTrode.ColCount, btn2.Elements.Count));
            Assert.Equal((2, 0), (btn2.Elements[4].RX.Id, btn2.Elements[4].TX!.Id));
            // The threshold is unsigned and the tune value a short, hence 321u and (short)12.
            Assert.Equal(321u, btn2.Elements[4].TouchThreshold);
            Assert.Equal((short)12, btn2.Tune.TouchdinThrold);
            var slider2 = Assert.IsType<SliderDes>(TSensorMgr.Sensors[1]);
            Assert.Equal(512, slider2.Tune.Range.DesiredResolution);
            Assert.Same(btn2.TXMgr.Get(1), mcu.Ports[5].ConnectedX);
            Assert.Same(mcu.Ports[2], slider2.RXMgr.Get(3).ConnectedPort);
            // A project that was just loaded counts as unchanged.
            Assert.False(btn2.IsDirty || slider2.IsDirty || TProjectMgr.IsDirty);
        }

        /// <summary>
        /// Runs the call while a UI timer answers each dialog that opens, by its title, and
        /// returns the titles seen in order.
        /// </summary>
        private static List<string> Answering(Dictionary<string, DialogResult> answers, Action call)
        {
            var seen = new List<string>();
            // A Forms timer fires on the UI thread, so its ticks still run inside the message loop
            // of any modal dialog that call opens.
            using var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // ToList takes a copy because setting DialogResult closes the form and changes
                // OpenForms while the loop runs.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (answers.TryGetValue(f.Text, out var answer) && f.Modal)
                    {
                        seen.Add(f.Text);
                        // Setting DialogResult on a modal form closes it with that answer; only
                        // forms whose title is in the dictionary are answered.
                        f.DialogResult = answer;
                    }
            };
            timer.Start();
            call();
            return seen;
        }

        [Fact]
        public void CancelledPromptOrSaveAsKeepsTheSensors()
        {
            app.addSensor(new SliderDes());
            TProjectMgr.IsDirty = true;
            TProjectMgr.CurrentFile = null;
            var answers = new Dictionary<string, DialogResult> { ["Save"] = DialogResult.Cancel, ["Open"] = DialogResult.Cancel, ["Save As"] = DialogResult.Cancel };
            // The project is dirty and has no file, so Open asks "Save" first; cancelling that
            // ends Open before its own dialog appears.
            Assert.Equal(new[] { "Save" }, Answering(answers, TProjectMgr.Open));
            Assert.Single(TSensorMgr.Sensors);
            answers["Save"] = DialogResult.Yes;
            var result = DialogResult.None;
            // Answering Yes with no current file leads to "Save As"; cancelling it makes CheckSave
            // return Cancel and keeps the sensors.
            Assert.Equal(new[] { "Save", "Save As" }, Answering(answers, () => result = TProjectMgr.CheckSave()));
            Assert.Equal(DialogResult.Cancel, result);
            Assert.Single(TSensorMgr.Sensors);
            Assert.Single(app.Form.sensorList.Items);
        }

        [Fact]
        public void DataGetterUnstuffs55AndReportsEachFrameWhenTheNextByteArrives()
        {
            var getter = new TListView.DataGetter();
            var frames = new List<string>();
            getter.DataGot += f => frames.Add(BitConverter.ToString(f));
            // The 07 before the first 55 AA is dropped, and 55 55 inside a frame gives a single
            // 55. A frame is reported only once the byte after it arrives: 03-11-55-22 when the
            // next 55 comes, and 02-01-02 when the trailing 00 comes. In each frame the first byte
            // equals the number of bytes that follow it.
            getter.Get(new byte[] { 0x07, 0x55, 0xAA, 0x03, 0x11, 0x55, 0x55 });
            getter.Get(new byte[] { 0x22, 0x55, 0xAA, 0x02, 0x01, 0x02, 0x00 });
            Assert.Equal(new[] { "03-11-55-22", "02-01-02" }, frames);
        }

        [Fact]
        public void ChunksArrivingBackToBackAreReassembledWholeAndInOrder()
        {
            var list = new TListView();
            var receive = typeof(TListView).GetMethod("ComRcvDataHandler", BindingFlags.NonPublic | BindingFlags.Instance)!;
            // 200 frames of 11 bytes whose sixth byte counts 0 to 199, handed to the private
            // receive handler one byte per call to imitate chunks arriving back to back.
            var stream = Enumerable.Range(0, 200).SelectMany(i => new byte[] { 0x55, 0xAA, 0x08, 0x00, 0x01, (byte)i, 0x00, 0x00, 0x01, 0x00, 0x00 }).ToArray();
            foreach (byte b in stream)
                receive.Invoke(list, new object[] { new[] { b } });
            // The pause gives any work the handler started time to finish before the queue is
            // read.
            Thread.Sleep(300);
            var queue = (System.Collections.Concurrent.ConcurrentQueue<byte[]>)typeof(TListView).GetField("frame_queue", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(list)!;
            // The counting byte is at index 2 of each queued frame, so the sequence 0 to 199 shows
            // every frame arrived whole and in order.
            Assert.Equal(Enumerable.Range(0, 200).Select(i => (byte)i), queue.Select(f => f[2]));
        }

        [Fact]
        public void LiveFramesFromTheBoardReachTheListedSensor()
        {
            using var board = new Board("0:4");
            var sensor = new BtnGrpDes();
            app.addSensor(sensor);
            // The sensor added to an empty project gets Id 0.
            Assert.Equal(0, sensor.Id);
            var port = CommPort.Singleton;
            string oldName = port.uart.PortName;
            port.uart.PortName = board.Link;
            try
            {
                port.Open();
                // One second gives the board time to send several frames.
                Thread.Sleep(1000);
                // Every baseline must read 500, and at least one count must differ from both 0 and
                // 500, showing that live values reached the elements.
                Assert.All(sensor.Elements, e => Assert.Equal(500, e.BaseLine));
                Assert.Contains(sensor.Elements, e => e.Count != 0 && e.Count != 500);
                Assert.True(sensor.Status.ProximityFlag);
            }
            finally
            {
                port.Close();
                // As in DeviceTests, the pause lets the receive thread stop before the shared port
                // name is restored.
                Thread.Sleep(300);
                port.uart.PortName = oldName;
            }
        }
    }
}
