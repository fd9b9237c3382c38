/*
 * Models a button-group sensor: it decodes incoming chip packets and writes its configuration out
 * as XML. ParseData switches on the packet's first byte. It updates the sensor Status or one
 * element's proximity, touch, baseline and count values, and passes unrecognised packets to the
 * display form. Serialize writes a Device fragment holding the description, elements, TX and RX
 * lists, conversion and tuning values. TButton is the factory exposed through the static Button
 * property, and each sensor it creates has four elements.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Utils;

namespace DllBtnGrp
{
    /// <summary>
    /// 按键矩阵传感器
    /// </summary>
    public class BtnGrpDes : TSensorDes
    {
        /// <summary>
        /// eleCnt sets how many elements the base creates, four by default.
        /// </summary>
        public BtnGrpDes(byte eleCnt = 4) :
            base(eleCnt)
        {
            // Built after base(eleCnt) has run, so an Id of 3 gives the title BTN3.
            Title = string.Format("BTN{0}", Id);

            //创建传感器小块的显示窗口
            baseForm = new TForm(this);
        }


        /// <summary>
        /// 解析收到的芯片消息
        /// </summary>
        /// <param name="bytes">byte数据</param>
        public override void ParseData(byte[] bytes)
        {
            // The first byte selects the layout. Element packets are read up to index 7, so
            // callers must pass a packet at least that long for that type.
            PacketType type = (PacketType)bytes[0];
            switch (type)
            {
                case PacketType.general:
                    Trace.WriteLine("general:" + BitConverter.ToString(bytes));
                    break;
                case PacketType.sensor:
                    Trace.WriteLine("sensorDes:" + BitConverter.ToString(bytes));
                    // Byte 1 carries the target sensor Id, and packets addressed to other sensors
                    // are ignored.
                    if (bytes[1] == Id)
                    {
                        // Byte 5 holds the raw status code, which Util.GetSensorStatus turns into
                        // a SensorStatus.
                        Status = Util.GetSensorStatus(bytes[5]);

                        // The form is only redrawn while it is shown, so a hidden form keeps stale
                        // values until refreshed elsewhere.
                        if (baseForm is not null && baseForm.Visible)
                        {
                            baseForm.ReFreshStatus();
                            baseForm.UpdateUI();
                        }
                    }
                    break;
                case PacketType.element:
                    Trace.WriteLine("element:" + BitConverter.ToString(bytes));
                    if (bytes[1] == Id)
                    {
                        byte indexEle = bytes[2];
                        byte statusAll = bytes[3];
                        // The low nibble carries proximity bits and the high nibble carries touch
                        // bits, and only bit 0 of each is applied. For example, 0x21 gives prox 1,
                        // so Prox is true, and touch 2, whose bit 0 is clear, so Touch is false.
                        int proxElement = statusAll & 0x0F;
                        int touchElement = (statusAll & 0xF0) >> 4;
                        // An element index beyond the list is dropped without error.
                        if (indexEle < Elements.Count)
                        {
                            Elements[indexEle].Prox = (proxElement & 0x01) > 0;
                            Elements[indexEle].Touch = (touchElement & 0x01) > 0;
                            // Little-endian 16-bit value: bytes 0x34 then 0x12 give 0x1234, which
                            // is 4660.
                            Elements[indexEle].BaseLine = (ushort)(bytes[4] | (bytes[5] << 8));

                            Elements[indexEle].Count = (ushort)(bytes[6] | (bytes[7] << 8));
                        }
                    }
                    break;
                case PacketType.trackpad:
                    Trace.WriteLine("trackpad:" + BitConverter.ToString(bytes));
                    break;
                default:
                    Trace.WriteLine("other:" + BitConverter.ToString(bytes));
                    // For the remaining packet types the sensor Id sits at byte 2, not byte 1.
                    if (bytes[2] == Id)
                    {
                        baseForm.ReFreshParams(bytes);
                    }
                    break;
            }
        }

        /// <summary>
        /// 序列化到XML数据
        /// </summary>
        public override StringBuilder Serialize()
        {
            StringBuilder xmlStringBuilder = new StringBuilder();
            // No XML declaration is written, so the result can be embedded as a fragment in a
            // larger document.
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "\t",
                OmitXmlDeclaration = true
            };

            // The return inside the using still disposes the writer, which flushes it into the
            // StringBuilder before the caller reads it.
            using (XmlWriter writer = XmlWriter.Create(xmlStringBuilder, settings))
            {
                writer.WriteStartElement("Device");
                writer.WriteAttributeString("type", "buttongroup");

                writer.WriteStartElement("Description");
                writer.WriteAttributeString("Title", Title);
                writer.WriteAttributeString("Id", Id.ToString());
                writer.WriteAttributeString("EleCount", Elements.Count.ToString());

                writer.WriteAttributeString("CapMode", CapMode.ToString());
                // Row and column counts are only meaningful for mutual capacitance, so they are
                // written only in that mode.
                if (CapMode == Utils.CapMode.MUTUAL)
                {
                    writer.WriteAttributeString("rxcnt", ElecTrode.RowCount.ToString());
                    writer.WriteAttributeString("txcnt", ElecTrode.ColCount.ToString());

                }
                foreach (var item in Elements)
                {
                    writer.WriteStartElement("Element");
                    writer.WriteAttributeString("ProxThreshold", item.ProxThreshold.ToString());
                    writer.WriteAttributeString("TouchThreshold", item.TouchThreshold.ToString());
                    writer.WriteAttributeString("RXid", item.RX.Id.ToString());
                    // Elements without a TX get no TXid attribute.
                    if (item.TX != null)
                    {
                        writer.WriteAttributeString("TXid", item.TX.Id.ToString());
                    }
                    writer.WriteEndElement();
                }


                // Closes Description, so the Element entries nest inside it, while TXs, RXs,
                // convert and tune are its siblings under Device.
                writer.WriteEndElement();

                writer.WriteStartElement("TXs");

                foreach (var item in TXMgr.TXs)
                {
                    // Empty slots are skipped, and portid is omitted for unconnected entries.
                    if (item is not null)
                    {
                        writer.WriteStartElement("TX");
                        writer.WriteAttributeString("id", item.Id.ToString());
                        if (item.ConnectedPort is not null)
                        {
                            writer.WriteAttributeString("portid", item.ConnectedPort.Id.ToString());
                        }
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();

                writer.WriteStartElement("RXs");

                foreach (var item in RXMgr.RXs)
                {
                    if (item is not null)
                    {
                        writer.WriteStartElement("RX");
                        writer.WriteAttributeString("id", item.Id.ToString());
                        if (item.ConnectedPort is not null)
                        {
                            writer.WriteAttributeString("portid", item.ConnectedPort.Id.ToString());
                        }
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();

                writer.WriteStartElement("convert");
                writer.WriteAttributeString("TargetBaseLine", Convert.TargetBaseLine.ToString());
                writer.WriteAttributeString("OSR", Convert.OSR);
                writer.WriteEndElement();

                writer.WriteStartElement("tune");
                writer.WriteAttributeString("NegTouchThld", Tune.NegTouchThld.ToString());
                writer.WriteAttributeString("MaxCountThrold", Tune.MaxCountThrold.ToString());
                writer.WriteAttributeString("SensorTimeout", Tune.SensorTimeout.ToString());
                writer.WriteAttributeString("ProxdinThrold", Tune.ProxdinThrold.ToString());
                writer.WriteAttributeString("ProxdoutThrold", Tune.ProxdoutThrold.ToString());
                writer.WriteAttributeString("TouchdinThrold", Tune.TouchdinThrold.ToString());
                writer.WriteAttributeString("TouchdoutThrold", Tune.TouchdoutThrold.ToString());
                writer.WriteAttributeString("CountBeta", Tune.CountBeta.ToString());
                writer.WriteAttributeString("BslBeta", Tune.BslBeta.ToString());
                writer.WriteAttributeString("CountFiltEnable", Tune.CountFiltEnable.ToString());
                writer.WriteAttributeString("BaseLineFiltEnable", Tune.BaseLineFiltEnable.ToString());
                writer.WriteAttributeString("ReCalibrationEnable", Tune.ReCalibrationEnable.ToString());
                writer.WriteEndElement();

                // Closes Device, the root of the fragment.
                writer.WriteEndElement();
                return xmlStringBuilder;
            }
        }


        public override ESenesorType Type => ESenesorType.BUTTON;
        /// <summary>
        /// Backing field for Status, set by ParseData from sensor packets.
        /// </summary>
        private SensorStatus status;
        public override SensorStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }

        /// <summary>
        /// One shared TButton instance, created when the type is first initialised.
        /// </summary>
        public static TSensorButton Button { get; } = new TButton();
    }
    public class TButton : TSensorButton
    {
        /// <summary>
        /// Each call builds a new sensor with the default four elements.
        /// </summary>
        public override TSensorDes CreateSensor()
        {
            return new BtnGrpDes();
        }
        /// <summary>
        /// Passes "BtnGrp" to the TSensorButton base constructor.
        /// </summary>
        public TButton() : base("BtnGrp")
        {

        }
    }
}
