/*
 * Tests the sensor model and its static manager: element layout and reset, port binding, id
 * recycling, CSV data logging, measure-state changes, RX/TX layout listing and command frame
 * building. Sensors take their ids from the shared IDAllocator, and the reset event is static on
 * TSensorMgr. Each test therefore hands its ids back and unsubscribes, which keeps the allocator
 * at zero for ClearHandsTheIdsBack.
 */
using System.Text;
using Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A sensor with no parsing or saving of its own, for the tests of the shared model.
    /// </summary>
    internal class FakeSensor(byte eleCnt) : TSensorDes(eleCnt)
    {
        /// <summary>
        /// A fixed type with empty parsing and saving leaves only the base class logic under test.
        /// </summary>
        public override ESenesorType Type => ESenesorType.BUTTON;
        public override void ParseData(byte[] bytes) { }
        public override StringBuilder Serialize() => new();
    }

    /// <summary>
    /// xUnit runs the tests of one collection one at a time, so these tests do not race others in
    /// that collection over the shared static state.
    /// </summary>
    [Collection("ui")]
    public class UtilsTests
    {

        [Fact]
        public void SelfLayoutPutsEachElementOnItsOwnRxAndMutualResetFillsTheGrid()
        {
            var s = new FakeSensor(5);
            Assert.Equal(5, s.Elements.Select(e => e.RX.Id).Distinct().Count());
            Assert.All(s.Elements, e => Assert.Null(e.TX));

            int resets = 0;
            // Counts only resets of this sensor, because the static event can also fire for other
            // sensors.
            SensorResetHandler onReset = x => { if (x == s) resets++; };
            TSensorMgr.SensorReset += onReset;
            try
            {
                s.Reset(6, CapMode.MUTUAL, 3, 2);
            }
            finally
            {
                // Removed in finally so that a throwing Reset never leaves a handler on the static
                // event.
                TSensorMgr.SensorReset -= onReset;
                IDAllocator.Recycle(s.Id);
            }
            Assert.Equal(1, resets);
            Assert.True(s.IsDirty);
            // 3 RX lines by 2 TX lines give exactly 6 distinct pairs, one for each of the 6
            // elements.
            Assert.Equal(6, s.Elements.Select(e => (e.RX.Id, e.TX!.Id)).Distinct().Count());
            Assert.All(s.Elements, e => Assert.True(e.RX.Id < 3 && e.TX!.Id < 2));
        }

        [Fact]
        public void BindingLinksBothSidesAndRebindingOrUnbindingDropsTheOldLink()
        {
            var s = new FakeSensor(2);
            IDAllocator.Recycle(s.Id);
            Port p1 = new(1), p2 = new(2);
            var rx = s.RXMgr.Get(0);
            TSensorMgr.OnPortBound(p1, rx);
            Assert.Same(rx, p1.ConnectedX);
            Assert.Same(p1, rx.ConnectedPort);
            Assert.True(s.IsDirty);

            // Binding the same RX to a second port must clear the link on the first port's side.
            TSensorMgr.OnPortBound(p2, rx);
            Assert.Null(p1.ConnectedX);
            Assert.Same(p2, rx.ConnectedPort);

            // Cleared first so the next asserts prove that the unbind itself marks the sensor
            // dirty.
            s.IsDirty = false;
            TSensorMgr.OnPortUnbind(p2);
            Assert.Null(p2.ConnectedX);
            Assert.Null(rx.ConnectedPort);
            Assert.True(s.IsDirty);
        }

        [Fact]
        public void ClearHandsTheIdsBack()
        {
            TSensorMgr.AddSensor(new FakeSensor(1));
            TSensorMgr.AddSensor(new FakeSensor(1));
            TSensorMgr.Clear();
            Assert.Empty(TSensorMgr.Sensors);
            var next = new FakeSensor(1);
            IDAllocator.Recycle(next.Id);
            // This passes only if every sensor created before it has had its id returned.
            Assert.Equal(0, next.Id);
        }

        [Fact]
        public void DataLogWritesOneRowPerElementWithTheThresholdLevels()
        {
            var s = new FakeSensor(2) { Title = "LOGTEST" };
            IDAllocator.Recycle(s.Id);
            s.Elements[1].BaseLine = 500;
            s.Elements[1].Count = 720;
            s.Elements[1].ProxThreshold = 100;
            s.Elements[1].TouchThreshold = 200;
            s.Elements[1].Touch = true;
            var log = new DataLog(s);
            // Logged while disabled, and the line count below shows that this call wrote nothing.
            log.Log(s.Elements);
            log.Enabled = true;
            log.Log(s.Elements);
            log.Enabled = false;
            var file = new DirectoryInfo("Datalogs").GetFiles("LOGTEST_*.csv").Single();
            var lines = File.ReadAllLines(file.FullName);
            file.Delete();
            // Three lines are one leading line plus one row for each element from the enabled
            // call.
            Assert.Equal(3, lines.Length);
            // The two threshold columns are the baseline plus each threshold: 500+100=600 and
            // 500+200=700.
            Assert.Equal("1,500,720,600,700,0,1", lines[2]);
        }

        [Fact]
        public void DataStoreMovesToNoiseThenIdleAtItsCounts()
        {
            var store = new DataStore<int> { MaxCount = 3 };
            var states = new List<MeasureState>();
            store.MsStateChangged += states.Add;
            for (int i = 0; i < 3; i++) store.AddSig(i);
            // With MaxCount 3, the third signal sample raises CAP_NOISE exactly once.
            Assert.Equal(new List<MeasureState> { MeasureState.CAP_NOISE }, states);
            for (int i = 0; i < 203; i++) store.AddNoise(i);
            Assert.Equal(new List<MeasureState> { MeasureState.CAP_NOISE, MeasureState.IDLE }, states);
            // Nois keeps only the last MaxCount noise samples, so of 0..202 only 200 to 202
            // remain.
            Assert.Equal(new[] { 200, 201, 202 }, store.Nois);
        }

        [Fact]
        public void ElecConfigListsEveryRxTxLayoutForMutualAndOneForSelf()
        {
            var mutual = new ElecConfig(CapMode.MUTUAL, 6).Items().Cast<ElecConfig.ElecItem>()
                .Select(i => (i.RXNum, i.TXNum, i.PortNum));
            // Each RX count is paired with the smallest TX count whose product reaches 6, and
            // PortNum is RX+TX. For example, 4 RX needs 2 TX (4×2=8), which gives 6 ports.
            Assert.Equal(new[] { (1, 6, 7), (2, 3, 5), (3, 2, 5), (4, 2, 6), (5, 2, 7), (6, 1, 7) }, mutual);
            var self = Assert.IsType<ElecConfig.ElecItem>(Assert.Single(new ElecConfig(CapMode.SELF, 6).Items()));
            // Self mode uses no TX lines, so six elements need six RX ports and only one layout
            // exists.
            Assert.Equal((6, 0, 6), (self.RXNum, self.TXNum, self.PortNum));
        }

        [Fact]
        public void CollectSumsTheRawBytesAndDoublesEvery55InThePayload()
        {
            Assert.Equal(new byte[] { 0x55, 0xAA, 0x09, 0x80, 0x00, 0x02, 0x01, 0, 0, 0, 0x83, 0x00 },
                CmdParam.Collect(EParam.ProxThreshold, 2, CmdParam.ExType.READ, new byte[] { 1, 0, 0, 0 }));
            // The payload built from 0x1255 holds one 0x55 byte, and that byte appears twice in
            // the expected frame.
            Assert.Equal(new byte[] { 0x55, 0xAA, 0x09, 0x85, 0x01, 0x00, 0x55, 0x55, 0x12, 0, 0, 0xED, 0x00 },
                CmdParam.Collect(EParam.TouchDbInThreshold, 0, CmdParam.ExType.WRITE, BitConverter.GetBytes(0x1255)));
        }
    }
}
