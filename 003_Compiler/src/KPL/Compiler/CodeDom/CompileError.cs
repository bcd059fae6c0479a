/*
 * Holds one compile diagnostic (source range, identifier, message, warning flag) and orders
 * diagnostics so that errors come before warnings and ties are ordered by source range.
 */
using System;
using KPL.Compiler.Parsing;

namespace KPL.Compiler.CodeDom
{
	[Serializable]
	public class CompileError:IComparable<CompileError> {
		private SourceRange m_Range;
		private string m_Message;
		private string m_ErrorID;
		private bool m_IsWarning;

		/// <summary>
		/// IsWarning is not set here, so a new diagnostic counts as an error until the flag is set.
		/// </summary>
		public CompileError(ParseNode ErrorNode,string ErrorID,string ErrorMessage) {
			m_Range=ErrorNode.Range;
			m_ErrorID=ErrorID;
			m_Message=ErrorMessage;
		}

		public CompileError(SourceRange Range,string ErrorID,string ErrorMessage) {
			m_Range=Range;
			m_ErrorID=ErrorID;
			m_Message=ErrorMessage;
		}

		public SourceRange Range { get { return m_Range;} }

		public string ErrorID { get { return m_ErrorID; } }

		public string Message { get { return m_Message; } }

		public bool IsWarning { get { return m_IsWarning; } set { m_IsWarning=value;} }

		public override string ToString() {
			return ErrorID+":"+Message;
		}

		public int CompareTo(CompileError other) {
			// Comparing an instance with itself returns 0 before any field is read.
			if (other == this) {
				return 0;
			}

			if (IsWarning != other.IsWarning) {
				// An error compared with a warning returns -1, so errors sort first.
				return m_IsWarning ? 1 : -1;

			}

			return this.Range.CompareTo(other.Range);
		}

	}


}
