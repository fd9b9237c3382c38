using System.Drawing;

namespace Communication
{
    /// <summary>
    /// The menu and toolbar images; the artwork is not part of this repository, so each is a
    /// blank placeholder of the usual 16x16 size.
    /// </summary>
    internal static class Resource1
    {
        internal static Bitmap connected { get; } = new(16, 16);

        internal static Bitmap disconnected { get; } = new(16, 16);

        internal static Bitmap settings { get; } = new(16, 16);
    }
}
