/*
 * Holds one parameter's documentation text together with its reflected ParameterInfo.
 */
using System;
using System.Reflection;

namespace KPL.Extensibility.Libraries
{
	public class ParameterSummary
	{
		internal string ParameterName;
		internal string SummaryText;
		internal ParameterInfo DefinitionInfo;

		private ParameterSummary() { }

		internal ParameterSummary(string name, string summary, ParameterInfo definition)
		{
			ParameterName = name;
			// Strips surrounding whitespace and line breaks, so "\n    the count\n  " becomes "the
			// count".
			SummaryText = summary.Trim(new char[] {'\r', '\n', '\t', ' '});
			DefinitionInfo = definition;
		}

		public string Name
		{ get { return ParameterName; } }

		public string Summary
		{ get { return SummaryText; } }

		public ParameterInfo Definition
		{ get { return DefinitionInfo; } }

		public override string ToString()
		{
			// Shows the reflected parameter signature, not the summary text.
			return DefinitionInfo.ToString();
		}
	}
}
