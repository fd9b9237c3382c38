/*
 * Keeps a rolling history for each sensor element's count, baseline, proximity threshold and touch
 * threshold, and draws those histories in ScottPlot. Each TLine holds one value series, and
 * TLineGroup bundles the four series of one element. SensorPlot.update_data shifts every series by
 * one sample, and Render then draws each visible one. TLOptionTree is built from the same
 * TLineGroup list and tags each leaf node with its TLine, so checking a node sets that line's
 * Visible flag. LPanel stops the mouse wheel from scrolling the panel unless Alt or Shift is held.
 */
using ScottPlot;
using ScottPlot.Drawing;
using ScottPlot.Plottable;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using Utils;

namespace LScottPlot.LPlot
{
    internal class LPanel : Panel
    {
        /// <summary>
        /// The base handler is not called, so nothing else reacts to the wheel here. With Alt or
        /// Shift held, Handled stays false and the default scrolling still happens.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (((Control.ModifierKeys & Keys.Alt) != Keys.Alt) && ((Control.ModifierKeys & Keys.Shift) != Keys.Shift))
            {
                ((HandledMouseEventArgs)e).Handled = true; // avoid scrolling panel when  scrolling traces over the plot 
            }
        }
    }

    /// <summary>
    /// One 300-sample series for a single element, with its colour and Visible flag read by
    /// SensorPlot.Render.
    /// </summary>
    public class TLine
    {
        public double[] data;
        private readonly EType Type;
        private readonly TElement element;

        private double num { set; get; }

        public Color Color { set; get; }

        public bool Visible { set; get; } = true;

        public TLine(EType type, TElement element)
        {
            // New series start as 300 zeros, so a trace begins flat at 0 and fills in from the
            // right as samples arrive.
            this.data = new double[300];
            this.Type = type;
            this.element = element;

            switch (Type)
            {
                case EType.COUNT:
                    Color = Color.Black;
                    break;

                case EType.BSL:
                    Color = Color.Green;
                    break;

                case EType.PROX_THRESHOLD:
                    Color = Color.DodgerBlue;
                    break;

                case EType.TOUCH_THRESHOLD:
                    Color = Color.FromArgb(0, 64, 150);
                    break;

                default:
                    Color = Color.White;
                    break;
            }
        }

        /// <summary>
        /// Called once per tick through TLineGroup.update, so the newest sample is always at the
        /// last index.
        /// </summary>
        internal void update()
        {
            // Shifts the samples left by one, dropping the oldest, e.g. [a,b,c] becomes [b,c,c]
            // before the last slot is overwritten.
            Array.Copy(data, 1, data, 0, data.Length - 1);
            // For any type without a case here, num keeps its previous value, which is then
            // appended again.
            switch (Type)
            {
                case EType.COUNT:
                    num = element.Count;
                    break;

                case EType.BSL:
                    num = element.BaseLine;
                    break;

                case EType.PROX_THRESHOLD:
                    num = element.ProxThreshold2;
                    break;

                case EType.TOUCH_THRESHOLD:
                    num = element.TouchThreshold2;
                    break;
            }
            data[data.Length - 1] = num;
        }

        // 重写ToString，在树节点中显示出来
        public override string ToString()
        {
            string str;
            switch (Type)
            {
                case EType.COUNT:
                    str = String.Format("E{0}-Count", element.Id);
                    break;
                case EType.BSL:
                    str = String.Format("E{0}-BaseLine", element.Id);
                    break;
                case EType.PROX_THRESHOLD:
                    str = String.Format("E{0}-ProxThreshold", element.Id);
                    break;
                case EType.TOUCH_THRESHOLD:
                    str = String.Format("E{0}-TouchThreshold", element.Id);
                    break;
                default:
                    str = String.Format("E{0}-None", element.Id);
                    break;
            }
            return str;
        }

        public enum EType
        { 
            COUNT,
            BSL,
            PROX_THRESHOLD,
            TOUCH_THRESHOLD,
            PROX,
            TOUCH
        }
    }

    /// <summary>
    /// Holds the four lines of one element in a fixed order: BSL, COUNT, PROX_THRESHOLD,
    /// TOUCH_THRESHOLD.
    /// </summary>
    public class TLineGroup
    {
        public TElement element;
        public TLine[] lines;

        private const int LINE_CNT = 4;

        public TLineGroup(TElement element)
        {
            lines = new TLine[LINE_CNT];
            lines[0] = new TLine(TLine.EType.BSL, element);
            lines[1] = new TLine(TLine.EType.COUNT, element);
            lines[2] = new TLine(TLine.EType.PROX_THRESHOLD, element);
            lines[3] = new TLine(TLine.EType.TOUCH_THRESHOLD, element);
            this.element = element;
        }

        public void update()
        {
            for (int i = 0; i < LINE_CNT; i++)
            {
                lines[i].update();
            }
        }
    }

    public class TLOptionTree : TreeView
    {
        /// <summary>
        /// The same list that SensorPlot draws from, so a visibility change here shows up on the
        /// next render.
        /// </summary>
        private List<TLineGroup> lineGroups; //记录画的线组
        private readonly Font nodeFont = new Font("Arial", 10, FontStyle.Bold);

        public TLOptionTree()
        {
            base.CheckBoxes = true;
            AfterCheck += OptionTree_AfterCheck;
        }

        private void OptionTree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            setCheck(e.Node);
        }

        // 设置曲线的显示和隐藏
        private void setCheck(TreeNode node)
        {
            updateLinesVisibility(node);
            foreach (TreeNode n in node.Nodes)
            {
                n.Checked = node.Checked;
                updateLinesVisibility(n);
                setCheck(n);
            }

            void updateLinesVisibility(TreeNode n)
            {
                // Only leaf nodes carry a Tag, so root and element nodes are skipped. Lines are
                // matched by reference against every group.
                if (n.Tag != null)
                {
                    foreach (TLineGroup lg in lineGroups)
                    {
                        foreach (TLine line in lg.lines)
                        {
                            if ((object)line == n.Tag)
                            {
                                line.Visible = n.Checked;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the tree as a sensor root, then one node per element, then one node per line.
        /// Every node starts checked, matching each TLine's default Visible value.
        /// </summary>
        public void Reset(List<TLineGroup> linegroups)
        {
            Nodes.Clear();

            lineGroups = linegroups;
            // An empty list leaves the tree empty, but ExpandAll still runs.
            if (linegroups.Count > 0)
            {
                BeginUpdate();

                // The root is titled from the first group's sensor, or "Sensor" if that is null.
                if (linegroups[0].element.sensor != null)
                    Nodes.Add(linegroups[0].element.sensor.Title);
                else
                    Nodes.Add("Sensor");
                Nodes[0].Checked = true;
                foreach (TLineGroup linegroup in linegroups)
                {
                    TreeNode node = Nodes[0].Nodes.Add(String.Format("E{0}", linegroup.element.Id));
                    node.Checked = true;
                    foreach (TLine line in linegroup.lines)
                    {
                        TreeNode n = node.Nodes.Add(line.ToString());
                        n.Tag = line;
                        n.Checked = true;
                        n.ForeColor = line.Color;
                        n.NodeFont = nodeFont;
                    }
                }
                EndUpdate();
            }
            ExpandAll();
        }
    }


    /// <summary>
    /// A custom plottable that draws all groups' visible series directly with GDI instead of adding
    /// separate ScottPlot series.
    /// </summary>
    internal class SensorPlot : IPlottable
    {
        private double[] Xs { get; } = ScottPlot.DataGen.Range(1, 300);
        private double YsMax { get; } = 1000;
        private double YsMin { get; }

        public bool IsVisible { set; get; } = true;

        private TLineGroup[] LineGroups;
        private int lgcnt;

        /// <summary>
        /// Needs at least one group, since the point buffer is sized from the first group's first
        /// line.
        /// </summary>
        public SensorPlot(List<TLineGroup> lineGroups)
        {
            LineGroups = lineGroups.ToArray();
            lgcnt = lineGroups.Count;

            points = new PointF[LineGroups[0].lines[0].data.Length];
        }

        public int XAxisIndex { get; set; }
        public int YAxisIndex { get; set; }

        public void ValidateData(bool deep = false)
        {
            
        }

        public LegendItem[] GetLegendItems()
        {
            return new LegendItem[0];
        }

        /// <summary>
        /// X limits come from Xs, and Y is fixed from YsMin (0) to 1000, so the axis does not
        /// follow the data.
        /// </summary>
        public AxisLimits GetAxisLimits()
        {
            return new AxisLimits(Xs.Min(), Xs.Max(), YsMin, YsMax);
        }

        /// <summary>
        /// One reusable buffer for every line in Render. It assumes every series has the first
        /// line's length.
        /// </summary>
        private PointF[] points;

        public void Render(PlotDimensions dims, Bitmap bmp, bool lowQuality = true)
        {
            using (Graphics gfx = ScottPlot.Drawing.GDI.Graphics(bmp, dims, lowQuality: true))
            using (Pen pen = new Pen(Color.Black))
            {
                for (int i = 0; i < lgcnt; i++)
                {
                    for (int j = 0, maxj = LineGroups[i].lines.Length; j < maxj; j++)
                    {
                        TLine line = LineGroups[i].lines[j];
                        if (line.Visible)
                        {
                            pen.Color = line.Color;
                            // X is the sample index k, so sample 0 sits at data X 0 and the newest
                            // sample sits at X 299.
                            for (int k = 0, maxk = line.data.Length; k < maxk; k++)
                            {
                                points[k].X = dims.GetPixelX(k);
                                points[k].Y = dims.GetPixelY(line.data[k]);
                            }
                            gfx.DrawLines(pen, points);
                        }
                    }
                }
            }
        }

        internal void update_data()
        {
            for (int i = 0; i < lgcnt; i++)
            {
                LineGroups[i].update();
            }
        }

    }

}
