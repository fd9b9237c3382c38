using LScottPlot;
using Utils;

namespace DllProx
{
    /// <summary>
    /// The proximity sensor's window: its disc, the bar chart and the plot.
    /// </summary>
    public class TForm : TPlotForm
    {
        public TForm(TSensorDes sensor) : this(sensor, new TProxCtrl()) { }

        private TForm(TSensorDes sensor, TProxCtrl view) : base(sensor, view, view.Reset) { }
    }
}
