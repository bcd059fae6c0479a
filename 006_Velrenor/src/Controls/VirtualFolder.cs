/*
 * Models a directory as a node in a display tree of .kpl files. Each node holds its real path,
 * which always ends in a directory separator, plus a display name, a parent link, lists of files
 * and subfolders, and a FileSystemWatcher for *.kpl files directly inside it. Watcher callbacks
 * keep the Files list in step with creates, deletes and renames on disk, re-sorting after
 * additions and renames. Rename moves the directory on disk and then rewrites the cached paths of
 * every file and subfolder below it through MoveTo. Display paths are built by walking
 * ParentFolder links up to the root, so those links must be set for nested folders.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Velrenor.Controls
{
    class VirtualFolder : System.IComparable<VirtualFolder>, System.IDisposable
    {
        private VirtualFolder parentFolder;
        private string displayName;
        private string folderPath;
        /// <summary>
        /// Watches *.kpl files in this directory only; the handlers below are attached in the
        /// constructor.
        /// </summary>
        private System.IO.FileSystemWatcher watcher;

        private System.Collections.Generic.List<VirtualFile> files;
        private System.Collections.Generic.List<VirtualFolder> subfolders;
        private bool canDelete;
        private bool canRename;

        #region CONSTRUCTORS

        public VirtualFolder(string DisplayName, string FolderPath)
        {
			// The trailing separator makes the prefix test in IsInFolder and the Substring
			// arithmetic in MoveTo and GetFileDisplayPath work: "C:\K\" is not a prefix of
			// "C:\Kx\a.kpl".
			if (!FolderPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
			{
				FolderPath = FolderPath + System.IO.Path.DirectorySeparatorChar;
			}

            displayName = DisplayName;
            folderPath = FolderPath;

            files = new System.Collections.Generic.List<VirtualFile>();
            subfolders = new System.Collections.Generic.List<VirtualFolder>();

            // The FileSystemWatcher constructor throws if FolderPath does not name an existing
            // directory, so a folder object can only be built for a directory that exists.
            watcher = new System.IO.FileSystemWatcher(FolderPath, "*.kpl");
			watcher.IncludeSubdirectories = false;
			watcher.Renamed += new RenamedEventHandler(watcher_Renamed);
			watcher.Changed += new FileSystemEventHandler(watcher_Changed);
			watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
			watcher.Created += new FileSystemEventHandler(watcher_Created);
        }

        #endregion

        #region PROPERTIES

        public VirtualFolder ParentFolder
        {
            set { parentFolder = value; }
            get { return parentFolder; }
        }

        public string DisplayName
        {
            get { return displayName; }
        }

        public string FolderPath
        {
            get { return folderPath; }
        }

        public bool CanDelete
        {
            set { canDelete = value; }
            get { return canDelete; }
        }

        public bool CanRename
        {
            set { canRename = value; }
            get { return canRename; }
        }

        public List<VirtualFile> Files
        {
            get { return files; }
        }

        public List<VirtualFolder> Folders
        {
            get { return subfolders; }
        }

        public string DisplayPath
        {
            get
            {
                System.Collections.Generic.Stack<string> parents = new System.Collections.Generic.Stack<string>();

                // Pushes display names from this folder up to the root, so popping yields them
                // root first.
                for (VirtualFolder i = this; i != null; parents.Push(i.DisplayName), i = i.ParentFolder) ;

                System.Text.StringBuilder result = new System.Text.StringBuilder();

                // For a folder Games whose parent Programs has no parent, this yields Programs,
                // separator, Games, separator, e.g. Programs\Games\ on Windows.
                while (parents.Count > 0)
                {
                    result.Append(parents.Pop());
                    result.Append(System.IO.Path.DirectorySeparatorChar);
                }

                return result.ToString();
            }
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Case-insensitive prefix test against the separator-terminated folder path, so it is true
        /// for files at any depth below this folder and false for any shorter path.
        /// </summary>
        public bool IsInFolder(string FilePath)
        {
            if (FilePath.Length < folderPath.Length)
            {
                return false;
            }

            return string.Compare(folderPath, FilePath.Substring(0, folderPath.Length), true) == 0;
        }

		public string GetFileDisplayPath(string FilePath)
		{
			if (!IsInFolder(FilePath))
			{
				return FilePath;
			}

			// Descends into the first subfolder that contains the path, so the deepest matching
			// folder supplies the display prefix.
			foreach (VirtualFolder folder in subfolders)
			{
				if (folder.IsInFolder(FilePath))
				{
					return folder.GetFileDisplayPath(FilePath);
				}
			}

			// DisplayPath already ends in a separator: with folder path C:\K\ shown as Programs\,
			// C:\K\sub\a.kpl becomes Programs\sub\a.kpl when no subfolder claims it.
			return DisplayPath + FilePath.Substring(folderPath.Length);
		}

        /// <summary>
        /// Adds one node per immediate subdirectory, without scanning deeper or checking for
        /// existing entries; the new nodes get no ParentFolder here.
        /// </summary>
        public void FindSubFolders()
        {
            foreach (string folder in System.IO.Directory.GetDirectories(folderPath))
            {
                string name = System.IO.Path.GetFileName(folder);
                subfolders.Add(new VirtualFolder(name, folder));
            }
        }

        public void Rename(string NewName)
        {
            displayName = NewName;
            string oldPath = folderPath;

            // Trimming the trailing separator lets GetDirectoryName return the parent: C:\K\Old\
            // becomes C:\K\Old, whose parent is C:\K, so with NewName New the target is C:\K\New\.
            string newPath = folderPath.Trim(System.IO.Path.DirectorySeparatorChar);
			newPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(newPath), NewName);

			if (!newPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
			{
				newPath = newPath + System.IO.Path.DirectorySeparatorChar;
			}

            // Directory.Move throws if the target exists, so MoveTo only runs once the directory
            // has actually moved.
            System.IO.Directory.Move(oldPath, newPath);
            MoveTo(newPath);
        }

        public void Delete()
        {
            // Without the recursive flag, Directory.Delete throws IOException on a non-empty
            // directory, and Dispose is then skipped.
            System.IO.Directory.Delete(folderPath);
            Dispose();
        }

        #endregion

        #region INTERNAL METHODS

        /// <summary>
        /// Linear, case-insensitive search by full path; returns null when no file matches.
        /// </summary>
        internal VirtualFile FindFile(string Fullpath)
        {
            foreach (VirtualFile file in files)
            {
                if (string.Compare(Fullpath, file.FullPath, true) == 0)
                {
                    return file;
                }
            }

            return null;
        }

        #endregion

        #region PRIVATE METHODS

        private void watcher_Created(object sender, System.IO.FileSystemEventArgs e)
        {
            // The watcher skips subdirectories, and InMyPath also rejects any event whose file is
            // not directly in this folder.
            if (InMyPath(e.FullPath))
            {
                // The extension is checked again here, case-insensitively, so only files ending
                // exactly in .kpl are listed.
                if (string.Compare(".kpl", System.IO.Path.GetExtension(e.FullPath), true) == 0)
                {
                    files.Add(new VirtualFile(this, e.FullPath));
                    // Re-sorting after each add keeps Files ordered by display name.
                    files.Sort();
                }
            }
        }

        private void watcher_Deleted(object sender, System.IO.FileSystemEventArgs e)
        {
            if (InMyPath(e.FullPath))
            {
                VirtualFile file = FindFile(e.FullPath);
                if (file != null)
                {
                    files.Remove(file);
                }
            }
        }

        private void watcher_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
        }

        private void watcher_Renamed(object sender, System.IO.RenamedEventArgs e)
        {
            // Matching uses the old path, since the list still holds it; the entry keeps its place
            // and Sort restores name order.
            if (InMyPath(e.OldFullPath))
            {
                VirtualFile file = FindFile(e.OldFullPath);
                if (file != null)
                {
                    file.setFullPath(e.FullPath); 
                    files.Sort();
                }
            }
        }

        /// <summary>
        /// Children are updated before folderPath is replaced, because each new path is built by
        /// cutting the old folder path's length off the front: with old C:\K\Old\ and new
        /// C:\K\New\, C:\K\Old\a.kpl becomes C:\K\New\a.kpl.
        /// </summary>
        private void MoveTo(string newPath)
        {
            foreach (VirtualFile file in files)
            {
                file.setFullPath(newPath + file.FullPath.Substring(folderPath.Length));
            }
            foreach (VirtualFolder folder in subfolders)
            {
                folder.MoveTo(newPath + folder.folderPath.Substring(folderPath.Length));
            }
            folderPath = newPath;
            // Pointing the watcher at the new path keeps its events consistent with InMyPath,
            // which compares against folderPath.
            watcher.Path = newPath;
        }

        private bool InMyPath(string Filename)
        {
            // GetDirectoryName drops the file name and the separator before it, so one is added
            // back before the case-insensitive comparison; for a root path it returns null, which
            // never compares equal.
            string directory = System.IO.Path.GetDirectoryName(Filename);
            if (directory != null && !directory.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                directory = directory + System.IO.Path.DirectorySeparatorChar;
            }
            return string.Compare(folderPath, directory, true) == 0;
        }

        #endregion

        #region Implementation of IComparable

        public int CompareTo(VirtualFolder other)
        {
            // Orders folders by display name with culture-aware comparison.
            return displayName.CompareTo(other.displayName);
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            // Only drops references; after this Files and Folders return null.
            watcher = null;
            files = null;
            subfolders = null;
        }

        #endregion
    }
}
