/*
 * Two tool-strip controls, a port-type combo box and a connect button, are built here and reached
 * through Items rather than through this item. The button opens or closes the shared CommPort
 * depending on its current State, and the combo sets CmType from its text. PortOpened and
 * PortClosed swap the button's image and text and enable the combo only while the port is closed.
 */
using System;
using System.Windows.Forms;

namespace Communication
{
    public class ToolItem : ToolStripItem
    {
        private ToolStripComboBox st_com_type;
        private ToolStripButton ts_open;

        private CommPort Port { get; set; }

        public ToolItem(CommPort port)
        {
            Port = port;
            st_com_type = new ToolStripComboBox()
            {
                //st_com_type
                DropDownStyle = ComboBoxStyle.DropDownList,
                FlatStyle = FlatStyle.Popup,
                Items =
                {
                    "UART",
                },
                Name = @"st_com_type",
                Size = new System.Drawing.Size(121, 25),
            };
            st_com_type.SelectedIndexChanged += st_com_type_SelectedIndexChanged;

            //ts_open
            ts_open = new ToolStripButton()
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Image = Resource1.disconnected,
                ImageTransparentColor = System.Drawing.Color.Magenta,
                Name = "ts_open",
                Size = new System.Drawing.Size(42, 22),
                Text = @"connect",
            };
            ts_open.Click += ts_open_Click;

            // Set after the handler is attached, so the handler runs once and sets CmType to UART,
            // which raises CommTypeChanged.
            st_com_type.SelectedIndex = 0;

            Port.PortOpened += Port_PortOpened;
            Port.PortClosed += Port_PortClosed;
            // Stays disabled until the first PortClosed, even though the port starts closed.
            st_com_type.Enabled = false;
        }

        private void Port_PortClosed()
        {
            st_com_type.Enabled = true;
            ts_open.Text = "connect";
            ts_open.Image = Resource1.disconnected;
        }

        private void Port_PortOpened()
        {
            this.st_com_type.Enabled = false;
            ts_open.Text = "disconnect";
            ts_open.Image = Resource1.connected;
        }

        public ToolStripItem[] Items()
        {
            return new ToolStripItem[] { st_com_type, ts_open };
        }

        private void ts_open_Click(object sender, EventArgs e)
        {
            try
            {
                // Toggles on the live State rather than on the button text; exceptions from Open
                // or Close are shown in an error box.
                if (Port.State == State.OPENED) Port.Close();
                else Port.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void st_com_type_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any text other than "UART" requests USB; the combo lists only "UART".
            if(st_com_type.Text == "UART")
            {
                Port.CmType = CommType.UART;
            }
            else
            {
                Port.CmType = CommType.USB;
            }
        }
    }
}
