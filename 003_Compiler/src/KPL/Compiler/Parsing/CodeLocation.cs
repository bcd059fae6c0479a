using System;

namespace KPL.Compiler.Parsing
{
	/// <summary>
	/// A position in the source text: the character offset, and the line and column, both counted
	/// from 0. A value type: CharReader keeps copies of it to back up to.
	/// </summary>
	[Serializable]
	public struct CodeLocation
	{
		private int offset;
		private int line;
		private int column;
		private bool isSet;

		public CodeLocation(int Offset, int Line, int Column)
		{
			this.offset = Offset;
			this.line = Line;
			this.column = Column;
			this.isSet = true;
		}

		/// <summary>
		/// The location that is nowhere; it differs from every real location, offset 0 included.
		/// </summary>
		public static CodeLocation Empty
		{
			get { return new CodeLocation(); }
		}

		public bool IsEmpty
		{
			get { return !isSet; }
		}

		public int Offset
		{
			get { return offset; }
		}

		public int Line
		{
			get { return line; }
		}

		public int Column
		{
			get { return column; }
		}

		public CodeLocation Clone()
		{
			return this;
		}

		/// <summary>
		/// Moves past a line break: the next line, column 0.
		/// </summary>
		public void Newline()
		{
			offset++;
			line++;
			column = 0;
		}

		/// <summary>
		/// Moves past one character of the line.
		/// </summary>
		public void NextColumn()
		{
			offset++;
			column++;
		}

		public override string ToString()
		{
			return string.Format("({0},{1})", line + 1, column + 1);
		}
	}
}
