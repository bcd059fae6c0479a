using System;

namespace Elrora
{
	/// <summary>
	/// The exception the library throws. The message is looked up as a resource key and formatted
	/// with the arguments; text that is no key is used as it is.
	/// </summary>
	[Serializable]
	public class ElroraException : Exception
	{
		public ElroraException(string message) :
			base(StaticResourceProvider.CurrentProvider.FormatResourceString(message))
		{
		}

		public ElroraException(string key, params object[] args) :
			base(StaticResourceProvider.CurrentProvider.FormatResourceString(key, args))
		{
		}
	}
}
