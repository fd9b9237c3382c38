/*
 * Represents a slider sensor that turns incoming byte packets into its position, status and
 * per-element proximity and touch data, and writes its configuration as an indented XML fragment.
 * ParseData switches on the first byte as the packet type. It checks the sensor Id before changing
 * any state, and it pushes updates to the sensor's form only while that form is visible. Serialize
 * reads Elements, the TX and RX managers, and the Convert and Tune settings. A static Button
 * supplies the entry that creates new sliders.
 */
using System;
using System.Linq;
using System.Text;
using Communication;
using System.IO.Ports;
using System.Diagnostics;
using System.Xml;
using Utils;
using System.Windows.Forms;
namespace DllSlider
{
    public class SliderDes : TSensorDes, ISlider
    {
        public override ESenesorType Type => ESenesorType.SLIDER;
        public int Position { get; set; }
        
        /// <summary>
        /// eleCnt goes to the base constructor, and the default of 4 matches what
        /// TButton.CreateSensor requests. The form is created here so that ParseData has a target
        /// for its refreshes.
        /// </summary>
        public SliderDes(Byte eleCnt=4) : base(eleCnt)
        {
            Title = $"SLD{Id}";
            baseForm = new TForm(this);
        }
        /// <summary>
        /// bytes[0] selects the packet kind. Sensor and element packets are ignored unless bytes[1]
        /// equals Id, while general and unlisted packets compare bytes[2] instead.
        /// </summary>
        public override void ParseData(byte[] bytes)
        {
            switch((PacketType)bytes[0])
            {
                    #region iot_packet
                case PacketType.sensor:
                    if (bytes[1] == Id)
                    {
                        Byte position_start = bytes[2];
                        Byte position_end = bytes[3];
                        Status = Util.GetSensorStatus(bytes[5]);
                        // Position is a little-endian 16-bit value, so start 0x10 and end 0x02
                        // give 2*256+16 = 528. An end byte of 255 keeps the previous Position,
                        // although Status is still updated.
                        if (position_end != 255) Position = (position_end * 256+ position_start);
                        // A hidden form is not refreshed, so it keeps older values until a later
                        // packet arrives while it is visible.
                        if(baseForm != null && baseForm.Visible)
                        {
                            baseForm.ReFreshStatus();
                            baseForm.UpdateUI();
                        }
                    }
                    break;
                case PacketType.element:
                    if (bytes[1] == Id)
                    {
                        Byte eleIndex = bytes[2];
                        Byte eleStaus = bytes[3];
                        // The low nibble holds the proximity flags and the high nibble the touch
                        // flags, and only bit 0 of each is used. For 0x31, prox is 1 and touch is
                        // 3, so both Prox and Touch become true.
                        int prox = eleStaus & 0x0f;
                        int touch = (eleStaus & 0xf0) >> 4;
                        // An index past the end of Elements drops the packet and never grows the
                        // list.
                        if(eleIndex< Elements.Count)
                        {
                            Elements[eleIndex].Prox= (prox & 0x01) > 0;
                            Elements[eleIndex].Touch = (touch & 0x01) > 0;
                            // Baseline and count are little-endian 16-bit values, so bytes 0x34
                            // and 0x12 give 0x1234.
                            Elements[eleIndex].BaseLine = (UInt16)((bytes[4] | (bytes[5] << 8)));
                            Elements[eleIndex].Count = (UInt16)((bytes[6] | (bytes[7]<< 8)));
                        }
                    }
                break;
                    #endregion
                #region zephyr与trackpad通讯协议
                case PacketType.trackpad:
                    Trace.WriteLine("trackpad:" + BitConverter.ToString(bytes));
                    break;
                #endregion
                #region 其他命令
                case PacketType.general:
                // The general type and every unlisted type share this path. The raw bytes reach
                // the form only when bytes[2] matches Id and the form is visible.
                default:
                Trace.WriteLine("other:" + BitConverter.ToString(bytes));
                    if (bytes[2] == Id)
                    {
                        if (baseForm != null && baseForm.Visible)
                        {
                            baseForm.ReFreshParams(bytes);
                        }
                    }
                    break;
                    #endregion
            }
        }
        #region Serialize
        /// <summary>
        /// Returns an indented fragment with no XML declaration, so it can be embedded in a larger
        /// document. The nesting is Device, holding Description (with Element children), TXs, RXs,
        /// convert and tune, with range inside tune.
        /// </summary>
        public override StringBuilder Serialize()
        {
            StringBuilder strXml = new StringBuilder();
            var settings =
                new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = "\t",
                    OmitXmlDeclaration = true

                };
            using (var writer = XmlWriter.Create(strXml, settings))
            {
                writer.WriteStartElement("Device");
                writer.WriteAttributeString("type", "slider");

                writer.WriteStartElement("Description");
                writer.WriteAttributeString("Title", Title);
                writer.WriteAttributeString("Id", Id.ToString());
                writer.WriteAttributeString("EleCount", Elements.Count.ToString());
                writer.WriteAttributeString("CapMode", CapMode.ToString());
                // Row and column counts are written only in MUTUAL mode; a reader must treat
                // them as optional.
                if (CapMode == CapMode.MUTUAL)
                {
                    writer.WriteAttributeString("rxcnt", ElecTrode.RowCount.ToString());
                    writer.WriteAttributeString("txcnt", ElecTrode.ColCount.ToString());
                }
                foreach (var ele in Elements)
                {
                    writer.WriteStartElement("Element");
                    writer.WriteAttributeString("ProxThreshold", ele.ProxThreshold.ToString());
                    writer.WriteAttributeString("TouchThreshold", ele.TouchThreshold.ToString());
                    // RXid is written for every element, while TXid appears only when the element
                    // has a TX.
                    writer.WriteAttributeString("RXid", ele.RX!.Id.ToString());
                    if (ele.TX != null) writer.WriteAttributeString("TXid", ele.TX.Id.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement("TXs");
                foreach (TTX tx in TXMgr.TXs)
                {
                    // Null slots in the manager list are skipped, and portid is omitted for a
                    // channel with no connected port.
                    if (tx == null) continue;
                    writer.WriteStartElement("TX");
                    writer.WriteAttributeString("id", tx.Id.ToString());
                    if (tx.ConnectedPort != null)
                        writer.WriteAttributeString("portid", tx.ConnectedPort!.Id.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement("RXs");
                foreach (TRX rx in RXMgr.RXs)
                {
                    if (rx == null) continue;
                    writer.WriteStartElement("RX");
                    writer.WriteAttributeString("id", rx.Id.ToString());
                    if (rx.ConnectedPort != null)
                        writer.WriteAttributeString("portid", rx.ConnectedPort!.Id.ToString());
                    writer.WriteEndElement();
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

                // SliderDes implements ISlider, so the range element is always written here.
                if (this is ISlider slider)
                {
                    writer.WriteStartElement("range");
                    writer.WriteAttributeString("LowerTrim", Tune.Range.LowerTrim.ToString());
                    writer.WriteAttributeString("UpperTrim", Tune.Range.UpperTrim.ToString());
                    writer.WriteAttributeString("DesiredResolution", Tune.Range.DesiredResolution.ToString());
                    writer.WriteAttributeString("PositionFilterBeta", Tune.Range.PositionFilterBeta.ToString());
                    writer.WriteAttributeString("PositionFilterEnable", Tune.Range.PositionFilterEnable.ToString());
                    writer.WriteEndElement();
                }

                // Closes tune, which contains range; the next call closes Device.
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            // The using block has disposed the writer, which flushes all output into strXml before
            // it is returned.
            return strXml;
        }
        #endregion
        /// <summary>
        /// This button is shared by all sliders, and its CreateSensor builds a new four-element
        /// SliderDes.
        /// </summary>
        public static TSensorButton Button { get; set; } = new TButton("Slider");
    }
}
