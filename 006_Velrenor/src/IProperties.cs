/*
 * Defines a key-value property store whose contents can be written to and read back from strings,
 * string builders and streams. IProperties adds typed getters that each take a default value,
 * matching typed setters, and key removal, lookup and clearing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using ActiproSoftware.SyntaxEditor;

namespace Velrenor
{
    public interface IPersistable
    {
        /// <summary>
        /// Writes into the caller's builder; the overload without arguments returns the text
        /// instead.
        /// </summary>
        void SerializeToString(StringBuilder Target);
        string SerializeToString();

        void SerializeToStream(System.IO.Stream Target);
        /// <summary>
        /// Returns a stream holding the serialized data instead of writing into a stream supplied
        /// by the caller.
        /// </summary>
        System.IO.Stream SerializeToStream();
        
        void DeserializeFromString(StringBuilder Source);
        void DeserializeFromString(string Source);

        void DeserializeFromStream(System.IO.Stream Source);
    }

    public interface IProperties : IPersistable
    {
        void RemoveProperty(string Key);
        bool ContainsKey(string Key);
        void Clear();
        System.Collections.ICollection Keys { get; }
        System.Collections.ICollection Values { get; }

        /// <summary>
        /// Only this overload takes no default; in the others the default's static type picks the
        /// overload, so passing 0 selects the int version and passing 0L selects the long one.
        /// </summary>
        string GetProperty(string Key);
        object GetProperty(string Key, object DefaultValue);
        Char GetProperty(string Key, Char DefaultValue);
        byte GetProperty(string Key, byte DefaultValue);
        short GetProperty(string Key, short DefaultValue);
        int GetProperty(string Key, int DefaultValue);
        long GetProperty(string Key, long DefaultValue);
        decimal GetProperty(string Key, decimal DefaultValue);
        double GetProperty(string Key, double DefaultValue);
        bool GetProperty(string Key, bool DefaultValue);
        string GetProperty(string Key, string DefaultValue);
        /// <summary>
        /// Both Enum overloads use the base Enum type, so a value of any enumeration can be passed.
        /// </summary>
        Enum GetProperty(string Key, Enum DefaultValue);
        DateTime GetProperty(string Key, DateTime DefaultValue);

        void SetProperty(string Key, object PropertyValue);
        void SetProperty(string Key, Char PropertyValue);
        void SetProperty(string Key, byte PropertyValue);
        void SetProperty(string Key, short PropertyValue);
        void SetProperty(string Key, int PropertyValue);
        void SetProperty(string Key, long PropertyValue);
        void SetProperty(string Key, decimal PropertyValue);
        void SetProperty(string Key, double PropertyValue);
        void SetProperty(string Key, bool PropertyValue);
        void SetProperty(string Key, string PropertyValue);
        void SetProperty(string Key, Enum PropertyValue);
        void SetProperty(string Key, DateTime PropertyValue);
    }
}
