/*
 * Loads a name-to-Device table once, in the static constructor, from Devices.xml in the current
 * directory. Each Device element adds an entry from its name and ChannelCnt attributes. Any
 * exception during loading is logged and stops reading, and the entries added before it are kept.
 */
using RLog;
using System.Diagnostics;
using System.Xml;

namespace Utils
{
    public static class DeviceMgr
    {
        private static Dictionary<string, Device> devices;
        public static Dictionary<string, Device> Devices { get => devices; }
        static DeviceMgr()
        {
            devices = new();
            LoadDevice();
        }

        private static void LoadDevice()
        {
            try
            {
                using (StreamReader f = new StreamReader(Directory.GetCurrentDirectory() + "/Devices.xml"))
                {
                    XmlReaderSettings settings = new();
                    settings.Async = false;
                    using (XmlReader r = XmlReader.Create(f, settings))
                    {
                        while (r.Read())
                        {
                            // Traces every node visited, including end elements and whitespace.
                            Trace.WriteLine($"--{r.Name}---{r.NodeType}-");
                            if (r.Name == "Device" && r.NodeType == XmlNodeType.Element)
                            {
                                // int.Parse throws if ChannelCnt is missing or not a number, which
                                // ends loading through the catch below.
                                var channelCnt = int.Parse(r.GetAttribute("ChannelCnt")!);
                                var name = r.GetAttribute("name");
                                // A repeated name makes Dictionary.Add throw, which also ends
                                // loading, with the earlier devices kept.
                                devices.Add(name, new Device() { Name = name, ChannelCount = channelCnt });
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Instance().Error(e);
            }
        }

        public static Device GetDevice(string name)
        {
            // An unknown name makes the indexer throw KeyNotFoundException.
            return devices[name];
        }
    }

    public class Device
    {
        public string Name { get; set; }
        public int ChannelCount { get; set; }

        public override string ToString()
        {
            // The name is the device's display text.
            return Name;
        }
    }
}
