using System;
using System.IO;
using System.Runtime.Serialization;

/// <summary>
/// Raised when a grammar file cannot be read.
/// </summary>
[Serializable]
internal class GrammarException : IOException
{
	public GrammarException(string Message) : base(Message)
	{
	}

	public GrammarException(string Message, Exception Inner) : base(Message, Inner)
	{
	}

	protected GrammarException(SerializationInfo Info, StreamingContext Context) : base(Info, Context)
	{
	}
}
