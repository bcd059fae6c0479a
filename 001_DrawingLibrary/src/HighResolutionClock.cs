using System.Diagnostics;

/// <summary>
/// Seconds since the program window was created (ResetBaseCounter), from the Stopwatch counter.
/// </summary>
internal static class HighResolutionClock
{
	private static Stopwatch Counter = Stopwatch.StartNew();

	internal static void ResetBaseCounter()
	{
		Counter.Restart();
	}

	internal static double NowSeconds()
	{
		return Counter.Elapsed.TotalSeconds;
	}
}
