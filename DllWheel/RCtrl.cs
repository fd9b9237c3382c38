/*
 * Draws a wheel sensor as a grey ring with its numeric position centered inside and a 20-pixel dot
 * on the ring whose angle follows the position. Reset must run first: it captures the WheelDes,
 * computes the layout fields from the client area and repaints, and the Paint handler only reads
 * that state.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using Utils;

namespace DllWheel
{
    class RCtrl : TRCtrl
    {
        public Rectangle rect;
        WheelDes wheelDes;
        Font font;

        int wd, ht;

        Point center;
        int wheelRadius;
        RectangleF wheelrect;

        public int EleCnt { get; private set; }

        const int mg = 4;

        public RCtrl()
        {
            this.Paint += new PaintEventHandler(RCtrl_Paint);
        }

        private void RCtrl_Paint(object sender, PaintEventArgs e)
        {
            // Skipped in the designer and before Reset, because wheelDes and the layout fields are
            // set only by Reset.
            if (this.DesignMode || wheelDes == null)
                return;

            Graphics g = e.Graphics;
            e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            using (Pen pen = new Pen(Color.LightGray, 20))
            {
                g.DrawEllipse(pen, wheelrect);
            }

            string str = wheelDes.Position.ToString();
            SizeF textSize = g.MeasureString(str, font);
            g.DrawString(str, font, Brushes.Black, (rect.Width - textSize.Width) / 2 + mg - 1, (rect.Height - textSize.Height) / 2 + mg - 1);


            using Matrix matrix = new Matrix();
            // Position as a fraction of DesiredResolution, scaled to degrees; for example 25 of
            // 100 gives 90, a quarter turn of the dot from the top of the ring.
            float angle = wheelDes.Position * 1.0f / wheelDes.Tune.Range.DesiredResolution * 360.0f;
            matrix.Translate(center.X, center.Y);
            matrix.Rotate(angle);
            g.Transform = matrix;

            // Before rotation the dot sits straight above the center at ring radius; the 10-pixel
            // offsets center the 20-by-20 ellipse on that point.
            PointF point = new PointF(0, -wheelRadius);

            float x = point.X - 10;
            float y = point.Y - 10;

            using SolidBrush brush = new SolidBrush(Color.FromArgb(156, 156, 156));
            // Touch takes precedence over proximity; with neither flag the dot stays grey.
            if (wheelDes.Status.TouchFlag)
            {
                brush.Color = Color.FromArgb(0, 64, 150);
            }
            else if (wheelDes.Status.ProximityFlag)
            {
                brush.Color = Color.DodgerBlue;
            }
            g.FillEllipse(brush, new RectangleF(x, y, 20, 20));
        }
        internal void Reset(TSensorDes sensor)
        {
            // Precondition: sensor must be a WheelDes, since its Elements are read right below.
            wheelDes = sensor as WheelDes;
            rect = this.ClientRectangle;
            rect.Inflate(-2, -2);
            EleCnt = wheelDes.Elements.Count;
            // The previous font is disposed so repeated Reset calls do not leak GDI fonts.
            font?.Dispose();
            font = new Font("Arial", 12);

            using StringFormat strFormat = new StringFormat();
            strFormat.Alignment = StringAlignment.Center;

            wd = rect.Width - 2 * mg;
            ht = rect.Height - 2 * mg;

            center = new Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
            // Half the 20-pixel ring pen is subtracted so the stroke stays inside rect; a client
            // height of 200 gives rect height 196 and radius 88.
            wheelRadius = rect.Height / 2 - 10;

            wheelrect = new RectangleF(center.X - wheelRadius, center.Y - wheelRadius, wheelRadius * 2, wheelRadius * 2);

            Refresh();
        }
    }
}
