// A small stand-in for the ScottPlot 4 API used by LScottPlot, not the library.
using System.Drawing.Drawing2D;

namespace ScottPlot.Drawing
{
    public enum HatchStyle { None, StripedUpwardDiagonal, StripedDownwardDiagonal, LargeCheckerboard }

    public static class GDI
    {
        /// <summary>A Graphics on the bitmap, clipped to the data area of dims.</summary>
        public static System.Drawing.Graphics Graphics(Bitmap bmp, PlotDimensions dims, bool lowQuality = false)
        {
            var gfx = System.Drawing.Graphics.FromImage(bmp);
            gfx.SmoothingMode = lowQuality ? SmoothingMode.None : SmoothingMode.AntiAlias;
            gfx.SetClip(new RectangleF(dims.DataOffsetX, dims.DataOffsetY, dims.DataWidth, dims.DataHeight));
            return gfx;
        }

        public static Brush Brush(Color color, Color? hatchColor = null, HatchStyle hatchStyle = HatchStyle.None) =>
            hatchStyle switch
            {
                HatchStyle.None => new SolidBrush(color),
                HatchStyle.StripedUpwardDiagonal => new HatchBrush(System.Drawing.Drawing2D.HatchStyle.WideUpwardDiagonal, hatchColor ?? color, color),
                HatchStyle.StripedDownwardDiagonal => new HatchBrush(System.Drawing.Drawing2D.HatchStyle.WideDownwardDiagonal, hatchColor ?? color, color),
                _ => new HatchBrush(System.Drawing.Drawing2D.HatchStyle.LargeCheckerBoard, hatchColor ?? color, color),
            };
    }
}
