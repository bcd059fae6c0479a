using System;
using System.Collections.Generic;

using KPL.Compiler.Parsing;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// System for reporting compile errors.
	/// </summary>
	[Serializable]
	public class CompileErrorList : List<CompileError>
	{
		bool isWarningList;

		/// <summary>
		/// Adds a new error.
		/// </summary>
		/// <param name="Range">The range containing the error.</param>
		/// <param name="Key">A key to identify your error.</param>
		/// <param name="Message">A developer's description of the problem.</param>
		/// <returns>The CompileError that was created.</returns>
		public CompileError Add(SourceRange Range, string Key, string Message)
		{
			CompileError error = new CompileError(Range, Key, Message);

			// In a warning list, every error that is created is marked as a warning.
			if (isWarningList)
			{
				error.IsWarning = true;
			}
		
			// Only one error is kept per source range. A later error with the same range is
			// returned to the caller but is not added to the list.
			for(int i = 0; i < Count; i++)
			{
				if(this[i].Range == Range)
				{
					return error;
				}
			}
	
			Add(error);
			return error;
		}
		
		/// <summary>
		/// Adds a new error.
		/// </summary>
		/// <param name="Node">A ParseNode containing a SourceRange.</param>
		/// <param name="Key">A key to identify your error.</param>
		/// <param name="Message">A developer's description of the problem.</param>
		/// <returns>The CompileError that was created.</returns>
		public CompileError Add(ParseNode Node, string Key, string Message)
		{
			CompileError error = new CompileError(Node, Key, Message);

			if (isWarningList)
			{
				error.IsWarning = true;
			}
			// Compares the range of the node with the ranges already in the list, so a second
			// error on the same node is dropped.
			for(int i = 0; i < Count; i++)
			{
				if(this[i].Range == Node.Range)
				{
					return error;
				}
			}
			
			Add(error);
			return error;
		}

		/// <summary>
		/// Test if a range contains an error.
		/// </summary>
		/// <param name="Range">The range to test.</param>
		/// <returns><b>true</b> if there is an error.</returns>
		internal bool IntersectsAnyError(SourceRange Range)
		{
			// Reports true for any overlap, not only when a range matches exactly.
			for(int i = 0; i < Count; i++)
			{
				CompileError error = this[i];
				if(error.Range.Intersects(Range))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Make this list of errors operate as warnings
		/// instead of failures.
		/// </summary>
		public bool IsWarningList
		{
			get
			{
				return isWarningList;
			}
			set
			{
				isWarningList = value;
			}
		}
	}
}
