/*
 * A Communication menu with Connect, Disconnect and Settings entries drives the shared CommPort:
 * the entries call Open or Close or show the port's settings form, and the PortOpened and
 * PortClosed events decide which entries are enabled. While the port is open only Disconnect is
 * enabled; while it is closed, Connect and Settings are.
 */
using System;
using System.Windows.Forms;

namespace Communication
{
    public class MenuItem : ToolStripMenuItem
    {
        #region var

        private ToolStripMenuItem comm_open;
        private ToolStripMenuItem comm_close;
        private ToolStripMenuItem comm_set;

        #endregion var

        private CommPort Port { get; set; }

        public MenuItem(CommPort port)
        {
            comm_open = new ToolStripMenuItem();
            comm_close = new ToolStripMenuItem();
            comm_set = new ToolStripMenuItem();
            // Starts in the closed layout, matching the port before any Open.
            comm_close.Enabled = false;
            Port = port;
            base.DropDownItems.AddRange(new ToolStripItem[] { comm_open, comm_close, comm_set });
            Text = "&Communication";

            comm_open.Name = "comm_open1";
            comm_open.Text = "&Connect";
            comm_open.ShortcutKeys = Keys.F3;
            comm_open.Image = Resource1.connected;
            comm_open.Click += new EventHandler(performConnect);

            comm_close.Name = "comm_close1";
            comm_close.Text = "&Disconnect";
            comm_close.ShortcutKeys = Keys.F4;
            comm_close.Image = Resource1.disconnected;
            comm_close.Click += new EventHandler(performDisconnect);

            comm_set.Name = "comm_set1";
            comm_set.Text = "&Settings";
            comm_set.ShortcutKeys = Keys.F5;
            comm_set.Image = Resource1.settings;
            comm_set.Click += new EventHandler(performConfig);

            // The enabled state follows these events, not the click handlers, so an open or close
            // started from the tool bar updates this menu too.
            Port.PortOpened += Port_PortOpened;
            Port.PortClosed += Port_PortClosed;
        }

        private void Port_PortClosed()
        {
            comm_close.Enabled = false;
            comm_set.Enabled = true;
            comm_open.Enabled = true;
        }

        private void Port_PortOpened()
        {
            comm_close.Enabled = true;
            comm_set.Enabled = false;
            comm_open.Enabled = false;
        }

        public void performConfig(object sender, EventArgs e) => Port.Form.ShowDialog();

        public void performDisconnect(object sender, EventArgs e) => Port.Close();

        public void performConnect(object sender, EventArgs e)
        {
            try
            {
                // An Open failure is shown in an error box; PortOpened is then not raised, so the
                // entries keep their closed layout.
                Port.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
