using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace Elrora.Design
{
	/// <summary>
	/// A UI Type Editor for EditorBrowsable StringCollections.
	/// </summary>
	public class StringCollectionEditor : CollectionEditor
	{
		/// <summary>
		/// A string object that can be placed in the collection editor.
		/// </summary>
		private class StringValue
		{
			/// <summary>
			/// Null until set; ToString then returns null, so the editor shows an empty caption.
			/// </summary>
			private string _value = null;

			public StringValue()
			{
			}

			public StringValue(string value)
			{
				_value = value;
			}

			public string Value
			{
				get { return _value; }
				set { _value = value; }
			}

			public override string ToString()
			{
				return Value;
			}
		}

		/// <summary>
		/// Defines a collection of StringValue objects.
		/// </summary>
		private class StringValueCollection : CollectionBase
		{
			/// <summary>
			/// Creates a new StringValueCollection.
			/// </summary>
			public StringValueCollection()
			{
			}

			/// <summary>
			/// Creates a new StringValueCollection from the specified StringCollection.
			/// </summary>
			public StringValueCollection(StringCollection values)
			{
				// Order is kept, so the editor lists strings in the same order as the source
				// collection.
				foreach (string text in values)
					Add(new StringValue(text));
			}

			/// <summary>
			/// Gets or sets the item at the specified index.
			/// </summary>
			public StringValue this[int index]
			{
				get { return List[index] as StringValue; }
				set { List[index] = value; }
			}

			/// <summary>
			/// Adds a new StringValue to the StringValueCollection.
			/// </summary>
			public int Add(StringValue value)
			{
				return List.Add(value);
			}

			/// <summary>
			/// Removes a StringValue from the StringValueCollection.
			/// </summary>
			public void Remove(StringValue value)
			{
				List.Remove(value);
			}

			/// <summary>
			/// Replicates the contains of the current collection as a StringCollection.
			/// </summary>
			public StringCollection ToCollection()
			{
				StringCollection collection = new StringCollection();

				foreach (StringValue value in this)
					collection.Add(value.Value);

				return collection;
			}

			/// <summary>
			/// Replicates the contains of the current collection into the specified StringCollection.
			/// </summary>
			public void DuplicateTo(StringCollection collection)
			{
				// Clearing first makes the target an exact copy; without it the edited items would
				// be appended after the old ones.
				collection.Clear();

				foreach (StringValue value in this)
					collection.Add(value.Value);
			}
		}

		/// <summary>
		/// Creates a new StringCollectionEditor.
		/// </summary>
		public StringCollectionEditor()
			: base(typeof (StringValueCollection))
		{
		}

		/// <summary>
		/// Begins the process of editing the specified value.
		/// </summary>
		public override object EditValue
			(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (value is StringCollection)
			{
				// The editor works on a wrapper collection because CollectionEditor cannot create
				// or edit bare strings; StringValue gives it an object with a settable Value.
				StringValueCollection collection = new StringValueCollection(value as StringCollection);
				base.EditValue(context, provider, collection);
				// The edited items are copied back into the caller's instance, so the property
				// keeps the same StringCollection object rather than receiving a new one.
				collection.DuplicateTo(value as StringCollection);

				// The original reference is returned on purpose; the copy above has already
				// replaced its contents.
				return value;
			}
			else
				return base.EditValue(context, provider, value);
		}
	}
}
