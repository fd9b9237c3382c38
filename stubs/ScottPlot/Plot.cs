// A small stand-in for the ScottPlot 4 API used by LScottPlot, not the library.
using System.Drawing.Drawing2D;
using ScottPlot.Plottable;

namespace ScottPlot
{
    public enum LineStyle { None, Solid, Dash, Dot, DashDot, DashDotDot } // Solid.. in DashStyle order

    public class Axis
    {
        internal bool TicksOn, MinorGridOn;
        internal Color MinorColor = Color.LightGray;
        internal float MinorWidth = 1;
        internal LineStyle MinorStyle = LineStyle.Solid;
        internal Axis(bool ticks) => TicksOn = ticks;

        public void MinorGrid(bool? enable = null, Color? color = null, float? lineWidth = null, LineStyle? lineStyle = null)
        {
            MinorGridOn = enable ?? MinorGridOn;
            MinorColor = color ?? MinorColor;
            MinorWidth = lineWidth ?? MinorWidth;
            MinorStyle = lineStyle ?? MinorStyle;
        }

        /// <summary>
        /// Render only reads this flag on YAxis2, where it also widens the right margin in Dims;
        /// the left axis always draws its ticks, unlike ScottPlot 4, where Ticks(false) hides them.
        /// </summary>
        public void Ticks(bool enable) => TicksOn = enable;
    }

    /// <summary>The plottables, axis limits, title and tick labels; renders them into a bitmap.</summary>
    public class Plot
    {
        private readonly List<IPlottable> plottables = new();
        private readonly Dictionary<int, (double min, double max)> xLim = new(), yLim = new();
        private string title;
        private string[] xTickLabels;
        private static readonly Color Ink = Color.FromArgb(60, 60, 60), GridColor = Color.FromArgb(225, 225, 225);

        public Axis YAxis { get; } = new(true);
        public Axis YAxis2 { get; } = new(false);

        public void Clear() => plottables.Clear();
        public void Add(IPlottable plottable) => plottables.Add(plottable);
        public void Title(string label) => title = label;
        /// <summary>Labels the X positions 0..n-1.</summary>
        public void XTicks(string[] labels) => xTickLabels = labels;
        public void SetAxisLimitsX(double xMin, double xMax) => SetAxisLimits(xMin, xMax);
        public void SetAxisLimitsY(double yMin, double yMax) => SetAxisLimits(yMin: yMin, yMax: yMax);

        public void SetAxisLimits(double? xMin = null, double? xMax = null, double? yMin = null, double? yMax = null,
            int xAxisIndex = 0, int yAxisIndex = 0)
        {
            var l = Limits(xAxisIndex, yAxisIndex);
            if (xMin.HasValue || xMax.HasValue) xLim[xAxisIndex] = (xMin ?? l.XMin, xMax ?? l.XMax);
            if (yMin.HasValue || yMax.HasValue) yLim[yAxisIndex] = (yMin ?? l.YMin, yMax ?? l.YMax);
        }

        // Limits set for the axis (else those of axis 0, else fitted to the plottables).
        private AxisLimits Limits(int xi, int yi)
        {
            var auto = plottables.Where(p => p.IsVisible).Select(p => p.GetAxisLimits()).ToList();
            // Automatic limits here span every visible plottable, whatever axis it is on, and an
            // axis with no limits of its own takes those of axis 0. ScottPlot 4 instead fits each
            // axis to the plottables placed on it.
            var x = xLim.TryGetValue(xi, out var a) || xLim.TryGetValue(0, out a) ? a
                : auto.Count > 0 ? (auto.Min(l => l.XMin), auto.Max(l => l.XMax)) : (-10, 10);
            var y = yLim.TryGetValue(yi, out a) || yLim.TryGetValue(0, out a) ? a
                : auto.Count > 0 ? (auto.Min(l => l.YMin), auto.Max(l => l.YMax)) : (-10, 10);
            if (x.Item2 <= x.Item1) x = (x.Item1 - 1, x.Item1 + 1);
            if (y.Item2 <= y.Item1) y = (y.Item1 - 1, y.Item1 + 1);
            return new AxisLimits(x.Item1, x.Item2, y.Item1, y.Item2);
        }

