/*
 * Holds a field member together with its parent class parser and its own clone of the token stream
 * it was constructed from.
 */
using System;
using System.CodeDom;
using ActiproSoftware.SyntaxEditor;

namespace Velrenor.Documents
{
	class FieldParser:System.CodeDom.CodeMemberField, IParseContainer 
	{
		TokenStream stream;
		ClassParser parentType;
		
		internal FieldParser(ClassParser parentType, TokenStream stream)
		{
			this.parentType = parentType;
			this.stream = stream.Clone();
		}

		#region IParseContainer Members

		public bool AddCodeObject(CodeObject newObject) {
			throw new Exception("The method or operation is not implemented.");
		}


		#endregion
	}
}
