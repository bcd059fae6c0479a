// Stand-in for Xceed.Zip.Sfx (Xceed Zip for .NET), which can't be had: the self-extractor
// settings that PackageWizard makes. They only take effect in the Windows self-extractor prefix
// (xcdsfx32.bin), which can't be had either, so here they are plain properties that nothing reads.
using System.Collections.Generic;
using System.Drawing;
using Xceed.FileSystem;

namespace Xceed.Zip.Sfx
{
	public enum DialogStrings
	{
		Title,
		OverallProgress,
		CurrentFolder
	}

	public enum DialogMessages
	{
		Introduction,
		ExtractComplete
	}

	public class XceedSfxPrefix
	{
		/// <summary>prefixFile is the Windows prefix binary; it is not read.</summary>
		public XceedSfxPrefix(AbstractFile prefixFile)
		{
		}

		public Dictionary<DialogStrings, string> DialogStrings { get; } = new Dictionary<DialogStrings, string>();

		public Dictionary<DialogMessages, string> DialogMessages { get; } = new Dictionary<DialogMessages, string>();

		public string DefaultDestinationFolder { get; set; }

		public Icon Icon { get; set; }

		public ProgramGroup ProgramGroup { get; } = new ProgramGroup();

		/// <summary>Commands run after extraction, as "program|arguments".</summary>
		public List<string> ExecuteAfter { get; } = new List<string>();
	}

	/// <summary>The Start-menu group the extractor makes.</summary>
	public class ProgramGroup
	{
		public string Title { get; set; }

		public List<ProgramGroupItem> Items { get; } = new List<ProgramGroupItem>();
	}

	public class ProgramGroupItem
	{
		public ProgramGroupItem(string description, string target)
		{
			this.Description = description;
			this.Target = target;
		}

		public string Description { get; }

		public string Target { get; }
	}
}
