using System;
using System.CodeDom;
using System.Collections.Generic;

using KPL.Extensibility.Libraries;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// Finds the type a name means: a built-in type, a type of the program being built, or a type
	/// of the extension libraries.
	/// </summary>
	[Serializable]
	public class DomTypeResolver
	{
		public static readonly DomTypeReference voidType = new DomTypeReference("System.Void");
		public static readonly DomTypeReference objectType = new DomTypeReference("System.Object");
		public static readonly DomTypeReference intType = new DomTypeReference("Integer");
		public static readonly DomTypeReference boolType = new DomTypeReference("Boolean");
		public static readonly DomTypeReference stringType = new DomTypeReference("String");
		public static readonly DomTypeReference decimalType = new DomTypeReference("Decimal");

		List<DomTypeBuilder> types = new List<DomTypeBuilder>();

		public DomTypeResolver()
		{
		}

		/// <summary>
		/// The types of the program now being built; set anew by every namespace built.
		/// </summary>
		internal List<DomTypeBuilder> Types
		{
			get { return types; }
			set { types = value; }
		}

		#region Static Methods

		internal static DomTypeReference GetBuiltinType(string Name)
		{
			if(Name == null) return null;
			if(string.Compare(Name, intType.BaseType, true) == 0) return intType;
			if(string.Compare(Name, decimalType.BaseType, true) == 0) return decimalType;
			if(string.Compare(Name, boolType.BaseType, true) == 0) return boolType;
			if(string.Compare(Name, stringType.BaseType, true) == 0) return stringType;
			if(string.Compare(Name, objectType.BaseType, true) == 0) return objectType;
			if(string.Compare(Name, voidType.BaseType, true) == 0) return voidType;
			return null;
		}

		/// <summary>
		/// Two references name the same type when their names (ignoring case) and ranks agree,
		/// element types included.
		/// </summary>
		public static bool AreEqual(CodeTypeReference First, CodeTypeReference Second)
		{
			if((object)First == (object)Second)
				return true;
			if(First == null || Second == null)
				return false;
			if(First.ArrayRank != Second.ArrayRank)
				return false;
			if(First.ArrayRank > 0)
				return AreEqual(First.ArrayElementType, Second.ArrayElementType);
			return string.Compare(First.BaseType, Second.BaseType, true) == 0;
		}

		public static bool AreSameType(CodeTypeReference First, CodeTypeReference Second)
		{
			return AreEqual(First, Second);
		}

		public static bool IsSameType(CodeTypeReference First, CodeTypeReference Second)
		{
			return AreEqual(First, Second);
		}

		/// <summary>
		/// The name shown to the programmer: "Integer", "Integer[,]", a class's own name, or a
		/// library type's full name.
		/// </summary>
		public static string GetTypeName(CodeTypeReference Type)
		{
			if(Type == null)
				return "";
			if(Type.ArrayRank > 0 && Type.ArrayElementType != null)
				return GetTypeName(Type.ArrayElementType) + "[" + new string(',', Type.ArrayRank - 1) + "]";
			if(Type is DomTypeReference && ((DomTypeReference)Type).TypeBuilder != null)
				return ((DomTypeReference)Type).TypeBuilder.Name;
			string name = Type.BaseType;
			if(name.StartsWith("System.") && GetBuiltinType(name) != null)
				return name.Substring(7);
			return name;
		}

		#endregion

		#region Resolution

		/// <summary>
		/// A new reference to the named type, or null when no type has that name.
		/// </summary>
		public DomTypeReference Resolve(string TypeName)
		{
			if(TypeName == null)
				return null;
			DomTypeReference builtin = GetBuiltinType(TypeName);
			if(builtin != null)
				return new DomTypeReference(builtin.BaseType);

			DomTypeBuilder type = FindType(TypeName);
			if(type != null)
				return new DomTypeReference(type);

			ExtensionType ext = null;
			try
			{
				ext = LibraryManager.GetType(TypeName);
			}
			catch(Exception ex)
			{
				Utilities.LogException(ex);
			}
			if(ext != null)
				return new DomTypeReference(ext);
			return null;
		}

		/// <summary>
		/// Turns a reference that came from elsewhere (a library signature) into one of this
		/// resolver, keeping its rank.
		/// </summary>
		public DomTypeReference Resolve(CodeTypeReference Type)
		{
			if(Type == null)
				return null;
			if(Type.ArrayRank > 0)
			{
				DomTypeReference element = Resolve(Type.ArrayElementType != null ? Type.ArrayElementType : new CodeTypeReference(Type.BaseType));
				if(element == null)
					return null;
				return new DomTypeReference(element, Type.ArrayRank);
			}
			if(Type is DomTypeReference)
				return (DomTypeReference)Type;
			return Resolve(Type.BaseType);
		}

		internal DomTypeBuilder FindType(string TypeName)
		{
			for(int i = 0; i < types.Count; i++)
			{
				if(types[i].IsTypeOf(TypeName))
					return types[i];
			}
			return null;
		}

		public CodeTypeDeclaration GetTypeDeclaration(string TypeName)
		{
			DomTypeBuilder type = FindType(TypeName);
			if(type != null)
				return type;
			DomTypeReference reference = Resolve(TypeName);
			if(reference != null && reference.LibraryType != null)
				return reference.LibraryType.TypeDeclaration;
			return null;
		}

		public CodeTypeDeclaration GetTypeDeclaration(CodeTypeReference Type)
		{
			if(Type is DomTypeReference && ((DomTypeReference)Type).TypeBuilder != null)
				return ((DomTypeReference)Type).TypeBuilder;
			return GetTypeDeclaration(Type.BaseType);
		}

		/// <summary>
		/// The type of an expression's value; void for none and the any type for an expression
		/// that carries no type.
		/// </summary>
		public DomTypeReference ResolveExpressionType(CodeExpression Expression)
		{
			if(Expression == null)
				return voidType;
			if(Expression is ITypedObject)
			{
				DomTypeReference type = ((ITypedObject)Expression).ExpressionType;
				return type != null ? type : voidType;
			}
			return objectType;
		}

		#endregion
	}
}
