using System;
using System.Globalization;
using System.Resources;

namespace Elrora
{
	/// <summary>
	/// Gives the library's own strings (unit names, error messages) from the embedded
	/// StaticResources table, in the current UI culture.
	/// </summary>
	public class StaticResourceProvider
	{
		private static StaticResourceProvider _currentProvider = new StaticResourceProvider();
		private ResourceManager _resources = new ResourceManager("Elrora.StaticResources", typeof(StaticResourceProvider).Assembly);

		public static StaticResourceProvider CurrentProvider
		{
			get { return _currentProvider; }
			set { _currentProvider = value; }
		}

		/// <summary>
		/// Returns the string for the key, or null when there is none.
		/// </summary>
		public virtual string GetString(string key)
		{
			return _resources.GetString(key, CultureInfo.CurrentUICulture);
		}

		/// <summary>
		/// Formats the string for the key with the arguments; a key with no string is formatted
		/// itself.
		/// </summary>
		public string FormatResourceString(string key, params object[] args)
		{
			string format = GetString(key);
			if (format == null)
				format = key;
			if (args == null || args.Length == 0)
				return format;
			return string.Format(CultureInfo.CurrentCulture, format, args);
		}
	}
}
