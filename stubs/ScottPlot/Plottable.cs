// A small stand-in for the ScottPlot 4 API used by LScottPlot, not the library.
namespace ScottPlot
{
    public struct AxisLimits
    {
        public double XMin, XMax, YMin, YMax;
        public AxisLimits(double xMin, double xMax, double yMin, double yMax)
        { XMin = xMin; XMax = xMax; YMin = yMin; YMax = yMax; }
    }

    /// <summary>Maps data units to pixels of the figure for one X/Y axis pair.</summary>
    public class PlotDimensions
    {
        public float FigureWidth, FigureHeight, DataOffsetX, DataOffsetY, DataWidth, DataHeight;
        public double XMin, XMax, YMin, YMax;
        public double PxPerUnitX => DataWidth / (XMax - XMin);
        public double PxPerUnitY => DataHeight / (YMax - YMin);

        public PlotDimensions(SizeF figure, RectangleF data, AxisLimits lim)
        {
            FigureWidth = figure.Width; FigureHeight = figure.Height;
            DataOffsetX = data.X; DataOffsetY = data.Y; DataWidth = data.Width; DataHeight = data.Height;
            XMin = lim.XMin; XMax = lim.XMax; YMin = lim.YMin; YMax = lim.YMax;
        }

        public float GetPixelX(double x) => (float)(DataOffsetX + (x - XMin) * PxPerUnitX);
        public float GetPixelY(double y) => (float)(DataOffsetY + (YMax - y) * PxPerUnitY);
        public double GetCoordinateX(float px) => XMin + (px - DataOffsetX) / PxPerUnitX;
        public double GetCoordinateY(float py) => YMax - (py - DataOffsetY) / PxPerUnitY;
    }

    public class LegendItem
    {
        public Plottable.IPlottable Parent;
        public string label;
        public Color color, hatchColor, borderColor;
        public double lineWidth;
        public float borderWith;
        public MarkerShapes.MarkerShape markerShape;
        public Drawing.HatchStyle hatchStyle;
        public LegendItem(Plottable.IPlottable parent) => Parent = parent;
    }

    public static class DataGen
    {
        public static double[] Range(int start, int stop, int step = 1) =>
            Enumerable.Range(0, Math.Max(0, (stop - start + step - 1) / step)).Select(i => (double)(start + i * step)).ToArray();
        public static double[] Consecutive(int pointCount = 100, double spacing = 1, double offset = 0) =>
            Enumerable.Range(0, pointCount).Select(i => i * spacing + offset).ToArray();
        public static double[] Zeros(int pointCount) => new double[pointCount];
    }
}

namespace ScottPlot.MarkerShapes
{
    public enum MarkerShape { none, filledCircle, filledSquare }
}

namespace ScottPlot.Plottable
{
    public interface IPlottable
    {
        bool IsVisible { get; set; }
        int XAxisIndex { get; set; }
        int YAxisIndex { get; set; }
        void Render(PlotDimensions dims, Bitmap bmp, bool lowQuality = false);
        void ValidateData(bool deep = false);
        LegendItem[] GetLegendItems();
        AxisLimits GetAxisLimits();
    }

    public interface IHasColor
    {
        Color Color { get; set; }
    }

    /// <summary>Bar data; a subclass draws the bars itself.</summary>
    public abstract class BarPlotBase
    {
        public double[] Positions { get; set; } = new double[0];
        public double[] Values { get; set; } = new double[0];
        public double[] ValueErrors { get; set; } = new double[0];
        public double[] ValueOffsets { get; set; } = new double[0];
        public double ValueBase { get; set; }
        public double BarWidth { get; set; } = 0.8;
        public Color BorderColor { get; set; } = Color.Black;
        public bool IsVisible { get; set; } = true;
        public int XAxisIndex { get; set; }
        public int YAxisIndex { get; set; }

        /// <summary>
        /// The limits here come only from Values and ValueBase, and ValueErrors and ValueOffsets
        /// are ignored, unlike ScottPlot 4, whose bar plots also widen the value range by the error
        /// bars and offsets; with no positions this stub fixes the X range at -0.5 to 0.5.
        /// </summary>
        public AxisLimits GetAxisLimits()
        {
            double[] ys = Values.Append(ValueBase).ToArray();
            return Positions.Length == 0
                ? new AxisLimits(-0.5, 0.5, ys.Min(), ys.Max())
                : new AxisLimits(Positions.Min() - BarWidth / 2, Positions.Max() + BarWidth / 2, ys.Min(), ys.Max());
        }
    }
}
