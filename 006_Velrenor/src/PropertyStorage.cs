/*
 * Keeps named values in one Hashtable. Typed getters go through Get<T>, which calls
 * GetProperty(key, default), so a read stores the default on a miss. Setters box the value and
 * store it. Saving writes the table as a "properties" XML element, with one "property" child per
 * entry that names its type. Loading replaces the table with entries rebuilt from those type
 * names. The string, StringBuilder and stream forms all pass through SerializeToString and
 * DeserializeFromString, and streams carry UTF-8. The default-storing read, the setters and Write
 * take the table's lock.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Velrenor
{
    /// <summary>
    /// A key and value store of settings, saved as XML. A value is a string, a number, a bool, a
    /// char, a date, an enum or another PropertyStorage, which nests. Reading a name that is not
    /// held stores the default given, so the next save keeps it (the first run records its
    /// install date that way).
    /// </summary>
    [Serializable()]
    class PropertyStorage : IProperties
    {
        /// <summary>
        /// Write casts each key to string, so keys must be strings to be saved. Read assigns a new
        /// table, so collections taken from Keys or Values before a load still show the old
        /// entries.
        /// </summary>
        protected Hashtable properties = new Hashtable();

        #region IProperties

        public void RemoveProperty(string Key)
        {
            properties.Remove(Key);
        }

        public bool ContainsKey(string Key)
        {
            return properties.ContainsKey(Key);
        }

        public void Clear()
        {
            properties.Clear();
        }

        public ICollection Keys
        {
            get { return properties.Keys; }
        }

        public ICollection Values
        {
            get { return properties.Values; }
        }

        public string GetProperty(string Key)
        {
            object value = properties[Key];
            // Nothing is stored on a miss; the result is null. Numbers convert with the invariant
            // culture, so 1.5 gives "1.5" whatever the user's locale.
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public object GetProperty(string Key, object DefaultValue)
        {
            lock (properties)
            {
                // The default is stored even when it is null. A key held with a null value counts
                // as present, so it keeps returning null. For example, a first read of a date with
                // default now stores now, and every later read returns that stored date.
                if (!properties.ContainsKey(Key))
                {
                    properties[Key] = DefaultValue;
                }
                return properties[Key];
            }
        }

        /// <summary>
        /// The typed getters convert what is held to the type of the default.
        /// </summary>
        private T Get<T>(string Key, T DefaultValue)
        {
            object value = GetProperty(Key, (object)DefaultValue);
            // A value already of type T is returned as it is. Otherwise it is converted: a stored
            // string "42" read as int gives 42. A stored "abc" fails, and the default is returned
            // while "abc" stays stored.
            if (value is T)
            {
                return (T)value;
            }
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return DefaultValue;
            }
        }

        public char GetProperty(string Key, char DefaultValue) { return Get(Key, DefaultValue); }
        public byte GetProperty(string Key, byte DefaultValue) { return Get(Key, DefaultValue); }
        public short GetProperty(string Key, short DefaultValue) { return Get(Key, DefaultValue); }
        public int GetProperty(string Key, int DefaultValue) { return Get(Key, DefaultValue); }
        public long GetProperty(string Key, long DefaultValue) { return Get(Key, DefaultValue); }
        public decimal GetProperty(string Key, decimal DefaultValue) { return Get(Key, DefaultValue); }
        public double GetProperty(string Key, double DefaultValue) { return Get(Key, DefaultValue); }
        public bool GetProperty(string Key, bool DefaultValue) { return Get(Key, DefaultValue); }
        public string GetProperty(string Key, string DefaultValue) { return Get(Key, DefaultValue); }
        public DateTime GetProperty(string Key, DateTime DefaultValue) { return Get(Key, DefaultValue); }

        public Enum GetProperty(string Key, Enum DefaultValue)
        {
            object value = GetProperty(Key, (object)DefaultValue);
            // A held value that is not an enum yields the default without replacing what is
            // stored. An enum of another type is still returned.
            return value is Enum ? (Enum)value : DefaultValue;
        }

        public void SetProperty(string Key, object PropertyValue)
        {
            lock (properties)
            {
                // Replaces any earlier value of any type; later typed reads convert it or fall
                // back to their default.
                properties[Key] = PropertyValue;
            }
        }

        public void SetProperty(string Key, char PropertyValue) { SetProperty(Key, (object)PropertyValue); }
        public void SetProperty(string Key, byte PropertyValue) { SetProperty(Key, (object)PropertyValue); }
        public void SetProperty(string Key, short PropertyValue) { SetProperty(Key, (object)PropertyValue); }
        public void SetProperty(string Key, int PropertyValue) { SetProperty(Key, (object)PropertyValue); }
        public void SetProperty(string Key, long PropertyValue) { SetProperty(Key, (object)PropertyValue); }
        public void SetProperty(string Key, decimal PropertyValue) { SetProperty(Key, (object)PropertyValue); }
        public void SetProperty(string Key, double PropertyValue) { SetProperty(Key, (object)PropertyValue); }
        public void SetProperty(string Key, bool PropertyValue) { SetProperty(Key, (object)PropertyValue); }
        public void SetProperty(string Key, string PropertyValue) { SetProperty(Key, (object)PropertyValue); }
        public void SetProperty(string Key, Enum PropertyValue) { SetProperty(Key, (object)PropertyValue); }
        public void SetProperty(string Key, DateTime PropertyValue) { SetProperty(Key, (object)PropertyValue); }

        #endregion

        #region IPersistable

        public void SerializeToString(StringBuilder Target)
        {
            Target.Append(SerializeToString());
        }

        public string SerializeToString()
        {
            XmlDocument document = new XmlDocument();
            document.AppendChild(Write(document));
            return document.OuterXml;
        }

        public void SerializeToStream(Stream Target)
        {
            // Encoding.GetBytes adds no byte-order mark. The target is neither rewound nor closed.
            byte[] data = Encoding.UTF8.GetBytes(SerializeToString());
            Target.Write(data, 0, data.Length);
        }

        public Stream SerializeToStream()
        {
            MemoryStream stream = new MemoryStream();
            SerializeToStream(stream);
            // Rewound so the caller reads the XML from its start.
            stream.Position = 0;
            return stream;
        }

        public void DeserializeFromString(StringBuilder Source)
        {
            DeserializeFromString(Source.ToString());
        }

        public void DeserializeFromString(string Source)
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, external entities and DTDs are not fetched while parsing.
            document.XmlResolver = null;
            document.LoadXml(Source);
            Read(document.DocumentElement);
        }

        public void DeserializeFromStream(Stream Source)
        {
            // Disposing the reader also closes the source stream. The reader detects a byte-order
            // mark and otherwise reads UTF-8.
            using (StreamReader reader = new StreamReader(Source))
            {
                DeserializeFromString(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// &lt;properties&gt;&lt;property name="..." type="..."&gt;value&lt;/property&gt;...; a
        /// nested PropertyStorage is a properties element inside its property. Values of other
        /// types are not saved.
        /// </summary>
        private XmlElement Write(XmlDocument document)
        {
            XmlElement root = document.CreateElement("properties");
            lock (properties)
            {
                foreach (DictionaryEntry entry in properties)
                {
                    XmlElement property = document.CreateElement("property");
                    property.SetAttribute("name", (string)entry.Key);
                    if (entry.Value is PropertyStorage)
                    {
                        // "properties" marks a nested store, whose own element is written
                        // recursively inside this property.
                        property.SetAttribute("type", "properties");
                        property.AppendChild(((PropertyStorage)entry.Value).Write(document));
                    }
                    else if (entry.Value is Enum)
                    {
                        // The assembly-qualified name lets Type.GetType in Read find enums defined
                        // outside the core library. The value is written by its name.
                        property.SetAttribute("type", entry.Value.GetType().AssemblyQualifiedName);
                        property.InnerText = entry.Value.ToString();
                    }
                    else if (entry.Value is DateTime)
                    {
                        property.SetAttribute("type", typeof(DateTime).FullName);
                        // The "o" format round-trips, and Read parses it with RoundtripKind, so
                        // the date's Kind survives a save and load.
                        property.InnerText = ((DateTime)entry.Value).ToString("o", CultureInfo.InvariantCulture);
                    }
                    else if (entry.Value is IConvertible)
                    {
                        // FullName such as "System.Int32" resolves through Type.GetType from the
                        // core library. A bool is written as "True" or "False".
                        property.SetAttribute("type", entry.Value.GetType().FullName);
                        property.InnerText = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Values of any other type are left out, so they do not survive a save and
                        // load.
                        continue;
                    }
                    root.AppendChild(property);
                }
            }
            return root;
        }

        private void Read(XmlElement root)
        {
            // Entries absent from the XML are dropped rather than kept from before the load.
            properties = new Hashtable();
            foreach (XmlElement property in root.SelectNodes("property"))
            {
                string name = property.GetAttribute("name");
                string typeName = property.GetAttribute("type");
                if (typeName == "properties")
                {
                    PropertyStorage child = new PropertyStorage();
                    // The nested store is read from the properties element inside this property.
                    child.Read((XmlElement)property.SelectSingleNode("properties"));
                    properties[name] = child;
                    continue;
                }
                Type type = Type.GetType(typeName);
                if (type == null)
                {
                    // A type name that does not resolve, such as an enum whose assembly is not
                    // loaded, skips that entry.
                    continue;
                }
                if (type.IsEnum)
                {
                    // Enum.Parse accepts a single name or comma-separated names.
                    properties[name] = Enum.Parse(type, property.InnerText);
                }
                else if (type == typeof(DateTime))
                {
                    properties[name] = DateTime.Parse(property.InnerText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
                else
                {
                    // A "System.Int32" entry with text "42" becomes a boxed int, so a typed read
                    // of it returns directly without conversion. Text that does not parse throws
                    // out of the load, and entries read before it stay in the new table.
                    properties[name] = Convert.ChangeType(property.InnerText, type, CultureInfo.InvariantCulture);
                }
            }
        }

        #endregion
    }
}
