using System;
using System.Linq;
using System.Windows.Forms;
using Communication;
using DllMcu;
using Utils;

namespace TPCaps
{
    /// <summary>
    /// The main window: File and Communication menus, a toolbar with one button per sensor kind
    /// and the port controls, the sensor list beside the MCU panel, and the port's status.
    /// </summary>
    public class MainForm : Form
    {
        private readonly MenuStrip menu = new();
        private readonly ToolStrip tools = new();
        private readonly StatusStrip status = new();
        private readonly SplitContainer split = new() { Dock = DockStyle.Fill };
        internal readonly TListView sensorList = new()
        {
            Dock = DockStyle.Fill,
            View = View.Details,
            FullRowSelect = true,
            HideSelection = false,
        };

        public MainForm(TApp app)
        {
            Text = "TPCaps";
            ClientSize = new Size(1200, 720);

            var port = CommPort.Singleton;
            var file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add(new ToolStripMenuItem("&New", null, (s, e) => TProjectMgr.CheckSave(), Keys.Control | Keys.N));
            file.DropDownItems.Add(new ToolStripMenuItem("&Open...", null, (s, e) => TProjectMgr.Open(), Keys.Control | Keys.O));
            file.DropDownItems.Add(new ToolStripMenuItem("&Save", null, (s, e) => TProjectMgr.Save(), Keys.Control | Keys.S));
            file.DropDownItems.Add(new ToolStripMenuItem("Save &As...", null, (s, e) => TProjectMgr.SaveAs()));
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, (s, e) => Close()));
            menu.Items.Add(file);
            menu.Items.Add(port.MenuItem);

            foreach (var button in new[] { DllBtnGrp.BtnGrpDes.Button, DllSlider.SliderDes.Button, DllWheel.WheelDes.Button, DllProx.ProxDes.Button })
            {
                button.Click += (s, e) =>
                {
                    addSensor(((TSensorButton)s!).CreateSensor());
                    TProjectMgr.IsDirty = true;
                };
                tools.Items.Add(button);
            }
            tools.Items.Add(new ToolStripSeparator());
            tools.Items.AddRange(port.ToolItem.Items());
            status.Items.Add(port.StatusLabel);

            sensorList.Columns.Add("Sensor", 120);
            sensorList.Columns.Add("Type", 120);
            sensorList.Port = port;
            sensorList.ItemActivate += (s, e) =>
            {
                if (sensorList.SelectedItems.Count > 0 && sensorList.SelectedItems[0].Tag is TSensorDes ss)
                {
                    ss.baseForm!.Show();
                    ss.baseForm.Activate();
                }
            };

            var mcu = McuDes.Mcu;
            TSensorMgr.Mcu = mcu;
            if (AppContext.GetData("DefaultCodeDir") is string dir && !mcu.Codepaths.Contains(dir))
                mcu.Codepaths.Add(dir);
            mcu.form.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add(sensorList);
            split.Panel2.Controls.Add(mcu.form);

            Controls.Add(split);
            Controls.Add(tools);
            Controls.Add(menu);
            Controls.Add(status);
            MainMenuStrip = menu;
            Load += (s, e) => split.SplitterDistance = 300;

            FormClosing += (s, e) =>
            {
                if (TProjectMgr.CheckSave() == DialogResult.Cancel)
                    e.Cancel = true;
                else if (port.State == State.OPENED)
                    port.Close();
            };
        }

        /// <summary>
        /// Registers the sensor and lists it.
        /// </summary>
        internal void addSensor(TSensorDes ss)
        {
            TSensorMgr.AddSensor(ss);
            sensorList.Items.Add(new ListViewItem(new[] { ss.Title, ss.Type.ToString() }) { Tag = ss });
        }

        /// <summary>
        /// Empties the list and disposes the sensors' windows.
        /// </summary>
        internal void ClearSensors()
        {
            foreach (ListViewItem item in sensorList.Items)
                (item.Tag as TSensorDes)?.baseForm?.Dispose();
            sensorList.Items.Clear();
        }
    }
}
