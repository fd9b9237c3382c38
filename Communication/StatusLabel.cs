/*
 * A status-bar label shows the port's settings text, adds "is opened" or "is closed" when those
 * events fire, and resets the text when the port type changes.
 */
using System.Windows.Forms;

namespace Communication
{
    public class StatusLabel : ToolStripStatusLabel
    {
        public StatusLabel(CommPort Port)
        {
            Text = Port.Disp;
            Name = @"toolStripStatusLabel1";
            Port.PortOpened += () => Text = Port.Disp + " is opened ";
            Port.PortClosed += () => Text = Port.Disp + " is closed ";
            Port.CommTypeChanged += (CommType x) => Text = Port.Disp;
        }
    }
}
