/*
 * Carries a file name and a source range as read-only values set once at construction, for item
 * activation events.
 */
using System;
using KPL.Compiler.Parsing;

namespace Velrenor.Controls
{
	internal class ItemActivateEventArgs : EventArgs
	{
		private string filename;
		private SourceRange range;
		
		internal ItemActivateEventArgs(string Filename, SourceRange Range)
		{
			filename = Filename;
			range = Range;
		}

		public string Filename
		{
			get
			{
				return filename;
			}
		}

		public SourceRange Range
		{
			get
			{
				return range;
			}
		}
	}
}
