/*
 * Sorts ListView items by the text or value of one column, with subclasses that compare
 * case-sensitively or as int, double or DateTime, and a type converter that lets a designer pick a
 * sorter by name. IComparer.Compare first applies pinned positions, taken from
 * AdvancedListViewItem.SortPosition or from "SortToTop"/"SortToBottom" Tag strings. It then reads
 * the column from each item and passes the pair to one of two CompareColumns overloads, negating
 * the result when descending. Typed subclasses override CanCompareObject to get the object
 * overload, and their string overload parses text and forwards to it.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

namespace Elrora.Windows.Forms
{
	[TypeConverter(typeof(ListViewSorterTypeConverter))]
	public class ListViewSorter : IComparer
	{
		/// <summary>
		/// Index into SubItems; an item with too few subitems yields null for this column rather
		/// than throwing.
		/// </summary>
		private int _column = 0;
		private bool _ascending = true;

		public ListViewSorter()
		{
		}

		public ListViewSorter(int column, bool ascending)
		{
			_column = column;
			_ascending = ascending;
		}

		public bool Ascending
		{
			get { return _ascending; }
			set { _ascending = value; }
		}

		public int Column
		{
			get { return _column; }
			set { _column = value; }
		}

		/// <summary>
		/// Only when this is true and the items are AdvancedListViewItem does Compare read subitem
		/// Value instead of Text and call the object overload.
		/// </summary>
		protected virtual bool CanCompareObject
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Culture-sensitive, case-ignoring comparison; string.Compare sorts a null (missing
		/// subitem) before any string.
		/// </summary>
		public virtual int CompareColumns(string first, string second)
		{
			return string.Compare(first, second, true);
		}

		/// <summary>
		/// Compare calls this only when CanCompareObject is true, so subclasses that override one
		/// override the other.
		/// </summary>
		public virtual int CompareColumns(object first, object second)
		{
			return 0;
		}

		/// <summary>
		/// Null items sort first: null against null is 0, null x is -1, null y is 1.
		/// </summary>
		int IComparer.Compare(object x, object y)
		{
			// check objects
			if(x == null && y == null)
			{
				return 0;
			}

			if(x == null)
			{
				return -1;
			}

			if(y == null)
			{
				return 1;
			}

			// should we compare object
			object first = null;
			object second = null;
			bool comparedObject = false;

			if(x is AdvancedListViewItem)
			{
				AdvancedListViewItem lvix = x as AdvancedListViewItem;
				AdvancedListViewItem lviy = y as AdvancedListViewItem;

				// Pinned positions return before the ascending flag is applied, so Top items stay
				// first and Bottom items last in either direction. Example: x Top, y Bottom
				// returns -1 immediately. Differing positions that are neither Top nor Bottom fall
				// through to the value comparison.
				if(lvix.SortPosition != lviy.SortPosition)
				{
					// position of x
					if(lvix.SortPosition == SortPosition.Top)
					{
						return -1;
					}
					else if(lvix.SortPosition == SortPosition.Bottom)
					{
						return 1;
					}

					// position of y
					if(lviy.SortPosition == SortPosition.Top)
					{
						return 1;
					}
					else if(lviy.SortPosition == SortPosition.Bottom)
					{
						return -1;
					}
				}

				if(this.CanCompareObject)
				{
					comparedObject = true;
					first = lvix.SubItems.Count > _column ? lvix.SubItems[_column].Value : null;
					second = lviy.SubItems.Count > _column ? lviy.SubItems[_column].Value : null;
				}
				else
				{
					first = lvix.SubItems.Count > _column ? lvix.SubItems[_column].Text : null;
					second = lviy.SubItems.Count > _column ? lviy.SubItems[_column].Text : null;
				}
			}
			else
			{
				ListViewItem lvix = x as ListViewItem;
				ListViewItem lviy = y as ListViewItem;

				// Same pinning for plain items through string Tags, with "SortToBottom" checked
				// before "SortToTop". Example: x tagged "SortToTop", y tagged "SortToBottom"
				// returns -1 from the second test.
				if(lvix.Tag != lviy.Tag)
				{
					if(lvix.Tag is string && (string)lvix.Tag == "SortToBottom")
					{
						return 1;
					}
					else if(lviy.Tag is string && (string)lviy.Tag == "SortToBottom")
					{
						return -1;
					}
					else if(lvix.Tag is string && (string)lvix.Tag == "SortToTop")
					{
						return -1;
					}
					else if(lviy.Tag is string && (string)lviy.Tag == "SortToTop")
					{
						return 1;
					}
				}

				first = lvix.SubItems.Count > _column ? lvix.SubItems[_column].Text : null;
				second = lviy.SubItems.Count > _column ? lviy.SubItems[_column].Text : null;
			}

			// compare values
			try
			{
				// The object overload runs only on the AdvancedListViewItem path with
				// CanCompareObject true; plain ListViewItems always go through the string
				// overload, which typed sorters parse. Example: result 1 with _ascending false
				// returns -1.
				int result = this.CanCompareObject && comparedObject != false ? this.CompareColumns(first, second) : this.CompareColumns((string)first, (string)second);
				return _ascending ? result : -result;
			}
			catch
			{
				// Any exception from a comparison makes the pair count as equal.
				return 0;
			}
		}
	}

	public class CaseSensitiveListViewSorter : ListViewSorter
	{
		public CaseSensitiveListViewSorter()
		{
		}

		public CaseSensitiveListViewSorter(int column, bool ascending) :
			base(column, ascending)
		{
		}

		/// <summary>
		/// Same culture-sensitive comparison as the base, but upper and lower case differ.
		/// </summary>
		public override int CompareColumns(string first, string second)
		{
			return string.Compare(first, second, false);
		}
	}

	public class Int32ListViewSorter : ListViewSorter
	{
		public Int32ListViewSorter()
		{
		}

		public Int32ListViewSorter(int column, bool ascending) :
			base(column, ascending)
		{
		}

		protected override bool CanCompareObject
		{
			get
			{
				return true;
			}
		}

		public override int CompareColumns(object first, object second)
		{
			// int.CompareTo(object) throws when the second value is not an int, and Compare then
			// reports the pair as equal.
			return ((int)first).CompareTo(second);
		}

		public override int CompareColumns(string first, string second)
		{
			try
			{
				// Parses with the current culture, so "10" versus "9" gives 1 where the text
				// comparison would give -1; a null or unparsable cell makes the pair equal.
				return CompareColumns((object)int.Parse(first), (object)int.Parse(second));
			}
			catch {}
			return 0;
		}
	}

	public class DoubleListViewSorter : ListViewSorter
	{
		public DoubleListViewSorter()
		{
		}

		public DoubleListViewSorter(int column, bool ascending) :
			base(column, ascending)
		{
		}

		protected override bool CanCompareObject
		{
			get
			{
				return true;
			}
		}

		public override int CompareColumns(object first, object second)
		{
			return ((double)first).CompareTo(second);
		}

		public override int CompareColumns(string first, string second)
		{
			try
			{
				// Same parse-and-forward scheme as the int sorter, using double.Parse.
				return CompareColumns((object)double.Parse(first), (object)double.Parse(second));
			}
			catch {}
			return 0;
		}
	}

	public class DateTimeListViewSorter : ListViewSorter
	{
		public DateTimeListViewSorter()
		{
		}

		public DateTimeListViewSorter(int column, bool ascending) :
			base(column, ascending)
		{
		}

		protected override bool CanCompareObject
		{
			get
			{
				return true;
			}
		}

		public override int CompareColumns(object first, object second)
		{
			return ((DateTime)first).CompareTo(second);
		}

		public override int CompareColumns(string first, string second)
		{
			try
			{
				// Dates are parsed with the current culture, so the same text can parse
				// differently on another machine's culture.
				return CompareColumns((object)DateTime.Parse(first), (object)DateTime.Parse(second));
			}
			catch {}
			return 0;
		}
	}

	public class ListViewSorterTypeConverter : TypeConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			// Values are offered only with a context; being non-exclusive, the designer also
			// accepts typed names, handled by ConvertFrom.
			if(context != null)
			{
				return true;
			}

			return base.GetStandardValuesSupported (context);
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			if(context != null)
			{
				return false;
			}

			return base.GetStandardValuesExclusive(context);
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// Fresh default instances each call, every one on column 0 and ascending.
			ListViewSorter[] values = 
				{
					new ListViewSorter(),
					new CaseSensitiveListViewSorter(),
					new Int32ListViewSorter(),
					new DoubleListViewSorter(),
					new DateTimeListViewSorter()
				};

			return new StandardValuesCollection(values);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if(typeof(ListViewSorter).IsAssignableFrom(destinationType))
			{
				return true;
			}

			if(destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
			{
				return true;
			}

			return base.CanConvertTo(context, destinationType);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if(sourceType == typeof(string))
			{
				return true;
			}

			return base.CanConvertFrom (context, sourceType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Subclass tests pick the display name; the base class and any unlisted subclass
			// become "Case Insensitive". These names are the ones ConvertFrom recognises.
			if(destinationType == typeof(string))
			{
				if(value is Int32ListViewSorter)
				{
					return "Integer";
				}
				else if(value is CaseSensitiveListViewSorter)
				{
					return "Case Sensitive";
				}
				else if(value is DoubleListViewSorter)
				{
					return "Double";
				}
				else if(value is DateTimeListViewSorter)
				{
					return "Date & Time";
				}
				else
				{
					return "Case Insensitive";
				}
			}

			if(value is ListViewSorter && destinationType == typeof(InstanceDescriptor))
			{
				Type type = value.GetType();
				// Designer code recreates the sorter through its parameterless constructor, so
				// Column and Ascending are not part of the descriptor.
				return new InstanceDescriptor(type.GetConstructor(new Type[]{}), new object[]{});
			}

			return base.ConvertTo (context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if(value is string)
			{
				// Names match regardless of case through invariant uppercasing. Example: "date &
				// time" becomes "DATE & TIME" and yields a DateTimeListViewSorter; unknown text
				// yields the base sorter instead of failing.
				switch(((string)value).ToUpper(System.Globalization.CultureInfo.InvariantCulture))
				{
					case "INTEGER":
						return new Int32ListViewSorter();

					case "DOUBLE":
						return new DoubleListViewSorter();

					case "CASE SENSITIVE":
						return new CaseSensitiveListViewSorter();

					case "DATE & TIME":
						return new DateTimeListViewSorter();

					default:
						return new ListViewSorter();
				}
			}
			return base.ConvertFrom(context, culture, value);
		}
	}
}
