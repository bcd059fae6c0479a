/*
 * Keeps up to ten file names, newest first, with case-insensitive duplicates removed, and saves
 * them to a nested IProperties entry under a key. Add moves a name to the front, ReadFromSettings
 * replaces the list with the stored names whose files still exist, and WriteToSettings stores a
 * Count value and keys File0 to FileN-1.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Velrenor.HelperClasses
{
    class MostRecentlyUsed
    {
        const int MAX_ITEMS = 10;
        private List<string> list;
        string key;

        public MostRecentlyUsed()
        {
            list = new List<string>();
            key = "MostRecentlyUsed";
        }

        public MostRecentlyUsed(string Key)
        {
            list = new List<string>();
            key = Key;
        }

        /// <summary>
        /// Returns the internal list itself, so changes made by callers change this history.
        /// </summary>
        public List<string> Files
        {
            get
            {
                return list;
            }
        }

        public void Add(string Filename)
        {
            // Walks backwards so that RemoveAt does not skip the entry after a removed one.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (string.Compare(list[i], Filename, true) == 0)
                {
                    list.RemoveAt(i);
                }
            }
            list.Insert(0, Filename);
            // Trims after the insert, so an eleventh distinct name drops the oldest one.
            while (list.Count > MAX_ITEMS)
            {
                list.RemoveAt(list.Count - 1);
            }
        }

        internal void ReadFromSettings(IProperties settings)
        {
            list.Clear();
            IProperties mru = (IProperties)settings.GetProperty(key, new PropertyStorage());
            // Without a Count value, the list stays empty after the Clear above.
            if (!mru.ContainsKey("Count"))
                return;
            int count = mru.GetProperty("Count", 0);
            for (int i = 0; i < count; i++)
            {
                string file = mru.GetProperty("File" + i, "");
                // Missing files are skipped, so the list can end up shorter than Count.
                if (File.Exists(file))
                    list.Add(file);
            }
        }

        internal void WriteToSettings(IProperties settings)
        {
            // A new storage object replaces the whole previous entry, so no old FileN keys are
            // left behind.
            IProperties mru = new PropertyStorage();
            mru.SetProperty("Count", list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                mru.SetProperty("File" + i, list[i]);
            }
            settings.SetProperty(key, mru);
        }

        internal void Shutdown()
        {
        }
    }
}
