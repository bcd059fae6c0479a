using System;
using System.Collections.Generic;
using Mono.Debugger.Soft;

namespace KPL.Debugger
{
    public class RuntimeVariableList : List<RuntimeVariable>
    {
    }

    public class ChildVariableAddedEventArgs : EventArgs
    {
        public readonly RuntimeVariable Parent;
        public readonly RuntimeVariable Child;

        internal ChildVariableAddedEventArgs(RuntimeVariable parent, RuntimeVariable child)
        {
            Parent = parent;
            Child = child;
        }
    }

    /// <summary>
    /// A variable of the stopped program: a local, a parameter, Me, a field or an array element,
    /// with the value it had when it was read. Its fields or elements are read on request
    /// (GetFields, GetArrayElements) into Elements, each announced by ElementAdded. Path is the
    /// names from the local down to this variable, joined by "/".
    /// </summary>
    public class RuntimeVariable
    {
        public delegate void ChildElementAddedEventHandler(object sender, ChildVariableAddedEventArgs args);

        public event EventHandler UpdateValue;
        public event EventHandler GetFieldsComplete;
        public event ChildElementAddedEventHandler ElementAdded;

        public readonly string Name;
        public readonly string Path;
        public object Tag;
        public readonly RuntimeVariableList Elements = new RuntimeVariableList();

        private readonly Value value;
        // The declared type; a null reference has no type of its own.
        private readonly TypeMirror type;

        internal RuntimeVariable(string name, string path, TypeMirror declaredType, Value value)
        {
            Name = name;
            Path = path;
            this.value = value;
            type = (value is ObjectMirror) ? ((ObjectMirror)value).Type : (value is StructMirror) ? ((StructMirror)value).Type : declaredType;
        }

        public bool IsStringType
        {
            get { return type.FullName == "System.String"; }
        }

        /// <summary>
        /// Numbers, Booleans, strings and enumerations; a null reference is none of them.
        /// </summary>
        public bool IsPrimitive
        {
            get { return (value is PrimitiveValue && ((PrimitiveValue)value).Value != null) || value is EnumMirror || IsStringType; }
        }

        public bool IsArrayType
        {
            get { return value is ArrayMirror; }
        }

        /// <summary>
        /// An object or structure that has fields to show.
        /// </summary>
        public bool IsComplexType
        {
            get { return (value is ObjectMirror && !IsArrayType && !IsStringType) || (value is StructMirror && !(value is EnumMirror)); }
        }

        /// <summary>
        /// The value of a primitive (an enumeration's by its name); null for anything else.
        /// </summary>
        public object Value
        {
            get
            {
                if (value is EnumMirror)
                    return ((EnumMirror)value).StringValue;
                if (value is StringMirror)
                    return ((StringMirror)value).Value;
                return (value is PrimitiveValue) ? ((PrimitiveValue)value).Value : null;
            }
        }

        public string StringValue
        {
            get { return (value is StringMirror) ? ((StringMirror)value).Value : ""; }
        }

        /// <summary>
        /// The type as KPL names it: Integer, Decimal, Boolean, String, a class's own name, and
        /// arrays as Integer[] or Integer[,].
        /// </summary>
        public string TypeName
        {
            get { return KplTypeName(type); }
        }

        private static string KplTypeName(TypeMirror type)
        {
            if (type.IsArray)
                return KplTypeName(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            switch (type.FullName)
            {
                case "System.Int32": return "Integer";
                case "System.Double": return "Decimal";
                case "System.Boolean": return "Boolean";
                case "System.String": return "String";
            }
            return type.Name;
        }

        /// <summary>
        /// The field of this object with that name (ignoring case, as KPL does), or null.
        /// </summary>
        public RuntimeVariable GetField(string name)
        {
            foreach (FieldInfoMirror field in InstanceFields())
            {
                if (string.Compare(field.Name, name, true) == 0)
                    return FieldVariable(field);
            }
            return null;
        }

        public void GetFields()
        {
            Elements.Clear();
            foreach (FieldInfoMirror field in InstanceFields())
                Add(FieldVariable(field));
            OnGetFieldsComplete();
        }

        /// <summary>
        /// Reads the elements, named by their indices from the array's own lower bounds: KPL
        /// arrays start at 1, so {7, 8, 9} gives [1], [2] and [3], and a 2 x 2 grid [1, 1],
        /// [1, 2], [2, 1] and [2, 2].
        /// </summary>
        public void GetArrayElements()
        {
            ArrayMirror array = (ArrayMirror)value;
            Elements.Clear();
            int[] index = new int[array.Rank];
            for (int d = 0; d < index.Length; d++)
                index[d] = array.GetLowerBound(d);
            IList<Value> values = (array.Length > 0) ? array.GetValues(0, array.Length) : new Value[0];
            for (int i = 0; i < values.Count; i++)
            {
                string name = "[" + string.Join(", ", index) + "]";
                Add(new RuntimeVariable(name, Path + "/" + name, type.GetElementType(), values[i]));
                // The last index runs fastest, as the elements lie in memory.
                for (int d = index.Length - 1; d >= 0; d--)
                {
                    if (++index[d] < array.GetLowerBound(d) + array.GetLength(d))
                        break;
                    index[d] = array.GetLowerBound(d);
                }
            }
            OnGetFieldsComplete();
        }

        /// <summary>
        /// Raises UpdateValue. The value was read when the variable was made, and cannot change
        /// while the program is stopped.
        /// </summary>
        public void Update()
        {
            if (UpdateValue != null)
                UpdateValue(this, EventArgs.Empty);
        }

        public void ClearChildVariables()
        {
            Elements.Clear();
        }

        /// <summary>
        /// The instance fields of the type and its base types, without the ones the C# compiler
        /// makes (named &lt;...&gt;).
        /// </summary>
        private List<FieldInfoMirror> InstanceFields()
        {
            List<FieldInfoMirror> fields = new List<FieldInfoMirror>();
            if (!IsComplexType)
                return fields;
            for (TypeMirror t = type; t != null && t.FullName != "System.Object"; t = t.BaseType)
            {
                foreach (FieldInfoMirror field in t.GetFields())
                {
                    if (!field.IsStatic && !field.Name.StartsWith("<"))
                        fields.Add(field);
                }
            }
            return fields;
        }

        private RuntimeVariable FieldVariable(FieldInfoMirror field)
        {
            Value fieldValue = (value is StructMirror) ? ((StructMirror)value)[field.Name] : ((ObjectMirror)value).GetValue(field);
            return new RuntimeVariable(field.Name, Path + "/" + field.Name, field.FieldType, fieldValue);
        }

        private void Add(RuntimeVariable child)
        {
            Elements.Add(child);
            if (ElementAdded != null)
                ElementAdded(this, new ChildVariableAddedEventArgs(this, child));
        }

        private void OnGetFieldsComplete()
        {
            if (GetFieldsComplete != null)
                GetFieldsComplete(this, EventArgs.Empty);
        }
    }
}
