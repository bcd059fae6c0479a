namespace Elrora.Windows.Forms
{
	/// <summary>
	/// Window messages the themed controls handle.
	/// </summary>
	internal sealed class WinStructures
	{
		private WinStructures()
		{
		}

		public const int WM_THEMECHANGED = 0x031A;
	}

	internal sealed class NativeMethods
	{
		private NativeMethods()
		{
		}

		public const int WM_THEMECHANGED = WinStructures.WM_THEMECHANGED;
	}
}
