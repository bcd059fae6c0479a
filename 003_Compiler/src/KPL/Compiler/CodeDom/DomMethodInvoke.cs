using System;
using System.CodeDom;

using KPL.Compiler.Parsing;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// A call of a method of the program or of a library, with its arguments in Parameters.
	/// </summary>
	[Serializable]
	public class DomMethodInvoke : CodeMethodInvokeExpression, ITypedObject, IReferencer, ISettableRange, IExposesDefiningType
	{
		DomMethodReference method;
		bool isStatic;
		SourceRange range;
		SourceRange extendedRange;

		public DomMethodInvoke(DomMethodReference Method)
			: base(Method)
		{
			method = Method;
			// Calls into a static library and on a type name need no object.
			isStatic = Method.DefiningType != null && Method.DefiningType.IsLibrary;
		}

		public new DomMethodReference Method
		{
			get { return method; }
		}

		public CodeMemberMethod Signature
		{
			get { return method.Signature; }
		}

		public DomTypeReference DefiningType
		{
			get { return method.DefiningType; }
		}

		public DomTypeReference ReturnType
		{
			get { return ExpressionType; }
		}

		public DomTypeReference ExpressionType
		{
			get
			{
				DomTypeReference type = method.ExpressionType;
				return type != null ? type : DomTypeResolver.voidType;
			}
		}

		public bool IsStatic
		{
			get { return isStatic; }
			set { isStatic = value; }
		}

		/// <summary>
		/// Calls of instance methods go through the object's method table (callvirt).
		/// </summary>
		public bool IsVirtual
		{
			get
			{
				if(isStatic)
					return false;
				if(method.Signature is DomMethodBuilder)
					return ((DomMethodBuilder)method.Signature).IsVirtual;
				return DefiningType != null && DefiningType.IsLibraryType;
			}
		}

		public CodeObject ReferenceTarget
		{
			get { return method.ReferenceTarget; }
		}

		public override string ToString()
		{
			return method.ToString();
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
			range = node.Range;
			extendedRange = node.ExtendedRange;
		}
	}
}
