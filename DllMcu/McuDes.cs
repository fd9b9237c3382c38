/*
 * Holds the MCU's configuration as one shared McuDes instance with a form, keeps it in sync with
 * the sensor manager, and writes it out as XML. Events from TSensorMgr for sensor add, remove and
 * reset all rebuild the element list and drop port connections to that sensor. Reset(Device)
 * rebuilds the ports from the device's channel count. Serialize reads the conversion, code
 * generation and noise immunity settings held here.
 */
using System.Linq;
using System.Text;
using System.Xml;
using Utils;

namespace DllMcu;

public class TCodeGen
{
  public string Uart { get; set; }

  public string Timer { get; set; }
}
public class TNoiseImunity
{
  public bool Enabled { get; set; }
  public class FxValue
  {
    public int baseValue;
    public int gainValue;
    public int offsetValue;
  }
  /// <summary>
  /// Fixed table of four entries; the indexer hands out these same objects, so edits through it
  /// persist.
  /// </summary>
  readonly FxValue[] vals = [
      new(){baseValue = 0, gainValue = 0, offsetValue = 0},
      new(){baseValue = 31, gainValue = 1, offsetValue = 1},
      new(){baseValue = 127, gainValue = 2, offsetValue = 3},
      new(){baseValue = 511, gainValue = 3, offsetValue = 7},
      ];

  public FxValue this[int i]
  {
    // Valid indexes are 0 to 3; anything else throws IndexOutOfRangeException.
    get => vals[i];
  }
}

public class TConvertCtrl
{
  public bool EleTransEnable { get; set; } = true;
  public bool SsrTransEnable { get; set; } = true;
  public int ActiveScanRate { get; set; } = 33;
  public int SleepScanRate { get; set; } = 7;
  public int InactiveTimeout { get; set; } = 5000;
  public ushort SleepThreshold { get; set; } = 15;
  public ushort SleepSliderWindowSize { get; set; } = 1;
  public ushort SleepValidSampleNumber { get; set; } = 1;

  /// <summary>
  /// Restores the flags, scan rates and timeout; the three ushort sleep settings keep their current
  /// values.
  /// </summary>
  public void Reset()
  {
    EleTransEnable = true;
    SsrTransEnable = true;
    ActiveScanRate = 33;
    SleepScanRate = 1;
    InactiveTimeout = 5000;
  }
}

public class McuDes : TMcuBase, IBufReader
{
  /// <summary>
  /// Created once when the type is first used, which also builds the form and subscribes to the
  /// static TSensorMgr events.
  /// </summary>
  public static McuDes Mcu { get; } = new McuDes();
  public byte Id { get; set; }


  #region Properties

  string _title;
  public string Title
  {
    get { return _title; }
    set
    {
      // Raises TitleChanged only on a real change, so setting the same title twice notifies once.
      if (_title != value)
      {
        _title = value;
        TitleChanged?.Invoke(value);
      }
    }
  }

  public List<TElement> Elements => elements;

  public List<Port> Ports { get; set; } = [];

  readonly List<TElement> elements = [];

  public TConvertCtrl ConvertCtrl { get; set; }

  public TNoiseImunity NoiseImunity { get; } = new();

  public TCodeGen CodeGen { get; internal set; } = new();

  public int Type { get; set; }

  public bool IsDirty { get; set; }

  public List<string> Codepaths = [];

  /// <summary>
  /// Derived from Ports, so it changes only when Reset(Device) rebuilds the list.
  /// </summary>
  public int ChannelCount => Ports.Count;

  Device device;
  public Device Device
  {
    get => device;
    set
    {
      if (device != value)
      {
        device = value;
        form?.SetDevice(value);
      }
    }
  }
  #endregion

  public McuForm form;
  public event Action<string> TitleChanged;

  #region Constructors

  public McuDes()
  {
    // Title is set before any handler can be attached, so no event fires here.
    Title = "MCU";
    // The form must exist before its PortBound and PortUnbind events are wired below.
    form = new McuForm(this);
    ConvertCtrl = new TConvertCtrl();

    TSensorMgr.SensorAdded += SensorAdded;
    TSensorMgr.SensorReset += TSensorMgr_SensorReset;
    TSensorMgr.SensorRemoved += SensorRemoved;
    form.PortBound += TSensorMgr.OnPortBound;
    form.PortUnbind += TSensorMgr.OnPortUnbind;
  }

  public void SensorAdded(TSensorDes sensorDes)
  {
    Reset(sensorDes);
  }

  public void SensorRemoved(TSensorDes sensorDes)
  {
    Reset(sensorDes);
  }

