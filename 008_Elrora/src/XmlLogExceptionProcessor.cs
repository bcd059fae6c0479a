/*
 * Appends each processed exception to an XML log file, rewriting the whole file every time. The
 * file, partition length and stylesheet come from the constructor and can be overridden by the
 * "file", "partition" and "stylesheet" config settings. With a nonzero partition, the newest
 * date-stamped log beside the base name is reused until the partition has elapsed, then a new
 * stamped name is made. A new file gets an XML declaration, an optional stylesheet instruction and
 * an empty Exceptions root; ExceptionManager then adds the exception's XML under that root.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Elrora
{
	/// <summary>
	/// Logs all exceptions to an XML file.
	/// </summary>
	public class XmlLogExceptionProcessor : DefaultExceptionProcessor
	{
		private string _file = null;
		private TimeSpan _partition = TimeSpan.Zero;
		private string _stylesheet = "*";

		public XmlLogExceptionProcessor()
		{
		}

		public XmlLogExceptionProcessor(string file, TimeSpan partition, string stylesheet)
		{
			_file = file;
			_partition = partition;
			_stylesheet = stylesheet;
		}

		public override bool ProcessException(Exception ex, NameValueCollection additionalInformation, NameValueCollection configSettings, Hashtable state)
		{
			string file = _file;
			TimeSpan partition = _partition;

			if (configSettings["file"] != null)
				file = configSettings["file"];

			if (file == null)
				file = "ExceptionLog.xml";

			// Relative paths are taken from the application's base directory; Path.Combine leaves
			// an absolute path as it is.
			file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);

			if (partition != TimeSpan.Zero || configSettings["partition"] != null)
			{
				// The setting is read as an XML duration, such as P7D for seven days.
				if (configSettings["partition"] != null)
					partition = XmlConvert.ToTimeSpan(configSettings["partition"]);

				string latest = null;
				DateTime latestTime = DateTime.MinValue;

				// Go through each matching log file and check the date.
				foreach (string filename in Directory.GetFiles(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + "*.*"))
				{
					try
					{
						string nameStem = Path.GetFileNameWithoutExtension(file);
						string filenameNoExt = Path.GetFileNameWithoutExtension(filename);
						// Takes the ten characters after the stem and its separator, the length of
						// a yyyy-MM-dd stamp; names that are too short or do not parse are skipped
						// by the empty catch.
						string fileTimeStr = filenameNoExt.Substring(nameStem.Length + 1, 10);
						DateTime fileTime = DateTime.ParseExact(fileTimeStr, new string[] { "yyyy-MM-dd", "s" }, CultureInfo.InvariantCulture, DateTimeStyles.None);

						if (fileTime > latestTime)
						{
							latest = filename;
							latestTime = fileTime;
						}
					}
					catch { }
				}

				// For example, with a seven-day partition a log stamped eight days ago is too old,
				// so a new name with the current stamp is built; partitions under a day add the
				// time of day as well.
				if (latest == null || latestTime + partition < DateTime.Now)
				{
					if (partition < TimeSpan.FromDays(1))
					{
						latest = Path.GetFileNameWithoutExtension(file) + DateTime.Now.ToString("-s", CultureInfo.InvariantCulture);
					}
					else
					{
						latest = Path.GetFileNameWithoutExtension(file) + DateTime.Now.ToString("-yyyy-MM-dd", CultureInfo.InvariantCulture);
					}
				}

				file = Path.ChangeExtension(Path.Combine(Path.GetDirectoryName(file), latest), Path.GetExtension(file));
			}

			XmlDocument exceptionDoc = new XmlDocument();
			exceptionDoc.XmlResolver = null;

			if (File.Exists(file))
				exceptionDoc.Load(file);
			else
			{
				exceptionDoc.AppendChild(exceptionDoc.CreateXmlDeclaration("1.0", "UTF-8", null));

				string stylesheet = _stylesheet;

				if (configSettings["stylesheet"] != null)
					stylesheet = configSettings["stylesheet"];
				if (stylesheet != null && stylesheet.Length > 0)
				{
					if (stylesheet == "*")
					{
						// A value of * means a stylesheet named exceptions.xslt next to the log,
						// copied from the embedded resource the first time it is missing.
						stylesheet = Path.Combine(Path.GetDirectoryName(file), "exceptions.xslt");

						if (!File.Exists(stylesheet))
						{
							using (Stream outputStream = new FileStream(stylesheet, FileMode.Create))
							using (Stream inputStream = GetType().Assembly.GetManifestResourceStream(GetType(), "Exceptions.exceptions.xslt"))
							{
								byte[] buffer = new byte[inputStream.Length];
								inputStream.Read(buffer, 0, buffer.Length);
								outputStream.Write(buffer, 0, buffer.Length);
								outputStream.Flush();
								outputStream.Close();
							}
						}
					}

					exceptionDoc.AppendChild(exceptionDoc.CreateProcessingInstruction("xml-stylesheet", string.Format("type=\"text/xsl\" href=\"{0}\"", stylesheet)));
				}

				exceptionDoc.AppendChild(exceptionDoc.CreateElement("Exceptions"));
			}

			ExceptionManager.MakeXmlForException(exceptionDoc.DocumentElement, ex, additionalInformation);

			// UTF8Encoding(false) writes no byte order mark; the document is saved indented by two
			// spaces.
			XmlTextWriter writer = new XmlTextWriter(file, new System.Text.UTF8Encoding(false));
			writer.Formatting = System.Xml.Formatting.Indented;
			writer.Indentation = 2;
			writer.IndentChar = ' ';
			exceptionDoc.Save(writer);
			writer.Flush();
			writer.Close();

			return false;
		}
	}
}
