/*
 * Refers to a method through its defining type, its target object and a CodeMemberMethod
 * signature, and the signature also serves as the reference target. The result type comes from the
 * signature only when that is a DomMethodBuilder. Otherwise it must be set through
 * SetExpressionType or SetResolvedExpressionType, which both write the same field. Ranges stay
 * empty until ISettableRange.SetRange is called.
 */
using System;
using System.CodeDom;

using KPL.Extensibility.Libraries;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;
using KPL.Extensibility;

namespace KPL.Compiler.CodeDom
{
	[System.Serializable]
	public class DomMethodReference : CodeMethodReferenceExpression, IReferencer, ITypedObject, ISettableRange, IHasExtendedRange, IHasRange, IExposesDefiningType
	{
		private DomTypeReference _definingType;
		private CodeMemberMethod _signature;
		private DomTypeReference _expressionType;
		private CodeObject _target;

		SourceRange _r;
		SourceRange _er;

		public DomMethodReference(DomTypeReference definingType, CodeExpression targetObject, CodeMemberMethod signature) : base(targetObject, signature.Name)
		{
			_definingType = definingType;
			_signature = signature;
			_target = signature;
			// For other signatures _expressionType stays null until set, and ToString reads it.
			if(signature is DomMethodBuilder)
				this._expressionType = ((DomMethodBuilder)signature).ExpressionType;
		}

		public bool IsPublic
		{
			get
			{
				// Public is tested on the signature's attributes rather than on anything stored in
				// this reference.
				return (_signature.Attributes & MemberAttributes.Public) == MemberAttributes.Public;
			}
		}

		public string MethodName
		{
			get
			{
				return this._signature.Name;
			}
		}

		internal DomTypeReference GetExpressionType()
		{
			return _expressionType;
		}

		internal void SetExpressionType(DomTypeReference expressionType)
		{
			_expressionType = expressionType;
		}

		public CodeMemberMethod Signature
		{
			get
			{
				return _signature;
			}
		}

		internal void SetResolvedExpressionType(DomTypeReference expressionType)
		{
			_expressionType = expressionType;
		}

		public override string ToString()
		{
			// Builder targets print themselves. Otherwise void methods show as "Method T.M()" and
			// others as "Function T.M() As R", where T is the defining type's base type;
			// parameters are not listed.
			if(_target is DomMethodBuilder) return _target.ToString();
			if(_expressionType.IsVoid)
				return "Method " + this._definingType.BaseType + "." + _signature.Name + "()";
			else
				return "Function " + this._definingType.BaseType + "." + _signature.Name + "() As " + _expressionType;
		}

		#region IReferencer Members

		public CodeObject ReferenceTarget
		{
			get
			{
				return _target;
			}
		}

		#endregion

		#region ITypedObject Members

		public DomTypeReference ExpressionType
		{
			get
			{
				return _expressionType;
			}
		}

		#endregion

		#region IHasExtendedRange Members

		public SourceRange ExtendedRange
		{
			get
			{
				return _er;
			}
		}

		#endregion

		#region IHasRange Members

		public SourceRange Range
		{
			get
			{
				return _r;
			}
		}

		#endregion

		#region ISettableRange Members

		void ISettableRange.SetRange(SourceRange range, SourceRange extendedRange)
		{
			_r = range;
			_er = extendedRange;
		}

		void ISettableRange.SetRange(ParseNode node)
		{
			_r = node.Range;
			_er = node.ExtendedRange;
		}

		#endregion

		#region IExposesDefiningType Members

		public DomTypeReference DefiningType
		{
			get
			{
				return _definingType;
			}
		}

		#endregion
	}
}
