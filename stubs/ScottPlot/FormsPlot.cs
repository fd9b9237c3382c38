// A small stand-in for the ScottPlot 4 API used by LScottPlot, not the library.
namespace ScottPlot
{
    /// <summary>Mouse settings LScottPlot sets; this stand-in keeps them but does not act on them.</summary>
    public class Configuration
    {
        public bool LockHorizontalAxis { get; set; }
        public bool ScrollWheelZoom { get; set; } = true;
        public bool LeftClickDragPan { get; set; } = true;
        public bool DoubleClickBenchmark { get; set; } = true;
        public bool MiddleClickAutoAxis { get; set; } = true;
        public bool RightClickDragZoom { get; set; } = true;
    }

    /// <summary>Renders its Plot into a bitmap (on Render/Refresh and on resize) and shows it.</summary>
    public class FormsPlot : UserControl
    {
        private Bitmap bmp;
        private bool rendering;
        private Point mouse;

        public Plot Plot { get; } = new();
        public Configuration Configuration { get; } = new();
        public event EventHandler RightClicked;

        public FormsPlot()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            RightClicked += DefaultRightClickEvent;
        }

        /// <summary>
        /// The empty body does nothing on a right click in this stub, unlike ScottPlot 4, whose
        /// default handler opens a context menu for the plot.
        /// </summary>
        public void DefaultRightClickEvent(object sender, EventArgs e) { }

        public void Render(bool lowQuality = false, bool skipIfCurrentlyRendering = false)
        {
            if (rendering && skipIfCurrentlyRendering) return;
            rendering = true;
            try
            {
                var old = bmp;
                bmp = Plot.Render(Math.Max(1, Width), Math.Max(1, Height), lowQuality);
                old?.Dispose();
            }
            finally { rendering = false; }
            Invalidate();
        }

        public void Refresh(bool lowQuality = false, bool skipIfCurrentlyRendering = false) =>
            Render(lowQuality, skipIfCurrentlyRendering);

        /// <summary>The last mouse position in data units of the first axes.</summary>
        public (double x, double y) GetMouseCoordinates()
        {
            var d = Plot.Dims(Math.Max(1, Width), Math.Max(1, Height));
            return (d.GetCoordinateX(mouse.X), d.GetCoordinateY(mouse.Y));
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (Width > 0 && Height > 0) Render();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (bmp == null) Render();
            e.Graphics.DrawImage(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
            base.OnPaint(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            mouse = e.Location;
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right) RightClicked?.Invoke(this, e);
            base.OnMouseUp(e);
        }
    }
}
