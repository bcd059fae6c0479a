// Stand-in for the update web service (UpdateCheckService.asmx), which can't be had: it answers the
// SOAP CheckForUpdates call of the IDE's proxy (006 VelrenorUpdateService.cs) on 127.0.0.1, for tests.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace VelrenorUpdateServer
{
	/// <summary>
	/// Serves http://127.0.0.1:port/ from construction until Stop(). The answer always holds the
	/// message of the day, and an update message when the request's product version is older
	/// than the latest version.
	/// </summary>
	public class UpdateCheckServer
	{
		private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
		private static readonly XNamespace Service = "http://www.velrenor.example/";

		private readonly HttpListener listener = new HttpListener();
		private readonly Version latestVersion;
		private readonly string motd;

		public UpdateCheckServer(int port, string latestVersion, string motd)
		{
			this.latestVersion = new Version(latestVersion);
			this.motd = motd;
			this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			this.listener.Start();
			new Thread(this.Serve) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			this.listener.Close();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = this.listener.GetContext();
				}
				catch (Exception)
				{
					// The listener was stopped.
					return;
				}
				try
				{
					byte[] body = Encoding.UTF8.GetBytes(this.Answer(XDocument.Load(context.Request.InputStream)));
					context.Response.ContentType = "text/xml; charset=utf-8";
					context.Response.OutputStream.Write(body, 0, body.Length);
				}
				catch (Exception)
				{
					// Not a CheckForUpdates call.
					context.Response.StatusCode = 500;
				}
				context.Response.Close();
			}
		}

		/// <summary>
		/// The SOAP answer to a CheckForUpdates envelope, whose "request" parameter is the IDE's
		/// request XML: request/product/version.
		/// </summary>
		private string Answer(XDocument envelope)
		{
			XDocument request = XDocument.Parse(envelope.Descendants(Service + "request").First().Value);
			Version version = new Version(request.Root.Element("product").Element("version").Value);
			// The message of the day is markup (<b>, <i>), kept as elements for the IDE's InnerXml.
			XElement result = new XElement("response", XElement.Parse("<motd>" + this.motd + "</motd>"));
			if (version < this.latestVersion)
			{
				result.Add(new XElement("update", new XElement("message",
					"Velrenor " + this.latestVersion + " is available (you have " + version + ").")));
			}
			return new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
				new XElement(Soap + "Body",
					new XElement(Service + "CheckForUpdatesResponse",
						new XElement(Service + "CheckForUpdatesResult", result.ToString(SaveOptions.DisableFormatting)))))).ToString();
		}
	}
}
