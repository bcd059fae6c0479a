using System.Collections.Specialized;
using System.Configuration;

namespace Elrora.Configuration
{
	/// <summary>
	/// Reads the library's settings: from a name/value section such as "Elrora/Common" in the
	/// configuration file, else from appSettings, else the default.
	/// </summary>
	public sealed class ConfigSettings
	{
		private ConfigSettings()
		{
		}

		public static string GetSetting(string name, string defaultValue, string sectionPath)
		{
			string value = null;
			if (sectionPath != null)
			{
				NameValueCollection section = ConfigurationManager.GetSection(sectionPath) as NameValueCollection;
				if (section != null)
					value = section[name];
			}
			if (value == null)
				value = ConfigurationManager.AppSettings[name];
			return value == null ? defaultValue : value;
		}
	}
}
