/*
 * Plots a list of elements as a TSensorBar in a ScottPlot chart, one x tick per element, with five
 * check boxes that switch what the bar draws. Reset must run first: it builds the TSensorBar from
 * the element list and the current check box states, sets the axes and labels, and renders. After
 * that the check box handlers only flip flags on that same object, and RePlot redraws it on the UI
 * thread.
 */
using ScottPlot;
using ScottPlot.Plottable;
using Utils;

namespace LScottPlot
{
    public partial class TLBarControl : UserControl
    {
        /// <summary>
        /// Null until Reset runs, so Reset must be called before RePlot; a check box toggled before
        /// that takes effect at Reset.
        /// </summary>
        LScottPlot.LBar.TSensorBar sensorBar;
        private FormsPlot formsPlot1;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private CheckBox cb_count;
        private CheckBox cb_delta;
        private CheckBox cb_baseline;
        private CheckBox cb_prox;
        private CheckBox cb_touch;

        public List<TElement> Elements { get; private set; }

        public TLBarControl()
        {
            InitializeComponent();
            DoubleBuffered = true;
            cb_count.ForeColor = Color.Black;
            cb_baseline.ForeColor = Color.Green;
            cb_delta.ForeColor = Color.FromArgb(0, 64, 150);
            cb_prox.ForeColor = Color.DodgerBlue;
            cb_touch.ForeColor = Color.FromArgb(0, 64, 150);

            // 设置初始值
            cb_count.Checked = true;
            cb_baseline.Checked = true;
            cb_delta.Checked = true;
            cb_prox.Checked = true;
            cb_touch.Checked = true;
            // The boxes are checked before these handlers exist, so the starting values reach the
            // plottable only through Reset's initializer. Each handler sets a flag but requests no
            // render, so the change shows at the next RePlot or refresh.
            cb_count.CheckStateChanged += (sender, e) => 
            {
                sensorBar?.DrawCount = cb_count.Checked;
            };
            cb_baseline.CheckStateChanged += (sender, e) => 
            {
                sensorBar?.DrawBaseLine = cb_baseline.Checked;
            };
            cb_delta.CheckStateChanged += (sender, e) => 
            {
                sensorBar?.DrawDelta = cb_delta.Checked;
            };
            cb_prox.CheckStateChanged += (sender, e) => 
            {
                sensorBar?.DrawProx = cb_prox.Checked;
            };
            cb_touch.CheckStateChanged += (sender, e) => 
            {
                sensorBar?.DrawTouch = cb_touch.Checked;
            };
        }
        public void Reset(List<TElement> elements)
        {
            Elements = elements;
            formsPlot1.Plot.Clear();                        //全部清除
            // sensorBar 是要显示的内容，需要时可用此类进行部分内容的更载
            sensorBar = new LScottPlot.LBar.TSensorBar(elements)
            {
                DrawCount = cb_count.Checked, DrawBaseLine = cb_baseline.Checked, DrawDelta = cb_delta.Checked,
                DrawProx = cb_prox.Checked, DrawTouch = cb_touch.Checked,
            };
            formsPlot1.Plot.Add(sensorBar);                //设置重置

            // X runs from -1 to the element count, never less than 4, which leaves a margin before
            // tick 0: 2 elements give -1..4, 10 give -1..10.
            formsPlot1.Plot.SetAxisLimitsX(-1, elements.Count > 4? elements.Count:4);
            formsPlot1.Plot.SetAxisLimitsY(0, 1000);

            // Labels are placed at consecutive positions 0, 1, 2…, so element i sits at x = i.
            formsPlot1.Plot.XTicks(getLabels());
            //默认按右键弹出菜单
            formsPlot1.RightClicked -= formsPlot1.DefaultRightClickEvent;
            // Removing the default right-click handler again on a later Reset changes nothing, so
            // repeated calls do not stack. With x locked, wheel zoom and drag pan move only y.
            formsPlot1.Configuration.LockHorizontalAxis = true;
            formsPlot1.Configuration.ScrollWheelZoom = true;
            formsPlot1.Configuration.LeftClickDragPan = true;
            formsPlot1.Configuration.DoubleClickBenchmark = false;
            formsPlot1.Configuration.MiddleClickAutoAxis = true;
            formsPlot1.Configuration.RightClickDragZoom = false;
            formsPlot1.Refresh(lowQuality: false, skipIfCurrentlyRendering: false);
        }
        /// <summary>
        /// One label per element from ToString, in list order; an empty list gives an empty array.
        /// </summary>
        private string[] getLabels()
        {
            List<string> labels = new List<string>();
            foreach (var item in Elements)
            {
                labels.Add(item.ToString());
            }
            return labels.ToArray();
        }

        /// <summary>
        /// 重绘
        /// </summary>
        public void RePlot()
        {
            // Invoke runs the render on the UI thread and blocks the caller until it ends; a
            // render already in progress makes this one skip.
            formsPlot1.Invoke(new Action(() =>
            {
                formsPlot1.Render(lowQuality: true, skipIfCurrentlyRendering: true);
            }));
        }


    }
}
