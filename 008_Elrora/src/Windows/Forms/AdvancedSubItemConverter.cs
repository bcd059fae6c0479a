using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.ComponentModel.Design.Serialization;

namespace Elrora.Windows.Forms
{
	/// <summary>
	/// A <see cref="TypeConverter"/> for <see cref="AdvancedSubItem"/>s.
	/// </summary>
	public class AdvancedSubItemConverter : TypeConverter
	{
		/// <summary>
		/// Determines whether this type converter can convert an <see cref="AdvancedSubItem"/> to the given type.
		/// </summary>
		/// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
		/// <param name="destinationType">A <see cref="Type"/> representing the type to convert an <see cref="AdvancedSubItem"/> to.</param>
		/// <returns><b>true</b> if this converter can perform the conversion; otherwise, <b>false</b>.</returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// Reporting InstanceDescriptor support is what lets the designer write sub-items into
			// generated code.
			if (destinationType == typeof(InstanceDescriptor))
				return true;
			return base.CanConvertTo(context, destinationType);
		}

		/// <summary>
		/// Converts an <see cref="AdvancedSubItem"/> to another type.
		/// </summary>
		/// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
		/// <param name="culture">A <see cref="System.Globalization.CultureInfo"/>.</param>
		/// <param name="value">The value to convert.</param>
		/// <param name="destinationType">The type to convert the value parameter to.</param>
		/// <returns>An object that represents the converted value.</returns>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (value is AdvancedSubItem && destinationType == typeof(InstanceDescriptor))
			{
				AdvancedSubItem subitem = (AdvancedSubItem)value;
				// The designer serializer emits a call to the eight-argument constructor with
				// these values; settings that should not be serialized are passed as Color.Empty
				// or null so the generated code leaves them at their defaults.
				object[] args = new object[]
				{
					subitem.Value,
					subitem.MinValue,
					subitem.MaxValue,
					(subitem.ShouldSerializeForeColor() ? subitem.ForeColor : Color.Empty),
					(subitem.ShouldSerializeAltForeColor() ? subitem.AltForeColor : Color.Empty),
					(subitem.ShouldSerializeBackColor() ? subitem.BackColor : Color.Empty),
					(subitem.ShouldSerializeFont() ? subitem.Font : null),
					(subitem.ShouldSerializeValueType() ? subitem.ValueType : null)
				};
				// These types must match the constructor signature exactly in order and count, or
				// GetConstructor returns null and the descriptor cannot be built.
				Type[] types = new Type[]
				{
					typeof(object),
					typeof(object),
					typeof(object),
					typeof(Color),
					typeof(Color),
					typeof(Color),
					typeof(Font),
					typeof(Type)
				};
				ConstructorInfo ci = typeof(AdvancedSubItem).GetConstructor(types);
				return new InstanceDescriptor(ci, args);
			}
			// Any other value or destination type falls back to the default conversion.
			return base.ConvertTo (context, culture, value, destinationType);
		}
	}
}
