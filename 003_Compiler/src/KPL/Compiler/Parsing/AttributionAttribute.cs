/*
 * Attaches free-text attribution to assemblies and types; AllowMultiple lets one target carry
 * several, as GrammarHeader and Reduction do.
 */
using System;

namespace KPL.Compiler.Parsing
{
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple=true), Serializable]
	public class AttributionAttribute : Attribute
	{
		private string m_Text;

		public AttributionAttribute(string Text)
		{
			m_Text = Text;
		}

		public string Text
		{
			get { return m_Text; }
			set { m_Text = value; }
		}
	}
}
