using System.Text;

namespace RLog
{
    /// <summary>
    /// Appends timestamped lines to TPCaps.log in the working folder.
    /// </summary>
    public class Log
    {
        private static readonly Log instance = new();
        private readonly object sync = new();

        public static Log Instance() => instance;

        public Task Info(object o)
        {
            string text = o is IEnumerable<byte> bytes ? BitConverter.ToString(bytes.ToArray()) : o?.ToString() ?? "";
            return Task.Run(() => Write("INFO", text));
        }

        public void Error(Exception e) => Write("ERROR", e.ToString());

        private void Write(string level, string text)
        {
            lock (sync)
            {
                File.AppendAllText("TPCaps.log", $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {text}\n", Encoding.UTF8);
            }
        }
    }
}
