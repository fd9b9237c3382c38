/*
 * Draws a horizontal slider: a gray track, the current position as centered text in the lower
 * third, and a round knob along the track. Reset must be called first with a slider sensor; it
 * caches the layout from the current client size and repaints. The layout is not recomputed on
 * resize, so Reset has to be called again after a size change.
 */
namespace DllSlider;
#pragma warning disable
using Utils;

internal class RCtrl : TRCtrl
{
    private Rectangle rect;
    private SliderDes? sliderDes;
    private Font font;
    private StringFormat fmt;
    private int h_d3, margin;
    private Point pt0, pt1;
    private int trackWidth;

    public RCtrl()
        : base()
    {
        Paint += RCtrl_Paint;
    }

    private void RCtrl_Paint(object? sender, PaintEventArgs e)
    {
        // Skipped in the designer and before Reset is given a slider, because sliderDes and the
        // font are only set by Reset.
        if (this.DesignMode || sliderDes == null)
            return;
        var g = e.Graphics;
        e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        // Multiplying by 1f first keeps the ratio fractional. For example, Position 50,
        // DesiredResolution 100 and trackWidth 200 give w = 100.
        var w = 1f * sliderDes.Position / sliderDes.Tune.Range.DesiredResolution * trackWidth;

        var p = new Pen(Color.LightGray, 20);
        try
        {
            g.DrawLine(p, pt0, pt1);
            #region position
            var s = sliderDes.Position.ToString();
            var textSize = g.MeasureString(s, font);
            g.DrawString(s, font, Brushes.Black, (rect.Width - textSize.Width) / 2, rect.Top + h_d3 * 2 + (h_d3 - textSize.Height) / 2);
            #endregion
            var st = new Point((int)(pt0.X + w), pt0.Y);
            // Margin doubles as the knob radius, so a knob at either track end stays inside rect.
            var knobRect = Rectangle.FromLTRB(st.X - margin, st.Y - margin, st.X + margin, st.Y + margin);
            var br = new SolidBrush(Color.FromArgb(156, 156, 156));
            try
            {
                // Touch takes precedence over proximity; with neither, the knob stays gray.
                if (sliderDes.Status.TouchFlag)
                    br.Color = Color.FromArgb(0, 64, 150);
                else if (sliderDes.Status.ProximityFlag)
                    br.Color =  Color.DodgerBlue;
                g.FillEllipse(br, knobRect);
            }
            finally
            {
                br?.Dispose();
            }
        }
        finally
        {
            p?.Dispose();
        }
    }

    internal void Reset(TSensorDes? sensor)
    {
        // Any sensor that is not a SliderDes leaves sliderDes null, and painting is skipped.
        this.sliderDes = sensor as SliderDes;
        this.rect = this.ClientRectangle;
        rect.Inflate(-2, -2);
        font?.Dispose();
        fmt?.Dispose();
        this.font = new Font("Arial", 12);
        this.fmt = new StringFormat() { Alignment = StringAlignment.Center };
        this.h_d3 = this.rect.Height / 3;
        this.margin = 10;
        // The track runs along the line halfway down the rectangle, which is 1.5 thirds from the
        // top.
        this.pt0 = new Point(rect.Left + margin, rect.Top + h_d3 * 3 / 2);
        this.pt1 = new Point(rect.Right - margin, rect.Top + h_d3 * 3 / 2);
        // This equals pt1.X − pt0.X, so a Position equal to DesiredResolution puts the knob on
        // pt1.
        this.trackWidth = rect.Width - margin * 2;
        this.Refresh();
    }
}
