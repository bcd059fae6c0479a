using System;
using System.CodeDom;
using ActiproSoftware.SyntaxEditor;

namespace Velrenor.Documents
{
	/// <summary>
	/// Parser for Operators
	/// </summary>
	internal class OperatorParser : CodeMemberMethod, IParseContainer
	{
		private TokenStream stream;
		private ClassParser parentType;
		/// <summary>
		/// Initializes a new instance of OperatorParser
		/// </summary>
		internal OperatorParser(ClassParser parentType, TokenStream stream)
		{
			this.parentType = parentType;
			// The stream is cloned so this parser keeps its own position and reading ahead does
			// not move the caller's stream.
			this.stream = stream.Clone();
		}

		#region IParseContainer Members

		public bool AddCodeObject(CodeObject newObject)
		{
			// Any call throws, so operators never accept nested code objects.
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion
	}
}
