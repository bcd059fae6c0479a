/*
 * Serves a file from a configured download folder as a browser attachment, doing all the work
 * during page initialization. File builds the full file name from the folder and either the
 * request's path info or its "file" parameter, and keeps it for the rest of the request. OnInit
 * checks DownloadAllowed and checks that the file lies inside the folder. It then resolves the
 * MIME type through the application cache or the registry, raises Download, and writes the file to
 * the response.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using Microsoft.Win32;
using Elrora;
using Elrora.Components;
using Elrora.Configuration;


namespace Elrora.Web.UI
{
	/// <summary>
	/// Provides the base page for downloading a file from a download folder, which may reside outside the web directory.
	/// </summary>
	public class DownloadPage : Page
	{

		#region Events

		[Description("Fired before the file is sent to the browser.")]
		public event EventHandler Download;

		protected virtual void OnDownload( EventArgs e)
		{
			if ( Download != null) Download( this, e);
		}
		#endregion


		/// <summary>
		/// DownloadAllowed and IsProtected unbox their view state entries, so both are seeded here;
		/// an unset entry would make their getters throw.
		/// </summary>
		public DownloadPage()
		{
			this.DownloadAllowed = true;
			this.IsProtected = false;
		}



		#region Core Properties

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string File
		{
			get
			{
				// The name is worked out once per request and stored in Context.Items; in design
				// mode nothing is computed and null is returned.
				string fileName = Context.Items["File"] as string;
				if ( fileName == null && ( Site == null || !Site.DesignMode))
				{
					// The folder and the requested name are joined with no separator, so the
					// folder must end with one. Example: folder "D:\files\" with path info
					// "/a.pdf" gives "D:\files\a.pdf". With no path info, the "file" query or form
					// value is used instead.
					fileName = string.Format( "{0}{1}", this.IsProtected ? this.ProtectedDownloadFolder : this.DownloadFolder, this.Request.PathInfo == "" ? WebUtility.GetQueryOrForm("file", "") : this.Request.PathInfo.Substring(1));
					Context.Items["File"] = fileName;
				}
				return fileName;
			}
		}


		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string FileName
		{
			get
			{
				return Path.GetFileName( this.File);
			}
		}


		public static string DefaultDownloadFolder
		{
			get
			{
				// Configuration is read again on every call; a missing or unresolvable setting
				// yields null, which makes OnInit reject every download from this folder.
				string path = ConfigSettings.GetSetting("DownloadFolder", null, "Elrora/Common");
				path = FileUtility.ResolvePath(path);
				if ( path != null)
					return FileUtility.AssureIsPath(path);
				return null;
			}
		}
		
		
		public static string DefaultProtectedDownloadFolder
		{
			get
			{
				string path = ConfigSettings.GetSetting("ProtectedDownloadFolder", null, "Elrora/Common");
				path = FileUtility.ResolvePath(path);
				if ( path != null)
					return FileUtility.AssureIsPath(path);
				return null;
			}
		}


		public string DownloadFolder
		{
			get 
			{
				// A folder set on the page through view state takes precedence over the configured
				// default.
				if ( this.ViewState["DownloadFolder"] == null)
					return DefaultDownloadFolder;
				return this.ViewState["DownloadFolder"] as String; 
			}
			set	{ this.ViewState["DownloadFolder"] = value; }
		}


		public string ProtectedDownloadFolder
		{
			get 
			{
				if ( this.ViewState["ProtectedDownloadFolder"] == null)
					return DefaultProtectedDownloadFolder;
				return this.ViewState["ProtectedDownloadFolder"] as string; 
			}
			set { this.ViewState["ProtectedDownloadFolder"] = value; }
		}


		[Description("Indicates if the download should proceed.")]
		[Category("Behavior")]
		public virtual bool DownloadAllowed
		{
			get { return (bool)this.ViewState["DownloadAllowed"]; }
			set { this.ViewState["DownloadAllowed"] = value; }
		}
		
		
		[Browsable(false)]
		public virtual bool IsProtected
		{
			get { return (bool)this.ViewState["IsProtected"]; }
			set { this.ViewState["IsProtected"] = value; }
		}
		#endregion


		protected override void OnInit( EventArgs e)
		{
			base.OnInit (e);
			
			if ( Site == null || !Site.DesignMode)
			{
				// When DownloadAllowed is false, which a subclass can decide by overriding it, an
				// ElroraException is thrown and nothing is written.
				if ( this.DownloadAllowed)
				{
					string fileName = this.File;
					string targetFile = Path.GetFileName( fileName);
					// The extension keeps its dot, e.g. ".pdf", and serves as both the MIME cache
					// key suffix and the registry key name.
					string extension = Path.GetExtension( fileName);

					// determine the content type of the file
					string contentType = Cache[GlobalSettings.CachePrefix + "Mime" + extension] as string;
			
					// validate file
					string folder = this.IsProtected ? this.ProtectedDownloadFolder : this.DownloadFolder;
					// This rejects an empty name, a missing file, or a full path outside the
					// folder; full paths fold away ".." parts before the prefix test. With no
					// folder configured, every file is rejected.
					if ( targetFile == "" || !System.IO.File.Exists(fileName)
						|| folder == null || !Path.GetFullPath(fileName).StartsWith(Path.GetFullPath(folder), StringComparison.OrdinalIgnoreCase))
						throw new System.ApplicationException("The file '" + targetFile + "' does not exist in the downloads folder.");

					// set MIME type
					if ( contentType == null)
					{
						// The registry is consulted only on a cache miss. The result, including
						// the octet-stream fallback, is cached, so later requests for the same
						// extension skip the registry.
						RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension);

						// determine the registered type
						if ( key != null)
						{
							object registeredType = key.GetValue("Content Type");
							if ( registeredType != null)
								contentType = registeredType.ToString();
							else
								contentType = "application/octet-stream";
						}
						else
							contentType = "application/octet-stream";
						Cache[GlobalSettings.CachePrefix + "Mime" + extension] = contentType;
					}

					// give users a chance to do something
					OnDownload(EventArgs.Empty);
				
					// send file to download agent
					Response.Clear();
					// The response buffer is cleared before the headers are set, so only the file
					// bytes follow them; Last-Modified is taken from the file's write time.
					Response.Cache.SetLastModified( System.IO.File.GetLastWriteTime(fileName));
					Response.AppendHeader("Content-disposition", string.Format("attachment;filename=\"{0}\"", targetFile));
					Response.ContentType = contentType; 
					// The script timeout is given in seconds, so 86400 allows the transfer to run
					// for up to 24 hours.
					Server.ScriptTimeout = 86400;
					Response.WriteFile(fileName);
				}
				else
					throw new ElroraException("You are not allowed to download the file.");
			}
		}
	}
}
