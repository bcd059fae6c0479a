using ActiproSoftware.SyntaxEditor;

namespace Velrenor
{
	/// <summary>
	/// A syntax error of the background parse as the editor shows it: its message and the
	/// indicator that marks it in the text (the indicator moves with edits).
	/// </summary>
	class ErrorInformation
	{
		public readonly string Message;
		public readonly SpanIndicator Indicator;

		public ErrorInformation(string message, SpanIndicator indicator)
		{
			Message = message;
			Indicator = indicator;
		}
	}
}
