using System;
using System.CodeDom;
using System.Reflection;

using KPL.Extensibility.Libraries;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.CodeDom
{
	/// <summary>
	/// A type of the language: one of the built-in types (Integer, Decimal, Boolean, String, named
	/// as ExtensionType names them), a type of the program, or a library type. Array types keep
	/// their element type in ArrayElementType and the size expressions in RankSpecifiers.
	/// </summary>
	[Serializable]
	public class DomTypeReference : CodeTypeReference, ISettableRange
	{
		DomTypeBuilder typeBuilder;
		ExtensionType extensionType;
		bool extensionLookedUp;
		ParseNodeList rankSpecifiers = new ParseNodeList();
		SourceRange range;
		SourceRange extendedRange;

		public DomTypeReference(string TypeName)
			: base(TypeName)
		{
		}

		public DomTypeReference(DomTypeBuilder Type)
			: base(Type.FullName)
		{
			typeBuilder = Type;
			extensionLookedUp = true;
		}

		public DomTypeReference(ExtensionType Type)
			: base(Type.FullName)
		{
			extensionType = Type;
			extensionLookedUp = true;
		}

		/// <summary>
		/// An array of Rank dimensions of ElementType.
		/// </summary>
		public DomTypeReference(DomTypeReference ElementType, int Rank)
			: base(ElementType, Rank)
		{
			extensionLookedUp = true;
		}

		#region Properties

		public DomTypeReference ElementType
		{
			get
			{
				if(ArrayElementType is DomTypeReference)
					return (DomTypeReference)ArrayElementType;
				if(ArrayElementType != null)
					return new DomTypeReference(ArrayElementType.BaseType);
				return this;
			}
		}

		/// <summary>
		/// The size expressions written after the type name, for example the 10 in Integer[10].
		/// </summary>
		public ParseNodeList RankSpecifiers
		{
			get { return rankSpecifiers; }
		}

		internal DomTypeBuilder TypeBuilder
		{
			get { return IsArray ? null : typeBuilder; }
		}

		internal ExtensionType LibraryType
		{
			get
			{
				if(IsArray)
					return null;
				if(!extensionLookedUp)
				{
					extensionLookedUp = true;
					if(!IsBuiltinName(BaseType))
					{
						try
						{
							extensionType = LibraryManager.GetType(BaseType);
						}
						catch(Exception ex)
						{
							Utilities.LogException(ex);
						}
					}
				}
				return extensionType;
			}
		}

		public bool IsArray
		{
			get { return ArrayRank > 0; }
		}

		public bool IsAny
		{
			get { return !IsArray && IsName(DomTypeResolver.objectType.BaseType, "Object"); }
		}

		public bool IsVoid
		{
			get { return !IsArray && IsName(DomTypeResolver.voidType.BaseType, "Void"); }
		}

		public bool IsInteger
		{
			get { return !IsArray && IsName(DomTypeResolver.intType.BaseType, "System.Int32"); }
		}

		public bool IsDecimal
		{
			get { return !IsArray && IsName(DomTypeResolver.decimalType.BaseType, "System.Double"); }
		}

		public bool IsBoolean
		{
			get { return !IsArray && IsName(DomTypeResolver.boolType.BaseType, "System.Boolean"); }
		}

		public bool IsString
		{
			get { return !IsArray && IsName(DomTypeResolver.stringType.BaseType, "System.String"); }
		}

		public bool IsNumeric
		{
			get { return IsInteger || IsDecimal; }
		}

		/// <summary>
		/// A value type of the runtime: the numbers and Boolean.
		/// </summary>
		internal bool IsPrimitive
		{
			get { return IsNumeric || IsBoolean; }
		}

		public bool IsInterface
		{
			get
			{
				if(TypeBuilder != null)
					return TypeBuilder.IsInterface;
				return LibraryType != null && LibraryType.ReflectedType.IsInterface;
			}
		}

		/// <summary>
		/// A static library (a namespace of global members, such as Math).
		/// </summary>
		public bool IsLibrary
		{
			get { return LibraryType != null && LibraryType.IsStaticClass; }
		}

		/// <summary>
		/// A type that a library defines, whose instances a program can hold.
		/// </summary>
		public bool IsLibraryType
		{
			get { return LibraryType != null && !LibraryType.IsStaticClass; }
		}

		#endregion

		#region Methods

		bool IsName(string Name, string OtherName)
		{
			return string.Compare(BaseType, Name, true) == 0 || string.Compare(BaseType, OtherName, true) == 0;
		}

		internal static bool IsBuiltinName(string Name)
		{
			return DomTypeResolver.GetBuiltinType(Name) != null;
		}

		/// <summary>
		/// The name of the runtime type, as library operators are matched by it.
		/// </summary>
		internal string GetRuntimeTypeName()
		{
			if(IsArray) return ElementType.GetRuntimeTypeName() + "[" + new string(',', ArrayRank - 1) + "]";
			if(IsInteger) return "System.Int32";
			if(IsDecimal) return "System.Double";
			if(IsBoolean) return "System.Boolean";
			if(IsString) return "System.String";
			if(IsAny) return "System.Object";
			if(IsVoid) return "System.Void";
			if(LibraryType != null) return LibraryType.ReflectedType.FullName;
			return BaseType;
		}

		/// <summary>
		/// Whether a value of type From can be stored in a variable of this type without a cast
		/// written by the programmer. Integers widen to Decimal; a class goes into an interface it
		/// implements; anything goes into the any type, and any array into an array of it of the
		/// same rank.
		/// </summary>
		public bool CanAssign(DomTypeReference From)
		{
			if(From == null || From.IsVoid)
				return false;
			if(DomTypeResolver.AreEqual(this, From))
				return true;
			if(IsDecimal && From.IsInteger)
				return true;
			if(IsAny || (IsArray && ElementType.IsAny && ArrayRank == From.ArrayRank))
				return true;
			if(IsArray || From.IsArray)
				return false;
			if(IsInterface)
			{
				if(From.TypeBuilder != null)
				{
					for(int i = 0; i < From.TypeBuilder.BaseTypes.Count; i++)
					{
						if(DomTypeResolver.AreEqual(this, From.TypeBuilder.BaseTypes[i]))
							return true;
					}
				}
				else if(From.LibraryType != null && LibraryType != null)
				{
					return LibraryType.ReflectedType.IsAssignableFrom(From.LibraryType.ReflectedType);
				}
			}
			return false;
		}

		/// <summary>
		/// Whether this type defines a conversion (a Convert operator) from From to To.
		/// </summary>
		public bool IsExplicitCastDefined(DomTypeReference From, DomTypeReference To)
		{
			return FindExplicitOperator(From, To) != null;
		}

		internal object FindExplicitOperator(DomTypeReference From, DomTypeReference To)
		{
			if(From == null || To == null)
				return null;
			if(TypeBuilder != null)
			{
				for(int i = 0; i < TypeBuilder.Operators.Count; i++)
				{
					DomOperatorBuilder op = TypeBuilder.Operators[i];
					if(op.Parameters.Count == 1 && op.ReturnType != null &&
						(op.Name == "op_Explicit" || string.Compare(op.Name, "Convert", true) == 0) &&
						DomTypeResolver.AreEqual(op.Parameters[0].Type, From) &&
						DomTypeResolver.AreEqual(op.ReturnType, To))
						return op;
				}
				return null;
			}
			if(LibraryType != null)
				return LibraryType.GetExplicitOperator("op_Explicit", From.GetRuntimeTypeName(), To.GetRuntimeTypeName());
			return null;
		}

		/// <summary>
		/// A static call of this type's conversion operator on Value.
		/// </summary>
		public CodeExpression BuildExplicitCast(DomTypeReference From, DomTypeReference To, CodeExpression Value)
		{
			object op = FindExplicitOperator(From, To);
			CodeMemberMethod signature;
			if(op is DomOperatorBuilder)
			{
				signature = (DomOperatorBuilder)op;
			}
			else
			{
				signature = new CodeMemberMethod();
				signature.Name = "op_Explicit";
				signature.ReturnType = To;
				signature.Parameters.Add(new CodeParameterDeclarationExpression(From, "Value"));
			}
			DomMethodReference methodRef = new DomMethodReference(this, new DomTypeReferenceExpression(this), signature);
			methodRef.SetResolvedExpressionType(To);
			DomMethodInvoke invoke = new DomMethodInvoke(methodRef);
			invoke.Parameters.Add(Value);
			invoke.IsStatic = true;
			if(Value is IHasRange)
				((ISettableRange)invoke).SetRange(((IHasRange)Value).Range, ((IHasRange)Value).Range);
			return invoke;
		}

		/// <summary>
		/// The value a variable of this type starts with: zero, False, the empty text, a new array
		/// of the declared sizes, or a new object of a class of the program. Interfaces, the any
		/// type and unsized arrays start with none (null is returned).
		/// </summary>
		public CodeExpression CreateDefaultValue(BuildContext Context, bool CreateObjects)
		{
			if(IsArray)
			{
				if(rankSpecifiers.Count == 0)
					return null;
				CodeExpression[] sizes = new CodeExpression[rankSpecifiers.Count];
				for(int i = 0; i < sizes.Length; i++)
				{
					sizes[i] = Context.ConvertExpression(rankSpecifiers[i]);
					DomTypeReference sizeType = Context.ResolveExpressionType(sizes[i]);
					if(!sizeType.IsInteger)
					{
						Context.Add(rankSpecifiers[i], "InvalidTypeRankSpecifier", StringResources.GetString("Compiler", "InvalidTypeRankSpecifier", "Invalid array size expression", new object[0]));
						sizes[i] = DomPrimitive.FromInt(0);
					}
				}
				return new DomArrayCreateExpression(this, sizes);
			}
			if(IsInteger) return DomPrimitive.FromInt(0);
			if(IsDecimal) return DomPrimitive.FromDouble(0.0);
			if(IsBoolean) return DomPrimitive.FromBool(false);
			if(IsString) return DomPrimitive.FromString("");
			if(!CreateObjects || IsInterface || IsAny || IsVoid)
				return null;
			if(TypeBuilder != null)
				return new DomObjectCreateExpression(this);
			if(LibraryType != null && !LibraryType.IsStaticClass && 
				LibraryType.ReflectedType.GetConstructor(Type.EmptyTypes) != null)
				return new DomObjectCreateExpression(this);
			return null;
		}

		/// <summary>
		/// The value a function of this type returns when it ends without a Return.
		/// </summary>
		public CodeExpression CreateInitializer(BuildContext Context)
		{
			return CreateDefaultValue(Context, false);
		}

		/// <summary>
		/// Resolves the type written in the node (a ParamOrReturnTypeDeclaration, or a node that
		/// holds one), with its array sizes. An unknown name is reported and gives the any type.
		/// </summary>
		public static DomTypeReference FromParseNode(BuildContext Context, ParseNode Node)
		{
			ParseNode declaration = Node;
			if(Node.Key != SymbolKey.ParamOrReturnTypeDeclaration)
			{
				declaration = Node.SelectFirst(SymbolKey.ParamOrReturnTypeDeclaration);
				if(declaration == null)
				{
					ParseNodeList found = Node.Select(SymbolKey.ParamOrReturnTypeDeclaration, true);
					if(found.Count == 0)
						return DomTypeResolver.objectType;
					declaration = found[0];
				}
			}
			return Context.ResolveTypeDeclaration(declaration);
		}

		/// <summary>
		/// "+" gives "op_Addition"; a name that is no operator is returned as it is.
		/// </summary>
		public static string GetOperatorMethodNameFromText(string Text)
		{
			switch(Text)
			{
				case "*": return "op_Multiply";
				case "/": return "op_Division";
				case "+": return "op_Addition";
				case "-": return "op_Subtraction";
				case "=": return "op_Equality";
				case "<>": return "op_Inequality";
				case ">": return "op_GreaterThan";
				case ">=": return "op_GreaterThanOrEqual";
				case "<": return "op_LessThan";
				case "<=": return "op_LessThanOrEqual";
			}
			return Text;
		}

		internal void SetTypeBuilder(DomTypeBuilder Type)
		{
			typeBuilder = Type;
			extensionLookedUp = true;
		}

		public override bool Equals(object obj)
		{
			if(!(obj is CodeTypeReference))
				return false;
			return DomTypeResolver.AreEqual(this, (CodeTypeReference)obj);
		}

		public override int GetHashCode()
		{
			return (BaseType ?? "").ToLowerInvariant().GetHashCode() ^ ArrayRank;
		}

		public override string ToString()
		{
			return DomTypeResolver.GetTypeName(this);
		}

		#endregion

		#region Ranges

		public SourceRange Range
		{
			get { return range; }
		}

		public SourceRange ExtendedRange
		{
			get { return extendedRange; }
		}

		void ISettableRange.SetRange(SourceRange range, SourceRange extendedRange)
		{
			this.range = range;
			this.extendedRange = extendedRange;
		}

		void ISettableRange.SetRange(ParseNode node)
		{
			range = node.Range;
			extendedRange = node.ExtendedRange;
		}

		#endregion
	}
}
