using System;

namespace Velrenor
{
	/// <summary>
	/// Raised with SourceDocument.CompileComplete; the results are the document's CompileErrors and
	/// CompileWarnings.
	/// </summary>
	class CompileEventArgs : EventArgs
	{
	}
}
