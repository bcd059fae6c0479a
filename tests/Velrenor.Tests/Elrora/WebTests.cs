/*
 * Exercises the web controls and pages by running them inside a real ASP.NET application domain.
 * Each test calls a WebHost method across the domain boundary. That method builds an HttpContext
 * around a WorkerRequest whose output is a StringWriter, runs a page or control, and returns plain
 * strings for the test to check. A post-back is simulated by giving the worker request a form
 * body, which turns the request into a url-encoded POST. Every request replaces
 * HttpContext.Current, so the tests in this collection run one at a time.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Elrora;
using Elrora.Web.UI;
using Elrora.Web.UI.WebControls;
using Xunit;

namespace Velrenor.Tests.Elrora
{
	[Collection("ElroraWeb")]
	public class WebTests
	{
		// ASP.NET runs in an application domain of its own; the test folder (which holds bin/) is
		// the web application's folder.
		static WebHost host;

		/// <summary>
		/// Created on first use and then reused by every test.
		/// </summary>
		static WebHost Host
		{
			get
			{
				if (host == null)
				{
					// The assembly sits in bin/, so taking the directory twice yields the folder
					// above it, and the application finds its assemblies in bin/.
					string folder = Path.GetDirectoryName(Path.GetDirectoryName(typeof(WebTests).Assembly.Location));
					// CreateApplicationHost returns a proxy to a WebHost living in the new domain,
					// which is why WebHost derives from MarshalByRefObject.
					host = (WebHost)System.Web.Hosting.ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", folder);
				}
				return host;
			}
		}

		[Fact]
		public void ControlsRenderToHtml()
		{
			string html = Host.RenderControls();
			// OnInit set the state to lower-case "ca"; the rendered list is expected to select the
			// CA option.
			Assert.Contains("<option selected=\"selected\" value=\"CA\">California</option>", html);
			Assert.Contains("value=\"10\"", html);
			// The comment text was set with surrounding spaces and a {1} placeholder; it is
			// expected trimmed, with form in place of the placeholder, and form is the form's ID.
			Assert.Contains("<!-- kept in form -->", html);
			Assert.Contains("window.top.location.replace", html);
			Assert.Contains("_autoPrint_Print();", html);
			// The date 2024-02-29 set in OnInit selects 2024 in the year list.
			Assert.Contains("<option selected=\"selected\" value=\"2024\">2024</option>", html);
			// Enter in a text box clicks the event target's button.
			Assert.Contains("id=\"box\" onkeypress=\";if( event.keyCode == 13 ){ go.click();", html);
		}

		[Fact]
		public void ControlsReadPostedValues()
		{
			// The address and the results of two LoadPostData calls on the same posted values,
			// joined into one string.
			Assert.Equal("192.168.1.20 changed, unchanged", Host.PostAddress());
		}

		[Fact]
		public void StateListKeepsItsStatesOnPostBack()
		{
			// The item count after the post-back, then the selected state.
			Assert.Equal("63 TX", Host.PostState("TX"));
		}

		[Fact]
		public void PageContextGivesTitleAndLogicalPath()
		{
			string[] context = Host.PageContextOf("products/list.aspx");
			// The title is the page's file name without its extension.
			Assert.Equal("list", context[0]);
			// The path holds one Folder per level: Home, then one per URL segment, and the page
			// itself last with an absolute URL.
			Assert.Equal("<Path><Folder name=\"Home\" url=\"/\" /><Folder name=\"Products\" url=\"/products\" /><Folder name=\"List\" url=\"http://127.0.0.1/products/list.aspx\" /></Path>", context[1]);
		}

		[Fact]
		public void DownloadPageSendsOnlyFilesOfItsFolder()
		{
			// A unique folder per run keeps runs from seeing each other's files.
			string folder = Path.Combine(Path.GetTempPath(), "elrora-dl-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "report.txt"), "the report");
			// The file sits one level above the download folder, so "../secret.txt" names a real
			// file outside it.
			File.WriteAllText(Path.Combine(Path.GetTempPath(), "secret.txt"), "secret");
			Assert.Equal("application/octet-stream attachment;filename=\"report.txt\" the report", Host.Download(folder + "/", "file=report.txt", true));
			Assert.Contains("does not exist in the downloads folder", Host.Download(folder + "/", "file=../secret.txt", true));
			// With downloads not allowed, even a file that exists is refused.
			Assert.Equal("You are not allowed to download the file.", Host.Download(folder + "/", "file=report.txt", false));
			Directory.Delete(folder, true);
		}
	}

	// HttpContext.Current is shared: the web tests run one at a time.
	[CollectionDefinition("ElroraWeb", DisableParallelization = true)]
	public class ElroraWebCollection { }

	/// <summary>
	/// Puts every control under test in one form, together with a TextBox and a Button, so
	/// RenderControls can check all their markup in a single request.
	/// </summary>
	public class ControlsPage : Page
	{
		public USState State = new USState();
		public DateDdl Date = new DateDdl();
		public IPAddress Address = new IPAddress();
		public DesignComment Comment = new DesignComment();
		public FrameBuster Buster = new FrameBuster();
		public AutoPrint Print = new AutoPrint();
		public EventTarget Target = new EventTarget();

		protected override void OnInit(EventArgs e)
		{
			HtmlForm form = new HtmlForm();
			form.ID = "form";
			Controls.Add(form);
			State.ID = "state";
			Address.ID = "ip";
			Address.Address = "10.0.0.7";
			Comment.ID = "note";
			Comment.Text = "  kept in {1}  ";
			Comment.Output = true;
			System.Web.UI.WebControls.TextBox box = new System.Web.UI.WebControls.TextBox();
			box.ID = "box";
			System.Web.UI.WebControls.Button go = new System.Web.UI.WebControls.Button();
			go.ID = "go";
			// The target is the button's ID; the test expects Enter in the box to call go.click().
			Target.DefaultTarget = "go";
			foreach (Control control in new Control[] { State, Date, Address, Comment, Buster, Print, box, go, Target })
				form.Controls.Add(control);
			base.OnInit(e);
			State.State = "ca";
			Date.Date = new DateTime(2024, 2, 29);
		}
	}

	/// <summary>
	/// Built twice by PostState, so the second instance has the same control tree that the first
	/// one's view state was saved from.
	/// </summary>
	public class StatePage : Page
	{
		public USState State = new USState();

		protected override void OnInit(EventArgs e)
		{
			HtmlForm form = new HtmlForm();
			Controls.Add(form);
			State.ID = "state";
			form.Controls.Add(State);
			base.OnInit(e);
		}
	}

	// Runs the pages inside the ASP.NET application domain.
	public class WebHost : MarshalByRefObject
	{
		// The request of a page, whose response (files sent too) goes to the output.
		class WorkerRequest : System.Web.Hosting.SimpleWorkerRequest
		{
			TextWriter output;
			byte[] body;

			// With a body the request is a form posted back.
			public WorkerRequest(string page, string query, TextWriter output, string body) : base(page, query, output)
			{
				this.output = output;
				// A null body means a plain GET with no entity body.
				this.body = body == null ? null : Encoding.ASCII.GetBytes(body);
			}

			public override string GetHttpVerbName()
			{
				return body == null ? base.GetHttpVerbName() : "POST";
			}

			public override string GetKnownRequestHeader(int index)
			{
				// ASP.NET fills Request.Form only for this content type. The length is the byte
				// count of the ASCII-encoded body.
				if (body != null && index == HeaderContentType)
					return "application/x-www-form-urlencoded";
				if (body != null && index == HeaderContentLength)
					return body.Length.ToString();
				return base.GetKnownRequestHeader(index);
			}

			public override byte[] GetPreloadedEntityBody()
			{
				return body;
			}

			public override void SendResponseFromFile(string filename, long offset, long length)
			{
				// A negative length means "to the end of the file", worked out from the file's
				// size minus the offset.
				output.Write(File.ReadAllText(filename).Substring((int)offset, length < 0 ? (int)(new FileInfo(filename).Length - offset) : (int)length));
			}
		}

		/// <summary>
		/// Each call replaces HttpContext.Current. The caller reads the page's output from the
		/// returned writer.
		/// </summary>
		static StringWriter StartRequest(string page, string query, string body = null)
		{
			StringWriter output = new StringWriter();
			HttpContext.Current = new HttpContext(new WorkerRequest(page, query, output, body));
			return output;
		}

		public string RenderControls()
		{
			StringWriter output = StartRequest("Default.aspx", "");
			ControlsPage page = new ControlsPage();
			page.ProcessRequest(HttpContext.Current);
			// Without the flush, buffered output would not yet be in the StringWriter.
			HttpContext.Current.Response.Flush();
			return output.ToString();
		}

		// Renders the state list, then posts it back with its view state and a state chosen.
		public string PostState(string state)
		{
			StringWriter output = StartRequest("Default.aspx", "");
			new StatePage().ProcessRequest(HttpContext.Current);
			HttpContext.Current.Response.Flush();
			// Pulls the value of the hidden view-state field out of the rendered markup. If no
			// field matches, the value is an empty string.
			string viewState = Regex.Match(output.ToString(), "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value;
			// "state" matches the list's ID, so the list reads its posted value from this field.
			StartRequest("Default.aspx", "", "__VIEWSTATE=" + HttpUtility.UrlEncode(viewState) + "&state=" + state);
			StatePage page = new StatePage();
			page.ProcessRequest(HttpContext.Current);
			return page.State.Items.Count + " " + page.State.State;
		}

		public string PostAddress()
		{
			// Sets HttpContext.Current even though the control is not placed on a page.
			StartRequest("Default.aspx", "");
			IPAddress address = new IPAddress();
			address.Address = "10.0.0.7";
			IPostBackDataHandler handler = address;
			NameValueCollection posted = new NameValueCollection();
			// The first box posts under the control's ID and the others under the ID with 2, 3 and
			// 4 appended.
			posted["ip"] = "192";
			posted["ip2"] = "168";
			posted["ip3"] = "1";
			posted["ip4"] = "20";
			bool changed = handler.LoadPostData("ip", posted);
			string result = address.Address + (changed ? " changed" : " unchanged");
			return result + (handler.LoadPostData("ip", posted) ? ", changed" : ", unchanged");
		}

		public string[] PageContextOf(string page)
		{
			StartRequest(page, "");
			PageContext context = PageContext.Context;
			return new string[] { context.Title, context.Path };
		}

		public string Download(string folder, string query, bool allowed)
		{
			StringWriter output = StartRequest("Download.aspx", query);
			DownloadPage page = new DownloadPage();
			page.DownloadFolder = folder;
			page.DownloadAllowed = allowed;
			try
			{
				page.ProcessRequest(HttpContext.Current);
			}
			catch (Exception e)
			{
				return e.GetBaseException().Message;
			}
			HttpResponse response = HttpContext.Current.Response;
			response.Flush();
			return response.ContentType + " " + response.Headers["Content-disposition"] + " " + output.ToString();
		}
	}
}
