namespace MouseLibrary
{
	/// <summary>
	/// Mouse input reaches the program through the window's own mouse events, so processing them
	/// is one pass of the message loop.
	/// </summary>
	internal static class Mouse
	{
		internal static void ProcessEvents()
		{
			System.Windows.Forms.Application.DoEvents();
		}
	}
}
