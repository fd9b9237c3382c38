/*
 * Rendering tests for TLBarControl and TLPlotControl: each docks the control in a shown form,
 * gives it four elements, plots, pumps messages, copies the inner FormsPlot to a bitmap and looks
 * for pixels of exact colors. Because colors must match exactly, blended edge pixels are not
 * counted, so the checks are about whether a color is present, how many runs it forms and where it
 * lies, not about exact shapes.
 */
using LScottPlot;
using ScottPlot;
using Utils;
using Xunit;

namespace Tests
{
    [Collection("ui")]
    public class LScottPlotTests
    {
        static readonly Color Fill = Color.FromArgb(0, 64, 150);

        // Four elements: count above the baseline, thresholds above both.
        static List<TElement> Elements() => Enumerable.Range(0, 4).Select(i => new TElement
        {
            Id = i, BaseLine = (ushort)(400 + 20 * i), Count = (ushort)(600 + 50 * i), ProxThreshold = 250, TouchThreshold = 350,
        }).ToList();

        /// <summary>
        /// The bitmap has the plot's own size, and the caller disposes it.
        /// </summary>
        static Bitmap Snapshot(Control c)
        {
            var plot = Find(c);
            var bmp = new Bitmap(plot.Width, plot.Height);
            plot.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
            return bmp;
        }

        /// <summary>
        /// Depth first: the control itself if it is a FormsPlot, otherwise the first match among
        /// its children, or null when there is none.
        /// </summary>
        static FormsPlot Find(Control c) => c as FormsPlot ?? c.Controls.Cast<Control>().Select(Find).FirstOrDefault(p => p != null);

        /// <summary>
        /// Checks every pixel with GetPixel; comparing ToArgb values also takes alpha into account.
        /// </summary>
        static List<Point> Pixels(Bitmap bmp, Color color) =>
            (from x in Enumerable.Range(0, bmp.Width) from y in Enumerable.Range(0, bmp.Height)
             where bmp.GetPixel(x, y).ToArgb() == color.ToArgb() select new Point(x, y)).ToList();

        [Fact]
        public void BarControlDrawsOneFilledBarWithBaselineMarkPerElement()
        {
            using var form = new Form { Size = new Size(900, 600) };
            var bar = new TLBarControl { Dock = DockStyle.Fill };
            form.Controls.Add(bar);
            form.Show();
            bar.Reset(Elements());
            bar.RePlot();
            // DoEvents lets pending paint messages run before the snapshot.
            Application.DoEvents();
            using var bmp = Snapshot(bar);

            // Fill columns form four runs, one per element, each with the green baseline mark over it.
            var cols = Pixels(bmp, Fill).Select(p => p.X).Distinct().OrderBy(x => x).ToList();
            // A column starts a run when it is the first column or its left neighbour is missing;
            // for columns 10, 11, 12, 40, 41 that gives two runs.
            var runs = cols.Where((x, i) => i == 0 || cols[i - 1] != x - 1).Count();
            Assert.Equal(4, runs);
            var green = Pixels(bmp, Color.Green);
            Assert.NotEmpty(green);
            // More than 20 green columns must lie inside fill columns, so the marks sit over the
            // bars rather than beside them.
            Assert.True(green.Select(p => p.X).Distinct().Count(cols.Contains) > 20);
        }

        [Fact]
        public void BaselineUncheckedBeforeResetStaysHiddenAfterIt()
        {
            using var form = new Form { Size = new Size(900, 600) };
            var bar = new TLBarControl { Dock = DockStyle.Fill };
            form.Controls.Add(bar);
            form.Show();
            var baseline = (CheckBox)bar.Controls.Find("cb_baseline", true).Single();
            // The box is cleared before Reset, so the test checks that Reset does not tick it
            // again.
            baseline.CheckState = CheckState.Unchecked;
            bar.Reset(Elements());
            bar.RePlot();
            Application.DoEvents();
            using (var bmp = Snapshot(bar))
                Assert.Empty(Pixels(bmp, Color.Green));
            baseline.CheckState = CheckState.Checked;
            bar.RePlot();
            Application.DoEvents();
            using (var bmp = Snapshot(bar))
                Assert.NotEmpty(Pixels(bmp, Color.Green));
        }

        [Fact]
        public void PlotControlDrawsNewestCountAndBaselineAtTheRight()
        {
            using var form = new Form { Size = new Size(1000, 500) };
            var plot = new TLPlotControl { Dock = DockStyle.Fill };
            form.Controls.Add(plot);
            form.Show();
            plot.Reset(Elements());
            // Five replots leave only a short stretch of data at the right end of the range.
            for (int i = 0; i < 5; i++) plot.RePlot();
            Application.DoEvents();
            using var bmp = Snapshot(plot);

            var black = Pixels(bmp, Color.Black);
            var green = Pixels(bmp, Color.Green);
            Assert.NotEmpty(black);
            Assert.NotEmpty(green);
            // The five samples sit at the right end of the 0..300 range; count lies above baseline.
            Assert.All(black.Concat(green), p => Assert.True(p.X > bmp.Width * 0.8, $"pixel at {p}"));
            // Pixel Y grows downward, so the smaller Y means the black line is drawn higher; the
            // counts (600 and up) are above the baselines (400 to 460).
            Assert.True(black.Min(p => p.Y) < green.Min(p => p.Y));
        }
    }
}
