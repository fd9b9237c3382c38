using System.Reflection;
using Communication;

namespace Utils
{
    /// <summary>
    /// The sensor window: each sensor part derives its TForm from it and puts its views into
    /// ViewHost. It shows the status flags, the electrode layout, the tuning values and the
    /// element thresholds (read from and written to the device), and drives the data log and the
    /// SNR measurement. Closing only hides it, so it can be shown again.
    /// </summary>
    public abstract class TSensorForm : Form, IForm
    {
        /// <summary>
        /// One tuning value: the object holding it is fetched anew each time, because
        /// TProjectMgr replaces Tune and Convert; Code is the device parameter (none for
        /// Convert, which is not sent).
        /// </summary>
        private sealed class TParam
        {
            public string Name = "";
            public Func<object> Owner = null!;
            public PropertyInfo Prop = null!;
            public EParam? Code;

            public object Value
            {
                get => Prop.GetValue(Owner());
                set => Prop.SetValue(Owner(), value);
            }
        }

        private static readonly (string name, EParam code)[] tuneMap =
        {
            ("NegTouchThld", EParam.NegativeTouchThreshold),
            ("SensorTimeout", EParam.SensorTimeoutThreshold),
            ("ProxdinThrold", EParam.ProxDbInThreshold),
            ("ProxdoutThrold", EParam.ProxDbOutThreshold),
            ("TouchdinThrold", EParam.TouchDbInThreshold),
            ("TouchdoutThrold", EParam.TouchDbOutThreshold),
            ("CountFiltEnable", EParam.CountFilterEnable),
            ("CountBeta", EParam.CountFilterBeta),
            ("BaseLineFiltEnable", EParam.BaselineFilterEnable),
            ("BslBeta", EParam.BaselineFilterBeta),
            ("ReCalibrationEnable", EParam.RuntimeRecalEnable),
            ("MaxCountThrold", EParam.MaxCountThreshold),
        };

        private static readonly (string name, EParam code)[] rangeMap =
        {
            ("PositionFilterEnable", EParam.SlWhlPositionFilterEnable),
            ("PositionFilterBeta", EParam.SlWhlPositionFilterBeta),
            ("DesiredResolution", EParam.SlWhlResolution),
            ("LowerTrim", EParam.SlWhlLowerTrim),
            ("UpperTrim", EParam.SlWhlUpperTrim),
        };

        private static readonly FieldInfo[] statusFields = typeof(SensorStatus).GetFields();

        protected readonly TSensorDes sensor;

        /// <summary>
        /// Where the derived form puts its views: live view top left, bar chart top right, plot
        /// below across both columns (see AddViews).
        /// </summary>
        protected readonly TableLayoutPanel ViewHost = new() { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2 };

