/*
 * Saves and loads the sensor project as an XML file whose devs root holds the fragments serialized
 * by the MCU descriptor and by each sensor. The open file's path lives in AppContext data under
 * ProjectFile, and App, set by the TApp constructor, gives access to the form that shows and
 * clears sensors. Save writes to that path or falls back to a save dialog. Open first runs
 * CheckSave, which may save and then clears the project, then scans the file for Device elements,
 * and CreateDevices turns each of them into MCU settings or a new sensor with its bindings. Saving
 * and loading both clear the dirty flags.
 */
using System;
using System.IO;
using System.Linq;
using DllMcu;
using System.Windows.Forms;
using static Utils.TSensorDes;
using System.Text;
using System.Xml;
using Utils;

namespace TPCaps
{
    public class TProjectMgr
    {
        /// <summary>
        /// Stored in AppContext data, so Open's dialog can read the same ProjectFile entry to
        /// preset its file name.
        /// </summary>
        public static string? CurrentFile { get => (string?)AppContext.GetData("ProjectFile");set => AppContext.SetData("ProjectFile", value); }
        /// <summary>
        /// Project-level change flag; sensors carry their own, and CheckSave looks at both.
        /// </summary>
        public static bool IsDirty { get; set; }
        public static TApp? App { get; internal set; }
        public static void Save()
        {
            // A null or empty path means the project has no file yet, so the user is asked for
            // one.
            if (CurrentFile!=null&&CurrentFile!=string.Empty)
            {
                FileInfo fi = new (CurrentFile);
                // Truncate empties the existing file before writing so no old text remains past
                // the new end; it throws if the file no longer exists.
                using var fs = fi.Open(FileMode.Truncate, FileAccess.Write, FileShare.None);
                DoSave(fs);
            }
            else
            {
                SaveAs();
            }
        }
        public static void SaveAs()
        {
            SaveFileDialog saveFileDialog1 = new()
            {
                Filter = "TPSensor files (*.tps)|*.tps|All files (*.*)|*.*",
                FilterIndex = 1,
                RestoreDirectory = true,
                FileName = "<untitled>"
            };
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                Stream myStream;
                if ((myStream = saveFileDialog1.OpenFile()) != null)
                {
                    // The path is recorded before writing, so later Save calls go straight to this
                    // file without a dialog.
                    CurrentFile = saveFileDialog1.FileName;
                    // Empties any existing content so a shorter project leaves no old bytes
                    // behind.
                    myStream.SetLength(0);
                    DoSave(myStream);
                }
            }
        }
        /// <summary>
        /// The StreamWriter owns the stream and closes it when disposed. The XmlWriter is declared
        /// later and so is disposed first, writing the closing devs tag and flushing into the
        /// StreamWriter before the stream closes.
        /// </summary>
        private static void DoSave(Stream myStream)
        {
            using StreamWriter sw = new StreamWriter(myStream);
            XmlWriterSettings settings = new()
            {
                Indent = true,
            };
            using var xml = XmlWriter.Create(sw, settings);
            xml.WriteStartElement("devs");
            // Fragments are written raw, so they are neither escaped nor checked; indentation is
            // not applied to raw text, hence the explicit newlines.
            xml.WriteRaw("\n");
            // The MCU descriptor has to be a McuDes; any other type gives null here, and the
            // Serialize call below throws.
            var m = (TSensorMgr.Mcu as McuDes)!;
            StringBuilder res = m.Serialize();
            m.IsDirty = false;
            xml.WriteRaw(res.ToString() + "\n");
            foreach (TSensorDes ss in TSensorMgr.Sensors)
            {
                res = ss.Serialize();
                ss.IsDirty = false;
                xml.WriteRaw(res.ToString() + "\n");
            }
            xml.WriteEndElement();
            IsDirty = false;
        }
        /// <summary>
        /// Cancel, or a Save As that is cancelled, returns Cancel with nothing cleared. Otherwise
        /// the loaded sensors are removed and OK is returned.
        /// </summary>
        public static DialogResult CheckSave()
        {
            // A dirty sensor or the project flag triggers the prompt; an unchanged project is
            // cleared without asking.
            bool isdirty = false;
            foreach (TSensorDes ss in TSensorMgr.Sensors)
            {
                if (ss.IsDirty)
                {
                    isdirty = true;
                    break;
                }
            }
            if (isdirty || IsDirty)
            {
                DialogResult dr = MessageBox.Show("Save changes?", "Save", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                // Answering No falls through, and the project is cleared without saving.
                if (dr == DialogResult.Yes)
                {
                    Save();
                    if (string.IsNullOrEmpty(CurrentFile)) return DialogResult.Cancel;
                }
                else if (dr == DialogResult.Cancel)
                {
                    return DialogResult.Cancel;
                }
            }
            // ClearUsrCtrls also clears the sensors and resets IsDirty; ClearSensors empties both
            // the form's list and TSensorMgr.
            ClearUsrCtrls();
            App!.ClearSensors();
            return DialogResult.OK;
        }
        private static void ClearUsrCtrls()
        {
            App!.ClearSensors();
            IsDirty = false;
        }
        public static void Open()
        {
            // The current project is cleared before the file dialog appears, so cancelling that
            // dialog leaves no sensors loaded.
            if (CheckSave() == DialogResult.Cancel) return;
            using OpenFileDialog openFileDialog = new OpenFileDialog();

            // Presets the dialog to the last project file when one is recorded, and otherwise
            // starts in My Documents.
            if (AppContext.GetData("ProjectFile") is { } x)
            {
                openFileDialog.FileName = x.ToString();
            }
            else
            {
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            openFileDialog.Filter = "TPSensor files (*.tps)|*.tps|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                var stream = openFileDialog.OpenFile();
                // The path is recorded before parsing, so it stays set even if parsing fails
                // part-way.
                CurrentFile = openFileDialog.FileName;
                // Disposing the StreamReader also closes the file stream.
                using var sr = new StreamReader(stream);
                XmlReaderSettings settings = new()
                {
                    Async = false,
                };
                using XmlReader reader = XmlReader.Create(sr, settings);
                // Walks every node in document order; CreateDevices advances the same reader, so
                // this loop resumes after the last element it consumed.
                while (reader.Read()) {
                    System.Diagnostics.Trace.WriteLine($"--{reader.Name}---{reader.NodeType}-");
                    // Only start tags named Device begin a device, and their type attribute
                    // selects MCU settings or a sensor kind.
                    if (reader.Name == "Device" && reader.NodeType == XmlNodeType.Element)
                    {
                        CreateDevices(reader.GetAttribute("type"), reader);
                    }
                }
            }
            IsDirty = false;
        }
        /// <summary>
        /// Children are located with ReadToFollowing, which searches past the end of the current
        /// Device. Each expected child must therefore be present and in this order, or the search
        /// consumes the next device's elements. Any parse failure is shown and leaves the
        /// device partly applied.
        /// </summary>
        private static void CreateDevices(string? type, XmlReader reader)
        {
            // Fetched for both branches, because the bind table on the MCU form is refreshed after
            // any device is read.
            var mcu = TSensorMgr.Mcu as McuDes;
            if (type == "mcu")
            {
                try
                {
                    // Sections are read in fixed order: Description, CodeGen, convert,
                    // NoiseImmunity. After each one is applied, the matching controls on the MCU
                    // form are refreshed.
                    if (reader.ReadToFollowing("Description"))
                    {
                        mcu!.Title = reader.GetAttribute("Title")!;
                        mcu.Device = DeviceMgr.GetDevice(reader.GetAttribute("device")!);
                    }
                    if (reader.ReadToFollowing("CodeGen"))
                    {
                        mcu!.CodeGen.Uart = reader.GetAttribute("Uart")!;
                        mcu.CodeGen.Timer = reader.GetAttribute("Timer")!;
                        mcu.form!.InitCodeGen();
                    }
                    if (reader.ReadToFollowing("convert"))
                    {
                        // A missing attribute passes null to Parse, which throws; the catch below
                        // reports it and stops reading this device, leaving earlier sections
                        // applied.
                        mcu!.ConvertCtrl.EleTransEnable = bool.Parse(reader.GetAttribute("EleTransEnable")!);
                        mcu.ConvertCtrl.SsrTransEnable = bool.Parse(reader.GetAttribute("SsrTransEnable")!);
                        mcu.ConvertCtrl.ActiveScanRate = int.Parse(reader.GetAttribute("ActiveScanRate")!);
                        mcu.ConvertCtrl.SleepScanRate = int.Parse(reader.GetAttribute("SleepScanRate")!);
                        mcu.ConvertCtrl.InactiveTimeout = int.Parse(reader.GetAttribute("InactiveTimeout")!);
                        mcu.ConvertCtrl.SleepThreshold = ushort.Parse(reader.GetAttribute("SleepThreshold")!);
                        mcu.ConvertCtrl.SleepSliderWindowSize = ushort.Parse(reader.GetAttribute("SleepSliderWindowSize")!);
                        mcu.ConvertCtrl.SleepValidSampleNumber = ushort.Parse(reader.GetAttribute("SleepValidSampleNumber")!);
                        mcu.form!.InitCvtControls();
                    }
                    if (reader.ReadToFollowing("NoiseImmunity"))
                    {
                        mcu!.NoiseImunity.Enabled = bool.Parse(reader.GetAttribute("Enabled")!);
                        // Four FxValue entries fill noise-immunity slots 0 to 3 in document order.
                        for (int i = 0; i < 4; i++)
                        {
                            if (reader.ReadToFollowing("FxValue"))
                            {
                                mcu.NoiseImunity[i].baseValue = int.Parse(reader.GetAttribute("baseValue")!);
                                mcu.NoiseImunity[i].gainValue = int.Parse(reader.GetAttribute("gainValue")!);
                                mcu.NoiseImunity[i].offsetValue = int.Parse(reader.GetAttribute("offsetValue")!);
                            }
                        }
                        mcu.form!.InitNoiseImControls();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                TSensorDes? sensorDes = null;
                try
                {
                    if (reader.ReadToFollowing("Description"))
                    {
                        string? title = reader.GetAttribute("Title");
                        string? id = reader.GetAttribute("Id");
                        string? elecnt = reader.GetAttribute("EleCount");
                        string? cp = reader.GetAttribute("CapMode");
                        // An unrecognised type leaves sensorDes null, so the Id assignment below
                        // throws, and the error is shown without adding a sensor.
                        if (type == "buttongroup")
                        {
                            // EleCount is parsed as a byte, so counts above 255 throw an overflow
                            // exception.
                            sensorDes = new DllBtnGrp.BtnGrpDes(byte.Parse(elecnt!));
                        }
                        else if (type == "slider")
                        {
                            sensorDes = new DllSlider.SliderDes(byte.Parse(elecnt!));
                        }
                        else if (type == "prox")
                        {
                            sensorDes = new DllProx.ProxDes(byte.Parse(elecnt!));
                        }
                        else if (type == "wheel")
                        {
                            sensorDes = new DllWheel.WheelDes(byte.Parse(elecnt!));
                        }

                        sensorDes!.Id = int.Parse(id!);
                        sensorDes.Title = title!;
                        // The saved CapMode has to equal MUTUAL exactly, as the comparison is
                        // case-sensitive; any other value keeps the mode the sensor was
                        // constructed with and skips the rx and tx counts.
                        if (cp == nameof(CapMode.MUTUAL).ToUpper())
                        {
                            sensorDes.CapMode = CapMode.MUTUAL;
                            string? rx = reader.GetAttribute("rxcnt");
                            string? tx = reader.GetAttribute("txcnt");
                            // rxcnt becomes the row count and txcnt the column count, and
                            // CarrySensorBind uses them to know how many RX and TX entries to
                            // read.
                            sensorDes.ElecTrode.RowCount = int.Parse(rx!);
                            sensorDes.ElecTrode.ColCount = int.Parse(tx!);
                        }
                        // The sensor is added to the form before its bindings are read. CapMode
                        // and the electrode counts are already set at this point, which
                        // CarrySensorBind depends on.
                        App!.addSensor(sensorDes);
                        CarrySensorBind(sensorDes, reader);
                    }
                    if (reader.ReadToFollowing("convert"))
                    {
                        // A fresh ConvertInfo replaces the old one; only TargetBaseLine and OSR
                        // come from the file.
                        ConvertInfo convert = new();
                        convert.TargetBaseLine = int.Parse(reader.GetAttribute("TargetBaseLine")!);
                        convert.OSR = reader.GetAttribute("OSR")!;
                        sensorDes!.Convert = convert;
                    }
                    if (reader.ReadToFollowing("tune"))
                    {
                        TuneInfo tune = new()
                        {
                            NegTouchThld = int.Parse(reader.GetAttribute("NegTouchThld")!),
                            MaxCountThrold = int.Parse(reader.GetAttribute("MaxCountThrold")!),
                            SensorTimeout = int.Parse(reader.GetAttribute("SensorTimeout")!),
                            ProxdinThrold = short.Parse(reader.GetAttribute("ProxdinThrold")!),
                            ProxdoutThrold = short.Parse(reader.GetAttribute("ProxdoutThrold")!),
                            TouchdinThrold = short.Parse(reader.GetAttribute("TouchdinThrold")!),
                            TouchdoutThrold = short.Parse(reader.GetAttribute("TouchdoutThrold")!),
                            CountBeta = int.Parse(reader.GetAttribute("CountBeta")!),
                            BslBeta = int.Parse(reader.GetAttribute("BslBeta")!),
                            CountFiltEnable = bool.Parse(reader.GetAttribute("CountFiltEnable")!),
                            BaseLineFiltEnable = bool.Parse(reader.GetAttribute("BaseLineFiltEnable")!),
                            ReCalibrationEnable = bool.Parse(reader.GetAttribute("ReCalibrationEnable")!),
                        };
                        // The && skips the range search for sensors that are not IRange, so no
                        // later range element is consumed for them.
                        if (sensorDes is IRange && reader.ReadToFollowing("range"))
                        {
                            TRange rg = new()
                            {
                                PositionFilterBeta = int.Parse(reader.GetAttribute("PositionFilterBeta")!),
                                DesiredResolution = int.Parse(reader.GetAttribute("DesiredResolution")!),
                                LowerTrim = int.Parse(reader.GetAttribute("LowerTrim")!),
                                UpperTrim = int.Parse(reader.GetAttribute("UpperTrim")!),
                                PositionFilterEnable = bool.Parse(reader.GetAttribute("PositionFilterEnable")!),

                            };
                            tune.Range = rg;
                        }
                        sensorDes!.Tune = tune;
                    }
                    // Marks the freshly loaded sensor as unchanged, so CheckSave does not prompt
                    // for it.
                    sensorDes!.IsDirty = false;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // Runs even after a caught error, and it needs the MCU descriptor to be a McuDes with
            // a form.
            mcu!.form!.UpdateBindTable();
        }

        private static void CarrySensorBind(TSensorDes des, XmlReader reader)
        {
            // The RX list is emptied first. Each element then takes the next Element entry in
            // document order, with RXid selecting its RX and, in mutual mode only, TXid its TX.
            des.RXMgr.clear();
            foreach (TElement ele in des.Elements)
            {
                if (reader.ReadToFollowing("Element"))
                {
                    ele.ProxThreshold = uint.Parse(reader.GetAttribute("ProxThreshold")!);
                    ele.TouchThreshold = uint.Parse(reader.GetAttribute("TouchThreshold")!);
                    int rxid = int.Parse(reader.GetAttribute("RXid")!);
                    ele.RX = des.RXMgr.Get(rxid);
                    if (des.CapMode == CapMode.MUTUAL)
                    {
                        int txid = int.Parse(reader.GetAttribute("TXid")!);
                        ele.TX = des.TXMgr.Get(txid);
                    }
                }
            }
            // An empty TXs tag is skipped so that no search runs into the next device. Otherwise
            // ColCount TX entries are read; one with a portid gets a new Port linked to the TX in
            // both directions, and one without it stays unconnected.
            if (reader.ReadToFollowing("TXs"))
            {
                if (!reader.IsEmptyElement)
                {
                    for (int i = 0; i < des.ElecTrode.ColCount; i++)
                    {
                        // The search result is not checked; at end of file no attributes are
                        // found, pid is null and the entry is skipped.
                        reader.ReadToFollowing("TX");
                        string? id = reader.GetAttribute("id");
                        string? pid = reader.GetAttribute("portid");
                        if(pid != null)
                        {
                            TTX tx = des.TXMgr.Get(int.Parse(id!));
                            Port port = new(int.Parse(pid!));
                            tx.ConnectedPort = port;
                            port.ConnectedX = tx;
                        }
                    }
                }
            }
            if (reader.ReadToFollowing("RXs"))
            {
                if (!reader.IsEmptyElement)
                {
                    // When loading, RowCount is set only for mutual sensors; when it is 0, one RX
                    // per element is read instead. A four-element button group reads four RX
                    // entries, while a mutual sensor with 3 rows reads three.
                    int rxcount = des.ElecTrode.RowCount;
                    if (rxcount == 0)
                        rxcount = des.Elements.Count;
                    for (int i = 0; i < rxcount; i++)
                    {
                        reader.ReadToFollowing("RX");
                        string? id = reader.GetAttribute("id");
                        string? pid = reader.GetAttribute("portid");
                        if (pid != null)
                        {
                            TRX rx = des.RXMgr.Get(int.Parse(id!));
                            Port port = new(int.Parse(pid!));
                            rx.ConnectedPort = port;
                            port.ConnectedX = rx;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All state and operations are static, so an instance carries nothing.
        /// </summary>
        public TProjectMgr()
        {
        }
    }
}
