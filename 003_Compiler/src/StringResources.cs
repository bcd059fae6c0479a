using System;

using RENROVEL.Localization;

/// <summary>
/// The compiler's texts: the localized text for the component and key, or the default text, with
/// the arguments put in.
/// </summary>
internal static class StringResources
{
	public static string GetString(string Component, string Key, string DefaultValue, params object[] Args)
	{
		string text = Strings.GetString(Component, Key, DefaultValue);
		if (Args == null || Args.Length == 0)
		{
			return text;
		}
		return string.Format(text, Args);
	}
}
