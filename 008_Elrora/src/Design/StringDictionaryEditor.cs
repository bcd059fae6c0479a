using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows.Forms;

namespace Elrora.Design
{
	/// <summary>
	/// A UI Type Editor for EditorBrowsable StringDictionaries.
	/// </summary>
	public class StringDictionaryEditor : CollectionEditor
	{
		/// <summary>
		/// A string/string pair that can be placed into the collection editor.
		/// </summary>
		private class StringDictionaryValue
		{
			private string _key = null;
			private string _value = null;

			public StringDictionaryValue()
			{
			}

			public StringDictionaryValue(string key, string value)
			{
				_key = key;
				_value = value;
			}

			public string Value
			{
				get { return _value; }
				set { _value = value; }
			}

			public string Key
			{
				get { return _key; }
				// Keys are lower-cased with the invariant culture to match StringDictionary's own
				// lower-casing, so "Name" and "name" show as one key. A null key throws here.
				set { _key = value.ToLower(CultureInfo.InvariantCulture); }
			}

			public override string ToString()
			{
				// The key is the caption shown in the editor's item list.
				return Key;
			}
		}

		/// <summary>
		/// Defines a collection of StringDictionaryValue objects.
		/// </summary>
		private class StringDictionaryValueCollection : CollectionBase
		{
			/// <summary>
			/// Creates a new StringDictionaryValueCollection.
			/// </summary>
			public StringDictionaryValueCollection()
			{
			}

			/// <summary>
			/// Creates a new StringDictionaryValueCollection from the specified StringDictionary.
			/// </summary>
			public StringDictionaryValueCollection(StringDictionary values)
			{
				// Keys come back already lower-cased from StringDictionary, so the constructor can
				// store them without passing through the Key setter.
				foreach (DictionaryEntry pair in values)
					Add(new StringDictionaryValue(pair.Key as string, pair.Value as string));
			}

			/// <summary>
			/// Gets or sets the item at the specified index.
			/// </summary>
			public StringDictionaryValue this[int index]
			{
				get { return List[index] as StringDictionaryValue; }
				set { List[index] = value; }
			}

			/// <summary>
			/// Adds a new StringDictionaryValue to the StringDictionaryValueCollection.
			/// </summary>
			public int Add(StringDictionaryValue value)
			{
				return List.Add(value);
			}

			/// <summary>
			/// Removes a StringDictionaryValue from the StringDictionaryValueCollection.
			/// </summary>
			public void Remove(StringDictionaryValue value)
			{
				List.Remove(value);
			}

			/// <summary>
			/// Replicates the contains of the current collection as a StringDictionary.
			/// </summary>
			public StringDictionary ToCollection()
			{
				StringDictionary dictionary = new StringDictionary();

				foreach (StringDictionaryValue value in this)
					dictionary.Add(value.Key, value.Value);

				return dictionary;
			}

			/// <summary>
			/// Replicates the contains of the current collection into the specified StringDictionary.
			/// </summary>
			public void DuplicateTo(StringDictionary collection)
			{
				// Clearing drops pairs removed in the editor. The pairs are first copied into a
				// scratch dictionary, so a missing or repeated key throws before anything is cleared.
				ToCollection();
				collection.Clear();

				foreach (StringDictionaryValue value in this)
					collection.Add(value.Key, value.Value);
			}
		}

		/// <summary>
		/// Creates a new StringDictionaryEditor.
		/// </summary>
		public StringDictionaryEditor()
			: base(typeof (StringDictionaryValueCollection))
		{
		}

		/// <summary>
		/// Begins the process of editing the specified value.
		/// </summary>
		public override object EditValue
			(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (value is StringDictionary)
			{
				// StringDictionary entries are wrapped as key/value objects the collection editor
				// can create and edit.
				StringDictionaryValueCollection collection = new StringDictionaryValueCollection(value as StringDictionary);
				base.EditValue(context, provider, collection);
				// The edited pairs replace the contents of the caller's dictionary, keeping the
				// same instance.
				collection.DuplicateTo(value as StringDictionary);

				return value;
			}
			else
				return base.EditValue(context, provider, value);
		}
	}
}
