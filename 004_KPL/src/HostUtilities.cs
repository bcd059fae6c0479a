internal class HostUtilities {
    internal static System.Collections.CaseInsensitiveComparer NameComparer;
    private HostUtilities() {
    }
    static HostUtilities() {
        NameComparer = new System.Collections.CaseInsensitiveComparer(System.Globalization.CultureInfo.CurrentCulture);
    }
    public static string ResolveFilePath(string fileName) {
        // Only a bare file name is resolved; any name that already carries a directory part is
        // returned unchanged.
        if (System.IO.Path.GetDirectoryName(fileName) != "") {
            return fileName;
        }
        // The existence check runs against the executing assembly's folder, but the returned path
        // is built on the startup path, so the two agree only when the host runs from that folder.
        if (System.IO.File.Exists(System.IO.Path.Combine(GetAppDirectory(), fileName))) {
            return System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, fileName);
        }
        return fileName;
    }
    public static string Capitalize(string text) {
        // The first character is upper-cased and the rest lower-cased, so "hELLO" becomes "Hello".
        // An empty string makes Substring(0, 1) throw.
        return text.Substring(0, 1).ToUpper() + text.Substring(1).ToLower();
    }
    public static string GetTypeShortName(System.Type type) {
        string name = type.Name.ToLower();
        // When a dot is present, everything after the last dot is kept with the dot trimmed off,
        // and the result stays lower-case.
        int dotIndex = name.LastIndexOf(".");
        if (dotIndex != -1) {
            string tail = name.Substring(dotIndex);
            char[] trimChars = new char[1];
            trimChars[0] = '.';
            name = tail.Trim(trimChars);
        }
        return name;
    }
    public static System.Type GetNonArrayType(System.Type type) {
        if (!type.IsArray) {
            return type;
        }
        // The element type is recovered by cutting the type's text at the first bracket, so
        // "System.Int32[]" gives "System.Int32". Type.GetType returns null for a name it cannot
        // resolve.
        string typeName = type.ToString();
        int bracketIndex = typeName.IndexOf("[");
        return System.Type.GetType(typeName.Substring(0, bracketIndex));
    }
    public static string EncodeIdentifier(string text) {
        // Spaces turn into underscores before encoding, so they never reach the numeric branch.
        text = text.Replace(" ", "_");
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        char current;
        for (int index = 0; index < text.Length; index++) {
            current = text[index];
            if (char.IsLetter(current) || current == '.' || current == '_') {
                builder.Append(current);
            } else {
                // Any character other than a letter, '.' or '_' is cast to a byte and written out
                // as "_x" and two hex digits. Characters above 255 lose their high bits in the cast.
                builder.Append("_x").Append(((byte)current).ToString("X2", System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        return builder.ToString();
    }
    public static string GetAppDirectory() {
        string location = System.Reflection.Assembly.GetExecutingAssembly().Location;
        int separatorIndex = location.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
        // The trailing separator is kept, so the result can be joined directly to a file name.
        return location.Substring(0, separatorIndex + 1);
    }
    public static void LogException(System.Exception exception) {
        string[] parts = new string[6];
        parts[0] = "Error in ";
        parts[1] = exception.Source;
        parts[2] = "\r\nMessage: ";
        parts[3] = exception.Message;
        parts[4] = "\r\nFull Details: ";
        parts[5] = exception.ToString();
        LogError(string.Concat(parts));
    }
    public static void LogInformation(string message) {
        // Failures while writing the event log, such as a source that cannot be registered, are
        // swallowed so logging never throws to the caller.
        try {
            using (System.Diagnostics.EventLog eventLog = new System.Diagnostics.EventLog()) {
                eventLog.Source = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                eventLog.WriteEntry(message, System.Diagnostics.EventLogEntryType.Information);
            }
        } catch (System.Exception) {
        }
    }
    public static void LogError(string message) {
        try {
            using (System.Diagnostics.EventLog eventLog = new System.Diagnostics.EventLog()) {
                eventLog.Source = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                eventLog.WriteEntry(message, System.Diagnostics.EventLogEntryType.Error);
            }
        } catch (System.Exception) {
        }
    }
}
