/*
 * Tool-strip button whose subclasses each build their own sensor descriptor through CreateSensor.
 */
using System.Windows.Forms;

namespace Utils
{
    public abstract class TSensorButton : ToolStripButton
    {
        public TSensorButton(string txt) : base(txt)
        {
        }

        public abstract TSensorDes CreateSensor();
    }
}
