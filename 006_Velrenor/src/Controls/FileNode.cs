using System.Windows.Forms;
using System.IO;

namespace Velrenor.Controls
{
    /// <summary>
    /// Represents a File node within a UI tree view.
    /// </summary>
    internal class FileNode : TreeNode
    {
        private VirtualFile file;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileNode"/> class.
        /// </summary>
        /// <param name="File">The virtual file that this node is associated with.</param>
        public FileNode(VirtualFile File) : base(File.DisplayName)
        {
            file = File;

            ImageIndex = FileExplorerTree.GetImageIndex(File.FullPath);
            // Selected image matches so the icon stays the same when selected.
            SelectedImageIndex = ImageIndex;

            BuildTooltip();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="FileNode"/> class.
        /// </summary>
        /// <param name="Parent">The parent folder node.</param>
        /// <param name="FullPath">The path of this file.</param>
        public FileNode(FolderNode Parent, string FullPath) : base(Path.GetFileName(FullPath))
        {
            // Parent must be non-null; its folder becomes the file's folder.
            file = new VirtualFile(Parent.Folder, FullPath);

            // Uses image 1 rather than a path-based lookup.
            ImageIndex = 1;
            SelectedImageIndex = 1;

            BuildTooltip();
        }

        /// <summary>
        /// Gets a reference to the virtual file represented by this node.
        /// </summary>
        public VirtualFile File
        {
            get { return file; }
        }

        /// <summary>
        /// Three lines: name, then last-write and creation dates in the current culture's short
        /// date format.
        /// </summary>
        private void BuildTooltip()
        {
            FileInfo f = new FileInfo(file.FullPath);

            ToolTipText = "File: \"" + Path.GetFileName(f.FullName) + "\"\r\nModified: " +
                f.LastWriteTime.ToShortDateString() + "\r\nCreated: " + f.CreationTime.ToShortDateString();
        }
    }
}
