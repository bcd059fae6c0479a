/*
 * Writes error text to the Windows event log as an Error entry, with the executing assembly's full
 * name as the event source.
 */
using System;

class ErrorLogger
{
	internal static string GetStartupPath()
	{
		return System.Windows.Forms.Application.StartupPath;
	}

	internal static void LogException(Exception ex)
	{
		LogMessage("Error in " + ex.Source + "\r\nMessage: " + ex.Message + "\r\nFull Details: " + ex.ToString());
	}

	internal static void LogMessage(string Message)
	{
		// Any exception from opening or writing the log is caught and dropped, so logging never
		// throws to its caller.
		try
		{
			using (System.Diagnostics.EventLog EventLog = new System.Diagnostics.EventLog())
			{
				EventLog.Source = System.Reflection.Assembly.GetExecutingAssembly().FullName;

				EventLog.WriteEntry(Message, System.Diagnostics.EventLogEntryType.Error);
			}
		}
		catch (Exception)
		{
			// Trace log should NEVER crash
		}
	}
}
