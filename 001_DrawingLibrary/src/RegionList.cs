using System.Collections.Generic;
using System.Drawing;

/// <summary>
/// The dirty areas of a GraphicsPanel waiting to be copied to the screen.
/// </summary>
internal class RegionList : List<Rectangle>, IRectangleList
{
	public bool IntersectsWith(Rectangle Rectangle)
	{
		for (int i = 0; i < Count; i++)
		{
			if (this[i].IntersectsWith(Rectangle))
				return true;
		}
		return false;
	}
}
