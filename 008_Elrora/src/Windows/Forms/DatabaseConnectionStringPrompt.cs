/*
 * Lets the user build or edit an OLE DB connection string in the Windows Data Link dialog, which
 * is reached through the COM ProgIDs "DataLinks" and "ADODB.Connection". With a non-blank string,
 * an ADO connection object is filled in and passed to PromptEdit; with a null or blank string,
 * PromptNew builds a new one. A cancelled dialog returns null. When the code added a SQLOLEDB
 * provider itself, or the dialog started blank, that provider entry is removed from the returned
 * string.
 */
using System;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Globalization;

namespace Elrora.Windows.Forms {
	public class DatabaseConnectionStringPrompt {

		public DatabaseConnectionStringPrompt() {
		}

		public static string ShowDialog(IWin32Window owner, string connectionString) {
			// Passing true makes these lookups throw if either COM class is not registered, rather
			// than returning null.
			Type dataLinksType = Type.GetTypeFromProgID("DataLinks", true);
			Type connectionType = Type.GetTypeFromProgID("ADODB.Connection", true);

			object dataLinks = Activator.CreateInstance(dataLinksType);

			bool createdProvider = false;
			if (connectionString != null && connectionString.Trim().Length > 0) {
				// The check ignores case. A string such as "Data Source=x" becomes
				// "Provider=SQLOLEDB;Data Source=x", because the dialog needs a provider to open.
				if (connectionString.ToLower(CultureInfo.InvariantCulture).IndexOf("provider") == -1) {
					connectionString = "Provider=SQLOLEDB;" + connectionString;
					createdProvider = true;
				}
				object connection = Activator.CreateInstance(connectionType);
				connectionType.InvokeMember("ConnectionString", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreReturn | System.Reflection.BindingFlags.SetProperty, null, connection, new object[] { connectionString });
				object accepted = dataLinksType.InvokeMember("PromptEdit", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, dataLinks, new object[] {connection});
				// PromptEdit returns a boolean that is true only when the user confirms. Any other
				// result is taken as a cancel.
				if (accepted != null && (bool)accepted == true) { 
					connectionString = connectionType.InvokeMember("ConnectionString", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, connection, new object[] {}) as string;
				}
				else {
					return null;
				}
			}
			else {
				createdProvider = true;
				// PromptNew returns a new connection object, or null if the user cancels.
				object connection = dataLinksType.InvokeMember("PromptNew", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, dataLinks, new object[] {} );
				if (connection != null) {
					connectionString = connectionType.InvokeMember("ConnectionString", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, connection, new object[] {}) as string;
				}
				else {
					return null;
				}
			}
			// This removes the text from "Provider=SQLOLEDB" up to, but not including, the next
			// ';', or to the end of the string. For example, "Provider=SQLOLEDB;Data Source=x"
			// becomes ";Data Source=x".
			if (createdProvider && connectionString.IndexOf("Provider=SQLOLEDB") != -1) {
				int start = connectionString.IndexOf("Provider=SQLOLEDB");
				int end = connectionString.IndexOf(';', start);
				if (end == -1) {
					end = connectionString.Length;
				}
				connectionString = connectionString.Substring(0, start) + connectionString.Substring(end);
			}
			return connectionString;
		}
	}
}
