using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Velrenor.Controls
{
    #region MemberInfoSorter
	/// <summary>
	/// Provides sorting based upon a member.
	/// </summary>
	internal class MemberInfoSorter : IComparer<MemberInfo>
	{
		/// <summary>
		/// Fields and properties sort before other members; otherwise names compare ignoring case.
		/// </summary>
		public int Compare(MemberInfo x, MemberInfo y)
		{
			if(x == y) return 0;

			if(IsField(x) != IsField(y))
				return IsField(x) ? -1 : 1;

			return string.Compare(x.Name, y.Name, true);
		}
		private static bool IsField(MemberInfo member)
		{
			// Properties count as fields here, so they sort together with fields.
			return member is FieldInfo || member is PropertyInfo;
		}
	}

    #endregion MemberInfoSorter

    #region TypeMemberSorter
    /// <summary>
    /// Provides sorting based upon a member of a type.
    /// </summary>
    internal class TypeMemberSorter : IComparer<CodeTypeMember>
    {
        public int Compare(CodeTypeMember x, CodeTypeMember y)
        {
            // The same instance compares equal without reading its name.
            if (x == y) return 0;

            // Fields come first both ways round, so the order does not depend on which member the
            // sort passes first.
            if ((x is CodeMemberField) != (y is CodeMemberField))
                return x is CodeMemberField ? -1 : 1;

            // Overloads sharing a name are ordered by parameter count, fewest first.
            if (x is CodeMemberMethod && y is CodeMemberMethod)
            {
                if (x.Name != y.Name)
                    return x.Name.CompareTo(y.Name);

                CodeMemberMethod c1 = (CodeMemberMethod)x;
                CodeMemberMethod c2 = (CodeMemberMethod)y;

                return c1.Parameters.Count.CompareTo(c2.Parameters.Count);
            }

            return x.Name.CompareTo(y.Name);
        }
    }

    #endregion TypeMemberSorter
}
