using Utils;

namespace LScottPlot
{
    /// <summary>
    /// The window of every sensor part: the part's live view, the bar chart and the plot. The
    /// part hands in its view and how to lay it out for the sensor.
    /// </summary>
    public class TPlotForm : TSensorForm
    {
        private readonly Control view;
        private readonly Action<TSensorDes> resetView;
        private readonly TLPlotControl plot = new();
        private readonly TLBarControl bar = new();

        public TPlotForm(TSensorDes sensor, Control view, Action<TSensorDes> resetView) : base(sensor)
        {
            this.view = view;
            this.resetView = resetView;
            AddViews(view, bar, plot);
        }

        protected override void ResetViews()
        {
            resetView(sensor);
            plot.Reset(sensor.Elements);
            bar.Reset(sensor.Elements);
        }

        protected override void RefreshViews()
        {
            view.Refresh();
            plot.RePlot();
            bar.RePlot();
        }
    }
}
