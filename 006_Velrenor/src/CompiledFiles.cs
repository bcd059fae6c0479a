/*
 * Collects a program's primary executable path and a list of support-file full paths, then
 * rewrites the support paths relative to the executable's folder. AddSupportFile checks each path
 * against the file system and, through Contains, against the list. After MakeRelativePaths has
 * run, the list holds relative paths and AddSupportFile throws. MakeRelativePaths gets a
 * folder-to-folder delta from PathRelativePathTo, strips its leading dot segments and rejoins the
 * file name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace Velrenor
{
    class CompiledFiles
    {
        #region Private Members
        string programName;
        string primaryExecutable;
        List<string> supportFiles;
        bool arePathsRelative;
        #endregion

        #region Path delta
        /// <summary>
        /// Managed code for what shlwapi's PathRelativePathTo does (there is no shlwapi under
        /// Mono), for two folders: "." for the same folder, ".\sub" below it, "..\other" beside it.
        /// </summary>
        static bool PathRelativePathTo(StringBuilder pszPath, string pszFrom, uint dwAttrFrom, string pszTo, uint dwAttrTo)
        {
            // MakeRelativeUri treats a last segment without a trailing slash as a file, so both
            // folders must end in a separator; e.g. from C:\app\ to C:\app\sub\ the delta is
            // "sub/", trimmed to "sub".
            string relative = Uri.UnescapeDataString(new Uri(pszFrom).MakeRelativeUri(new Uri(pszTo)).ToString())
                .TrimEnd('/').Replace('/', Path.DirectorySeparatorChar);
            pszPath.Append(relative.StartsWith("..") ? relative : "." + (relative == "" ? "" : Path.DirectorySeparatorChar + relative));
            // The attribute arguments are not read and the result is always true.
            return true;
        }
        #endregion

        #region Constructor
        public CompiledFiles()
        {
            programName = "";
            primaryExecutable = "";
            supportFiles = new List<string>();
            arePathsRelative = false;
        }
        #endregion

        #region Public Members: Properties
        public string ProgramName
        {
            get
            {
                // With no name set, the executable's file name without extension is returned, e.g.
                // C:\app\tool.exe gives "tool".
                if (programName == "" && primaryExecutable != "")
                {
                    return Path.GetFileNameWithoutExtension(primaryExecutable);
                }
                return programName;
            }
            set
            {
                programName = value;
            }
        }

        public string PrimaryExecutable
        {
            get { return primaryExecutable; }
            set
            {
                primaryExecutable = value;
            }
        }

        public List<string> SupportFiles
        {
            get { return supportFiles; }
        }
        #endregion

        #region Public Members: Methods
        public bool Contains(string FullPath)
        {
            for (int i = 0; i < supportFiles.Count; i++)
            {
                // The comparison ignores case, so C:\App\a.dll and c:\app\A.DLL count as the same
                // file.
                if (string.Compare(supportFiles[i], FullPath, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }
        public void AddSupportFile(string FullPath)
        {
            // Checks run in order (list still absolute, file exists, not yet listed), and each
            // failure throws before the list changes.
            if (arePathsRelative)
            {
                throw new InvalidOperationException("Cannot add support files after relative paths have been calculated");
            }
            if (!File.Exists(FullPath))
            {
                throw new FileNotFoundException("The support file does not exist", FullPath);
            }
            if (Contains(FullPath))
            {
                throw new Exception(
                    "Duplicate support file '" + FullPath + "'"
                    );
            }
            supportFiles.Add(FullPath);
        }
        public void MakeRelativePaths()
        {
            List<string> newSupportFiles = new List<string>();
            arePathsRelative = true;
            if (primaryExecutable == null || primaryExecutable.Length == 0)
            {
                throw new InvalidOperationException("Primary executable path not set");
            }
            string basePath = Path.GetDirectoryName(primaryExecutable);
            // The trailing separator makes the Uri delta treat the executable's folder as a folder
            // rather than a file name.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            for (int i = 0; i < supportFiles.Count; i++)
            {
                string originalPath = supportFiles[i];
                string fileName = Path.GetFileName(originalPath);
                string dirPath = Path.GetDirectoryName(originalPath);
                // Same trailing separator as the base path, so the support file's folder is also
                // resolved as a folder.
                if (!dirPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    dirPath += Path.DirectorySeparatorChar;
                }
                StringBuilder path = new StringBuilder(260);
                bool result = PathRelativePathTo(
                    path, 
                    basePath, 
                    0x0010, 
                    dirPath, 
                    0x0010
                    );
                if (!result)
                {
                    throw new Exception(string.Format(
                        "Error converting absolute path to relative path on file '{0}'", 
                        originalPath
                        ));
                }

                string relativeFilePath = path.ToString();
                if (relativeFilePath == ".")
                {
                    relativeFilePath = "";
                }
                // Leading ".\" segments are dropped: ".\sub" becomes "sub".
                while (relativeFilePath.StartsWith("." + Path.DirectorySeparatorChar.ToString()))
                {
                    relativeFilePath = relativeFilePath.Substring(2);
                }
                while (relativeFilePath.StartsWith(".."))
                {
                    // Each ".." and its separator are dropped; Math.Min covers a bare "..", so
                    // "..\..\lib" becomes "lib" and ".." becomes "".
                    relativeFilePath = relativeFilePath.Substring(Math.Min(3, relativeFilePath.Length));
                }
                while (relativeFilePath.StartsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    relativeFilePath = relativeFilePath.Substring(1);
                }
                // With an empty folder part the result is just the file name, e.g. "x.dll".
                string fullRelativeFilePath = Path.Combine(relativeFilePath, fileName);
                newSupportFiles.Add(fullRelativeFilePath);
            }
            // The list is replaced rather than edited, so a reference taken earlier from
            // SupportFiles still holds the old absolute paths.
            supportFiles = newSupportFiles;
        }
        #endregion        
    }
}
