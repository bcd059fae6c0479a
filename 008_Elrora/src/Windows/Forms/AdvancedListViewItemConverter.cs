/*
 * Lets the Windows Forms designer turn an AdvancedListViewItem into an InstanceDescriptor, which
 * code serialization uses to emit a constructor call that rebuilds the item.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

namespace Elrora.Windows.Forms
{
	public class AdvancedListViewItemConverter : TypeConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if(destinationType == typeof(InstanceDescriptor))
				return true;
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if(value is AdvancedListViewItem && destinationType == typeof(InstanceDescriptor))
			{
				AdvancedListViewItem item = (AdvancedListViewItem)value;

				object[] args = new object[4];
				Type[] types = new Type[4] { typeof(AdvancedSubItem[]), typeof(int), typeof(bool), typeof(SortPosition) };

				// The subitems are copied into a new array so the descriptor holds a value of the
				// AdvancedSubItem[] type that the constructor parameter expects.
				AdvancedSubItem[] subItems = new AdvancedSubItem[item.SubItems.Count];
				item.SubItems.CopyTo(subItems, 0);

				args[0] = subItems;
				args[1] = item.ImageIndex;
				args[2] = item.Selected;
				args[3] = item.SortPosition;

				// The argument order must match the types array, or GetConstructor will find a
				// different constructor or none.
				ConstructorInfo ci = typeof(AdvancedListViewItem).GetConstructor(types);
				return new InstanceDescriptor(ci, args);
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
