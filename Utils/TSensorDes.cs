using System.Text;

namespace Utils
{
    /// <summary>
    /// A sensor of the design: its elements, their RX/TX channels, its tuning and its window.
    /// </summary>
    public abstract class TSensorDes : IBufReader
    {
        public class ConvertInfo
        {
            public int TargetBaseLine { get; set; }
            public string OSR { get; set; } = "0";
        }

        public class TuneInfo
        {
            public int NegTouchThld { get; set; }
            public int MaxCountThrold { get; set; }
            public int SensorTimeout { get; set; }
            public short ProxdinThrold { get; set; }
            public short ProxdoutThrold { get; set; }
            public short TouchdinThrold { get; set; }
            public short TouchdoutThrold { get; set; }
            public int CountBeta { get; set; }
            public int BslBeta { get; set; }
            public bool CountFiltEnable { get; set; }
            public bool BaseLineFiltEnable { get; set; }
            public bool ReCalibrationEnable { get; set; }
            public TRange Range { get; set; } = new();
        }

        public int Id { get; set; }
        public string Title { get; set; } = "";
        public TSensorForm? baseForm;
        public List<TElement> Elements { get; } = new();
        public CapMode CapMode { get; set; } = CapMode.SELF;
        public TElecTrode ElecTrode { get; } = new();
        public TRXMgr RXMgr { get; }
        public TTXMgr TXMgr { get; }
        public ConvertInfo Convert { get; set; } = new();
        public TuneInfo Tune { get; set; } = new();
        public bool IsDirty { get; set; }
        public virtual SensorStatus Status { get; set; }
        public abstract ESenesorType Type { get; }

        protected TSensorDes(byte eleCnt)
        {
            Id = IDAllocator.GetOne();
            RXMgr = new TRXMgr(this);
            TXMgr = new TTXMgr(this);
            Layout(eleCnt, CapMode.SELF, eleCnt, 0);
        }

        public abstract void ParseData(byte[] bytes);

        public abstract StringBuilder Serialize();

        /// <summary>
        /// Rebuilds the elements for a new layout: SELF puts element i on RX i; MUTUAL fills the
        /// rx x tx cells row by row, one element a cell.
        /// </summary>
        public void Reset(int count, CapMode mode, int rx, int tx)
        {
            Layout(count, mode, rx, tx);
            IsDirty = true;
            TSensorMgr.OnSensorReset(this);
        }

        private void Layout(int count, CapMode mode, int rx, int tx)
        {
            if (mode == CapMode.SELF)
            {
                rx = count;
                tx = 0;
            }
            CapMode = mode;
            ElecTrode.RowCount = rx;
            ElecTrode.ColCount = tx;
            RXMgr.clear();
            TXMgr.clear();
            for (int i = 0; i < rx; i++) RXMgr.Get(i);
            for (int i = 0; i < tx; i++) TXMgr.Get(i);
            Elements.Clear();
            for (int i = 0; i < count; i++)
            {
                Elements.Add(new TElement
                {
                    Id = i,
                    sensor = this,
                    RX = RXMgr.Get(mode == CapMode.MUTUAL ? i / tx : i),
                    TX = mode == CapMode.MUTUAL ? TXMgr.Get(i % tx) : null,
                });
            }
        }
    }

    public class TRange
    {
        public int PositionFilterBeta { get; set; }
        public int DesiredResolution { get; set; } = 256;
        public int LowerTrim { get; set; }
        public int UpperTrim { get; set; }
        public bool PositionFilterEnable { get; set; }
    }

    /// <summary>
    /// The electrode grid: RowCount RX lines by ColCount TX lines.
    /// </summary>
    public class TElecTrode
    {
        public int RowCount { get; set; }
        public int ColCount { get; set; }
    }

    public class TElement
    {
        public int Id { get; set; }
        public ushort BaseLine { get; set; }
        public ushort Count { get; set; }
        public uint ProxThreshold { get; set; }
        public uint TouchThreshold { get; set; }
        public uint ProxThreshold2 => BaseLine + ProxThreshold;
        public uint TouchThreshold2 => BaseLine + TouchThreshold;
        public bool Prox { get; set; }
        public bool Touch { get; set; }
        public TRX RX { get; set; }
        public TTX? TX { get; set; }
        public TSensorDes sensor { get; set; }

        public override string ToString() => "E" + Id;
    }

    /// <summary>
    /// An RX or TX line of a sensor, which a port of the MCU can be bound to.
    /// </summary>
    public abstract class TChannel
    {
        public int Id { get; }
        public TSensorDes Sensor { get; }
        public Port? ConnectedPort { get; set; }

        protected TChannel(int id, TSensorDes sensor)
        {
            Id = id;
            Sensor = sensor;
        }
    }

    public class TRX : TChannel
    {
        public TRX(int id, TSensorDes sensor) : base(id, sensor) { }

        public override string ToString() => $"{Sensor.Title}.RX{Id:d2}";
    }

    public class TTX : TChannel
    {
        public TTX(int id, TSensorDes sensor) : base(id, sensor) { }

        public override string ToString() => $"{Sensor.Title}.TX{Id:d2}";
    }

    public class Port
    {
        public int Id { get; }
        public TChannel? ConnectedX { get; set; }

        public Port(int id) => Id = id;

        public override string ToString() => $"P{Id:d2}";
    }

    public abstract class TChannelMgr<T> where T : TChannel
    {
        protected readonly List<T?> items = new();
        private readonly TSensorDes sensor;

        protected TChannelMgr(TSensorDes sensor) => this.sensor = sensor;

        protected abstract T Create(int id, TSensorDes sensor);

        /// <summary>
        /// The channel with this id, created (and the list grown) when it does not exist yet.
        /// </summary>
        public T Get(int id)
        {
            while (items.Count <= id) items.Add(null);
            return items[id] ??= Create(id, sensor);
        }

        public void clear() => items.Clear();
    }

    public class TRXMgr : TChannelMgr<TRX>
    {
        public TRXMgr(TSensorDes sensor) : base(sensor) { }

        public List<TRX?> RXs => items;

        protected override TRX Create(int id, TSensorDes sensor) => new(id, sensor);
    }

    public class TTXMgr : TChannelMgr<TTX>
    {
        public TTXMgr(TSensorDes sensor) : base(sensor) { }

        public List<TTX?> TXs => items;

        protected override TTX Create(int id, TSensorDes sensor) => new(id, sensor);
    }
}