        private readonly List<TParam> prms = new();
        private readonly CheckBox[] flags;
        private readonly NumericUpDown eleCount = new() { Name = "eleCount", Minimum = 1, Maximum = 64, Width = 55 };
        private readonly ComboBox modeBox = new() { Name = "modeBox", DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
        private readonly ComboBox rxtxBox = new() { Name = "rxtxBox", DropDownStyle = ComboBoxStyle.DropDownList, Width = 195 };
        private readonly DataGridView tuneGrid = Grid("tuneGrid", "Parameter", "Value");
        private readonly DataGridView thldGrid = Grid("thldGrid", "Element", "Prox", "Touch");
        private readonly DataGridView snrGrid = Grid("snrGrid", "Element", "Signal", "Noise", "SNR");
        private readonly Label snrLabel = new() { Name = "snrLabel", Dock = DockStyle.Top, Height = 36 };
        private readonly object logLock = new();
        private DataLog? log;
        private readonly DataStore<int[]> store = new();
        private volatile MeasureState msState = MeasureState.IDLE;
        private bool filling;
        private bool viewsReset;
        private readonly Thread uiThread = Thread.CurrentThread;

        protected TSensorForm(TSensorDes sensor)
        {
            this.sensor = sensor;
            Text = sensor.Title;
            ClientSize = new Size(1200, 760);
            StartPosition = FormStartPosition.CenterScreen;

            foreach (var (name, code) in tuneMap)
                AddParam(name, () => this.sensor.Tune, typeof(TSensorDes.TuneInfo), name, code);
            if (sensor is IRange)
                foreach (var (name, code) in rangeMap)
                    AddParam("Range." + name, () => this.sensor.Tune.Range, typeof(TRange), name, code);
            AddParam("TargetBaseLine", () => this.sensor.Convert, typeof(TSensorDes.ConvertInfo), "TargetBaseLine", null);
            AddParam("OSR", () => this.sensor.Convert, typeof(TSensorDes.ConvertInfo), "OSR", null);

            // Status flags, read-only check boxes named after the SensorStatus fields.
            flags = statusFields.Select(f => new CheckBox { Text = f.Name.Replace("Flag", ""), AutoCheck = false, Width = 145 }).ToArray();
            var flagPanel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            flagPanel.Controls.AddRange(flags);
            var statusBox = new GroupBox { Text = "Status", Dock = DockStyle.Top, Height = 140 };
            statusBox.Controls.Add(flagPanel);

            // Electrode layout: element count, SELF/MUTUAL, RX x TX, Apply and the TX/RX swap.
            modeBox.Items.AddRange(new object[] { CapMode.SELF, CapMode.MUTUAL });
            var apply = new Button { Name = "applyButton", Text = "Apply", Width = 90 };
            var txrx = new Button { Name = "txrxButton", Text = "TX/RX...", Width = 90 };
            var layoutBox = new GroupBox { Text = "Layout", Dock = DockStyle.Top, Height = 118 };
            Place(layoutBox, new Label { Text = "Elements", AutoSize = true }, 8, 24);
            Place(layoutBox, eleCount, 70, 21);
            Place(layoutBox, new Label { Text = "Mode", AutoSize = true }, 135, 24);
            Place(layoutBox, modeBox, 175, 21);
            Place(layoutBox, new Label { Text = "RX x TX", AutoSize = true }, 8, 54);
            Place(layoutBox, rxtxBox, 70, 51);
            Place(layoutBox, apply, 70, 82);
            Place(layoutBox, txrx, 175, 82);
            eleCount.ValueChanged += (s, e) => { if (!filling) ResetElecComboBox((CapMode)modeBox.SelectedItem, (int)eleCount.Value); };
            modeBox.SelectedIndexChanged += (s, e) => { if (!filling) ResetElecComboBox((CapMode)modeBox.SelectedItem, (int)eleCount.Value); };
            apply.Click += (s, e) => ApplyLayout();
            txrx.Click += (s, e) =>
            {
                using (var form = new TXForm(this.sensor)) form.ShowDialog(this);
                ResetViews();
            };

            // Write / Read the tuning values on the device, and the data log.
            var write = new Button { Text = "Write", Width = 80 };
            var read = new Button { Text = "Read", Width = 80 };
            var logBox = new CheckBox { Name = "logBox", Text = "Log", AutoSize = true, Margin = new Padding(8, 7, 3, 3) };
            write.Click += (s, e) => Send(CmdParam.ExType.WRITE);
            read.Click += (s, e) => Send(CmdParam.ExType.READ);
            logBox.CheckedChanged += (s, e) =>
            {
                lock (logLock) (log ??= new DataLog(this.sensor)).Enabled = logBox.Checked;
            };
            var cmdPanel = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            cmdPanel.Controls.AddRange(new Control[] { write, read, logBox });

            // Tuning values, element thresholds and SNR on tabs.
            foreach (var p in prms)
            {
                int row = tuneGrid.Rows.Add(p.Name, null);
                if (p.Prop.PropertyType == typeof(bool)) tuneGrid.Rows[row].Cells[1] = new DataGridViewCheckBoxCell();
            }
            tuneGrid.Columns[0].ReadOnly = true;
            tuneGrid.CurrentCellDirtyStateChanged += (s, e) =>
            {
                if (tuneGrid.CurrentCell is DataGridViewCheckBoxCell) tuneGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            tuneGrid.CellValueChanged += TuneGrid_CellValueChanged;
            thldGrid.Columns[0].ReadOnly = true;
            thldGrid.CellValueChanged += ThldGrid_CellValueChanged;
            snrGrid.ReadOnly = true;
            var start = new Button { Text = "Start", Dock = DockStyle.Top };
            start.Click += (s, e) =>
            {
                store.Clear();
                msState = MeasureState.CAP_SIGNAL;
                snrLabel.Text = "Touch and hold the sensor: measuring signal...";
            };
            store.MsStateChangged += Store_MsStateChangged;
            var tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(Page("Tuning", tuneGrid));
            tabs.TabPages.Add(Page("Thresholds", thldGrid));
            tabs.TabPages.Add(Page("SNR", snrGrid, snrLabel, start));

            // Docking takes the last added first: status on top, then layout, commands, tabs.
            var side = new Panel { Dock = DockStyle.Left, Width = 330, Padding = new Padding(4) };
            side.Controls.AddRange(new Control[] { tabs, cmdPanel, layoutBox, statusBox });

            ViewHost.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45));
            ViewHost.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 55));
            ViewHost.RowStyles.Add(new RowStyle(SizeType.Percent, 40));
            ViewHost.RowStyles.Add(new RowStyle(SizeType.Percent, 60));
            Controls.AddRange(new Control[] { ViewHost, side });

