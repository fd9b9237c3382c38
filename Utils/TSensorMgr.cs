namespace Utils
{
    /// <summary>
    /// The sensors of the open design and the MCU they are bound to.
    /// </summary>
    public static class TSensorMgr
    {
        public static List<TSensorDes> Sensors { get; } = new();

        public static IBufReader? Mcu { get; set; }

        public static event SensorAddedHandler? SensorAdded;
        public static event SensorRemovedHandler? SensorRemoved;
        public static event SensorResetHandler? SensorReset;

        public static void AddSensor(TSensorDes sensor)
        {
            Sensors.Add(sensor);
            SensorAdded?.Invoke(sensor);
        }

        public static void RemoveSensor(TSensorDes sensor)
        {
            Sensors.Remove(sensor);
            IDAllocator.Recycle(sensor.Id);
            SensorRemoved?.Invoke(sensor);
        }

        /// <summary>
        /// Removes every sensor and hands their ids back.
        /// </summary>
        public static void Clear()
        {
            foreach (var sensor in Sensors.ToArray()) RemoveSensor(sensor);
        }

        internal static void OnSensorReset(TSensorDes sensor) => SensorReset?.Invoke(sensor);

        /// <summary>
        /// Links port and channel both ways, dropping the links either had before.
        /// </summary>
        public static void OnPortBound(Port port, TChannel x)
        {
            OnPortUnbind(port);
            if (x.ConnectedPort is { } old) OnPortUnbind(old);
            port.ConnectedX = x;
            x.ConnectedPort = port;
            x.Sensor.IsDirty = true;
        }

        public static void OnPortUnbind(Port port)
        {
            if (port.ConnectedX is { } x)
            {
                x.ConnectedPort = null;
                x.Sensor.IsDirty = true;
                port.ConnectedX = null;
            }
        }
    }

    public abstract class TMcuBase
    {
        public abstract void Reset(TSensorDes sensor);
    }

    /// <summary>
    /// A sensor whose reading is a position (slider).
    /// </summary>
    public interface ISlider : IRange
    {
    }

    /// <summary>
    /// Base of every sensor's live view.
    /// </summary>
    public class TRCtrl : UserControl
    {
        public TRCtrl()
        {
            DoubleBuffered = true;
        }
    }
}
