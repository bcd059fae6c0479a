using System;

namespace KPL.Extensibility
{
	/// <summary>
	/// Where a library member shows: Global members are called without their class name, the
	/// others sort the members for the Namespace Browser.
	/// </summary>
	public enum MemberScope
	{
		Global,
		Public,
		Protected,
		Advanced,
		Instance,
		Static,
		NonStatic
	}

	/// <summary>
	/// Marks a class as a library that KPL programs can call. A static class exposes its static
	/// members, any other class its instance members.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class ExtensionAttribute : Attribute
	{
		private bool isStaticClass;

		public ExtensionAttribute()
		{
		}

		public ExtensionAttribute(bool isStaticClass)
		{
			this.isStaticClass = isStaticClass;
		}

		public bool IsStaticClass
		{
			get { return isStaticClass; }
			set { isStaticClass = value; }
		}
	}

	/// <summary>The namespace that KPL programs see a library class in.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class NamespaceAliasAttribute : Attribute
	{
		private string alias;

		public NamespaceAliasAttribute(string alias)
		{
			this.alias = alias;
		}

		public string Alias
		{
			get { return alias; }
		}
	}

	/// <summary>Keeps a public member out of the library's KPL view.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public class HiddenMemberAttribute : Attribute
	{
	}

	/// <summary>A static method that a compiled program calls when it ends.</summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	public class CleanupAttribute : Attribute
	{
	}

	/// <summary>The KPL element type of an array parameter or return value ("Integer", "String").</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false)]
	public class ArrayTypeAliasAttribute : Attribute
	{
		private string elementType;

		public ArrayTypeAliasAttribute(string elementType)
		{
			this.elementType = elementType;
		}

		public string ElementType
		{
			get { return elementType; }
		}
	}

	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, Inherited = false)]
	public class MemberVisibilityAttribute : Attribute
	{
		private MemberScope visibility;

		public MemberVisibilityAttribute()
		{
		}

		public MemberVisibilityAttribute(MemberScope visibility)
		{
			this.visibility = visibility;
		}

		public MemberScope Visibility
		{
			get { return visibility; }
			set { visibility = value; }
		}
	}

	/// <summary>An assembly whose libraries load without a full licence.</summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public class AllowBasicAccessAttribute : Attribute
	{
	}

	/// <summary>The product a library assembly brands the IDE with.</summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class BrandingInformation : Attribute
	{
		private string productName;
		private string extraData;
		private object data;

		public BrandingInformation(string productName)
		{
			this.productName = productName;
		}

		public string ProductName
		{
			get { return productName; }
		}

		public string ExtraData
		{
			get { return extraData; }
			set { extraData = value; }
		}

		public object Data
		{
			get { return data; }
			set { data = value; }
		}
	}
}
