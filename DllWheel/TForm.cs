using LScottPlot;
using Utils;

namespace DllWheel
{
    /// <summary>
    /// The wheel's window: its live view (RCtrl), the bar chart and the plot.
    /// </summary>
    public class TForm : TPlotForm
    {
        public TForm(TSensorDes sensor) : this(sensor, new RCtrl()) { }

        private TForm(TSensorDes sensor, RCtrl view) : base(sensor, view, view.Reset) { }
    }
}
