/*
 * Holds per-request page metadata such as the title, suffix, keywords and head contents, and
 * builds an XML breadcrumb for the current URL. An instance created with a request context stores
 * itself in HttpContext.Items under "PageContext". The static Context property and FromHttpContext
 * then hand back that same object for the rest of the request. Path providers form a linked chain
 * with the newest at the front. Path compiles the breadcrumb once through the front provider, or
 * through a DefaultLogicalPathProvider when none is registered, and caches the result.
 */
using System.ComponentModel;
using System.Drawing;
using Elrora.Data.Persistence;
using Elrora.Web.UI;
using System.IO;
using System.Collections.Specialized;
using System.Security;
using System.Security.Permissions;
using System.Web;
using System.Xml;
using System.Web.SessionState;

namespace Elrora.Web.UI
{
	/// <summary>
	/// Provides information about the current page context.
	/// </summary>
	[ToolboxBitmap(typeof(PageContext), "Design.PageContext.bmp")]
	public class PageContext : System.ComponentModel.Component
	{
		#region Variable Declaration

		/// <summary>
		/// The request this instance belongs to. When it is null, no defaults are loaded, the
		/// instance is not stored, and Path returns a fixed string.
		/// </summary>
		private System.Web.HttpContext _httpContext = null;

		private string _title = "";
		private string _titleSuffix = "";
		private string _subTitle = "";
		/// <summary>
		/// Cached breadcrumb XML; null means Path rebuilds it on its next read.
		/// </summary>
		private string _path = null;
		private int _timeOffset = 0;
		private ILogicalPathProvider _pathProvider = null;
		private NameValueCollection _properties = new NameValueCollection();
		private NameValueCollection _headContents = new NameValueCollection();
		private string _keywords = null;
		private string _description = null;
		#endregion


		#region Constructors/Destructors

		public PageContext()
		{
			_httpContext = HttpContext.Current;
			InitContext();
		}


		protected PageContext( HttpContext context)
		{
			_httpContext = context;
			InitContext();
		}
		#endregion


		#region Static Properties

		/// <summary>
		/// Inside a request, a newly created instance stores itself, so later reads return it.
		/// Outside a request, every read yields a fresh, unstored object.
		/// </summary>
		public static PageContext Context
		{
			get
			{
				PageContext context = null;
				if ( HttpContext.Current != null)
					context = (PageContext)HttpContext.Current.Items["PageContext"];
				if ( context == null)
					context = new PageContext();
				return context;
			}
			set
			{
				// Outside a request the assignment is dropped.
				if ( HttpContext.Current != null)
					HttpContext.Current.Items["PageContext"] = value;
			}
		}


		public static bool ContextCreated
		{
			get
			{
				// Reading Context inside a request creates and stores an instance, so it makes
				// this property true as a side effect.
				return HttpContext.Current != null && HttpContext.Current.Items["PageContext"] != null;
			}
		}
		#endregion


		#region Core Properties

		[Description("The title of the page.")]
		[Category("Appearance")]
		[DefaultValue("")]
		[Bindable(true)]
		public virtual string Title
		{
			get { return _title; }
			set
			{
				// Null is stored as an empty string, so Title never returns null.
				if ( value == null)
					value = "";
				_title = value;
			}
		}


		[Description("The title of the page.")]
		[Category("Appearance")]
		[DefaultValue("")]
		[Bindable(true)]
		public virtual string SubTitle
		{
			get { return _subTitle; }
			set { _subTitle = value; }
		}


		[Description("Text to appear after the title separated by a hyphen. This is usually the application name.")]
		[Category("Appearance")]
		[DefaultValue("")]
		[Bindable(true)]
		public virtual string TitleSuffix
		{
			get { return _titleSuffix; }
			set { _titleSuffix = value; }
		}


		[Browsable(false)]
		[DefaultValue(0)]
		public virtual int TimeOffset
		{
			get { return _timeOffset; }
			set { _timeOffset = value; }
		}
		#endregion


