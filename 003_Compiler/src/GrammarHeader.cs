using System;
using KPL.Compiler.Parsing;
using KPL.Compiler.CodeDom;
using System.CodeDom;
using KPL.Compiler.Parsing.Grammar;

[Attribution("Author: Alex Sample"), Attribution("(C) 2004-2005 Alex Sample.  All rights reserved"), Serializable]
internal class GrammarHeader
{
	private string m_Name;
	private string m_Version;
	private bool m_CaseSensitive;
	private string m_Author;
	private string m_About;
	private int m_StartSymbolIndex;

	/// <summary>
	/// The private constructor keeps headers from being built without reading a definition.
	/// </summary>
	private GrammarHeader()
	{
	}

	/// <summary>
	/// Fields are read in a fixed order that must match the layout of the 'P' record: four strings
	/// (name, version, author, about), then a boolean (case sensitive), then a 32-bit start symbol
	/// index.
	/// </summary>
	internal GrammarHeader(GrammarDefinition Input)
	{
		m_Name = Input.ReadString();
		m_Version = Input.ReadString();
		m_Author = Input.ReadString();
		m_About = Input.ReadString();
		// Case sensitivity is read after all four strings, so moving this line would shift every
		// later field.
		m_CaseSensitive = Input.ReadBoolean();
		m_StartSymbolIndex = Input.ReadInt32();
	}

	#region Properties

	/// <summary>
	/// Gets the name of the grammar.
	/// </summary>
	public string Name
	{
		get { return m_Name; }
	}

	/// <summary>
	/// Gets the version text of the grammar.
	/// </summary>
	public string Version
	{
		get { return m_Version; }
	}

	/// <summary>
	/// Gets whether or not the grammar is case sensitive.
	/// </summary>
	public bool IsCaseSensitive
	{
		get { return m_CaseSensitive; }
	}

	/// <summary>
	/// Gets the author of the grammar.
	/// </summary>
	public string Author
	{
		get { return m_Author; }
	}

	/// <summary>
	/// Gets the description ("About") of the grammar.
	/// </summary>
	public string About
	{
		get { return m_About; }
	}

	/// <summary>
	/// Gets the index of the grammar's start symbol.
	/// </summary>
	public int StartSymbolIndex
	{
		get { return m_StartSymbolIndex; }
	}

	#endregion
}
