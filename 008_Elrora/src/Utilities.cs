using System;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;

namespace Elrora
{
	/// <summary>
	/// String helpers.
	/// </summary>
	public sealed class StringUtility
	{
		private StringUtility()
		{
		}

		/// <summary>
		/// Upper-cases the first character, e.g. "products" gives "Products".
		/// </summary>
		public static string Capitalize(string text)
		{
			if (text == null || text.Length == 0)
				return text;
			return char.ToUpper(text[0], CultureInfo.CurrentCulture) + text.Substring(1);
		}
	}

	/// <summary>
	/// Settings shared by the whole library.
	/// </summary>
	public sealed class GlobalSettings
	{
		private GlobalSettings()
		{
		}

		/// <summary>
		/// The application's name: the ApplicationName setting, else the application domain's name.
		/// </summary>
		public static string ApplicationName
		{
			get { return Elrora.Configuration.ConfigSettings.GetSetting("ApplicationName", AppDomain.CurrentDomain.FriendlyName, "Elrora/Common"); }
		}

		/// <summary>
		/// The prefix of the library's keys in the ASP.NET cache.
		/// </summary>
		public static string CachePrefix
		{
			get { return "Elrora." + ApplicationName + "."; }
		}
	}

	/// <summary>
	/// File path helpers.
	/// </summary>
	public sealed class FileUtility
	{
		private FileUtility()
		{
		}

		/// <summary>
		/// Makes a path absolute: "~/" paths are mapped in the web application (or the application
		/// folder), relative paths are taken from the application folder. Null stays null.
		/// </summary>
		public static string ResolvePath(string path)
		{
			if (path == null || path.Length == 0)
				return path;
			if (path.StartsWith("~/"))
			{
				if (HttpContext.Current != null)
					return HttpContext.Current.Server.MapPath(path);
				path = path.Substring(2);
			}
			return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
		}

		/// <summary>
		/// Ends the path with a directory separator.
		/// </summary>
		public static string AssureIsPath(string path)
		{
			if (path.EndsWith(Path.DirectorySeparatorChar.ToString()) || path.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
				return path;
			return path + Path.DirectorySeparatorChar;
		}
	}

	/// <summary>
	/// ASP.NET helpers.
	/// </summary>
	public sealed class WebUtility
	{
		private WebUtility()
		{
		}

		/// <summary>
		/// The value from the query string, else from the posted form, else the default.
		/// </summary>
		public static string GetQueryOrForm(string name, string defaultValue)
		{
			HttpRequest request = HttpContext.Current.Request;
			string value = request.QueryString[name];
			if (value == null)
				value = request.Form[name];
			return value == null ? defaultValue : value;
		}

		/// <summary>
		/// Finds the control with the ID anywhere below root, the nearest first.
		/// </summary>
		public static Control FindControlRecursive(Control root, string id)
		{
			if (root == null || id == null)
				return null;
			Control found = root.FindControl(id);
			if (found != null)
				return found;
			foreach (Control child in root.Controls)
			{
				found = FindControlRecursive(child, id);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// Finds the control with the ID in the naming container of the control, then in each
		/// container above it.
		/// </summary>
		public static Control FindControlRecursiveInverse(Control from, string id)
		{
			if (id == null || id.Length == 0)
				return null;
			for (Control container = from; container != null; container = container.Parent)
			{
				Control found = FindControlRecursive(container, id);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
