/*
 * Refers to a field, a property or a member of an extension type. It records whether the target
 * can be read or written, whether it is a compiler builtin constant and whether it is public. Each
 * constructor fills these flags from its own kind of target. A reference built on another
 * reference takes over that reference's target and constant flag, so builtin-constant reads and
 * updates pass along the chain. Building a reference to a DomFieldBuilder, or reading
 * ReferenceTarget, marks that field as preinitialized.
 */
using System;
using System.CodeDom;

using KPL.Extensibility.Libraries;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.CodeDom
{
	[System.Serializable]
	public class DomFieldReference : CodeFieldReferenceExpression, IReferencer, ITypedObject, ISettableRange, IHasExtendedRange, IHasRange, IExposesDefiningType
	{
		CodeObject _target;

		bool IsInternalLibrary;
		bool IsLibrary;

		DomTypeReference _expressionType;
		DomTypeReference _definingType;

		bool _isConstant;
		bool _isReadable;
		bool _isWritable;
		
		/// <summary>
		/// Starts true, so references built from a plain expression or an extension type count as
		/// public.
		/// </summary>
		bool _isPublic = true;

		SourceRange _er;
		SourceRange _r;
		
		public DomFieldReference()
		{
			throw new NotSupportedException();
		}
		
		internal DomFieldReference(DomFieldBuilder Field)
		{
			_target = Field;
			this.FieldName = Field.Name;
			this._expressionType = (DomTypeReference)Field.Type;
			_isConstant = Field.IsCompilerBuiltinConstant;
			Field.IsPreinitialized = true;
			_isWritable = true;
			_isReadable = true;
			_isPublic = Field.IsPublic;
		}

		internal DomFieldReference(DomPropertyBuilder Property)
		{
			_target = Property;
			this.FieldName = Property.Name;
			this._expressionType = (DomTypeReference)Property.Type;
			// Property references count as constant, and whether they can be read or written
			// depends on the presence of get and set methods.
			_isConstant = true;
			_isReadable = Property.GetMethod != null;
			_isWritable = Property.SetMethod != null;
			_isPublic = (Property.Attributes & MemberAttributes.Public) == MemberAttributes.Public;
		}

		internal DomFieldReference(DomFieldReference Target, string FieldName, DomTypeReference FieldType)
		{
			// Reading Target.ReferenceTarget here also marks a field target as preinitialized. The
			// readable and writable flags are not copied and stay false.
			_target = Target.ReferenceTarget;
			this._expressionType = FieldType;
			this.FieldName = FieldName;
			this.TargetObject = Target;
			this.IsInternalLibrary = FieldType.IsLibraryType;
			this.IsLibrary = FieldType.IsLibrary;
			this._isConstant = Target._isConstant;
			_isPublic = Target.IsPublic;
			if(Target._target is DomFieldBuilder)
				((DomFieldBuilder)Target._target).IsPreinitialized = true;
		}

		internal DomFieldReference(CodeExpression Target, string FieldName, DomTypeReference FieldType)
		{
			_target = Target;
			this._expressionType = FieldType;
			this.FieldName = FieldName;
			TargetObject = Target;
			// Readable and writable stay false for an expression target.
			_isConstant = true;
		}
		
		internal DomFieldReference(ExtensionType Target, string FieldName, DomTypeReference FieldType)
		{
			this.FieldName = FieldName;
			TargetObject = new DomTypeReferenceExpression(new DomTypeReference(Target));
			IsInternalLibrary = true;
			_expressionType = FieldType;
			_isConstant = true;

			// Members are matched ignoring case, and the member's own spelling replaces FieldName.
			// The loop does not stop at a match, so the last match wins. With no match, _target
			// stays null and both flags stay false.
			foreach(CodeTypeMember member in Target.TypeDeclaration.Members)
			{
				if(member is CodeMemberField)
				{
					if(string.Compare(member.Name, FieldName, true) == 0)
					{
						_target = member;
						this.FieldName = member.Name;
						if(member.UserData.Contains("IsLiteral"))
						{
							// A member is always readable; only a non-literal one is writable by
							// this flag.
							_isReadable = true;
							_isWritable = !(bool)member.UserData["IsLiteral"];
						}
						else
						{
							//It should be always readable, and always writable.
							_isReadable = true;
							_isWritable = true;
						}
					}
				}
				else if(member is CodeMemberProperty)
				{
					if(string.Compare(member.Name, FieldName, true) == 0)
					{
						_target = member;
						this.FieldName = member.Name;
						_isReadable = ((CodeMemberProperty)member).HasGet;
						_isWritable = ((CodeMemberProperty)member).HasSet;	
					}
				}
			}
		}

		public bool IsPublic
		{
			get
			{
				return _isPublic;
			}
		}
		
		internal bool IsReadable
		{
			get
			{
				return _isReadable;
			}
		}

		internal void SetHasGetter(bool value)
		{
			_isReadable = value;
		}

		internal bool IsWritable
		{
			get
			{
				// A compiler builtin constant is never writable, whatever _isWritable holds.
				return !IsCompilerBuiltinConstant && _isWritable;
			}
			set
			{
				_isWritable = value;
			}
		}

		/// <summary>
		/// A member reached through a type or a static library rather than an object.
		/// </summary>
		internal bool IsStatic()
		{
			return TargetObject is CodeTypeReferenceExpression || (_definingType != null && _definingType.IsLibrary);
		}

		internal DomTypeReference GetDefiningType()
		{
			return _definingType;
		}

		internal void SetDefiningType(DomTypeReference value)
		{
			_definingType = value;
		}
		
		internal bool IsCompilerBuiltinConstant
		{
			get
			{
				// Chained references are followed down to the field builder. Any other target is
				// constant only when its UserData holds IsLiteral set to true.
				if(_target is DomFieldReference) return ((DomFieldReference)_target).IsCompilerBuiltinConstant;
				if(_target is DomFieldBuilder) return ((DomFieldBuilder)_target).IsCompilerBuiltinConstant;
				return _target != null && _target.UserData.Contains("IsLiteral") && (bool)_target.UserData["IsLiteral"];
			}
		}

		internal bool IsCompilerBuiltin
		{
			get
			{
				return this._isConstant;
			}
			set
			{
				// The new value is pushed to the target reference or field builder, so the whole
				// chain agrees.
				_isConstant = value;
				if(_target is DomFieldReference)
					((DomFieldReference)_target).IsCompilerBuiltin = value;
				else if(_target is DomFieldBuilder)
					((DomFieldBuilder)_target).IsCompilerBuiltinConstant = value;
			}
		}

		public override string ToString()
		{
			// Field builder targets print themselves. Otherwise the text depends on the defining
			// type, e.g. "Class constant T.F As X" for a library-type member, or "Global variable
			// F As X" when the target is a this-reference and there is no defining type.
			if(_target is DomFieldBuilder) return _target.ToString();
			string constant = this.IsCompilerBuiltinConstant ? "constant" : "variable";
			string qualifiedTarget = "";
			if(this._definingType != null)
			{
				if(TargetObject is DomThisReference)
					qualifiedTarget += "Global " + constant + " ";
				else if(this._definingType.IsLibrary)
					qualifiedTarget += "System " + constant + " ";
				else if(this._definingType.IsLibraryType)
					qualifiedTarget += "Class " + constant + " " + this._definingType.BaseType + ".";
				else
					qualifiedTarget += this._definingType + ".";
				qualifiedTarget += FieldName;
			} else {
				if(TargetObject is DomThisReference)
					qualifiedTarget += "Global " + constant + " ";
				qualifiedTarget += FieldName;
			}
			qualifiedTarget += " As " + _expressionType;
			return qualifiedTarget;
		}

		#region IReferencer Members

		public CodeObject ReferenceTarget
		{
			get
			{
				// Reading the target has a side effect: a field builder target is marked
				// preinitialized.
				if(_target is DomFieldBuilder)
					((DomFieldBuilder)_target).IsPreinitialized = true;
				return _target;
			}
		}

		internal void SetTargetDeclaration(CodeTypeMember mb)
		{
			_target = mb;
		}

		#endregion

		#region ITypedObject Members

		public DomTypeReference ExpressionType
		{
			get
			{
				return _expressionType;
			}
		}

		#endregion

		#region IHasExtendedRange Members

		public SourceRange ExtendedRange
		{
			get
			{
				return _er;
			}
		}

		#endregion

		#region IHasRange Members

		public SourceRange Range
		{
			get
			{
				return _r;
			}
		}

		#endregion

		#region ISettableRange Members

		void ISettableRange.SetRange(SourceRange range, SourceRange extendedRange)
		{
			_r = range;
			_er = extendedRange;
		}

		void ISettableRange.SetRange(ParseNode node)
		{
			_r = node.Range;
			_er = node.ExtendedRange;
		}

		#endregion

		#region IExposesDefiningType Members

		public DomTypeReference DefiningType
		{
			get
			{
				return _definingType;
			}
		}

		#endregion
	}
}
