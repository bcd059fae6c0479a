using System;
using System.Collections.Generic;

namespace KPL.Compiler.Parsing
{
	/// <summary>
	/// A list of parse nodes that disposes of them with itself.
	/// </summary>
	[Serializable]
	public class ParseNodeList : List<ParseNode>, IDisposable
	{
		public void Dispose()
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i] != null)
				{
					this[i].Dispose();
				}
			}
			Clear();
		}
	}
}
