/*
 * Supplies user-facing message text and control property values from an XML resource file that the
 * static constructor loads once. Whenever the file, the node or the lookup is missing or fails,
 * the caller's default text is used. Message templates go through string.Format with the caller's
 * tokens, so stored text and defaults use the same {0}-style placeholders.
 */
using System;
using System.Xml;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;

using KPL.Core.Libraries;

/// <summary>
/// A simple collection of string functions for this assembly
/// </summary>
internal class ResourceStrings
{
	#region Resource file support

	static internal XmlDocument resourceDocument = null;

	static ResourceStrings()
	{
		LoadResourceDocument();
	}

	static internal void LoadResourceDocument()
	{
		try
		{
			string Filename = "KPL.Core.Libraries.xml";
			string Filepath = Path.Combine(Application.StartupPath, Filename);
			if(!File.Exists(Filepath))
			{
				// The fallback location is a folder beside the executable, named after it with a
				// .RuntimeFiles suffix. If neither file exists, resourceDocument stays null and
				// every lookup returns its default.
				string Dir = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
				string ResPath = Path.Combine(Application.StartupPath, Dir + ".RuntimeFiles");
				Filepath = Path.Combine(ResPath, Filename);
				if(!File.Exists(Filepath))
					return;
			}
			using(StreamReader sr = File.OpenText(Filepath))
			{
				resourceDocument = new XmlDocument();
				resourceDocument.LoadXml(sr.ReadToEnd());
			}
		}
		catch(Exception e)
		{
			// A file that exists but cannot be read or parsed is fatal: the error is logged, the
			// user is told, and the process exits.
			ErrorLogger.LogException(e);
			MessageBox.Show("The string resource file is invalid.\r\nSee the application event log for more detailed information.\r\n\r\nThis program will not run without this information, and will now exit.", "Velrenor");
			Environment.Exit(0);
		}
	}

	static internal string GetFormattedMessage(string sectionName, string itemName, string defaultItemText, params object[] formatTokens)
	{
		if(resourceDocument == null)
			return string.Format(defaultItemText, formatTokens);

		try
		{
			if(sectionName == null || sectionName.Length == 0)
				throw new ArgumentNullException("Section");

			if(itemName == null || itemName.Length == 0)
				throw new ArgumentNullException("Section");

			// Selects the first String node that matches the section and item names under the
			// Messages element for this module.
			XmlNode Node = resourceDocument.SelectSingleNode("//Messages[@Module='KPL.Core.Libraries']/Section[@Name='" + sectionName + "']/String[@Name='" + itemName + "']");

			if(Node == null)
				return string.Format(defaultItemText, formatTokens);

			return string.Format(Node.InnerText, formatTokens);
		}
		catch(Exception e)
		{
			ErrorLogger.LogException(e);
		}
		return string.Format(defaultItemText, formatTokens);
	}

	static internal string GetMessage(string sectionName, string itemName, string defaultItemText)
	{
		// Without a resource file, {0} in the default text is filled with the marker string. With
		// a resource file, {0} becomes empty.
		if(resourceDocument == null)
			return GetFormattedMessage(sectionName, itemName, defaultItemText, "NO_RESOURCE_FOUND!!!");
		else
			return GetFormattedMessage(sectionName, itemName, defaultItemText, "");
	}

	static internal string GetControlProperty(string hostName, string controlID, string propertyName, string defaultValue)
	{
		try
		{
			// Returns defaultValue when the document, the Control node or its Property child is
			// missing, or when any lookup throws.
			if(resourceDocument == null)
				return defaultValue;

			if(hostName == null || hostName.Length == 0)
				throw new ArgumentNullException("hostName");

			XmlNode root = resourceDocument.SelectSingleNode("//UserInterface[@Module='KPL.Core.Libraries']/Host[@ID='" + hostName + "']/Control[@ID='" + controlID + "']");

			if(root == null)
				return defaultValue;

			XmlNode propertyValueNode = root.SelectSingleNode("Property[@ID='" + propertyName + "']");
			if(propertyValueNode == null)
				return defaultValue;

			return propertyValueNode.InnerText;
		}
		catch(Exception e)
		{
			ErrorLogger.LogException(e);
		}
		return defaultValue;
	}

	#endregion
}
