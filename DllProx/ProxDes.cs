using System;
using System.Diagnostics;
using System.Text;
using System.Xml;
using Utils;

namespace DllProx
{
    /// <summary>
    /// Proximity sensor: one disc (TProxCtrl) that shows proximity and touch.
    /// </summary>
    public class ProxDes : TSensorDes
    {
        public ProxDes(byte eleCnt = 1) :
            base(eleCnt)
        {
            Title = string.Format("PRX{0}", Id);
            baseForm = new TForm(this);
        }

        /// <summary>
        /// Status frames [0x00, id, posLo, posHi, 0, status] and element frames [0x01, id, idx,
        /// status, blLo, blHi, cntLo, cntHi]; any other frame addressed at byte 2 is a parameter
        /// answer.
        /// </summary>
        public override void ParseData(byte[] bytes)
        {
            switch ((PacketType)bytes[0])
            {
                case PacketType.sensor:
                    if (bytes[1] == Id)
                    {
                        Status = Util.GetSensorStatus(bytes[5]);
                        if (baseForm is not null && baseForm.Visible)
                        {
                            baseForm.ReFreshStatus();
                            baseForm.UpdateUI();
                        }
                    }
                    break;
                case PacketType.element:
                    if (bytes[1] == Id && bytes[2] < Elements.Count)
                    {
                        // Bit 0 of the low nibble is proximity, bit 0 of the high nibble touch;
                        // baseline and count are little-endian.
                        var ele = Elements[bytes[2]];
                        ele.Prox = (bytes[3] & 0x01) > 0;
                        ele.Touch = (bytes[3] & 0x10) > 0;
                        ele.BaseLine = (ushort)(bytes[4] | (bytes[5] << 8));
                        ele.Count = (ushort)(bytes[6] | (bytes[7] << 8));
                    }
                    break;
                default:
                    Trace.WriteLine("other:" + BitConverter.ToString(bytes));
                    if (bytes.Length > 2 && bytes[2] == Id)
                    {
                        baseForm?.ReFreshParams(bytes);
                    }
                    break;
            }
        }

        /// <summary>
        /// 序列化到XML数据
        /// </summary>
        public override StringBuilder Serialize()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "\t",
                OmitXmlDeclaration = true
            };
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement("Device");
                writer.WriteAttributeString("type", "prox");

                writer.WriteStartElement("Description");
                writer.WriteAttributeString("Title", Title);
                writer.WriteAttributeString("Id", Id.ToString());
                writer.WriteAttributeString("EleCount", Elements.Count.ToString());
                writer.WriteAttributeString("CapMode", CapMode.ToString());
                // Row and column counts are written only in MUTUAL mode.
                if (CapMode == CapMode.MUTUAL)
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
                    if (item.TX != null)
                    {
                        writer.WriteAttributeString("TXid", item.TX.Id.ToString());
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement("TXs");
                foreach (var item in TXMgr.TXs)
                {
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

                writer.WriteEndElement();
            }
            // Disposing the writer has flushed its output into sb.
            return sb;
        }

        public override ESenesorType Type => ESenesorType.PROX;

        /// <summary>
        /// Shared toolbar entry that creates proximity sensors.
        /// </summary>
        public static TSensorButton Button { get; } = new TButton();
    }

    public class TButton : TSensorButton
    {
        public override TSensorDes CreateSensor()
        {
            return new ProxDes();
        }

        public TButton() : base("Prox")
        {
        }
    }
}