  private void TSensorMgr_SensorReset(TSensorDes sensorDes)
  {
    Reset(sensorDes);
  }
  #endregion

  #region Method

  public void ParseData(byte[] bytes)
  {
    // An empty array throws IndexOutOfRangeException here.
    var b = bytes[0];

    // Types up to general (0x10) are ignored; only larger type values reach the form.
    if ((PacketType)b == PacketType.sensor || (PacketType)b <= PacketType.general)
      return;

    form.ReFreshParam(bytes);
  }

  public StringBuilder Serialize()
  {
    var sb = new StringBuilder();

    const string tab = "\t";
    var setting = new XmlWriterSettings()
    {
      Indent = true,
      IndentChars = tab,
      OmitXmlDeclaration = true
    };

    // The using declaration disposes the writer at method exit, which flushes the remaining
    // closing tags into sb before the caller reads it.
    using var writer = XmlWriter.Create(sb, setting);

    writer.WriteStartElement("Device");
    writer.WriteAttributeString("type", "mcu");

    writer.WriteStartElement("Description");
    writer.WriteAttributeString("Title", Title);
    // Device must be set before serializing, or this dereference throws.
    writer.WriteAttributeString("device", Device.Name);
    writer.WriteEndElement();

    writer.WriteStartElement("CodeGen");
    writer.WriteAttributeString("Uart", CodeGen.Uart);
    writer.WriteAttributeString("Timer", CodeGen.Timer);
    writer.WriteEndElement();

    writer.WriteStartElement("convert");
    // Booleans are written with ToString, giving "True" or "False".
    writer.WriteAttributeString("EleTransEnable", ConvertCtrl.EleTransEnable.ToString());
    writer.WriteAttributeString("SsrTransEnable", ConvertCtrl.SsrTransEnable.ToString());
    writer.WriteAttributeString("ActiveScanRate", ConvertCtrl.ActiveScanRate.ToString());
    writer.WriteAttributeString("SleepScanRate", ConvertCtrl.SleepScanRate.ToString());
    writer.WriteAttributeString("InactiveTimeout", ConvertCtrl.InactiveTimeout.ToString());
    writer.WriteAttributeString("SleepThreshold", ConvertCtrl.SleepThreshold.ToString());
    writer.WriteAttributeString("SleepSliderWindowSize", ConvertCtrl.SleepSliderWindowSize.ToString());
    writer.WriteAttributeString("SleepValidSampleNumber", ConvertCtrl.SleepValidSampleNumber.ToString());
    writer.WriteEndElement();

    writer.WriteStartElement("NoiseImmunity");
    writer.WriteAttributeString("Enabled", NoiseImunity.Enabled.ToString());
    // The bound of 4 matches the size of the noise immunity table; a larger bound would throw in
    // the indexer.
    for (var i = 0; i < 4; i++)
    {
      writer.WriteStartElement("FxValue");
      writer.WriteAttributeString("Index", i.ToString());
      writer.WriteAttributeString("baseValue", NoiseImunity[i].baseValue.ToString());
      writer.WriteAttributeString("gainValue", NoiseImunity[i].gainValue.ToString());
      writer.WriteAttributeString("offsetValue", NoiseImunity[i].offsetValue.ToString());
      writer.WriteEndElement();
    }

    writer.WriteEndElement();
    writer.WriteEndElement();

    return sb;
  }

  public void Reset(Device device)
  {
    Device = device;

    // Unbinds the old ports through TSensorMgr before the list is replaced.
    Clear();

    Ports.Clear();
    // One port per channel, numbered from zero: a device with 8 channels yields ports 0 to 7.
    for (var i = 0; i < device.ChannelCount; i++)
      Ports.Add(new Port(i));

    // Runs again so the new ports also start unbound and the form controls are reset.
    Clear();
  }

  public override void Reset(TSensorDes sensor)
  {
    // Rebuilt from every sensor TSensorMgr holds, so sensor add, remove and reset all end with the
    // same list.
    elements.Clear();
    foreach (var item in TSensorMgr.Sensors)
    {
      elements.AddRange(item.Elements);
    }
    foreach (var item in Ports)
    {
      // Only ports connected to the given sensor are cut loose; other connections stay.
      if (item.ConnectedX?.Sensor == sensor)
        item.ConnectedX = null;
    }
    form.ResetCtrls();
  }

  public void Clear()
  {
    elements.Clear();
    foreach (var item in Ports)
      TSensorMgr.OnPortUnbind(item);
    // The null check lets this run when no form is present.
    form?.ResetCtrls();
  }
  #endregion
}
