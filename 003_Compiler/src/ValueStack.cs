using System;
using System.Collections.Generic;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;
using KPL.Compiler.CodeDom;
using KPL.Extensibility.Libraries;

[Attribution("Author: Alex Sample"), Attribution("(C) 2004-2005 Alex Sample.  All rights reserved"), Serializable]
internal class ValueStack
{
	/// <summary>
	/// Holds the parser's state sets in last-in, first-out order; Peek and Pop throw when the stack
	/// is empty.
	/// </summary>
	private Stack<ParseStateSet> m_Items;

	public ValueStack()
	{
		m_Items = new Stack<ParseStateSet>();
	}

	#region Properties

	/// <summary>
	/// Gets the number of items on the stack.
	/// </summary>
	public int Count
	{
		get { return m_Items.Count; }
	}

	#endregion

	#region Methods

	/// <summary>
	/// Gets the items on the stack as an array.
	/// </summary>
	public ParseStateSet[] ToArray()
	{
		// The array lists items from top to bottom, so index 0 is the item Peek would return.
		return m_Items.ToArray();
	}

	/// <summary>
	/// Clears the stack.
	/// </summary>
	public void Clear()
	{
		m_Items.Clear();
	}

	/// <summary>
	/// Gets the item on top of the stack.
	/// </summary>
	public ParseStateSet Peek()
	{
		return m_Items.Peek();
	}

	/// <summary>
	/// Gets and removes the item on top of the stack.
	/// </summary>
	public ParseStateSet Pop()
	{
		return m_Items.Pop();
	}

	/// <summary>
	/// Pushes an item onto the stack.
	/// </summary>
	public void Push(ParseStateSet State)
	{
		m_Items.Push(State);
	}

	#endregion
}
