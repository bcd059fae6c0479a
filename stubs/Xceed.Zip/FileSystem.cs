// Stand-in for Xceed.FileSystem (Xceed Zip for .NET), which can't be had: the files, folders and
// events that PackageWizard uses to copy a program's files into a zip archive.
using System;
using System.IO;

namespace Xceed.FileSystem
{
	public abstract class AbstractFile
	{
		/// <summary>The full path of the file.</summary>
		public abstract string FullName { get; }
	}

	/// <summary>A folder that files are copied into; here only a folder inside a zip archive.</summary>
	public abstract class AbstractFolder
	{
	}

	/// <summary>A file on disk.</summary>
	public class DiskFile : AbstractFile
	{
		private readonly string path;

		public DiskFile(string path)
		{
			this.path = Path.GetFullPath(path);
		}

		public override string FullName
		{
			get { return this.path; }
		}

		public bool Exists
		{
			get { return File.Exists(this.path); }
		}

		public void Delete()
		{
			File.Delete(this.path);
		}

		/// <summary>Creates the file empty.</summary>
		public void Create()
		{
			File.Create(this.path).Dispose();
		}

		/// <summary>
		/// Copies the file into destFolder (a ZippedFolder of an archive between BeginUpdate and
		/// EndUpdate). Progress and failures are reported through events. The entry is always
		/// written: PackageWizard passes true for replaceExistingFiles and never adds a name twice.
		/// </summary>
		public void CopyTo(FileSystemEvents events, object userData, AbstractFolder destFolder, bool replaceExistingFiles)
		{
			((Xceed.Zip.ZippedFolder)destFolder).Add(events, this);
		}
	}

	/// <summary>The events raised while files are copied.</summary>
	public class FileSystemEvents
	{
		public event ItemProgressionEventHandler ItemProgression;

		public event ItemExceptionEventHandler ItemException;

		internal void OnItemProgression(AbstractFile item)
		{
			if (this.ItemProgression != null)
			{
				this.ItemProgression(this, new ItemProgressionEventArgs(item));
			}
		}

		/// <summary>
		/// Reports a failed item. Returns false when nobody listens, so the caller throws;
		/// a listener's report is enough and the item is skipped.
		/// </summary>
		internal bool OnItemException(Exception exception)
		{
			if (this.ItemException == null)
			{
				return false;
			}
			this.ItemException(this, new ItemExceptionEventArgs(exception));
			return true;
		}
	}

	public delegate void ItemProgressionEventHandler(object sender, ItemProgressionEventArgs e);

	public class ItemProgressionEventArgs : EventArgs
	{
		internal ItemProgressionEventArgs(AbstractFile currentItem)
		{
			this.CurrentItem = currentItem;
		}

		/// <summary>The file being copied.</summary>
		public AbstractFile CurrentItem { get; }
	}

	public delegate void ItemExceptionEventHandler(object sender, ItemExceptionEventArgs e);

	public class ItemExceptionEventArgs : EventArgs
	{
		internal ItemExceptionEventArgs(Exception exception)
		{
			this.Exception = exception;
		}

		public Exception Exception { get; }
	}
}
