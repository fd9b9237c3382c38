/*
 * Plots per-element line groups with a SensorPlot in a scrollable ScottPlot chart, beside an
 * option tree built from the same groups. Reset wraps each element in a TLineGroup, hands that one
 * list to both the tree and the plottable, and fixes the axes; RePlot then asks the plottable to
 * update its data and renders on the UI thread.
 */
using LScottPlot.LPlot;
using Utils;
using ScottPlot;
using ScottPlot.Plottable;

namespace LScottPlot
{
    public partial class TLPlotControl : UserControl
    {
        #region 部件
        SensorPlot sensorPlot;

        private FormsPlot formsPlot1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private TLOptionTree lOptionTree1;
        private Label label1;
        private LPanel panel1;
        #endregion

        public TLPlotControl()
        {
            InitializeComponent();
            DoubleBuffered = true;

            //增加位置显示
            this.formsPlot1.MouseMove += (sender, e) =>
            {
                var (x, y) = formsPlot1.GetMouseCoordinates();
                // Shows only the y value under the cursor, rounded with group separators: 1234.6
                // becomes 1,235.
                label1.Text = $"Y:{y:N0}";
            };
            this.formsPlot1.MouseLeave += (sender, e) =>
            {
                label1.Text = "";
            };

            //初始化完毕后，跳至最右端

            this.Load += (sender, o) =>
            {
                // Once loaded, the panel scrolls to its right end so that side of a wider plot is
                // in view.
                panel1.HorizontalScroll.Value = panel1.HorizontalScroll.Maximum;
            };

        }

        public void RePlot()
        {
            // sensorPlot exists only after Reset. update_data runs on the caller's thread, then
            // the full-quality render runs on the UI thread and is never skipped.
            sensorPlot.update_data();
            this.Invoke(new Action(() =>
            {
                formsPlot1.Render(lowQuality: false, skipIfCurrentlyRendering: false);
            }));
        }
        public void Reset(List<TElement> elements)
        {
            // Capacity 4 is only a starting size; one group is added per element.
            List<TLineGroup> lineGroups = new List<TLineGroup>(4);
            foreach (var item in elements)
            {
                lineGroups.Add(new TLineGroup(item));
            }
            lOptionTree1.Reset(lineGroups);
            formsPlot1.Plot.Clear();                        //全部清除
            sensorPlot = new SensorPlot(lineGroups);      //绘图内容
            formsPlot1.Plot.Add(sensorPlot);                //设置
            //轴和筋格的设置
            formsPlot1.Plot.YAxis.MinorGrid(enable: true,
                color: Color.Aqua, lineWidth: 1, lineStyle: LineStyle.Dot);
            formsPlot1.Plot.YAxis2.Ticks(true);
            //设置Y轴范围，这样显示更好看一点
            formsPlot1.Plot.SetAxisLimits(yMin: 0, yMax: 1000, yAxisIndex: 1);
            // Both y axes get 0..1000 so the right-hand ticks enabled above match the left.
            formsPlot1.Plot.SetAxisLimits(yMin: 0, yMax: 1000, yAxisIndex: 0);
            //X轴范围通过下面的方式设置，因为右侧会缺一大截
            formsPlot1.Plot.SetAxisLimitsX(xMin: 0, xMax: 300);
            formsPlot1.Plot.Title("Channel Data");
            //禁掉右键菜单，采用自定义的，因为默认是弹出窗口修改属性
            formsPlot1.RightClicked -= formsPlot1.DefaultRightClickEvent;

            formsPlot1.Configuration.ScrollWheelZoom = true;//开启滚轮缩放功能
            formsPlot1.Configuration.LeftClickDragPan = true;//开启左键拖拽功能
            formsPlot1.Configuration.RightClickDragZoom = false;//关闭右键拖拽缩放功能
            formsPlot1.Configuration.DoubleClickBenchmark = false;//关闭双击性能测试功能
            // Only y responds to wheel zoom and drag pan; x stays at 0..300.
            formsPlot1.Configuration.LockHorizontalAxis = true;//禁止X轴调整
            formsPlot1.Refresh(lowQuality: false, skipIfCurrentlyRendering: false);
        }
    }
}
