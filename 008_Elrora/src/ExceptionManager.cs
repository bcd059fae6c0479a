using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Xml;

namespace Elrora
{
	/// <summary>
	/// Turns exceptions into XML for the exception logs.
	/// </summary>
	public sealed class ExceptionManager
	{
		private ExceptionManager()
		{
		}

		/// <summary>
		/// Appends an Exception element for the exception (type, message, source, stack trace,
		/// time, the additional information and the inner exceptions) to the parent element.
		/// </summary>
		public static XmlElement MakeXmlForException(XmlElement parent, Exception ex, NameValueCollection additionalInformation)
		{
			XmlDocument doc = parent.OwnerDocument;
			XmlElement element = doc.CreateElement("Exception");
			element.SetAttribute("type", ex.GetType().FullName);
			element.SetAttribute("time", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Local));
			AppendText(element, "Message", ex.Message);
			AppendText(element, "Source", ex.Source);
			AppendText(element, "StackTrace", ex.StackTrace);

			if (additionalInformation != null && additionalInformation.Count > 0)
			{
				XmlElement info = doc.CreateElement("AdditionalInformation");
				foreach (string key in additionalInformation.Keys)
				{
					foreach (string value in additionalInformation.GetValues(key))
					{
						XmlElement item = doc.CreateElement("Item");
						item.SetAttribute("name", key);
						item.InnerText = value;
						info.AppendChild(item);
					}
				}
				element.AppendChild(info);
			}

			if (ex.InnerException != null)
				MakeXmlForException(element, ex.InnerException, null);

			parent.AppendChild(element);
			return element;
		}

		private static void AppendText(XmlElement element, string name, string text)
		{
			if (text == null)
				return;
			XmlElement child = element.OwnerDocument.CreateElement(name);
			child.InnerText = text;
			element.AppendChild(child);
		}
	}
}