        internal PlotDimensions Dims(int w, int h, int xi = 0, int yi = 0)
        {
            float l = 55, r = YAxis2.TicksOn ? 55 : 15, t = title != null ? 30 : 12, b = 25;
            return new PlotDimensions(new SizeF(w, h), new RectangleF(l, t, Math.Max(1, w - l - r), Math.Max(1, h - t - b)), Limits(xi, yi));
        }

        private static double[] Ticks(double min, double max)
        {
            double raw = (max - min) / 5, mag = Math.Pow(10, Math.Floor(Math.Log10(raw))), f = raw / mag;
            double step = mag * (f < 1.5 ? 1 : f < 3.5 ? 2 : f < 7.5 ? 5 : 10);
            var ticks = new List<double>();
            for (double v = Math.Ceiling(min / step) * step; v <= max + step * 1e-9; v += step)
                ticks.Add(Math.Round(v / step) * step);
            return ticks.ToArray();
        }

        internal Bitmap Render(int w, int h, bool lowQuality)
        {
            var bmp = new Bitmap(w, h);
            var d = Dims(w, h);
            float left = d.DataOffsetX, top = d.DataOffsetY, right = left + d.DataWidth, bottom = top + d.DataHeight;
            using var font = new Font(FontFamily.GenericSansSerif, 9f);
            using var ink = new SolidBrush(Ink);
            using var pen = new Pen(Ink);
            var alignRight = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
            var alignLeft = new StringFormat { LineAlignment = StringAlignment.Center };
            var alignCenter = new StringFormat { Alignment = StringAlignment.Center };
            using (var g = Graphics.FromImage(bmp))
            using (var grid = new Pen(GridColor))
            using (var minor = new Pen(YAxis.MinorColor, YAxis.MinorWidth) { DashStyle = (DashStyle)Math.Max(0, (int)YAxis.MinorStyle - 1) })
            {
                g.Clear(Color.White);
                var yTicks = Ticks(d.YMin, d.YMax);
                // Only the left axis draws a minor grid; MinorGrid on YAxis2 is stored but has no
                // effect in this stub.
                if (YAxis.MinorGridOn && yTicks.Length > 1)
                    for (double step = (yTicks[1] - yTicks[0]) / 5, y = yTicks[0] - 5 * step; y < d.YMax; y += step)
                        if (y > d.YMin) g.DrawLine(minor, left, d.GetPixelY(y), right, d.GetPixelY(y));
                foreach (double y in yTicks)
                {
                    float py = d.GetPixelY(y);
                    g.DrawLine(grid, left, py, right, py);
                    g.DrawLine(pen, left - 4, py, left, py);
                    g.DrawString(y.ToString("0.###"), font, ink, left - 5, py, alignRight);
                }
                if (YAxis2.TicksOn)
                {
                    var d2 = Dims(w, h, 0, 1);
                    foreach (double y in Ticks(d2.YMin, d2.YMax))
                    {
                        float py = d2.GetPixelY(y);
                        g.DrawLine(pen, right, py, right + 4, py);
                        g.DrawString(y.ToString("0.###"), font, ink, right + 5, py, alignLeft);
                    }
                }
                var xTicks = xTickLabels != null
                    ? xTickLabels.Select((s, i) => (x: (double)i, s)).Where(t => t.x >= d.XMin && t.x <= d.XMax)
                    : Ticks(d.XMin, d.XMax).Select(x => (x, s: x.ToString("0.###")));
                foreach (var (x, s) in xTicks)
                {
                    float px = d.GetPixelX(x);
                    if (xTickLabels == null) g.DrawLine(grid, px, top, px, bottom);
                    g.DrawLine(pen, px, bottom, px, bottom + 4);
                    g.DrawString(s, font, ink, px, bottom + 5, alignCenter);
                }
            }
            foreach (var p in plottables.Where(p => p.IsVisible).ToList())
                p.Render(Dims(w, h, p.XAxisIndex, p.YAxisIndex), bmp, lowQuality);
            using (var g = Graphics.FromImage(bmp))
            {
                g.DrawRectangle(pen, left, top, d.DataWidth, d.DataHeight);
                if (title != null)
                    using (var bold = new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold))
                        g.DrawString(title, bold, ink, left + d.DataWidth / 2, 6, alignCenter);
            }
            return bmp;
        }
    }
}
