using System;
using System.Diagnostics;
using System.IO;

namespace Velrenor
{
    /// <summary>
    /// Writes the IDE's errors to Velrenor.log in the data folder (and to the trace listeners).
    /// Logging never throws.
    /// </summary>
    static class Logging
    {
        public static void LogError(Exception ex)
        {
            LogErrorMessage(ex.ToString());
        }

        public static void LogErrorMessage(string message)
        {
            string entry = DateTime.Now.ToString("s") + " " + message;
            Trace.WriteLine(entry);
            try
            {
                lock (typeof(Logging))
                {
                    string folder = Globals.DataFolder ?? Path.GetTempPath();
                    File.AppendAllText(Path.Combine(folder, "Velrenor.log"), entry + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
