namespace KeyboardLibrary
{
	/// <summary>
	/// Drops keys typed so far: pending key messages are delivered, then the console's queue of
	/// typed keys is emptied.
	/// </summary>
	internal static class Keyboard
	{
		internal static void ClearKeyboardEvents()
		{
			System.Windows.Forms.Application.DoEvents();
			RuntimeLibrary.ProgramWindow window = RuntimeLibrary.ProgramWindow.ActiveWindow;
			if (window != null && window.Console != null)
				window.Console.ClearTypedKeys();
		}
	}
}