		#region Secondary Properties

		[Browsable(false)]
		[Bindable(false)]
		public virtual string Path
		{
			get
			{
				// The breadcrumb is built on the first read and reused afterwards.
				// DefaultLogicalPathProvider takes the last breadcrumb name from
				// PageContext.Context.Title, so the title must be set before Path is first read.
				if ( _path == null)
					_path = CompileLogicalPath();
				return _path;
			}
		}


		[Browsable(false)]
		public NameValueCollection HeadContents
		{
			get { return _headContents; }
		}


		[Description("Comma separated list of keywords for the page.")]
		public string Keywords
		{
			get { return _keywords; }
			set { _keywords = value; }
		}


		[Description("The description of the page.")]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}
		#endregion


		#region Core Objects

		protected HttpContext HttpContext
		{
			get { return _httpContext; }
		}


		protected HttpRequest Request
		{
			get { return HttpContext.Request;}
		}


		protected HttpSessionState Session
		{
			get { return HttpContext.Session;}
		}


		protected HttpResponse Response
		{
			get { return HttpContext.Response;}
		}


		protected HttpServerUtility Server
		{
			get { return HttpContext.Server;}
		}


		protected HttpApplicationState Application
		{
			get { return HttpContext.Application;}
		}


		protected System.Web.Caching.Cache Cache
		{
			get { return HttpContext.Cache;}
		}


		protected HttpBrowserCapabilities Browser
		{
			get { return HttpContext.Request.Browser; }
		}
		#endregion


		#region Static Contructors

		public static PageContext FromHttpContext( HttpContext context)
		{
			// With a null context, or none stored yet, a new instance is returned; for a non-null
			// context, that instance stores itself through InitContext.
			if ( context != null && context.Items["PageContext"] != null)
				return context.Items["PageContext"] as PageContext;
			return new PageContext( context);
		}
		#endregion


		#region Core Methods

		protected virtual void InitContext()
		{
			if ( this.HttpContext != null)
			{
				// The suffix comes from the TitleSuffix setting, falling back to the application
				// name. The title defaults to the requested file name without its extension, e.g.
				// "/docs/report.aspx" gives "report".
				this._titleSuffix = Elrora.Configuration.ConfigSettings.GetSetting("TitleSuffix", GlobalSettings.ApplicationName, "Elrora/Web");
				this._title = System.IO.Path.GetFileNameWithoutExtension( this.HttpContext.Request.Path);
				HttpContext.Items["PageContext"] = this;
			}
		}


		/// <summary>
		/// Adds the provider to the front chain of providers.
		/// </summary>
		public void RegisterPathProvider( ILogicalPathProvider provider)
		{
			// The new provider links to the previous front provider and takes its place. The
			// cached path is dropped so the next read of Path goes through the new provider.
			provider.ChainProvider = this._pathProvider;
			this._pathProvider = provider;
			this._path = null;
		}


		/// <summary>
		/// Removes all providers from the collection (restoring the default provider).
		/// </summary>
		public void ClearPathProviders()
		{
			this._pathProvider = null;
		}


		private string CompileLogicalPath()
		{
			if ( HttpContext != null)
			{
				StringWriter sw = new StringWriter();
				XmlTextWriter xw = new XmlTextWriter( sw);

				xw.WriteStartElement("Path");
				// Only the front provider is called, with the full request URL and an empty base
				// URL; whether the rest of the chain is used depends on that provider.
				if ( this._pathProvider == null)
				{
					DefaultLogicalPathProvider provider = new DefaultLogicalPathProvider();
					provider.AppendLogicalPath( xw, System.Web.HttpContext.Current.Request.Url.ToString(), "");
				}
				else
					_pathProvider.AppendLogicalPath( xw, System.Web.HttpContext.Current.Request.Url.ToString(), "");
				xw.WriteEndElement();
				return sw.ToString();
			}
			return "<Path /></>";
		}
		#endregion
	}
}
