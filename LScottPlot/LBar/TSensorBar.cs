/*
 * Draws a ScottPlot chart of sensor elements as one vertical bar each, at consecutive X positions
 * starting from zero. Render opens GDI graphics on the bitmap, and LRenderBarVertical walks the
 * elements: it builds each bar's rectangle from its Count, fills a delta band through
 * LRenderBarFromRect, then draws baseline, proximity and touch threshold lines across the bar. The
 * Draw flags, settable only inside the assembly, switch each layer on or off. Values holds zeros
 * plus one fixed entry, not the element counts.
 */
using System.Drawing;
using ScottPlot;
using ScottPlot.Drawing;
using ScottPlot.MarkerShapes;
using ScottPlot.Plottable;
using Utils;

namespace LScottPlot.LBar;

#pragma warning disable S3218
public class TSensorBar : BarPlotBase, IPlottable, IHasColor
{
    /// <summary>
    /// Fixed at construction, and the render loop uses this count rather than Elements.Count, so a
    /// replaced Elements list must hold at least this many items.
    /// </summary>
    private readonly int ele_cnt;

    public List<TElement> Elements { get; internal set; }

    public string Label { get; set; }

    public Color FillColor { get; set; } = Color.FromArgb(0, 64, 150);

    public Color FillColorHatch { get; set; } = Color.Blue;
    public float BorderLineWidth { get; set; } = 1;

    public bool DrawCount { get; internal set; } = true;
    public bool DrawBaseLine { get; internal set; } = true;
    public bool DrawDelta { get; internal set; } = true;
    public bool DrawProx { get; internal set; } = true;
    public bool DrawTouch { get; internal set; } = true;

    public TSensorBar(List<TElement> Elements)
    {
        this.Elements = Elements;
        ele_cnt = Elements.Count;

        Positions = DataGen.Consecutive(Elements.Count);
        ValueErrors = DataGen.Zeros(Elements.Count);
        ValueOffsets = DataGen.Zeros(Elements.Count);

        // Sized to at least one slot so the write to Values[0] still works when Elements is empty.
        Values = DataGen.Zeros(Math.Max(Elements.Count, 1));

        Values[0] = 1000; // for setting axis limits
        ValueBase = 0;
    }

    /// <summary>
    /// Exposes FillColor under the IHasColor name, so reading or setting either gives the same
    /// value.
    /// </summary>
    public Color Color
    {
        get => FillColor;
        set => FillColor = value;
    }

    public HatchStyle HatchStyle { get; set; }

    public void Render(PlotDimensions dims, Bitmap bmp, bool lowQuality = false)
    {
        using (Graphics gfx = GDI.Graphics(bmp, dims, lowQuality))
        {
            LRenderBarVertical(dims, gfx);
        }
    }

    private void LRenderBarVertical(PlotDimensions dims, Graphics gfx)
    {
        // render bars
        for (int i = 0; i < ele_cnt; i++)
        {
            double position = i;
            double adjustedPosition = position - BarWidth / 2;
            // The top edge sits at Count's pixel Y and the height is Count in pixels, so the
            // rectangle reaches down to value zero.
            var area = new RectangleF
            (
                    dims.GetPixelX(adjustedPosition),
                    dims.GetPixelY(Elements[i].Count),
                    (float)(BarWidth * dims.PxPerUnitX),
                    (float)(Elements[i].Count * dims.PxPerUnitY)
            );
            // Pixel distance between BaseLine and Count. For example, BaseLine 300, Count 500 and
            // PxPerUnitY 0.5 give -100, which Math.Abs turns into 100.
            int bsly = (int)((Elements[i].BaseLine - Elements[i].Count) * dims.PxPerUnitY);
            LRenderBarFromRect(area, Math.Abs(bsly), gfx);

            // render the baseline and threshold markers across the bar width
            var x1 = dims.GetPixelX(position - BarWidth / 2);
            var x2 = dims.GetPixelX(position + BarWidth / 2);
            var b_y = dims.GetPixelY(Elements[i].BaseLine);
            var b_prox2_y = dims.GetPixelY(Elements[i].ProxThreshold2);
            var b_touch2_y = dims.GetPixelY(Elements[i].TouchThreshold2);
            if (DrawBaseLine)
            {
                using var pen = new Pen(Color.Green, 2);
                gfx.DrawLine(pen, x1, b_y, x2, b_y);
            }
            if (DrawProx)
            {
                using var pen = new Pen(Color.DodgerBlue, 2) { DashPattern = new float[] { 4, 1 } };
                gfx.DrawLine(pen, x1, b_prox2_y, x2, b_prox2_y);
            }
            if (DrawTouch)
            {
                using var pen = new Pen(Color.FromArgb(0, 64, 150), 2) { DashPattern = new float[] { 4, 1 } };
                gfx.DrawLine(pen, x1, b_touch2_y, x2, b_touch2_y);
            }
        }
    }

    protected void LRenderBarFromRect(RectangleF rect, int BslY, Graphics gfx)
    {
        using (Pen pen = new(BorderColor, BorderLineWidth))
        {
            using (Brush brush = GDI.Brush(FillColor, FillColorHatch, HatchStyle)!)
            {
                if (DrawDelta)
                {
                    // Grows BslY pixels upward from the rectangle's bottom at value zero. The band
                    // therefore shows the size of the Count–BaseLine gap, not where that gap lies.
                    gfx.FillRectangle(brush, rect.X, rect.Bottom - BslY, rect.Width, BslY);
                }
                // The outline is drawn after the fill so it stays visible on top. A zero width
                // skips it.
                if (DrawCount && BorderLineWidth > 0)
                {
                    gfx.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
                }
            }
        }
    }

    public LegendItem[] GetLegendItems()
    {
        var singleLegendItem = new LegendItem(this)
        {
            label = Label,
            color = FillColor,
            lineWidth = 10,
            markerShape = MarkerShape.none,
            hatchColor = FillColorHatch,
            hatchStyle = HatchStyle,
            borderColor = BorderColor,
            borderWith = BorderLineWidth
        };

        // Holds one entry for the whole plottable, however many elements there are.
        return new[] { singleLegendItem };
    }

    public void ValidateData(bool deep = false) { }
}

#pragma warning restore S3218
