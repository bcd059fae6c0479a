// Stand-in for Xceed.Zip (Xceed Zip for .NET), which can't be had: a zip archive on disk that
// PackageWizard fills between BeginUpdate and EndUpdate, written with System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;
using Xceed.FileSystem;
using Xceed.Zip.Sfx;

namespace Xceed.Zip
{
	public class ZipEvents : FileSystemEvents
	{
	}

	public class ZipArchive
	{
		private readonly AbstractFile file;

		// The archive being written, open from BeginUpdate to EndUpdate.
		private System.IO.Compression.ZipArchive writer;

		public ZipArchive(AbstractFile file)
		{
			this.file = file;
		}

		/// <summary>Starts a new archive in the file; what it held before is replaced.</summary>
		public void BeginUpdate(ZipEvents events, object userData)
		{
			this.writer = new System.IO.Compression.ZipArchive(
				new FileStream(this.file.FullName, FileMode.Create), ZipArchiveMode.Create);
		}

		/// <summary>Finishes the archive: the file is a complete zip from here on.</summary>
		public void EndUpdate(ZipEvents events, object userData)
		{
			this.writer.Dispose();
			this.writer = null;
		}

		/// <summary>The folder at path inside the archive; "\" or "" is the root.</summary>
		public AbstractFolder GetFolder(string path)
		{
			return new ZippedFolder(this, path);
		}

		/// <summary>
		/// The self-extractor set after EndUpdate. Its Windows prefix (xcdsfx32.bin) can't be had,
		/// so nothing is put before the archive: the zip written at EndUpdate is the package.
		/// </summary>
		public XceedSfxPrefix SfxPrefix { get; set; }

		internal void Add(FileSystemEvents events, AbstractFile source, string entryName)
		{
			events.OnItemProgression(source);
			try
			{
				this.writer.CreateEntryFromFile(source.FullName, entryName);
			}
			catch (Exception error) when (events.OnItemException(error))
			{
				// The filter has handed the failure to the ItemException listeners (with none it is
				// thrown); the item is left out.
			}
		}
	}

	/// <summary>A folder inside a ZipArchive.</summary>
	public class ZippedFolder : AbstractFolder
	{
		private readonly ZipArchive archive;

		// The entry-name prefix: zip names use '/', and the root has none.
		private readonly string prefix;

		internal ZippedFolder(ZipArchive archive, string path)
		{
			this.archive = archive;
			string folder = path.Replace('\\', '/').Trim('/');
			this.prefix = folder.Length == 0 ? "" : folder + "/";
		}

		internal void Add(FileSystemEvents events, AbstractFile source)
		{
			this.archive.Add(events, source, this.prefix + Path.GetFileName(source.FullName));
		}
	}
}
