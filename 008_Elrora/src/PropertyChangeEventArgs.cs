/*
 * Carries one property change to event handlers: the object, the property name, and the old and
 * new values. Because it derives from CancelEventArgs, a handler can set Cancel to veto the
 * change. Every value stays settable after construction.
 */
using System.ComponentModel;

namespace Elrora
{
	public class PropertyChangeEventArgs : CancelEventArgs
	{
		#region Fields

		private object _component = null;
		private string _propertyName = null;
		private object _initialValue = null;
		private object _newValue = null;

		#endregion

		/// <summary>
		/// Leaves all four values null until they are set.
		/// </summary>
		public PropertyChangeEventArgs()
		{
		}

		public PropertyChangeEventArgs(object component, string propertyName, object initialValue, object newValue)
		{
			_component = component;
			_propertyName = propertyName;
			_initialValue = initialValue;
			_newValue = newValue;
		}

		#region Properties

		public object Component
		{
			get
			{
				return _component;
			}
			set
			{
				_component = value;
			}
		}

		public string PropertyName
		{
			get
			{
				return _propertyName;
			}
			set
			{
				_propertyName = value;
			}
		}

		public object InitialValue
		{
			get
			{
				return _initialValue;
			}
			set
			{
				_initialValue = value;
			}
		}

		public object NewValue
		{
			get
			{
				return _newValue;
			}
			set
			{
				_newValue = value;
			}
		}

		#endregion
	}
}
