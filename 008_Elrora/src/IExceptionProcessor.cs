using System;
using System.Collections;
using System.Collections.Specialized;

namespace Elrora
{
	/// <summary>
	/// Something that takes note of an exception: writes it to the console, a log file and so on.
	/// </summary>
	public interface IExceptionProcessor
	{
		bool Enabled { get; set; }

		bool ProcessException(Exception ex, NameValueCollection additionalInformation, NameValueCollection configSettings, Hashtable state);
	}
}
