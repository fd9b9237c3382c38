using LScottPlot;
using Utils;

namespace DllBtnGrp
{
    /// <summary>
    /// The button group's window: its live view (RCtrl), the bar chart and the plot.
    /// </summary>
    public class TForm : TPlotForm
    {
        public TForm(TSensorDes sensor) : this(sensor, new RCtrl()) { }

        private TForm(TSensorDes sensor, RCtrl view) : base(sensor, view, view.Reset) { }
    }
}
