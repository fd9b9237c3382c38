/*
 * Tests of the four sensor kinds through TSensorMgr: raw frames given to ParseData must reach the
 * status, the elements and the tuning values; the windows must survive updates and draw before
 * they have data; and a layout applied in the sensor window must reach the elements and the TX
 * form. Each test registers its sensors with TSensorMgr and in finally disposes their windows and
 * clears the manager, because the "ui" collection shares that state.
 */
using Utils;
using Xunit;

namespace Tests
{
    [Collection("ui")]
    public class SensorTests
    {
        /// <summary>
        /// Any kind not listed falls through to a proximity sensor with 2 elements; the other kinds
        /// get 4.
        /// </summary>
        private static TSensorDes Create(string kind) => kind switch
        {
            "btn" => new DllBtnGrp.BtnGrpDes(4),
            "slider" => new DllSlider.SliderDes(4),
            "wheel" => new DllWheel.WheelDes(4),
            _ => new DllProx.ProxDes(2),
        };

        /// <summary>
        /// Find searches all nested controls, and Single fails when the name matches none or
        /// several.
        /// </summary>
        private static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        [Theory]
        [InlineData("btn")]
        [InlineData("slider")]
        [InlineData("wheel")]
        [InlineData("prox")]
        public void StatusAndElementFramesReachTheSensor(string kind)
        {
            var sensor = Create(kind);
            TSensorMgr.AddSensor(sensor);
            try
            {
                // Frames carry the sensor id as their second byte, and the third frame below
                // checks that a foreign id is ignored.
                byte id = (byte)sensor.Id;
                // Status frame: position 0x012C, status touch + prox.
                sensor.ParseData(new byte[] { 0x00, id, 0x2C, 0x01, 0x00, 0x05 });
                Assert.True(sensor.Status.TouchFlag);
                Assert.True(sensor.Status.ProximityFlag);
                // Only kinds that implement IRange have a position; 0x2C + 0x01 * 256 = 300.
                if (sensor is IRange range) Assert.Equal(300, range.Position);
                // Element frame for element 1: prox + touch, baseline 0x1234, count 0x5678.
                sensor.ParseData(new byte[] { 0x01, id, 0x01, 0x11, 0x34, 0x12, 0x78, 0x56 });
                // The same frame for another sensor id changes nothing.
                sensor.ParseData(new byte[] { 0x01, (byte)(id + 1), 0x00, 0x11, 0x01, 0x00, 0x02, 0x00 });
                var ele = sensor.Elements[1];
                Assert.True(ele.Prox && ele.Touch);
                Assert.Equal(0x1234, ele.BaseLine);
                Assert.Equal(0x5678, ele.Count);
                // Element 0 keeps a count of 0, and the foreign frame's baseline 1 and count 2
                // appear nowhere.
                Assert.Equal(0, sensor.Elements[0].Count);
            }
            finally
            {
                sensor.baseForm!.Dispose();
                TSensorMgr.Clear();
            }
        }

        [Fact]
        public void AnswerFrameSetsTheTuningValueInModelAndWindow()
        {
            var slider = new DllSlider.SliderDes(4);
            var hidden = new DllBtnGrp.BtnGrpDes(4);
            TSensorMgr.AddSensor(slider);
            TSensorMgr.AddSensor(hidden);
            try
            {
                // Before the window was ever shown only the model changes.
                hidden.ParseData(new byte[] { (byte)EParam.MaxCountThreshold, 0, (byte)hidden.Id, 0x10, 0x27, 0, 0 });
                Assert.Equal(10000, hidden.Tune.MaxCountThrold);

                // The slider's window is shown so that its grid exists, while the button group's
                // window never is.
                var form = slider.baseForm!;
                form.Show();
                slider.ParseData(new byte[] { (byte)EParam.ProxDbInThreshold, 0, (byte)slider.Id, 0x34, 0x12, 0, 0 });
                // 0x80 = 128 for the resolution, and the value 1 in the next frame turns the
                // filter on.
                slider.ParseData(new byte[] { (byte)EParam.SlWhlResolution, 0, (byte)slider.Id, 0x80, 0, 0, 0 });
                slider.ParseData(new byte[] { (byte)EParam.CountFilterEnable, 0, (byte)slider.Id, 1, 0, 0, 0 });
                Assert.Equal(0x1234, slider.Tune.ProxdinThrold);
                Assert.Equal(128, slider.Tune.Range.DesiredResolution);
                Assert.True(slider.Tune.CountFiltEnable);
                var grid = Find<DataGridView>(form, "tuneGrid");
                // Returns the text in the second cell of the row whose first cell holds the given
                // property path; Single requires exactly one row for each name.
                string Shown(string name) => grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == name).Cells[1].Value.ToString();
                // The grid shows the value in decimal, 0x1234 = 4660.
                Assert.Equal("4660", Shown("ProxdinThrold"));
                Assert.Equal("128", Shown("Range.DesiredResolution"));
                Assert.Equal("True", Shown("CountFiltEnable"));
            }
            finally
            {
                slider.baseForm!.Dispose();
                hidden.baseForm!.Dispose();
                TSensorMgr.Clear();
            }
        }