            ResetCtrls(sensor.Elements.Count);
            ShowParams();
        }

        /// <summary>
        /// Puts the part's views into ViewHost: live view top left, bar chart top right, plot
        /// below.
        /// </summary>
        protected void AddViews(Control view, Control bar, Control plot)
        {
            ViewHost.Controls.Add(view, 0, 0);
            ViewHost.Controls.Add(bar, 1, 0);
            ViewHost.Controls.Add(plot, 0, 1);
            ViewHost.SetColumnSpan(plot, 2);
            foreach (Control c in ViewHost.Controls) c.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Lays the views out again for the sensor's elements (on show, resize, layout change).
        /// </summary>
        protected abstract void ResetViews();

        /// <summary>
        /// Redraws the views with the latest data (on the UI thread, after each update).
        /// </summary>
        protected abstract void RefreshViews();

        public void ReFreshStatus() => OnUi(ShowStatus);

        /// <summary>
        /// Called on the receive thread after each status frame: logs, samples for SNR, and has
        /// the views redrawn on the UI thread once they were first laid out.
        /// </summary>
        public void UpdateUI()
        {
            lock (logLock) log?.Log(sensor.Elements);
            if (msState == MeasureState.CAP_SIGNAL)
                store.AddSig(sensor.Elements.Select(e => Math.Abs(e.Count - e.BaseLine)).ToArray());
            else if (msState == MeasureState.CAP_NOISE)
                store.AddNoise(sensor.Elements.Select(e => (int)e.Count).ToArray());
            OnUi(() => { if (viewsReset) RefreshViews(); });
        }

        /// <summary>
        /// A device answer [code, R/W, sensor id, value as 4 little-endian bytes]: sets the
        /// matching tuning value and shows it once the window exists.
        /// </summary>
        public void ReFreshParams(byte[] bytes)
        {
            if (bytes.Length < 7) return;
            var p = prms.FirstOrDefault(x => x.Code == (EParam)bytes[0]);
            if (p is null) return;
            int v = bytes[3] | bytes[4] << 8 | bytes[5] << 16 | bytes[6] << 24;
            var type = p.Prop.PropertyType;
            p.Value = type == typeof(bool) ? v != 0 : type == typeof(short) ? (short)v : (object)v;
            OnUi(ShowParams);
        }

        /// <summary>
        /// Shows the sensor's layout and one threshold row for each of its first num elements.
        /// </summary>
        public void ResetCtrls(int num)
        {
            filling = true;
            eleCount.Value = Math.Max(eleCount.Minimum, Math.Min(eleCount.Maximum, num));
            modeBox.SelectedItem = sensor.CapMode;
            thldGrid.Rows.Clear();
            foreach (var e in sensor.Elements.Take(num)) thldGrid.Rows.Add(e.ToString(), e.ProxThreshold, e.TouchThreshold);
            filling = false;
            ResetElecComboBox(sensor.CapMode, num);
        }

        /// <summary>
        /// Lists the RX x TX choices for the mode and element count, selecting the sensor's
        /// current one, else the one with fewest ports.
        /// </summary>
        public void ResetElecComboBox(CapMode mode, int RowCnt)
        {
            var items = new ElecConfig(mode, RowCnt).Items().Cast<ElecConfig.ElecItem>().ToArray();
            rxtxBox.Items.Clear();
            rxtxBox.Items.AddRange(items);
            rxtxBox.SelectedItem = items.FirstOrDefault(i => i.RXNum == sensor.ElecTrode.RowCount && i.TXNum == sensor.ElecTrode.ColCount)
                ?? items.OrderBy(i => i.PortNum).FirstOrDefault();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (!Visible) return;
            Text = sensor.Title;
            ResetCtrls(sensor.Elements.Count);
            ShowParams();
            ShowStatus();
            ResetViews();
            viewsReset = true;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (Visible && WindowState != FormWindowState.Minimized) ResetViews();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                store.MsStateChangged -= Store_MsStateChangged;
                lock (logLock) if (log is not null) log.Enabled = false;
            }
            base.Dispose(disposing);
        }

        private void ApplyLayout()
        {
            if (rxtxBox.SelectedItem is not ElecConfig.ElecItem item) return;
            msState = MeasureState.IDLE;
            sensor.Reset((int)eleCount.Value, (CapMode)modeBox.SelectedItem, item.RXNum, item.TXNum);
            ResetCtrls(sensor.Elements.Count);
            ResetViews();
        }

        private void Send(CmdParam.ExType exType)
        {
            tuneGrid.EndEdit();
            foreach (var p in prms.Where(p => p.Code is not null))
            {
                int v = p.Value is bool b ? (b ? 1 : 0) : System.Convert.ToInt32(p.Value);
                CommPort.Singleton.Write(CmdParam.Collect(p.Code!.Value, sensor.Id, exType, BitConverter.GetBytes(v)));
            }
        }

        private void TuneGrid_CellValueChanged(object? sender, DataGridViewCellEventArgs e)
        {
            if (filling || e.RowIndex < 0 || e.ColumnIndex != 1) return;
            var p = prms[e.RowIndex];
            object? value = tuneGrid.Rows[e.RowIndex].Cells[1].Value;
            try
            {
                p.Value = p.Prop.PropertyType == typeof(bool) ? Equals(value, true) : System.Convert.ChangeType(value?.ToString(), p.Prop.PropertyType);
                sensor.IsDirty = true;
            }
            catch (Exception ex) when (ex is FormatException or OverflowException or InvalidCastException)
            {
            }
            ShowParams();
        }

        private void ThldGrid_CellValueChanged(object? sender, DataGridViewCellEventArgs e)
        {
            if (filling || e.RowIndex < 0 || e.ColumnIndex < 1) return;
            var ele = sensor.Elements[e.RowIndex];
            var cell = thldGrid.Rows[e.RowIndex].Cells[e.ColumnIndex];
            if (uint.TryParse(cell.Value?.ToString(), out uint v))
            {
                if (e.ColumnIndex == 1) ele.ProxThreshold = v;
                else ele.TouchThreshold = v;
                sensor.IsDirty = true;
            }
            filling = true;
            cell.Value = e.ColumnIndex == 1 ? ele.ProxThreshold : ele.TouchThreshold;
            filling = false;
        }

        /// <summary>
        /// DataStore's state changes, raised on the receive thread: after the signal samples the
        /// user releases the sensor (its first noise samples are dropped), after the noise
        /// samples each element's signal, noise and SNR are shown.
        /// </summary>
        private void Store_MsStateChangged(MeasureState state)
        {
            msState = state;
            if (state == MeasureState.CAP_NOISE)
            {
                OnUi(() => snrLabel.Text = "Release the sensor: measuring noise...");
            }
            else if (state == MeasureState.IDLE)
            {
                var sigs = store.Sigs;
                var nois = store.Nois;
                int n = Math.Min(sigs.Min(s => s.Length), nois.Min(s => s.Length));
                var res = Enumerable.Range(0, n).Select(i =>
                {
                    int signal = (int)sigs.Average(s => s[i]);
                    int noise = nois.Max(s => s[i]) - nois.Min(s => s[i]);
                    return new RecordData { signal = signal, noise = noise, snr = signal / Math.Max(1, noise) };
                }).ToArray();
                OnUi(() =>
                {
                    snrLabel.Text = "SNR = signal (mean |count - baseline|) / noise (peak-to-peak)";
                    snrGrid.Rows.Clear();
                    for (int i = 0; i < res.Length; i++) snrGrid.Rows.Add("E" + i, res[i].signal, res[i].noise, res[i].snr);
                });
            }
        }

        private void ShowStatus()
        {
            object status = sensor.Status;
            for (int i = 0; i < flags.Length; i++) flags[i].Checked = (bool)statusFields[i].GetValue(status);
        }

        private void ShowParams()
        {
            filling = true;
            for (int i = 0; i < prms.Count; i++) tuneGrid.Rows[i].Cells[1].Value = prms[i].Value;
            filling = false;
        }

        /// <summary>
        /// Runs a display update on the UI thread; before the window exists there is nothing to
        /// show, the model alone holds the data. The thread is compared itself: under Mono,
        /// InvokeRequired can answer false on another thread while the handle is being made.
        /// </summary>
        private void OnUi(Action action)
        {
            if (!IsHandleCreated || IsDisposed) return;
            if (Thread.CurrentThread != uiThread) BeginInvoke(action);
            else action();
        }

        private void AddParam(string name, Func<object> owner, Type type, string prop, EParam? code) =>
            prms.Add(new TParam { Name = name, Owner = owner, Prop = type.GetProperty(prop)!, Code = code });

        private static DataGridView Grid(string name, params string[] columns)
        {
            var grid = new DataGridView
            {
                Name = name,
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            };
            foreach (var c in columns) grid.Columns.Add(c, c);
            return grid;
        }

        private static void Place(Control parent, Control c, int x, int y)
        {
            c.Location = new Point(x, y);
            parent.Controls.Add(c);
        }

        private static TabPage Page(string text, params Control[] controls)
        {
            var page = new TabPage(text);
            page.Controls.AddRange(controls);
            return page;
        }
    }
}
