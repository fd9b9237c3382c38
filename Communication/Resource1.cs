using System.Drawing;

namespace Communication
{
    /// <summary>
    /// The menu and toolbar images; the artwork is not part of this repository, so each is a
    /// blank grey placeholder of the usual 16x16 size, so the image-only toolbar button can be seen.
    /// </summary>
    internal static class Resource1
    {
        internal static Bitmap connected { get; } = Blank();

        internal static Bitmap disconnected { get; } = Blank();

        internal static Bitmap settings { get; } = Blank();

        private static Bitmap Blank()
        {
            var bmp = new Bitmap(16, 16);
            using var g = Graphics.FromImage(bmp);
            g.Clear(Color.Gray);
            return bmp;
        }
    }
}
