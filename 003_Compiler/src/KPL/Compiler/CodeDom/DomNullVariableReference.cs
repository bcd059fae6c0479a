/*
 * Represents a null literal as a variable reference with no declaration or target: it reports type
 * object, counts as a constant local that is never initialized and is not a parameter.
 */
using System;
using System.CodeDom;

using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// Null Variable Reference.
	/// </summary>
	public class DomNullVariableReference : DomVariableReference
	{
		public DomNullVariableReference(ParseNode node)
		{
			// The variable name is the token's own text.
			VariableName = node.Terminal.Text;
			range = node.Range;
			extendedRange = node.ExtendedRange;
			referenceTarget = null;
			variableDeclaration = null;
			variableType = DomTypeResolver.objectType;
		}


		public override DomTypeReference ExpressionType
		{
			get
			{
				return DomTypeResolver.objectType;
			}
		}
		
		internal override bool IsConstant
		{
			get
			{
				return true;
			}
		}

		public override bool IsInitialized
		{
			get
			{
				return false;
			}
			// Assignments are ignored, so IsInitialized always stays false.
			set {}
		}

		public override bool IsLocalVariable
		{
			get
			{
				return true;
			}
		}

		public override bool IsParameter
		{
			get
			{
				return false;
			}
		}
	}
}
