using System;
using System.ComponentModel;

namespace Elrora
{
	/// <summary>
	/// At most one per class. Inherit is plain data and is separate from the AttributeUsage
	/// Inherited flag, which keeps its default.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=false)]
	public sealed class StaticResourcesAttribute : System.Attribute
	{
		private string _resourceName = null;
		private string _baseResourceName = null;
		/// <summary>
		/// Unless set, both names are null and Inherit is false.
		/// </summary>
		private bool _inherit = false;


		/// <summary>
		/// Default constructor.
		/// </summary>
		public StaticResourcesAttribute()
		{
		}

		/// <summary>
		/// Name of an embedded resource (syntax is same as used by .NET types for embedded resources).
		/// </summary>
		public string ResourceName
		{
			get
			{
				return _resourceName;
			}
			set
			{
				_resourceName = value;
			}
		}

		/// <summary>
		/// see Component.BaseResourceName property
		/// </summary>
		public string BaseResourceName
		{
			get
			{
				return _baseResourceName;
			}
			set
			{
				_baseResourceName = value;
			}
		}

        public bool Inherit
        {
            get
            {
                return _inherit;
            }
            set
            {
                _inherit = value;
            }
        }


	}
}
