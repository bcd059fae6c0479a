/*
 * Stands for a use of a local variable or a parameter by name, carrying its type, its target and
 * its source range. Each public constructor records what it names and reads the type from it. The
 * Declaration property leads every use of a local variable to one shared instance, the one its
 * declaration holds, which keeps the initialized flag.
 */
using System;
using System.CodeDom;

using KPL.Compiler.Parsing;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// A use of a local variable or a parameter by name.
	/// </summary>
	[Serializable]
	public class DomVariableReference : CodeVariableReferenceExpression, ITypedObject, IReferencer, ISettableRange
	{
		protected SourceRange range;
		protected SourceRange extendedRange;
		protected CodeObject referenceTarget;
		protected DomVariableDeclaration variableDeclaration;
		protected DomTypeReference variableType;
		bool isInitialized = true;

		protected DomVariableReference()
		{
		}

		public DomVariableReference(DomVariableDeclaration Declaration)
			: base(Declaration.Name)
		{
			referenceTarget = Declaration;
			variableDeclaration = Declaration;
			// The type is read once here; a later reassignment of the declaration's type is not
			// followed.
			variableType = Declaration.ExpressionType;
		}

		public DomVariableReference(DomParameterBuilder Parameter)
			: base(Parameter.Name)
		{
			referenceTarget = Parameter;
			// variableDeclaration stays null for a parameter, so IsLocalVariable is false and
			// Declaration returns this instance.
			variableType = Parameter.ExpressionType;
		}

		/// <summary>
		/// The reference that the declaration keeps of itself, which holds whether the variable
		/// has been given a value; a parameter is its own.
		/// </summary>
		public DomVariableReference Declaration
		{
			get
			{
				if(variableDeclaration != null && variableDeclaration.Reference != null)
					return variableDeclaration.Reference;
				return this;
			}
		}

		public virtual DomTypeReference ExpressionType
		{
			get { return variableType; }
		}

		internal virtual bool IsConstant
		{
			get { return false; }
		}

		public virtual bool IsInitialized
		{
			get { return isInitialized; }
			set { isInitialized = value; }
		}

		public virtual bool IsLocalVariable
		{
			get { return variableDeclaration != null; }
		}

		public virtual bool IsParameter
		{
			get { return referenceTarget is DomParameterBuilder; }
		}

		public CodeObject ReferenceTarget
		{
			get { return referenceTarget; }
		}

		public override string ToString()
		{
			if(referenceTarget != null)
				return referenceTarget.ToString();
			// Only an instance built by the protected constructor has no target, and it shows just
			// its name.
			return VariableName;
		}

		public SourceRange Range
		{
			get { return range; }
		}

		public SourceRange ExtendedRange
		{
			get { return extendedRange; }
		}

		void ISettableRange.SetRange(SourceRange range, SourceRange extendedRange)
		{
			this.range = range;
			this.extendedRange = extendedRange;
		}

		void ISettableRange.SetRange(ParseNode node)
		{
			// Until either SetRange is called, Range and ExtendedRange hold the default value.
			range = node.Range;
			extendedRange = node.ExtendedRange;
		}
	}
}
