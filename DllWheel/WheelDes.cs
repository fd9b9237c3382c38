/*
 * Describes a wheel sensor, decodes its device packets into live state and writes its
 * configuration as XML. ParseData switches on the first byte: sensor packets set Position and
 * Status, element packets set one element's flags, baseline and count, and other packets, apart
 * from ignored trackpad ones, are passed to the form as parameter replies. The form is refreshed
 * only while visible. Serialize emits one Device element holding Description, TXs, RXs, convert
 * and tune sections.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Utils;

namespace DllWheel
{
    public class WheelDes:TSensorDes, IRange
    {
        public override ESenesorType Type => ESenesorType.WHEEL;
        public int Position { get; set; }
        /// <summary>
        /// Defaults to four elements; the title uses the Id as it stands after the base constructor
        /// has run.
        /// </summary>
        public WheelDes(byte eleCnt =4):base(eleCnt) { 
            Title = $"WHL{Id}";
            this.baseForm = new TForm(this);
        } 

        /// <summary>
        /// Static, so one palette button is shared by all wheel instances.
        /// </summary>
        static public TSensorButton Button { get; set; } = new TButton("Wheel");

        public override void ParseData(byte[] bytes)
        {
            // Byte 0 selects the packet type; the sensor Id is at byte 1 for sensor and element
            // packets but at byte 2 for parameter replies.
            PacketType packType = (PacketType)bytes[0];
            switch (packType)
            {
                case PacketType.sensor:
                    if (bytes[1] == Id)
                    {
                        byte lsb = bytes[2];
                        byte msb = bytes[3];
                        Status = Util.GetSensorStatus(bytes[5]);
                        // An msb of 0xFF marks no valid position, so the previous Position is kept
                        // while Status still updates; otherwise lsb 0x2C and msb 0x01 give 300.
                        if (msb != 0xFF)
                        {
                            Position = msb * 256 + lsb;
                        }
                        // UI work is skipped while the form is hidden, since the fields above
                        // already hold the latest values.
                        if (this.baseForm != null && baseForm.Visible)
                        {
                            baseForm.ReFreshStatus();
                            baseForm.UpdateUI();
                        }
                    }
                    break;
                case PacketType.element:
                    if (bytes[1] == Id)
                    {
                        byte index = bytes[2];
                        byte nibbles = bytes[3];
                        // Low nibble is proximity and high nibble touch, and only bit 0 of each is
                        // read; nibbles 0x10 yields Touch true and Prox false.
                        int proxResult = (nibbles & 0x0F);
                        int touchResult = (nibbles & 0xf0) >> 4;
                        // An index beyond the element list is ignored rather than thrown.
                        if (index < Elements.Count)
                        {
                            Elements[index].Prox = (proxResult & 0x01) > 0;
                            Elements[index].Touch = (touchResult & 0x01) > 0;
                            // Baseline and count are little-endian 16-bit values, e.g. bytes 0x34
                            // then 0x12 give 0x1234 (4660).
                            Elements[index].BaseLine = (ushort)(bytes[4] | (bytes[5] << 8));
                            Elements[index].Count = (ushort)(bytes[6] | (bytes[7] << 8));
                        }
                    }
                    break;
                case PacketType.trackpad:
                    break;
                default:
                    // Any other type is treated as a parameter reply for this sensor when byte 2
                    // matches Id.
                    if (bytes[2] == Id && baseForm.Visible)
                    {
                        baseForm.ReFreshParams(bytes);
                    }
                    break;
            }
        }

        public override StringBuilder Serialize()
        {
            StringBuilder sb = new StringBuilder();
            // Tab indentation and no XML declaration, so the text starts directly with the Device
            // element.
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "\t",
                OmitXmlDeclaration = true
            };

            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement("Device");
                writer.WriteAttributeString("type", "wheel");
                writer.WriteStartElement("Description");
                writer.WriteAttributeString("Title", Title);
                writer.WriteAttributeString("Id", Id.ToString());
                writer.WriteAttributeString("EleCount", Elements.Count.ToString());
                writer.WriteAttributeString("CapMode", CapMode.ToString());
                // Row and column counts are written only in MUTUAL mode, so a reader must treat
                // rxcnt and txcnt as optional.
                if (CapMode == CapMode.MUTUAL)
                {
                    writer.WriteAttributeString("rxcnt", ElecTrode.RowCount.ToString());
                    writer.WriteAttributeString("txcnt", ElecTrode.ColCount.ToString());
                }
                // Each element writes its thresholds and RX id; TXid appears only when the element
                // has a TX, so readers must treat it as optional.
                foreach (TElement TE in this.Elements)
                {
                    writer.WriteStartElement("Element");
                    writer.WriteAttributeString("ProxThreshold", TE.ProxThreshold.ToString());
                    writer.WriteAttributeString("TouchThreshold", TE.TouchThreshold.ToString());
                    writer.WriteAttributeString("RXid", TE.RX.Id.ToString());
                    if (TE.TX != null)
                    {
                        writer.WriteAttributeString("TXid", TE.TX.Id.ToString());
                    }
                    writer.WriteEndElement();
                }
                // Closes Description, so TXs, RXs, convert and tune become siblings inside Device.
                writer.WriteEndElement();
                writer.WriteStartElement("TXs");
                // Null slots in the manager lists are skipped, and portid is written only for
                // connected lines.
                foreach (TTX tx in TXMgr.TXs)
                {
                    if (tx != null)
                    {
                        writer.WriteStartElement("TX");
                        writer.WriteAttributeString("id", tx.Id.ToString());
                        if (tx.ConnectedPort != null)
                        {
                            writer.WriteAttributeString("portid", tx.ConnectedPort.Id.ToString());
                        }
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
                writer.WriteStartElement("RXs");
                foreach (TRX rx in RXMgr.RXs)
                {
                    if (rx != null)
                    {
                        writer.WriteStartElement("RX");
                        writer.WriteAttributeString("id", rx.Id.ToString());
                        if (rx.ConnectedPort != null)
                        {
                            writer.WriteAttributeString("portid", rx.ConnectedPort.Id.ToString());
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
                // The class implements IRange, so this test is always true for a WheelDes and
                // range is always written inside tune.
                if (this is IRange)
                {
                    writer.WriteStartElement("range");
                    writer.WriteAttributeString("LowerTrim", Tune.Range.LowerTrim.ToString());
                    writer.WriteAttributeString("UpperTrim", Tune.Range.UpperTrim.ToString());
                    writer.WriteAttributeString("DesiredResolution", Tune.Range.DesiredResolution.ToString());
                    writer.WriteAttributeString("PositionFilterBeta", Tune.Range.PositionFilterBeta.ToString());
                    writer.WriteAttributeString("PositionFilterEnable", Tune.Range.PositionFilterEnable.ToString());
                    writer.WriteEndElement();
                }       
                // Closes tune, then the next line closes Device.
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            // The writer was disposed at the end of the using block, which flushes its output into
            // sb before it is returned.
            return sb ;
        }
    }
}
