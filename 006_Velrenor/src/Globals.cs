using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace Velrenor
{
    /// <summary>
    /// What the whole IDE shares: its folders and its settings. Initialize runs before any form.
    /// </summary>
    static class Globals
    {
        private static string dataFolder;
        private static string myProgramsFolder;
        private static string tempFolder;
        private static IsolatedSettings settings;
        private static IsolatedSettings isolatedSettings;

        /// <summary>
        /// Creates the folders and reads the settings kept by the last run: the user's settings,
        /// and the IDE's own (install date, sessions) that Licensing reads.
        /// </summary>
        public static void Initialize()
        {
            dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Velrenor");
            myProgramsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "My Velrenor Programs");
            tempFolder = Path.Combine(Path.GetTempPath(), "Velrenor");
            Directory.CreateDirectory(dataFolder);
            Directory.CreateDirectory(myProgramsFolder);
            Directory.CreateDirectory(tempFolder);
            settings = new IsolatedSettings("Velrenor.settings");
            isolatedSettings = new IsolatedSettings("Velrenor.dat");
        }

        /// <summary>
        /// True while a designer hosts the controls, where no settings or folders exist.
        /// </summary>
        public static bool InDesignMode()
        {
            return LicenseManager.UsageMode == LicenseUsageMode.Designtime;
        }

        /// <summary>
        /// Tells the user that a command is not there yet.
        /// </summary>
        public static void ToDo()
        {
            MessageBox.Show("This command is not available yet.", Application.ProductName);
        }

        public static IProperties Settings
        {
            get { return settings; }
        }

        public static IsolatedSettings IsolatedSettings
        {
            get { return isolatedSettings; }
        }

        public static string DataFolder
        {
            get { return dataFolder; }
        }

        public static string MyProgramsFolder
        {
            get { return myProgramsFolder; }
        }

        /// <summary>
        /// Where programs are compiled to; emptied when the IDE closes.
        /// </summary>
        public static string TempFolder
        {
            get { return tempFolder; }
        }

        /// <summary>
        /// Whether licence updates are turned off (settings "NoLicenseUpdate").
        /// </summary>
        public static bool NoLicenseUpdate
        {
            get { return settings.GetProperty("NoLicenseUpdate", false); }
        }

        /// <summary>
        /// Compares two file names as the file system of the user sees them: full paths, case
        /// ignored.
        /// </summary>
        public static int Compare(string a, string b)
        {
            return string.Compare(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Deletes what the compiles of this session left in the temporary folder; files still in
        /// use are left.
        /// </summary>
        public static void CleanTempFiles()
        {
            foreach (string path in Directory.GetFileSystemEntries(tempFolder))
            {
                try
                {
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                    else
                    {
                        File.Delete(path);
                    }
                }
                catch (Exception ex)
                {
                    Logging.LogError(ex);
                }
            }
        }

        public static void SaveSettings()
        {
            settings.Save();
            isolatedSettings.Save();
        }
    }
}
