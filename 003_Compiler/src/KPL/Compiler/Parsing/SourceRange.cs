using System;

namespace KPL.Compiler.Parsing
{
	/// <summary>
	/// A stretch of source text from a start location up to (not including) an end location.
	/// </summary>
	[Serializable]
	public struct SourceRange : IComparable<SourceRange>
	{
		private CodeLocation start;
		private CodeLocation end;

		/// <summary>
		/// A range of Length characters on the line of Start.
		/// </summary>
		public SourceRange(CodeLocation Start, int Length)
		{
			start = Start;
			end = new CodeLocation(Start.Offset + Length, Start.Line, Start.Column + Length);
		}

		public SourceRange(CodeLocation Start, CodeLocation End)
		{
			start = Start;
			end = End;
		}

		public static SourceRange Empty
		{
			get { return new SourceRange(); }
		}

		public bool IsEmpty
		{
			get { return start.IsEmpty; }
		}

		public CodeLocation StartLocation
		{
			get { return start; }
		}

		public CodeLocation EndLocation
		{
			get { return end; }
		}

		public int StartLine
		{
			get { return start.Line; }
		}

		public int StartColumn
		{
			get { return start.Column; }
		}

		public int EndLine
		{
			get { return end.Line; }
		}

		public int EndColumn
		{
			get { return end.Column; }
		}

		/// <summary>
		/// Grows this range to cover Other as well. An empty Other changes nothing.
		/// </summary>
		public void Union(SourceRange Other)
		{
			if (Other.IsEmpty)
			{
				return;
			}
			if (IsEmpty)
			{
				this = Other;
				return;
			}
			if (Other.start.Offset < start.Offset)
			{
				start = Other.start;
			}
			if (Other.end.Offset > end.Offset)
			{
				end = Other.end;
			}
		}

		/// <summary>
		/// Grows this range to cover Other only where Other lies on this range's first line, so a
		/// construct's range stays its first line (its extended range covers all of it).
		/// </summary>
		public void ExtendOnLine(SourceRange Other)
		{
			if (Other.IsEmpty)
			{
				return;
			}
			if (IsEmpty)
			{
				this = Other;
				return;
			}
			if (Other.start.Line == start.Line && Other.end.Line == start.Line)
			{
				Union(Other);
			}
		}

		public bool Intersects(SourceRange Other)
		{
			if (IsEmpty || Other.IsEmpty)
			{
				return false;
			}
			return start.Offset < Other.end.Offset && Other.start.Offset < end.Offset
				|| start.Offset == Other.start.Offset;
		}

		public int CompareTo(SourceRange Other)
		{
			int result = start.Offset.CompareTo(Other.start.Offset);
			if (result == 0)
			{
				result = end.Offset.CompareTo(Other.end.Offset);
			}
			return result;
		}

		public static bool operator ==(SourceRange Left, SourceRange Right)
		{
			return Left.IsEmpty == Right.IsEmpty && Left.start.Offset == Right.start.Offset && Left.end.Offset == Right.end.Offset;
		}

		public static bool operator !=(SourceRange Left, SourceRange Right)
		{
			return !(Left == Right);
		}

		public override bool Equals(object obj)
		{
			return obj is SourceRange && this == (SourceRange)obj;
		}

		public override int GetHashCode()
		{
			return start.Offset ^ (end.Offset << 16);
		}

		public override string ToString()
		{
			return start + "-" + end;
		}
	}
}
