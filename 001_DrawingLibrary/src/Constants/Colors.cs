using System;
using System.Drawing;

namespace Constants
{
	/// <summary>
	/// Maps the colour values that programs pass around as integers to System.Drawing colours and
	/// back. A colour value is the colour's ARGB integer, so every pixel colour round-trips.
	/// </summary>
	public static class Colors
	{
		/// <summary>
		/// Opaque black, the colour new shapes start with.
		/// </summary>
		public const int DefaultColor = unchecked((int)0xFF000000);

		public static Color MapIndexToColor(int Index)
		{
			return Color.FromArgb(Index);
		}

		public static int IndexOf(Color Color)
		{
			return Color.ToArgb();
		}
	}
}
