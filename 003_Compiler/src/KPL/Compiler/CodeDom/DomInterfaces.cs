using System;
using System.CodeDom;

using KPL.Compiler.Parsing;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// A Dom object whose value has a language type.
	/// </summary>
	public interface ITypedObject
	{
		DomTypeReference ExpressionType { get; }
	}

	/// <summary>
	/// A Dom object that knows the source range it was built from.
	/// </summary>
	public interface IHasRange
	{
		SourceRange Range { get; }
	}

	/// <summary>
	/// A Dom object that knows its range including the enclosing delimiters.
	/// </summary>
	public interface IHasExtendedRange
	{
		SourceRange ExtendedRange { get; }
	}

	/// <summary>
	/// A Dom object whose ranges are given after it is made.
	/// </summary>
	public interface ISettableRange : IHasRange, IHasExtendedRange
	{
		void SetRange(SourceRange range, SourceRange extendedRange);
		void SetRange(ParseNode node);
	}

	/// <summary>
	/// A declaration that references can point at (types, members, parameters, locals).
	/// </summary>
	public interface IReferenceTarget
	{
	}

	/// <summary>
	/// A Dom object that refers to a declaration.
	/// </summary>
	public interface IReferencer
	{
		CodeObject ReferenceTarget { get; }
	}

	/// <summary>
	/// A member or reference that knows the type it belongs to.
	/// </summary>
	public interface IExposesDefiningType
	{
		DomTypeReference DefiningType { get; }
	}

	/// <summary>
	/// A Dom object that wraps another one, such as a cast around its operand.
	/// </summary>
	public interface IWrapsOtherObject
	{
		CodeObject WrappedObject { get; }
	}
}
