/*
 * Shows an McuDes model in WinForms controls and writes user edits back to it. The constructor
 * builds a port-to-channel bind grid and groups for conversion, noise immunity and code
 * generation. It lists the devices from DeviceMgr, resets the model to the first one, and then
 * fills every control from the model. The shared updating flag is set while each fill method runs,
 * so change handlers skip programmatic changes; the handlers that do act set IsDirty. The grid
 * does not bind ports itself: it raises PortBound or PortUnbind and then redraws each row from the
 * port's ConnectedX. Conversion values go out through CommPort, answers come back through
 * ReFreshParam, and Generate writes two source files from the model.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Communication;
using Utils;

namespace DllMcu;

/// <summary>
/// The MCU panel the main window embeds: device choice, port bind table, conversion settings,
/// noise immunity and code generation. McuDes.Mcu's static constructor builds it, so it works
/// only with the instance passed in and never reads McuDes.Mcu.
/// </summary>
public class McuForm : UserControl
{
  readonly McuDes mcu;
  readonly ComboBox cbDevice = new() { DropDownStyle = ComboBoxStyle.DropDownList, Left = 60, Top = 4, Width = 160 };
  readonly DataGridView grid = new()
  {
    Dock = DockStyle.Fill,
    AllowUserToAddRows = false,
    AllowUserToDeleteRows = false,
    AllowUserToResizeRows = false,
    RowHeadersVisible = false,
    AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
  };
  /// <summary>
  /// All rows share this item list, and its first item, an empty string, means the port is unbound.
  /// </summary>
  readonly DataGridViewComboBoxColumn colX = new() { HeaderText = "Channel", FillWeight = 70, FlatStyle = FlatStyle.Flat };
  readonly CheckBox ckEleTrans = new(), ckSsrTrans = new(), ckNoise = new();
  readonly NumericUpDown nuActive = Num(), nuSleep = Num(), nuTimeout = Num();
  readonly ListView lvFx = new() { View = View.Details, FullRowSelect = true, Left = 8, Top = 46, Width = 232, Height = 100 };
  readonly ComboBox cbUart = new() { DropDownStyle = ComboBoxStyle.DropDownList };
  readonly ComboBox cbTimer = new() { DropDownStyle = ComboBoxStyle.DropDownList };

  // Set while controls are filled from the model, so their change events do not write back.
  bool updating;
  // Set while a device chosen in the combo is applied, so SetDevice does not reset again.
  bool choosing;

  public event Action<Port, TChannel> PortBound;
  public event Action<Port> PortUnbind;

  public McuForm(McuDes mcu)
  {
    this.mcu = mcu;
    Size = new Size(560, 500);

    grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Port", ReadOnly = true, FillWeight = 30 });
    grid.Columns.Add(colX);
    // Committing at once makes CellValueChanged fire as soon as a choice is made, not when the
    // cell loses focus.
    grid.CurrentCellDirtyStateChanged += (s, e) =>
    {
      if (grid.IsCurrentCellDirty)
        grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
    };
    // Mono marks the cell dirty for a keyboard choice only; a mouse choice is committed here.
    grid.EditingControlShowing += (s, e) =>
    {
      if (e.Control is ComboBox cb)
      {
        // The grid may reuse one editing control, so the handler is removed before it is added,
        // which keeps it attached once.
        cb.SelectionChangeCommitted -= Choice_Committed;
        cb.SelectionChangeCommitted += Choice_Committed;
      }
    };
    grid.CellValueChanged += Grid_CellValueChanged;
    // Data errors from the combo cells are dropped rather than thrown.
    grid.DataError += (s, e) => e.ThrowException = false;

    var top = new Panel { Dock = DockStyle.Top, Height = 30 };
    top.Controls.Add(new Label { Text = "Device", Left = 8, Top = 8, AutoSize = true });
    top.Controls.Add(cbDevice);

    var cvt = Group("Conversion", 200);
    Row(cvt, "Element data TX", ckEleTrans);
    Row(cvt, "Sensor data TX", ckSsrTrans);
    Row(cvt, "Active scan rate", nuActive);
    Row(cvt, "Sleep scan rate", nuSleep);
    Row(cvt, "Inactive timeout", nuTimeout);
    var btWrite = new Button { Text = "Write", Left = 80, Top = 160, Width = 75 };
    var btRead = new Button { Text = "Read", Left = 165, Top = 160, Width = 75 };
    btWrite.Click += (s, e) => Send(CmdParam.ExType.WRITE);
    btRead.Click += (s, e) => Send(CmdParam.ExType.READ);
    cvt.Controls.Add(btWrite);
    cvt.Controls.Add(btRead);
    ckEleTrans.CheckedChanged += Cvt_Changed;
    ckSsrTrans.CheckedChanged += Cvt_Changed;
    nuActive.ValueChanged += Cvt_Changed;
    nuSleep.ValueChanged += Cvt_Changed;
    nuTimeout.ValueChanged += Cvt_Changed;

    var noise = Group("Noise immunity", 156);
    Row(noise, "Enabled", ckNoise);
    foreach (var h in new[] { "Index", "Base", "Gain", "Offset" })
      lvFx.Columns.Add(h, 54);
    noise.Controls.Add(lvFx);
    ckNoise.CheckedChanged += (s, e) =>
    {
      if (updating) return;
      mcu.NoiseImunity.Enabled = ckNoise.Checked;
      mcu.IsDirty = true;
    };

    var gen = Group("Code generation", 110);
    cbUart.Items.AddRange(["NONE", "0", "1", "2", "3"]);
    cbTimer.Items.AddRange(["TIMER0", "TIMER1", "TIMER2", "TIMER3"]);
    Row(gen, "UART", cbUart);
    Row(gen, "Timer", cbTimer);
    var btGen = new Button { Text = "Generate", Left = 130, Top = 74, Width = 110 };
    btGen.Click += (s, e) => GenerateWithDialog();
    gen.Controls.Add(btGen);
    cbUart.SelectedIndexChanged += CodeGen_Changed;
    cbTimer.SelectedIndexChanged += CodeGen_Changed;

    var right = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 262, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
    right.Controls.AddRange([cvt, noise, gen]);

    // The last added control docks first: top bar, then the right column, then the table fills.
    Controls.Add(grid);
    Controls.Add(right);
    Controls.Add(top);

    foreach (var d in DeviceMgr.Devices.Values)
      cbDevice.Items.Add(d);
    // With no devices, the model is not reset and the device combo stays empty.
    if (cbDevice.Items.Count > 0)
    {
      cbDevice.SelectedIndex = 0;
      mcu.Reset((Device)cbDevice.Items[0]);
    }
    // The handler is hooked after the first selection, so that start-up choice does not mark the
    // model dirty.
    cbDevice.SelectedIndexChanged += CbDevice_SelectedIndexChanged;

    InitCvtControls();
    InitNoiseImControls();
    InitCodeGen();
    ResetCtrls();
  }

  static NumericUpDown Num() => new() { Minimum = 0, Maximum = int.MaxValue };

  static GroupBox Group(string text, int height) => new() { Text = text, Width = 250, Height = height };

  static void Row(GroupBox g, string label, Control c)
  {
    // Each row adds a label and a control, so Count / 2 is the row index; for the third row, Count
    // is 4 and y = 20 + 2 * 26 = 72.
    var y = 20 + g.Controls.Count / 2 * 26;
    g.Controls.Add(new Label { Text = label, Left = 8, Top = y + 3, AutoSize = true });
    c.SetBounds(130, y, 110, 22);
    g.Controls.Add(c);
  }

  #region Device and bind table

  public void SetDevice(Device device)
  {
    // The flag makes the combo's change handler ignore this selection.
    updating = true;
    cbDevice.SelectedItem = device;
    updating = false;
    // A device set from outside (a project being opened) gets its ports too.
    if (!choosing && device != null)
      mcu.Reset(device);
  }

  void CbDevice_SelectedIndexChanged(object sender, EventArgs e)
  {
    // Choosing the device already in the model does nothing and leaves IsDirty unchanged.
    if (updating || cbDevice.SelectedItem is not Device d || d == mcu.Device)
      return;
    choosing = true;
    mcu.Reset(d);
    choosing = false;
    mcu.IsDirty = true;
  }

  /// <summary>
  /// Rebuilds the channel choices from every sensor's RX/TX and one row per MCU port.
  /// </summary>
  public void ResetCtrls()
  {
    // Rows.Add and the cell writes below would otherwise reach Grid_CellValueChanged as user
    // edits.
    updating = true;
    grid.CancelEdit();
    grid.Rows.Clear();
    colX.Items.Clear();
    colX.Items.Add("");
    foreach (var s in TSensorMgr.Sensors)
    {
      foreach (var rx in s.RXMgr.RXs.Where(x => x != null))
        colX.Items.Add(rx);
      foreach (var tx in s.TXMgr.TXs.Where(x => x != null))
        colX.Items.Add(tx);
    }
    foreach (var p in mcu.Ports)
      grid.Rows[grid.Rows.Add(p.ToString(), "")].Tag = p;
    updating = false;
    ShowBindings();
  }

  void ShowBindings()
  {
    updating = true;
    foreach (DataGridViewRow row in grid.Rows)
    {
      var x = ((Port)row.Tag).ConnectedX;
      // A ConnectedX that is not among colX's items is shown as empty.
      row.Cells[1].Value = x != null && colX.Items.Contains(x) ? x : "";
    }
    updating = false;
  }

  void Choice_Committed(object sender, EventArgs e)
  {
    grid.EndEdit();
  }

  void Grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
  {
    // Header clicks (row -1) and the read-only Port column are ignored.
    if (updating || e.RowIndex < 0 || e.ColumnIndex != 1)
      return;
    var port = (Port)grid.Rows[e.RowIndex].Tag;
    // Mono's combo cell hands back the chosen item's text, so it is matched to the channel by name.
    var v = grid[1, e.RowIndex].Value;
    // A TChannel value is used directly, and a string is matched by ToString, so the first channel
    // with that text wins. An empty or unmatched value unbinds the port.
    if ((v as TChannel ?? colX.Items.OfType<TChannel>().FirstOrDefault(c => c.ToString() == v as string)) is { } x)
      PortBound?.Invoke(port, x);
    else
      PortUnbind?.Invoke(port);
    mcu.IsDirty = true;
    // Binding a channel drops its previous port, so the other rows are shown again.
    ShowBindings();
  }

  /// <summary>
  /// After a project was opened the channels point at Port objects the loader made; each is
  /// replaced by the MCU port with the same id, linked both ways.
  /// </summary>
  public void UpdateBindTable()
  {
    foreach (var s in TSensorMgr.Sensors)
    {
      // RXs are cast so they can be joined with TXs; null channels and channels without a port are
      // skipped.
      foreach (TChannel x in s.RXMgr.RXs.Cast<TChannel>().Concat(s.TXMgr.TXs).Where(x => x?.ConnectedPort != null))
      {
        // This channel already points at one of the model's ports, so it needs no change.
        if (mcu.Ports.Contains(x.ConnectedPort))
          continue;
        // If no port has that id, ConnectedPort becomes null, which leaves the channel unbound.
        var port = mcu.Ports.FirstOrDefault(p => p.Id == x.ConnectedPort.Id);
        x.ConnectedPort = port;
        if (port != null)
          port.ConnectedX = x;
      }
    }
    ResetCtrls();
  }
  #endregion

  #region Conversion, noise immunity, code generation

  public void InitCvtControls()
  {
    // Inside McuDes' constructor the form exists before ConvertCtrl; its defaults are shown then.
    var c = mcu.ConvertCtrl ?? new TConvertCtrl();
    updating = true;
    ckEleTrans.Checked = c.EleTransEnable;
    ckSsrTrans.Checked = c.SsrTransEnable;
    SetNum(nuActive, c.ActiveScanRate);
    SetNum(nuSleep, c.SleepScanRate);
    SetNum(nuTimeout, c.InactiveTimeout);
    updating = false;
  }

  /// <summary>
  /// Setting a value outside Minimum..Maximum throws, so it is clamped first: -5 shows as 0.
  /// </summary>
  static void SetNum(NumericUpDown nu, int v) => nu.Value = Math.Max(nu.Minimum, Math.Min(nu.Maximum, v));

  void Cvt_Changed(object sender, EventArgs e)
  {
    // Without a ConvertCtrl, edits change only the controls.
    if (updating || mcu.ConvertCtrl is not { } c)
      return;
    c.EleTransEnable = ckEleTrans.Checked;
    c.SsrTransEnable = ckSsrTrans.Checked;
    c.ActiveScanRate = (int)nuActive.Value;
    c.SleepScanRate = (int)nuSleep.Value;
    c.InactiveTimeout = (int)nuTimeout.Value;
    mcu.IsDirty = true;
  }

  void Send(CmdParam.ExType type)
  {
    var c = mcu.ConvertCtrl;
    (EParam p, int v)[] vals =
    [
      (EParam.ElementDataTXEnable, c.EleTransEnable ? 1 : 0),
      (EParam.SensorDataTXEnable, c.SsrTransEnable ? 1 : 0),
      (EParam.ActiveModeScanRate, c.ActiveScanRate),
      (EParam.SleepModeScanRate, c.SleepScanRate),
      (EParam.InactivityTimeout, c.InactiveTimeout),
    ];
    foreach (var (p, v) in vals)
      CommPort.Singleton.Write(CmdParam.Collect(p, mcu.Id, type, BitConverter.GetBytes(v)));
  }

  /// <summary>
  /// An answer frame [code, R/W, sensor id, value x4 little-endian]; runs on the receive thread.
  /// </summary>
  public void ReFreshParam(byte[] bytes)
  {
    if (bytes.Length < 7)
      return;
    // Little-endian: bytes 3..6 = 0x10, 0x27, 0x00, 0x00 give 0x2710 = 10000.
    var v = bytes[3] | bytes[4] << 8 | bytes[5] << 16 | bytes[6] << 24;
    var c = mcu.ConvertCtrl;
    // Byte 0 selects the parameter; an unknown code returns without refreshing the controls.
    switch ((EParam)bytes[0])
    {
      case EParam.ElementDataTXEnable: c.EleTransEnable = v != 0; break;
      case EParam.SensorDataTXEnable: c.SsrTransEnable = v != 0; break;
      case EParam.ActiveModeScanRate: c.ActiveScanRate = v; break;
      case EParam.SleepModeScanRate: c.SleepScanRate = v; break;
      case EParam.InactivityTimeout: c.InactiveTimeout = v; break;
      default: return;
    }
    // On the receive thread the refresh is posted to the UI thread; before the handle exists it
    // runs directly.
    if (IsHandleCreated && InvokeRequired)
      BeginInvoke(new Action(InitCvtControls));
    else
      InitCvtControls();
  }

  public void InitNoiseImControls()
  {
    updating = true;
    ckNoise.Checked = mcu.NoiseImunity.Enabled;
    lvFx.Items.Clear();
    // The list always shows four entries, indexes 0 to 3.
    for (var i = 0; i < 4; i++)
    {
      var f = mcu.NoiseImunity[i];
      lvFx.Items.Add(new ListViewItem([i.ToString(), f.baseValue.ToString(), f.gainValue.ToString(), f.offsetValue.ToString()]));
    }
    updating = false;
  }

  public void InitCodeGen()
  {
    updating = true;
    cbUart.SelectedItem = mcu.CodeGen.Uart;
    // A model value not in the list leaves the index at -1, so the first item is chosen instead.
    if (cbUart.SelectedIndex < 0) cbUart.SelectedIndex = 0;
    cbTimer.SelectedItem = mcu.CodeGen.Timer;
    if (cbTimer.SelectedIndex < 0) cbTimer.SelectedIndex = 0;
    // The shown choice is written back so the model holds a listed value, for example a null Uart
    // becomes "NONE"; this does not set IsDirty.
    mcu.CodeGen.Uart = (string)cbUart.SelectedItem;
    mcu.CodeGen.Timer = (string)cbTimer.SelectedItem;
    updating = false;
  }

  void CodeGen_Changed(object sender, EventArgs e)
  {
    if (updating) return;
    mcu.CodeGen.Uart = (string)cbUart.SelectedItem;
    mcu.CodeGen.Timer = (string)cbTimer.SelectedItem;
    mcu.IsDirty = true;
  }

  void GenerateWithDialog()
  {
    using var dlg = new FolderBrowserDialog();
    // The dialog opens at the folder used last, which is the end of Codepaths.
    if (mcu.Codepaths.Count > 0)
      dlg.SelectedPath = mcu.Codepaths[mcu.Codepaths.Count - 1];
    if (dlg.ShowDialog(this) != DialogResult.OK)
      return;
    // Any exception from Generate, such as a failed file write, is shown in a message box and not
    // rethrown.
    try
    {
      Generate(dlg.SelectedPath);
    }
    catch (Exception ex)
    {
      MessageBox.Show(this, ex.Message, "Generate", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
  }

  /// <summary>
  /// Writes src/tp_tpsensor_userConfig.h and .c under the folder from CodGenDefs.
  /// </summary>
  internal void Generate(string folder)
  {
    var sensors = TSensorMgr.Sensors;
    var noise = mcu.NoiseImunity.Enabled;
    var uart = mcu.CodeGen.Uart ?? "NONE";
    // An empty title gives "sensor" plus the id; otherwise each non-word character becomes "_", so
    // "Left pad" becomes "Left_pad".
    var names = sensors.Select(s => s.Title.Length == 0 ? "sensor" + s.Id : Regex.Replace(s.Title, @"\W", "_")).ToList();

    var h = new StringBuilder();
    h.AppendLine(CodGenDefs.h_1);
    // The values fill h_2's placeholders {0} to {7} in this order: sensor count, total element
    // count, port count, the noise value, the noise flag, whether UART is on, the UART name and
    // the timer.
    h.Append(string.Format(CodGenDefs.h_2, sensors.Count, sensors.Sum(s => s.Elements.Count), mcu.Ports.Count,
      noise ? 4 : 1, noise ? "true" : "false", uart != "NONE" ? "true" : "false", uart, mcu.CodeGen.Timer));
    h.AppendLine(CodGenDefs.h_3);
    foreach (var n in names)
      h.AppendLine($"extern tp_tpsensor_t {n};");
    h.AppendLine();
    h.AppendLine("#endif");

    var c = new StringBuilder(CodGenDefs.s_1);
    foreach (var n in names)
      c.AppendLine($"tp_tpsensor_t {n};");
    c.Append(CodGenDefs.s_2);

    // The src subfolder is created if it does not exist.
    var dir = Path.Combine(folder, "src");
    Directory.CreateDirectory(dir);
    File.WriteAllText(Path.Combine(dir, "tp_tpsensor_userConfig.h"), h.ToString());
    File.WriteAllText(Path.Combine(dir, "tp_tpsensor_userConfig.c"), c.ToString());
    // Removing and then adding moves the folder to the end without duplicating it, so the next
    // dialog opens there.
    mcu.Codepaths.Remove(folder);
    mcu.Codepaths.Add(folder);
  }
  #endregion
}
