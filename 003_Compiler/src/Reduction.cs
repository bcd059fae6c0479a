using System;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

[Attribution("(C) 2004-2005 Alex Sample.  All rights reserved"), Attribution("Author: Alex Sample"), Serializable]
internal class Reduction : ISymbolSource
{
	private ISymbolSource[] m_Tokens;
	private ProductionEntry m_Rule;

	private Reduction()
	{
	}

	/// <summary>
	/// The tokens are the symbols on the right-hand side of the rule, in the order they were
	/// reduced.
	/// </summary>
	public Reduction(ProductionEntry Rule, ISymbolSource[] Tokens)
	{
		m_Rule = Rule;
		m_Tokens = Tokens;
	}

	#region Properties

	/// <summary>
	/// Gets or sets the symbol produced by the reduced rule.
	/// </summary>
	public Symbol Symbol
	{
		get { return m_Rule.Symbol; }
		// Setting the symbol changes the shared rule entry through its index, so every reduction
		// using this rule sees the new symbol.
		set { m_Rule.SetSymbolIndex(value.Id); }
	}

	/// <summary>
	/// Gets the tokens that were reduced.
	/// </summary>
	public ISymbolSource[] Tokens
	{
		get { return m_Tokens; }
	}

	/// <summary>
	/// Gets the rule that was applied.
	/// </summary>
	public ProductionEntry Rule
	{
		get { return m_Rule; }
	}

	#endregion

	public override string ToString()
	{
		return "REDUCTION:" + m_Rule.ToString();
	}
}
