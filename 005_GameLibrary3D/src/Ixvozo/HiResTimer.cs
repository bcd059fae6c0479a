using System.Diagnostics;

namespace Ixvozo
{
    /// <summary>
    /// Seconds since the library first asked for the time, read from a high-resolution Stopwatch.
    /// </summary>
    internal static class HiResTimer
    {
        private static Stopwatch clock = Stopwatch.StartNew();

        public static float Elapsed
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }
    }
}
