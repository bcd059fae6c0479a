/*
 * Static helpers for the assembly's directory, case-insensitive comparison, identifier encoding
 * and event log error reporting.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

/// <summary>
/// Shared helper functions.
/// </summary>
[Serializable]
internal class Utilities
{
	private static CaseInsensitiveComparer comparer;

	private Utilities()
	{
	}

	static Utilities()
	{
		// Uses the culture that is current when the type is first initialized.
		comparer = new CaseInsensitiveComparer(CultureInfo.CurrentCulture);
	}

	/// <summary>
	/// Gets the directory of the executing assembly, with a trailing separator.
	/// </summary>
	public static string GetAppDirectory()
	{
		string location = Assembly.GetExecutingAssembly().Location;
		int index = location.LastIndexOf(Path.DirectorySeparatorChar);
		// Keeps the trailing separator; a path with no separator gives an empty string, since
		// LastIndexOf returns -1.
		return location.Substring(0, index + 1);
	}

	public static int CompareCaseInsensitive(object left, object right)
	{
		return comparer.Compare(left, right);
	}

	/// <summary>
	/// Turns a name into a valid identifier.
	/// </summary>
	public static string EncodeIdentifier(string name)
	{
		name = name.Replace(" ", "_");
		StringBuilder result = new StringBuilder();
		foreach (char ch in name)
		{
			if (char.IsLetter(ch) || ch == '.' || ch == '_')
			{
				result.Append(ch);
			}
			else
			{
				// Characters other than letters, '.' and '_' become _x plus two hex digits of the
				// character cast to byte; for example "a 1" becomes "a__x31".
				result.Append("_x").Append(((byte)ch).ToString("X2", CultureInfo.InvariantCulture));
			}
		}
		return result.ToString();
	}

	public static void LogException(Exception ex)
	{
		WriteEventLog("Error in " + ex.Source
			+ "\r\nMessage: " + ex.Message
			+ "\r\nFull Details: " + ex.ToString());
	}

	public static void WriteEventLog(string message)
	{
		// Any failure to write the entry is swallowed, so logging never throws.
		try
		{
			using (EventLog log = new EventLog())
			{
				log.Source = Assembly.GetExecutingAssembly().FullName;
				log.WriteEntry(message, EventLogEntryType.Error);
			}
		}
		catch (Exception)
		{
		}
	}
}
