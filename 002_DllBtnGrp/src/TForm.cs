using LScottPlot;
using Utils;

namespace DllBtnGrp
{
    /// <summary>
    /// The button group's window: its live view (RCtrl), the bar chart and the plot.
    /// </summary>
    public class TForm : TSensorForm
    {
        private readonly RCtrl rCtrl = new();
        private readonly TLPlotControl plot = new();
        private readonly TLBarControl bar = new();

        public TForm(TSensorDes sensor) : base(sensor)
        {
            AddViews(rCtrl, bar, plot);
        }

        protected override void ResetViews()
        {
            rCtrl.Reset(sensor);
            plot.Reset(sensor.Elements);
            bar.Reset(sensor.Elements);
        }

        protected override void RefreshViews()
        {
            rCtrl.Refresh();
            plot.RePlot();
            bar.RePlot();
        }
    }
}
