using System.Windows.Forms;

namespace Elrora.Windows.Forms
{
	/// <summary>
	/// The Splitter component allows the user to resize docked controls at 
	/// run time.
	/// </summary>
	public class TransparentSplitter : Splitter
	{
		public TransparentSplitter() : base()
		{
			// Transparent BackColor is rejected unless this style is set.
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		}
	}
}
