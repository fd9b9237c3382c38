/*
 * Draws a panel of sensor element indicators whose fill color shows each element's proximity and
 * touch state. Reset stores the sensor description, works out cell sizes and gaps from the client
 * area, and repaints. The Paint handler then reads that stored layout together with each element's
 * Prox and Touch flags. Self-capacitance sensors get a row of circles; mutual sensors get a square
 * for each RX/TX pair.
 */
namespace DllBtnGrp
{
    internal class RCtrl : Utils.TRCtrl
    {
        public int EleCnt { get; private set; }
        internal int gap_y;
        internal int gap_x;
        internal int cellSize;

        internal int row;
        internal int col; 
        public Rectangle rect;
        Utils.TSensorDes sensorDes;
        Font font;

        public RCtrl()
        {

            Paint += new PaintEventHandler(RCtrl_Paint);
        }

        private void RCtrl_Paint(object? sender, PaintEventArgs e)
        {
            // Nothing is drawn until Reset has supplied a sensor description, and never in the
            // designer.
            if (DesignMode || sensorDes == null)
            {
                return;
            }
            Graphics g = e.Graphics;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            if (sensorDes.CapMode == Utils.CapMode.SELF)
            {
                for (int i = 0; i < EleCnt; i++)
                {

                    Color refColor = Color.FromArgb(156, 156, 156);
                    if (sensorDes.Elements[i].Prox)
                    {
                        refColor = Color.DodgerBlue;
                    }
                    // Touch is checked after Prox, so a touched element shows the darkest color
                    // even when proximity is also set.
                    if (sensorDes.Elements[i].Touch)
                    {
                        refColor = Color.FromArgb(0, 64, 150);
                    }
                    using var brush = new SolidBrush(refColor);
                    // Circles run left to right one cellSize apart, starting one cell in from
                    // rect.X, centered vertically on gap_y, which is half the height.
                    g.FillEllipse(brush, rect.X + ((i + 1) * cellSize), gap_y - cellSize / 2, cellSize, cellSize);
                }
                return;
            }
            //MUTUAL: one cell per RX x TX
            for (int i = 0; i < EleCnt; i++)
            {
                Color refColor = Color.FromArgb(156, 156, 156);
                if (sensorDes.Elements[i].Prox)
                {
                    refColor = Color.DodgerBlue;
                }
                if (sensorDes.Elements[i].Touch)
                {
                    refColor = Color.FromArgb(0, 64, 150);
                }
                // RX and TX ids choose the grid position; rows step by two gap_y so a spacer row
                // sits between cells.
                int rx = sensorDes.Elements[i].RX.Id;
                int tx = sensorDes.Elements[i].TX.Id;
                using var brush = new SolidBrush(refColor);
                // When rows outnumber columns the axes swap, matching the swapped gaps in Reset,
                // so RX runs horizontally instead of TX.
                if (row > col)
                {
                    g.FillRectangle(brush, rect.Left + ((rx + 1) * gap_x), rect.Top + ((tx * 2 + 1) * gap_y), cellSize, cellSize);
                }
                else
                {
                    g.FillRectangle(brush, rect.Left + ((tx + 1) * gap_x), rect.Top + ((rx * 2 + 1) * gap_y), cellSize, cellSize);
                }
            }
        }

        internal void Reset(Utils.TSensorDes sensor)
        {
            sensorDes = sensor;
            rect = ClientRectangle;
            // Leaves a 2 pixel margin on every side of the client area.
            rect.Inflate(-2, -2);
            EleCnt = sensorDes.Elements.Count;
            // Disposes the previous font before replacing it on repeated Reset calls.
            font?.Dispose();
            font = new Font("Arial", 12);
            if (sensor.CapMode == Utils.CapMode.MUTUAL)
            {
                col = sensorDes.ElecTrode.ColCount;
                row = sensorDes.ElecTrode.RowCount;
                // MUTUAL layout: column gaps reserve one extra cell on each side, and row gaps
                // alternate cell and spacer with a spacer at both ends. With 3 columns, 4 rows and
                // a 300x180 rect, gap_x is 60 and gap_y is 20.
                gap_x = rect.Width / (col + 2);
                gap_y = rect.Height / (row * 2 + 1);
                if(row > col)
                {
                    gap_x = rect.Width / (row + 2);
                    gap_y = rect.Height / (col * 2 + 1);
                }
                // Taking the smaller gap keeps cells square and within both spacings.
                cellSize = Math.Min(gap_x, gap_y);

            }
            else
            {
                // At least four slots are reserved so one or two elements aren't drawn oversized;
                // with 5 elements and a 350-wide rect each cell is 50.
                gap_x = rect.Width / Math.Max(4, EleCnt + 2);
                gap_y = rect.Height / 2;
                cellSize = gap_x;
            }
            // Repaints right away so the new layout and states show.
            this.Refresh();
        }
    }
}
