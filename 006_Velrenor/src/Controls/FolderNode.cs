using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Velrenor.Controls
{
    /// <summary>
    /// Represents a folder node that exists
    /// within a UI tree view.
    /// </summary>
    internal class FolderNode : TreeNode
    {
        private VirtualFolder folder;
        private List<string> imageExtensions;

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderNode"/> class.
        /// </summary>
        public FolderNode()
        {
            InitExtensions();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="FolderNode"/> class.
        /// </summary>
        /// <param name="Folder">The folder with which this node will be associated.</param>
        public FolderNode(VirtualFolder Folder) : base(Folder.DisplayName)
        {
            // Must be set before FindFolders and FindFiles, which read it.
            folder = Folder;
            InitExtensions();
            // Child folders are added before files; each child FolderNode scans its own folder, so
            // the whole subtree is built here.
            FindFolders();
            FindFiles();

            ImageIndex = FileExplorerTree.GetImageIndex(folder.FolderPath);
            SelectedImageIndex = ImageIndex;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="FolderNode"/> class.
        /// </summary>
        /// <param name="FullPath">The path of this folder.</param>
        public FolderNode(string DisplayName, string FullPath) : base(DisplayName)
        {
            folder = new VirtualFolder(DisplayName, FullPath);
            InitExtensions();
            FindFolders();
            FindFiles();

            // Uses image 0 rather than a path-based lookup.
            ImageIndex = 0;
            SelectedImageIndex = 0;

            BuildTooltip();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="FolderNode"/> class.
        /// </summary>
        /// <param name="FullPath">The path of this folder.</param>
        public FolderNode(string FullPath) : base(Path.GetFileName(FullPath))
        {
            // No image index is set here, so the TreeNode default applies.
            folder = new VirtualFolder(Path.GetFileName(FullPath), FullPath);
            InitExtensions();
            FindFolders();
            FindFiles();

            BuildTooltip();
        }
        /// <summary>
        /// Extensions are lowercase without the dot, to match the form built in FindFiles.
        /// </summary>
        private void InitExtensions()
        {
            string[] exts = new string[]
			{
				"bmp",
				"jpg",
				"png",
				"gif"
			};
            imageExtensions = new List<string>(exts);
        }

        /// <summary>
        /// Gets a reference to the virtual folder represented by this node.
        /// </summary>
        public VirtualFolder Folder
        {
            get { return folder; }
        }
        /// <summary>
        /// Gets the display path of the passed-in file.
        /// </summary>
        /// <param name="FilePath">The file to find a display path for.</param>
        /// <returns></returns>
        public string GetFileDisplayPath(string FilePath)
        {
            // Only direct child folders are searched, then this folder; a path in neither is
            // returned unchanged.
            foreach(TreeNode node in Nodes)
            {
                if(node is FolderNode)
                {
                    FolderNode fn = (FolderNode)node;
                    if(fn.Folder.IsInFolder(FilePath))
                        return fn.Folder.GetFileDisplayPath(FilePath);
                }
            }

            if(folder.IsInFolder(FilePath))
                return folder.GetFileDisplayPath(FilePath);

            return FilePath;
        }

        private void BuildTooltip()
        {
            ToolTipText = "";
        }
        private void FindFolders()
        {
            List<VirtualFolder> folders = new List<VirtualFolder>();

            // Throws if the folder is missing or unreadable, which aborts the constructor.
            foreach (string path in Directory.GetDirectories(Folder.FolderPath))
            {
                // Skips runtime, build and backup folders by suffix, ignoring case; "/bin" needs
                // the separator, so a folder named "robin" is kept.
                if (path.EndsWith(".RuntimeFiles", StringComparison.InvariantCultureIgnoreCase)
                    || path.EndsWith(Path.DirectorySeparatorChar + "bin", StringComparison.InvariantCultureIgnoreCase)
                    || path.EndsWith(".kplBackup", StringComparison.InvariantCultureIgnoreCase))
                    continue;

                folders.Add(new VirtualFolder(Path.GetFileName(path), path));
            }

            // Relies on VirtualFolder's default comparison for the order.
            folders.Sort();

            foreach (VirtualFolder folder in folders)
                Nodes.Add(new FolderNode(folder));
        }
        private void FindFiles()
        {
            // Program sources, then images, then sounds; each group is sorted on its own, not the
            // whole list.
            List<VirtualFile> kplFiles = new List<VirtualFile>();

            // A three-letter pattern also matches longer extensions such as ".kplBackup", hence
            // the exact check below.
            foreach (string path in Directory.GetFiles(folder.FolderPath, "*.kpl"))
            {
                if (String.Compare(Path.GetExtension(path), ".kpl", true) != 0)
                    continue;

                kplFiles.Add(new VirtualFile(folder, path));
            }

            kplFiles.Sort();

            foreach (VirtualFile file in kplFiles)
                Nodes.Add(new FileNode(file));

            // Now add the image files
            List<VirtualFile> imgFiles = new List<VirtualFile>();
            foreach (string path in Directory.GetFiles(folder.FolderPath, "*.*"))
            {
                // E.g. "Photo.PNG" gives "png".
                string ext = Path.GetExtension(path).ToLower().Trim(new char[] { '.' });

                if (String.Compare(ext, "kplBackup", true) != 0
                    && imageExtensions.Contains(ext))
                {
                    imgFiles.Add(new VirtualFile(folder, path));
                }
            }

            imgFiles.Sort();

            foreach (VirtualFile file in imgFiles)
                Nodes.Add(new FileNode(file));

            // Now add the sound files
            List<VirtualFile> mediaFiles = new List<VirtualFile>();
            foreach (string path in Directory.GetFiles(folder.FolderPath, "*.wav"))
                mediaFiles.Add(new VirtualFile(folder, path));

            mediaFiles.Sort();

            foreach (VirtualFile file in mediaFiles)
                Nodes.Add(new FileNode(file));
        }
    }
}
