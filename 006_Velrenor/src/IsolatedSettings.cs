/*
 * Keeps a table of settings in a file in the user's isolated storage for the domain. The
 * constructor loads the table and Save writes it back. Text read from the file goes through the
 * base class's DeserializeFromString into properties, and Save writes SerializeToString's output,
 * replacing the whole file.
 */
using System;
using System.Text;
using System.IO.IsolatedStorage;
using System.Collections;
using System.Security.Cryptography;

namespace Velrenor
{
    [Serializable()]
    class IsolatedSettings : PropertyStorage
    {
        static string applicationKey;
        protected string filename;
        protected DataProtection encoder;

        /// <summary>
        /// Computes the key once per process from the MD5 hash of this type's full name. The
        /// 16-byte hash becomes a 24-character Base64 string.
        /// </summary>
        static IsolatedSettings()
        {
            // generate a unique name for this running program
            string applicationName = typeof(IsolatedSettings).FullName;
            MD5 hash = MD5.Create();
            byte[] ba = hash.ComputeHash(Encoding.Unicode.GetBytes(applicationName));
            applicationKey = Convert.ToBase64String(ba);
        }

        public IsolatedSettings(string Filename)
        {
            encoder = new DataProtection(DataProtection.Store.USE_USER_STORE);
            // Loading runs in the constructor, so properties is filled, or left empty, before any
            // caller reads a setting.
            ReadFromIsolatedStorage(Filename);
        }

        public virtual void Save()
        {
            WriteToIsolatedStorage();
        }

        private IsolatedStorageFile OpenIsolatedStorage()
        {
            return IsolatedStorageFile.GetUserStoreForDomain();
        }

        private void ReadFromIsolatedStorage(string Filename)
        {
            properties = new Hashtable();
            filename = Filename;
            // Any exception while opening or reading is swallowed, which leaves properties as the
            // empty table created above.
            try
            {
                using (IsolatedStorageFile isoStorageFile = OpenIsolatedStorage())
                {
                    string[] fileNames = isoStorageFile.GetFileNames(Filename);
                    // GetFileNames takes the name as a search pattern. No match means no file has
                    // been saved yet, and the table stays empty.
                    if (fileNames.Length == 0)
                        return;
                    using (IsolatedStorageFileStream rawFileStream = new IsolatedStorageFileStream(Filename, System.IO.FileMode.Open, isoStorageFile))
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(rawFileStream))
                        {
                            DeserializeFromString(reader.ReadToEnd());
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        private void WriteToIsolatedStorage()
        {
            using (IsolatedStorageFile isoStorageFile = OpenIsolatedStorage())
            {
                // FileMode.Create truncates an existing file, so each save replaces the earlier
                // contents instead of appending to them.
                using (IsolatedStorageFileStream rawFileStream = new IsolatedStorageFileStream(filename, System.IO.FileMode.Create, isoStorageFile))
                {
                    string serializedString = SerializeToString();
                    using (System.IO.StreamWriter writer = new System.IO.StreamWriter(rawFileStream))
                    {
                        writer.Write(serializedString);
                    }
                }
            }
        }

    }
}