        [Fact]
        public void AnUpdateBeforeTheViewsWereLaidOutRedrawsNothing()
        {
            var sensor = new DllBtnGrp.BtnGrpDes(4);
            TSensorMgr.AddSensor(sensor);
            try
            {
                // The handle exists, as while Show makes it, but the views were never Reset.
                var form = sensor.baseForm!;
                // Reading Handle creates the window handle without showing the form; the test
                // passes as long as neither UpdateUI call throws.
                _ = form.Handle;
                form.UpdateUI();
                form.Show();
                form.UpdateUI();
            }
            finally
            {
                sensor.baseForm!.Dispose();
                TSensorMgr.Clear();
            }
        }

        [Fact]
        public void SensorViewsPaintBeforeResetAndTheSliderWithAnotherSensor()
        {
            using var bmp = new Bitmap(300, 120);
            using var view = new DllSlider.RCtrl { Size = bmp.Size };
            // The same bitmap is reused, and each view draws over it; the test passes as long as
            // no drawing throws.
            foreach (Control c in new Control[] { view, new DllWheel.RCtrl { Size = bmp.Size }, new DllBtnGrp.RCtrl { Size = bmp.Size } })
                c.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
            // After Reset(null) the slider view must still draw.
            view.Reset(null);
            view.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
        }

        [Fact]
        public void LayoutAppliedInTheWindowReachesElementsAndTXForm()
        {
            var sensor = new DllBtnGrp.BtnGrpDes(4);
            TSensorMgr.AddSensor(sensor);
            TSensorDes? reset = null;
            SensorResetHandler onReset = s => reset = s;
            TSensorMgr.SensorReset += onReset;
            try
            {
                var form = sensor.baseForm!;
                form.Show();
                // Six elements laid out as 3 RX by 2 TX; element i sits at RX i / 2 and TX i % 2,
                // so element 5 is at (2, 1) and element 3 at (1, 1).
                Find<NumericUpDown>(form, "eleCount").Value = 6;
                Find<ComboBox>(form, "modeBox").SelectedItem = CapMode.MUTUAL;
                var rxtx = Find<ComboBox>(form, "rxtxBox");
                rxtx.SelectedItem = rxtx.Items.Cast<ElecConfig.ElecItem>().Single(i => i.RXNum == 3 && i.TXNum == 2);
                Find<Button>(form, "applyButton").PerformClick();

                // Apply raises SensorReset with the sensor whose layout changed.
                Assert.Same(sensor, reset);
                Assert.Equal(CapMode.MUTUAL, sensor.CapMode);
                Assert.Equal(6, sensor.Elements.Count);
                Assert.Equal((3, 2), (sensor.ElecTrode.RowCount, sensor.ElecTrode.ColCount));
                Assert.Equal((2, 1), (sensor.Elements[5].RX.Id, sensor.Elements[5].TX!.Id));
                // The threshold grid has one row for each of the six elements.
                Assert.Equal(6, Find<DataGridView>(form, "thldGrid").Rows.Count);

                using var tx = new TXForm(sensor);
                var grid = Find<DataGridView>(tx, "cfgGrid");
                // Three rows for the three RX; in each row the element with TX t is in cell t + 1,
                // so Elements[3] at (1, 1) is in row 1, cell 2.
                Assert.Equal(3, grid.Columns.Count);
                Assert.Equal(3, grid.Rows.Count);
                Assert.Same(sensor.Elements[3], grid.Rows[1].Cells[2].Value);

                // Choosing E5 in the cell of E0 swaps the two elements' RX/TX.
                tx.Show();
                grid.CurrentCell = grid.Rows[0].Cells[1];
                // BeginEdit opens the combo box editor of cell (0, 1), which holds E0; EndEdit
                // commits the choice that sets off the swap.
                grid.BeginEdit(false);
                ((ComboBox)grid.EditingControl).SelectedItem = sensor.Elements[5];
                grid.EndEdit();
                // E0 takes E5's old place (2, 1) and E5 takes (0, 0), so row 2, cell 2 now holds
                // E0.
                Assert.Equal((2, 1, 0, 0), (sensor.Elements[0].RX.Id, sensor.Elements[0].TX!.Id, sensor.Elements[5].RX.Id, sensor.Elements[5].TX!.Id));
                Assert.Same(sensor.Elements[0], grid.Rows[2].Cells[2].Value);
            }
            finally
            {
                TSensorMgr.SensorReset -= onReset;
                sensor.baseForm!.Dispose();
                TSensorMgr.Clear();
            }
        }
    }
}
