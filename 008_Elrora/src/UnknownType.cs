/*
 * Supports editing, in a property grid, a property whose value may be of several types.
 * UnknownTypeConverter turns typed text into the type of the property's current value and keeps
 * DBNull in place. ConvertValue, which the editor also uses, tries the destination type's
 * converter and then the source type's. UnknownTypeEditor shows a drop-down of four type tokens;
 * picking one converts the current value to that type or, failing that, replaces it with the
 * default from GetDefaultValueForType. The editor keeps its list box and the edited value in
 * fields that are reused across edits.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace Elrora
{

	#region UnknownTypeConverter
	/// <summary>
	/// Type converter for properties whose value type is only known at run time.
	/// Strings are converted to the type of the property's current value, and
	/// DBNull values are preserved.
	/// </summary>
	/// <remarks>
	/// A string of the form {TypeName} (for example {Int32}) sets the value to the
	/// default value of the corresponding System type.
	/// </remarks>
	public class UnknownTypeConverter : TypeConverter
	{
		public UnknownTypeConverter() : base()
		{
		}
		#region Type Conversion Members

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if(sourceType == typeof(string)) return true;
			return base.CanConvertFrom (context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if(destinationType == typeof(string)) return true;
			return base.CanConvertTo (context, destinationType);
		}
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Without a context naming both instance and property, the current value can't be
			// read, so the input is returned unconverted.
			if(context == null || context.Instance == null || context.PropertyDescriptor == null) return value;
			object currentValue = context.PropertyDescriptor.GetValue(context.Instance);

			// to allow setting of new kinda types
			if(value is string && ((string)value).Length > 1 && ((string)value)[0] == '{' && ((string)value)[((string)value).Length-1] == '}')
				value = UnknownTypeConverter.GetDefaultValueForType("System." + ((string)value).Substring(1,((string)value).Length-2));

			// By now text of the form {Name} has been swapped for a default, e.g. "{Int32}"
			// becomes a boxed 0 and "{String}" becomes null because it has no case. With no
			// current value, text is kept as typed, and empty text keeps null.
			if(currentValue == null)
			{
				if(value == null) return null;
				if(value is string)
				{
					if(((string)value).Length == 0)
						return currentValue;
					return value;
				}
			}

			// manage dbnulls
			if(currentValue == DBNull.Value)
			{
				// A DBNull current value only gives way to null or DBNull; any other input is
				// ignored and DBNull is kept.
				if(value == null || value == DBNull.Value) 
					return value;
				return currentValue; 
			}
			
			// Strings are converted to the current value's type, e.g. current 5 and text "42" give
			// 42, while "abc" throws and the catch keeps 5. Non-string input, such as a default
			// made from a {Name} token, is returned as is and so can change the type.
			if(value is string && ((string)value).Length == 0) return null;
			try 
			{
				if(value is string)
					return ConvertValue(value, currentValue.GetType(), culture);
				return value;
			} 
			catch 
			{
				return currentValue;
			}
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == null) throw new ArgumentNullException("destinationType");
			if(destinationType == typeof(string))
			{
				object ret;
				if((value == null) || (value == DBNull.Value)) return null;
				// If conversion to string throws, the value's ToString is used instead; null and
				// DBNull show as null.
				try { ret = UnknownTypeConverter.ConvertValue(value, destinationType, culture); }
				catch {	ret = value.ToString();	}
				return ret;
			}
			return base.ConvertTo (context, culture, value, destinationType);
		}
		#endregion

		#region Static Conversion Members
		/// <summary>
		/// A value already of the destination type is returned as is. Otherwise the destination's
		/// converter is tried, then the value type's converter; if neither accepts the pair, the
		/// input comes back unconverted, so callers must check the result. A null culture means the
		/// current culture.
		/// </summary>
		public static object ConvertValue(object value, Type destinationType, CultureInfo culture)
		{
			if (destinationType == null) throw new ArgumentNullException("destinationType");
			if(value == null) return null;

			Type valueType = value.GetType();

			if(destinationType.IsAssignableFrom(valueType))
				return value;

			if (culture == null) culture = CultureInfo.CurrentCulture;
			TypeConverter destConv = TypeDescriptor.GetConverter(destinationType);
			
			if (!destConv.CanConvertFrom(valueType))
			{
				TypeConverter tc = TypeDescriptor.GetConverter(valueType);
				if(tc.CanConvertTo(destinationType))
					return tc.ConvertTo(null,culture,value,destinationType);
				return value;
			}
			return destConv.ConvertFrom(null, culture, value); 
		}

		public static object GetDefaultValueForType(Type destinationType)
		{
			return GetDefaultValueForType(destinationType.FullName);
		}
		/// <summary>
		/// Matches full type names; only Int32, Double and DateTime have defaults (0, 0.0 and the
		/// current local time), and every other name gives null.
		/// </summary>
		public static object GetDefaultValueForType(string destinationType)
		{
			switch (destinationType)
			{
				case "System.Int32":
					return 0;
				case "System.Double":
					return 0.0;
				case "System.DateTime":
					return System.DateTime.Now; 
				default:
					return null;
			}
		}
		#endregion
	}
	#endregion
	
	#region UnknownTypeEditor
	public class UnknownTypeEditor : UITypeEditor 
	{ 
	    public UnknownTypeEditor() 
		{
		} 

	    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) 
		{
	        if(context != null) 
			{ 
	            return UITypeEditorEditStyle.DropDown; 
	        }
	        return base.GetEditStyle(context); 
	    }
		/// <summary>
		/// _value carries the result from the selection handler back to EditValue, and
		/// _initializing stops the handler from acting while EditValue presets the selection.
		/// </summary>
		private object _value=null;
		private ListBox _listBox = null;
		private bool _initializing = false;
		private IWindowsFormsEditorService _editsvc = null;

	    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) 
		{
	        if(context != null && provider != null) 
			{ 
	            _editsvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
	            if(_editsvc != null) 
				{ 
					_initializing = true;
					if(_listBox == null)
					{
						_listBox = new ListBox();
						_listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;

						_listBox.Items.Add("{String}");
						_listBox.Items.Add("{Int32}");
						_listBox.Items.Add("{DateTime}");
						_listBox.Items.Add("{Double}");

						_listBox.SelectedIndexChanged+=new EventHandler(_listBox_SelectedIndexChanged);
					}
					// Preselects the entry for the current value's type; for other types the
					// reused list box keeps its previous selection.
					if(value is string) _listBox.SelectedIndex = 0;
					else if(value is int) _listBox.SelectedIndex = 1;
					else if(value is DateTime) _listBox.SelectedIndex = 2;
					else if(value is double) _listBox.SelectedIndex = 3;
					
					_value = value;
					_initializing = false;
					// DropDownControl returns once the drop-down closes, after which _value holds
					// the handler's result, or the original value if nothing was picked.
					_editsvc.DropDownControl(_listBox);

					value = _value;
				}
	            return value;
	        }
	        return base.EditValue(context, provider, value);
	    }

		private void _listBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(_initializing) return;
			// Turns the token back into a type name, e.g. "{Int32}" into "System.Int32,mscorlib".
			Type type = Type.GetType("System." + ((string)_listBox.SelectedItem).Substring(1,((string)_listBox.SelectedItem).Length-2) + ",mscorlib");
			try 
			{
				if(_value != null)
				{
					_value = UnknownTypeConverter.ConvertValue(_value, type, null);
					// Because ConvertValue can return its input unchanged, a type check decides
					// whether to fall back to the default; e.g. 5 with {String} becomes "5", while
					// "abc" with {Int32} throws and becomes 0.
					if(!type.IsInstanceOfType(_value))
						_value = UnknownTypeConverter.GetDefaultValueForType(type);
				}
				else
					_value = UnknownTypeConverter.GetDefaultValueForType(type);
			} 
			catch
			{
				_value = UnknownTypeConverter.GetDefaultValueForType(type);
			} 
			// Closing the drop-down ends the wait in EditValue.
			_editsvc.CloseDropDown();
			_editsvc=null;
		}
	} 
	#endregion
}
