namespace Utils
{
    /// <summary>
    /// The proximity sensor's view: one disc, grey when idle, blue on proximity, dark blue on
    /// touch, with the sensor's title beside it.
    /// </summary>
    public class TProxCtrl : TRCtrl
    {
        private TSensorDes? sensorDes;
        private Rectangle disc;
        private readonly Font font = new("Arial", 12);

        public TProxCtrl()
        {
            Paint += TProxCtrl_Paint;
        }

        private void TProxCtrl_Paint(object? sender, PaintEventArgs e)
        {
            if (DesignMode || sensorDes is null)
                return;
            var g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Color color = Color.FromArgb(156, 156, 156);
            if (sensorDes.Status.TouchFlag)
                color = Color.FromArgb(0, 64, 150);
            else if (sensorDes.Status.ProximityFlag)
                color = Color.DodgerBlue;
            using var br = new SolidBrush(color);
            g.FillEllipse(br, disc);
            g.DrawString(sensorDes.Title, font, Brushes.Black, disc.Right + 10, disc.Top + (disc.Height - font.Height) / 2);
        }

        public void Reset(TSensorDes sensor)
        {
            sensorDes = sensor;
            var rect = ClientRectangle;
            rect.Inflate(-10, -10);
            int d = Math.Max(1, Math.Min(rect.Width, rect.Height));
            disc = new Rectangle(rect.Left, rect.Top + (rect.Height - d) / 2, d, d);
            Refresh();
        }
    }
}
