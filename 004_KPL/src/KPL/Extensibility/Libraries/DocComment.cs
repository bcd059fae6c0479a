/*
 * Wraps one member element of an XML documentation file and links it to reflection data through
 * LibraryManager. The constructor works in a fixed order. It reads the kind from the name prefix,
 * then resolves the member and its declaring ExtensionType, and only then reads parameter tags,
 * because ReadParameterSummaries needs Member to be set. A type entry whose extension is a static
 * class is reclassified as Library. The public properties expose the summary, returns and
 * parameter text for display.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;

namespace KPL.Extensibility.Libraries
{
	public enum CommentTarget
	{
		Library,
		Type,
		Method,
		Field,
		Property
	}

	public class DocComment
	{
		internal CommentTarget Target;
		internal string MemberName;
		internal string SummaryText;
		internal string ReturnsText;
		internal List<ParameterSummary> ParameterSummaries;
		internal MemberInfo Member = null;
		internal ExtensionType DeclaringExtension;

		private DocComment() { }
		internal DocComment(CommentTarget type, string name, string summary)
		{
			Target = type;
			MemberName = name;
			SummaryText = summary;
		}

		internal DocComment(XmlNode node)
		{
			Target = ParseTargetPrefix(node);
			// Drops the two-character prefix, so "M:Ns.Cls.Foo(System.Int32)" becomes
			// "Ns.Cls.Foo(System.Int32)".
			MemberName = node.Attributes["name"].Value.Substring(2);
			// An element without a summary child makes this line throw, because SelectSingleNode
			// returns null.
			SummaryText = node.SelectSingleNode("summary").InnerText;

			if (Target != CommentTarget.Library && Target != CommentTarget.Type) 
			{
				// Member can stay null when the lookup fails, and DeclaringExtension then stays
				// null too.
				Member = LibraryManager.GetMember(MemberName);
				if (Member != null)
				{
					DeclaringExtension = LibraryManager.GetType(Member.DeclaringType);
				}
			}
			else
			{
				DeclaringExtension = LibraryManager.GetType(MemberName);
				if (DeclaringExtension.IsStaticClass)
				{
					Target = CommentTarget.Library;
				}
			}


			XmlNode xret = node.SelectSingleNode("returns");
			if (xret == null)
			{
				// An empty string is used instead of null, so Returns always gives text.
				ReturnsText = "";
			}
			else
			{
				ReturnsText = xret.InnerText;
			}

			if (Target == CommentTarget.Method)
			{
				// For other kinds ParameterSummaries stays null, so Parameters returns null and
				// FindParameter must only be used on methods.
				ParameterSummaries = ReadParameterSummaries(node);
			}
		}

		/// <summary>
		/// Rewrites the element's name attribute with full parameter type names, so "M:Ns.Cls.Foo"
		/// for (int, string) becomes "M:Ns.Cls.Foo(System.Int32,System.String)". The cast requires
		/// Member to be a MethodInfo.
		/// </summary>
		internal void AppendParameterTypes(XmlNode node)
		{
			// Appends the Cref attribute to ensure that
			// the MemberInfo can be found for overridden
			// methods that have the same name.

			MethodInfo meth = (MethodInfo)MemberInfo;
			ParameterInfo[] pInfo = meth.GetParameters();

			string name = node.SelectSingleNode("@name").InnerText;

			// Do not append parameters if the name
			// already contains a parameter list.
			if (name.IndexOf("(") != -1)
			{
				return;
			}

			name += "(";
			for (int i=0; i<pInfo.Length; i++)
			{
				if (i > 0)
				{
					name += ",";
				}
				name += pInfo[i].ParameterType.FullName;

			}
			name += ")";

			node.SelectSingleNode("@name").InnerText = name;
		}

		internal CommentTarget ParseTargetPrefix(XmlNode node)
		{
			string name = node.Attributes["name"].Value;
			// A name shorter than two characters throws here. Library is never returned by this
			// method and only comes from the constructor's reclassification.
			string t = name.Substring(0,2);
			switch (t)
			{
				case "M:": return CommentTarget.Method;
				case "F:": return CommentTarget.Field;
				case "P:": return CommentTarget.Property;
				case "T:": return CommentTarget.Type;
				default: throw new NotSupportedException(string.Format("Type prefix '{0}' is not supported", t));
			}
		}

		internal List<ParameterSummary> ReadParameterSummaries(XmlNode node)
		{
			List<ParameterSummary> lst = new List<ParameterSummary>();

			// Fields, properties and unresolved members yield an empty list rather than null.
			if (Member == null || !(Member is MethodInfo))
			{
				return lst;
			}

			ParameterInfo[] mparams = ((MethodInfo)Member).GetParameters();
			List<ParameterInfo> checkList = new List<ParameterInfo>();
			XmlNodeList xparams = node.SelectNodes("param");
			for (int i=0; i < xparams.Count; i++)
			{
				XmlNode x = xparams[i];
				string name = x.Attributes["name"].Value;
				string val = x.InnerText;

				ParameterInfo pInfo = FindParameterByName(mparams, name);
				checkList.Add(pInfo);
				// A param tag naming no real parameter is skipped, so the list can be shorter than
				// the tags.
				if (pInfo != null)
				{
					ParameterSummary p = new ParameterSummary(name, val, pInfo);
					lst.Add(p);
				}
			}
            return lst;
		}

		internal ParameterInfo FindParameterByName(ParameterInfo[] mParams, string name)
		{
			for (int i=0; i < mParams.Length; i++)
			{
				// Matching here is case-sensitive, unlike FindParameter, which ignores case.
				if (mParams[i].Name == name)
				{
					return mParams[i];
				}
			}

			return null;
		}

		public MemberInfo MemberInfo
		{
            get { return Member; }
		}

		public ExtensionType DefiningType
		{
			get { return DeclaringExtension; }
		}
        
		public CommentTarget MemberType
		{
			get { return Target; }
		}

		public string Name
		{
			get 
			{ 
				// Libraries show the short extension name and types show the full name. Members
				// show "Extension.Member", which throws if Member or DeclaringExtension is null.
				if (Target == CommentTarget.Library)
				{
					return DeclaringExtension.Name;
				}
				else if (Target == CommentTarget.Type)
				{
					return DeclaringExtension.FullName;
				}
				else
				{
					return string.Format("{0}.{1}", DeclaringExtension.Name, Member.Name); 
				}
			}
		}

		public string Summary
		{
			get { return SummaryText; }
		}

		public string Returns
		{
			get { return ReturnsText; }
		}

		public System.Collections.ICollection Parameters
		{
			get { return ParameterSummaries; }
		}

		internal bool IsLibrary
		{
			// Counts both Library and Type as library-level, since a static-class type was
			// reclassified.
			get { return Target == CommentTarget.Library || Target == CommentTarget.Type; }
		}

		internal bool IsMemberLevel
		{
			get { return Target == CommentTarget.Field || Target == CommentTarget.Method || Target == CommentTarget.Property; }
		}

		public ParameterSummary FindParameter(string ParameterName)
		{
			for (int i=0; i < ParameterSummaries.Count; i++)
			{
				if (string.Compare(ParameterSummaries[i].Name, ParameterName, true) == 0)
				{
					return ParameterSummaries[i];
				}
			}
			return null;
		}

		public override string ToString()
		{
			if ((Target == CommentTarget.Type) || (Target == CommentTarget.Library))
			{
				return DeclaringExtension.ToString();
			}
			else
			{
				return Member.ToString();
			}
		}
    }
}
