/*
 * Sequential-layout structs matching the native RECT, POINT and SIZE; a RECT can be filled from a
 * System.Drawing Rectangle.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace Win32
{
	/// <summary>
	/// A native rectangle given by its edges.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		/// <summary>
		/// For example, Rectangle (2,3) sized 10x5 gives edges 2, 3, 12, 8.
		/// </summary>
		public RECT(Rectangle rectangle)
		{
			Left = rectangle.Left;
			Top = rectangle.Top;
			Right = rectangle.Right;
			Bottom = rectangle.Bottom;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct POINT
	{
		public int X;
		public int Y;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct SIZE
	{
		public int Width;
		public int Height;
	}
}
