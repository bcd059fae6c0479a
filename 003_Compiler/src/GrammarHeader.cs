using System;
using KPL.Compiler.Parsing;
using KPL.Compiler.CodeDom;
using System.CodeDom;
using KPL.Compiler.Parsing.Grammar;

[Attribution("Author: Alex Sample"), Attribution("(C) 2004-2005 Alex Sample.  All rights reserved"), Serializable]
internal class GrammarHeader
{
	private string m_Name;
	private string m_Author;
	private bool m_CaseSensitive;
	private string m_Copyright;
	private string m_Description;
	private int m_Version;

	/// <summary>
	/// The private constructor keeps headers from being built without reading a definition.
	/// </summary>
	private GrammarHeader()
	{
	}

	/// <summary>
	/// Fields are read in a fixed order that must match the layout of the grammar definition: four
	/// strings, then a boolean, then a 32-bit version.
	/// </summary>
	internal GrammarHeader(GrammarDefinition Input)
	{
		m_Name = Input.ReadString();
		m_Author = Input.ReadString();
		m_Copyright = Input.ReadString();
		m_Description = Input.ReadString();
		// Case sensitivity is read after all four strings, so moving this line would shift every
		// later field.
		m_CaseSensitive = Input.ReadBoolean();
		m_Version = Input.ReadInt32();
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
	/// Gets the author of the grammar.
	/// </summary>
	public string Author
	{
		get { return m_Author; }
	}

	/// <summary>
	/// Gets whether or not the grammar is case sensitive.
	/// </summary>
	public bool IsCaseSensitive
	{
		get { return m_CaseSensitive; }
	}

	/// <summary>
	/// Gets the copyright text of the grammar.
	/// </summary>
	public string Copyright
	{
		get { return m_Copyright; }
	}

	/// <summary>
	/// Gets the description of the grammar.
	/// </summary>
	public string Description
	{
		get { return m_Description; }
	}

	/// <summary>
	/// Gets the version of the grammar.
	/// </summary>
	public int Version
	{
		get { return m_Version; }
	}

	#endregion
}
