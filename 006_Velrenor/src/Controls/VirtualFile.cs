/*
 * Represents one file on disk as an entry in a folder tree. It caches the file's full path, its
 * file-name-only display name and the owning VirtualFolder. Rename, Delete and Move change the
 * file on disk first and then update these cached values. Display names give the sort order used
 * by the owning folder's list.
 */
using System;
using System.IO;

namespace Velrenor.Controls
{
    class VirtualFile : IComparable<VirtualFile>, IDisposable
    {
        private VirtualFolder folder;
        /// <summary>
        /// Absolute path on disk; displayName is the file-name part of it and is recomputed
        /// whenever this changes.
        /// </summary>
        private string fullPath;
        private string displayName;

        #region CONSTRUCTORS

        public VirtualFile(VirtualFolder Folder, string Filename)
        {
            folder = Folder;
            fullPath = Filename;
            displayName = Path.GetFileName(Filename);
        }

        #endregion

        #region PROPERTIES

        public string FullPath
        {
            get { return fullPath; }
        }

        public string DisplayName
        {
            get { return displayName; }
        }

        public VirtualFolder Folder
        {
            get { return folder; }
        }

        #endregion

        #region PUBLIC METHODS

        public void Rename(string NewName)
        {
            // Forces the .kpl extension, compared case-insensitively: "notes" and "notes.txt" both
            // become "notes.kpl", while "Notes.KPL" is kept as given.
            if (string.Compare(Path.GetExtension(NewName), ".kpl", true) != 0)
            {
                NewName = Path.GetFileNameWithoutExtension(NewName) + ".kpl";
            }

            displayName = NewName;
            string newPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fullPath), NewName);
            // File.Move throws if the target already exists or the source is missing; fullPath is
            // only replaced after a successful move.
            System.IO.File.Move(fullPath, newPath);
            fullPath = newPath;
        }

        public void Delete()
        {
            System.IO.File.Delete(fullPath);
            // Removing from the owner's list must come before Dispose, which clears the folder
            // reference this line uses.
            folder.Files.Remove(this);
            Dispose();
        }

        public void Move(VirtualFolder Folder)
        {
            string folderPath = Folder.FolderPath;
            string destinationPath = System.IO.Path.Combine(folderPath, displayName);
            System.IO.File.Move(fullPath, destinationPath);
            fullPath = destinationPath;
        }

        #endregion

        #region INTERNAL METHODS

        /// <summary>
        /// Updates path and display name without touching the disk; VirtualFolder calls this when
        /// its watcher reports a rename and when a parent folder is moved.
        /// </summary>
        internal void setFullPath(string Fullpath)
        {
            fullPath = Fullpath;
            displayName = System.IO.Path.GetFileName(Fullpath);
        }

        #endregion

        #region Implementation of IComparable<VirtualFile>

        public int CompareTo(VirtualFile other)
        {
            // Orders by display name with culture-aware string comparison, so List.Sort in
            // VirtualFolder sorts files by name; a null other throws.
            return displayName.CompareTo(other.displayName);
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public void Dispose()
        {
            // Free references
            folder = null;
        }

        #endregion
    }
}
