/*
 * Holds Sprite2 objects in a list with room for 100 before it grows, and finds them by name
 * without regard to letter case. Dispose disposes every sprite it holds and then empties the list.
 */
using System;
using System.Collections.Generic;
using KPL.Extensibility;

internal class DrawingSurface : List<Sprite2>, IDisposable
{

	/// <summary>
	/// Remember to call Dispose to forcibly remove all loaded sprites!
	/// </summary>
	public DrawingSurface() : base(100)
	{
	}

	/// <summary>
	/// Returns the first sprite whose name matches, so with duplicate names the earlier one wins;
	/// null if none match.
	/// </summary>
	public Sprite2 FindByName(String Reference)
	{
		for (Int32 Counter = 0; Counter < this.Count; Counter++)
		{
			if (String.Compare(this[Counter].Name, Reference, true) == 0)
			{
				return this[Counter];
			}
		}

		return null;
	}

	public void Dispose()
	{
		for (Int32 Counter = 0; Counter < Count; Counter++)
		{
			this[Counter].Dispose();
		}

		// Clearing after the loop keeps the list from holding disposed sprites.
		Clear();
	}

	internal Boolean ContainsName(String Reference)
	{
		for (Int32 Counter = 0; Counter < Count; Counter++)
		{
			if (String.Compare(this[Counter].Name, Reference, true) == 0)
			{
				return true;
			}
		}

		return false;
	}
}
