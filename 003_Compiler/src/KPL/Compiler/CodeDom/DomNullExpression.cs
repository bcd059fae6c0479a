/*
 * A CodeSnippetExpression subclass with a single parameterless constructor that fixes its snippet
 * text.
 */
using System;
using System.CodeDom;

using KPL.Compiler;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.CodeDom
{
	[System.Serializable]
	public class DomNullExpression : CodeSnippetExpression
	{
		public DomNullExpression() : base("") {}
	}
}
