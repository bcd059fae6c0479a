/*
 * Keeps one process-wide list of parsed XML documentation entries for loaded extension types and
 * answers lookups against it by reflected member, by type plus member name and parameter names, by
 * library, or by type. LibraryManager.DiscoverExtensions fills the list by calling
 * LoadDocumentation once per assembly path, and only after its extension list is final, because
 * NormalizeMemberName and CreateFallbackDocument both read LibraryManager.Extensions. Each entry's
 * name is rewritten from reflected type names to extension names before DocComment parses it. When
 * no documentation file exists, a document is built from the extensions of the matching DLL whose
 * texts all say no description is available.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Xml;
using KPL.Extensibility;
using System.CodeDom;
using System.Globalization;
using System.IO;

namespace KPL.Extensibility.Libraries
{
	public class DocComments
	{
		/// <summary>
		/// Entries are appended in load order and never removed here, so every lookup below returns
		/// the first match in that order.
		/// </summary>
		internal static List<DocComment> RegisteredComments;

		static DocComments()
		{
			RegisteredComments = new List<DocComment>();
		}

		/// <summary>
		/// Linear search comparing MemberInfo with ==; returns null when no registered entry
		/// matches.
		/// </summary>
		public static DocComment GetMember(MemberInfo member)
		{
			for (int i = 0; i < RegisteredComments.Count; i++)
			{
				if (RegisteredComments[i].MemberInfo == member)
					return RegisteredComments[i];
			}

			return null;
		}

		/// <summary>
		/// A comment matches when it is a field, property or method entry, its defining type
		/// matches, the last segment of its name matches, and its parameter names match in order,
		/// all ignoring case. If no entry matches, the lookup falls back to matching by name only,
		/// which may return a different overload.
		/// </summary>
		public static DocComment GetMember(string type, MethodInfo method)
		{
			// A name with no dot is treated as a global library name, so only static-class types
			// can match it. For example "Math" matches only a static class named Math, while
			// "Game.Sprite" is compared with the full type name.
			bool IsGlobalType = type.Split('.').Length == 1;

			for (int i = 0; i < RegisteredComments.Count; i++)
			{
				DocComment comment = RegisteredComments[i];

				if (comment.MemberType != CommentTarget.Field &&
					comment.MemberType != CommentTarget.Property &&
					comment.MemberType != CommentTarget.Method)
					continue;

				bool typeMatches = false;

				if (IsGlobalType)
					typeMatches = string.Compare(comment.DefiningType.Name, type, true) == 0 && comment.DefiningType.IsStaticClass;
				else
					typeMatches = string.Compare(comment.DefiningType.FullName, type, true) == 0;
				
				if (!typeMatches)
					continue;

				string name = comment.Name;

				// Comment names may be qualified, so only the text after the last dot is compared:
				// "Gfx.Draw" becomes "Draw".
				int NameIndex = name.LastIndexOf('.');

				if (NameIndex != -1)
					name = name.Substring(NameIndex + 1);

				if (string.Compare(name, method.Name, true) != 0)
					continue;

				ParameterInfo[] MethodInfoParameters = method.GetParameters();

				// The counts are checked first so that the loop below can index both parameter
				// lists at the same position.
				if (comment.Parameters.Count != MethodInfoParameters.Length)
					continue;

				List<ParameterSummary> CommentParameters = (List<ParameterSummary>)comment.Parameters;

				bool ParametersMatch = true;

				// Only parameter names are compared, not their types. Two overloads whose
				// parameters have the same names in the same order cannot be told apart, and the
				// first one registered wins.
				for (int p = 0; p < comment.Parameters.Count; p++)
				{
					if (string.Compare(CommentParameters[p].Name, MethodInfoParameters[p].Name, true) != 0)
					{
						ParametersMatch = false;
						break;
					}
				}

				if (ParametersMatch)
					return comment;
			}

			return GetMember(type, method.Name);
		}

		/// <summary>
		/// Uses the same matching rules as the MethodInfo overload, but takes the parameter names
		/// from a CodeDOM method declaration.
		/// </summary>
		public static DocComment GetMember(string type, CodeMemberMethod method)
		{
			bool IsGlobalType = type.Split('.').Length == 1;

			for (int i = 0; i < RegisteredComments.Count; i++)
			{
				DocComment comment = RegisteredComments[i];

				if (comment.MemberType != CommentTarget.Field &&
					comment.MemberType != CommentTarget.Property &&
					comment.MemberType != CommentTarget.Method)
					continue;

				bool typeMatches = false;

				if (IsGlobalType)
					typeMatches = string.Compare(comment.DefiningType.Name, type, true) == 0 && comment.DefiningType.IsStaticClass;
				else
					typeMatches = string.Compare(comment.DefiningType.FullName, type, true) == 0;

				if (!typeMatches)
					continue;

				string name = comment.Name;

				int NameIndex = name.LastIndexOf('.');

				if (NameIndex != -1)
					name = name.Substring(NameIndex + 1);

				if (string.Compare(name, method.Name, true) != 0)
					continue;

				if (comment.Parameters.Count != method.Parameters.Count)
					continue;

				List<ParameterSummary> CommentParameters = (List<ParameterSummary>)comment.Parameters;

				bool ParametersMatch = true;

				for (int p = 0; p < comment.Parameters.Count; p++)
				{
					if (string.Compare(CommentParameters[p].Name, method.Parameters[p].Name, true) != 0)
					{
						ParametersMatch = false;
						break;
					}
				}

				if (ParametersMatch)
					return comment;
			}

			return GetMember(type, method.Name);
		}

		/// <summary>
		/// This is the name-only fallback for both overloads above. It compares the name of the
		/// resolved MemberInfo, not the comment's own name, and returns the first field, property
		/// or method entry in registration order.
		/// </summary>
		public static DocComment GetMember(string type, string memberName)
		{
			bool IsGlobalType = type.Split('.').Length == 1;

			for (int i = 0; i < RegisteredComments.Count; i++)
			{
				DocComment comment = RegisteredComments[i];

				if (comment.MemberType != CommentTarget.Field && 
					comment.MemberType != CommentTarget.Property &&
					comment.MemberType != CommentTarget.Method)
					continue;

				bool typeMatches = false;

				if (IsGlobalType)
					typeMatches = string.Compare(comment.DefiningType.Name, type, true) == 0 && comment.DefiningType.IsStaticClass;
				else
					typeMatches = string.Compare(comment.DefiningType.FullName, type, true) == 0;

				if (typeMatches && string.Compare(comment.MemberInfo.Name, memberName, true) == 0)
					return comment;
			}
			return null;
		}

		/// <summary>
		/// A library entry matches when the defining type's name or its namespace equals the
		/// argument, ignoring case.
		/// </summary>
		public static DocComment GetLibrary(string library)
		{
			string[] entries = library.Split('.');

			for (int i = 0; i < RegisteredComments.Count; i++)
			{
				DocComment comment = RegisteredComments[i];

				if (comment.MemberType != CommentTarget.Library)
					continue;

				ExtensionType type = comment.DefiningType;

				if (string.Compare(type.Name, library, true) == 0)
					return comment;

				if (string.Compare(type.Namespace, library, true) == 0)
					return comment;
			}

			return null;
		}

		/// <summary>
		/// A name with no dot is compared with the short type name and, unlike the member lookups,
		/// may match a type that is not static. A name with a dot is compared with the full name.
		/// </summary>
		public static DocComment GetType(string type)
		{
			string[] entries = type.Split('.');

			for (int i = 0; i < RegisteredComments.Count; i++)
			{
				DocComment comment = RegisteredComments[i];

				if (comment.MemberType != CommentTarget.Type)
					continue;

				ExtensionType t = comment.DefiningType;

				if (entries.Length == 1)
				{
					if (string.Compare(t.Name, type, true) == 0)
						return comment;
				}
				else
				{
					if (string.Compare(t.FullName, type, true) == 0)
						return comment;
				}
			}

			return null;
		}

		/// <summary>
		/// Takes an assembly path. Failures that affect the whole file are logged. Any member entry
		/// that throws while it is normalized or parsed is skipped, so the remaining entries still
		/// load.
		/// </summary>
		internal static void LoadDocumentation(string filename)
		{
			try
			{
				// Path.ChangeExtension with an empty string keeps the dot, so "Lib.dll" becomes
				// "Lib.". That is why the dot is trimmed before the culture-specific name is
				// resolved.
				string XmlFilename = Path.ChangeExtension(filename, "");

				string CultureFilename = ResolveDocumentationPath(XmlFilename.TrimEnd('.'));

				XmlDocument source = null;

				// ResolveDocumentationPath returns the culture-neutral name even when that file
				// does not exist, so existence is checked here.
				if (!File.Exists(CultureFilename))
					source = CreateFallbackDocument(CultureFilename);
				else
				{
					source = new XmlDocument();
					// With a null resolver, Load does not fetch external DTDs or entities that the
					// file references.
					source.XmlResolver = null;
					source.Load(CultureFilename);
				}

				XmlNodeList comments = source.SelectNodes("//member");

				for (int i = 0; i < comments.Count; i++)
				{
					try
					{
						// The name is rewritten in place before DocComment reads the node, so the
						// entry refers to the extension's name instead of the reflected type's
						// name.
						NormalizeMemberName(comments[i]);

						DocComment comment = new DocComment(comments[i]);

						// A member-level entry is registered only when both its type and its
						// member resolved. Any other entry needs only a resolved type.
						if (comment.IsMemberLevel)
						{
							if (comment.DefiningType != null && comment.MemberInfo != null)
								RegisteredComments.Add(comment);
						}
						else if (comment.DefiningType != null)
							RegisteredComments.Add(comment);
					}
					catch
					{
					}
				}
			}
			catch (Exception exc)
			{
				HostUtilities.LogException(exc);
			}
		}

		/// <summary>
		/// Rewrites the name attribute in place. For example, "M:Ns.Cls.Draw(System.Int32)" first
		/// loses its parameter list and becomes "M:Ns.Cls.Draw". It then splits into prefix M and
		/// the parts Ns, Cls and Draw. If an extension reflects Ns.Cls and is named Lib.Gfx, the
		/// value becomes "M:Lib.Gfx.Draw". The parameter list is not restored.
		/// </summary>
		internal static void NormalizeMemberName(XmlNode MemberCommentNode)
		{
			XmlAttribute name = MemberCommentNode.Attributes["name"];

			if (name == null) return;

			string parameterString = name.Value;

			string MemberType = "";

			int parameterIndex = parameterString.LastIndexOf("(");

			if (parameterIndex != -1)
				parameterString = parameterString.Substring(0, parameterIndex);

			int MemberTypeIndex = parameterString.IndexOf(':');

			if (MemberTypeIndex != -1)
			{
				MemberType = parameterString.Substring(0, MemberTypeIndex);

				// remove the : and member type
				parameterString = parameterString.Substring(MemberTypeIndex + 1);
			}

			string[] namespaceSplit = parameterString.Split('.');

			for (int i = 0; i < LibraryManager.Extensions.Count; i++)
			{
				ExtensionType extension = LibraryManager.Extensions[i];

				// Only the first two name parts are compared, and the comparison is exact and
				// case-sensitive. A reflected type whose namespace has more than one part never
				// matches here.
				if (extension.ReflectedType.Namespace == namespaceSplit[0]
					&& extension.ReflectedType.Name == namespaceSplit[1])
				{
					// A type entry ("T") has no member part. Every other prefix keeps only the
					// last name segment as the member name.
					if (MemberType != "T")
					{
						name.Value = string.Format(
							"{0}:{1}.{2}.{3}",
							MemberType,
							extension.Namespace,
							extension.Name,
							namespaceSplit[namespaceSplit.Length - 1]);
					}
					else
						name.Value = string.Format(
							"{0}:{1}.{2}",
							MemberType,
							extension.Namespace,
							extension.Name);

					// Stops at the first matching extension. If no extension matches, the name
					// stays unchanged.
					return;
				}
			}
		}

		/// <summary>
		/// Builds a document in the usual .NET XML documentation layout (doc, then assembly/name,
		/// then members) so that the normal loading path can parse it. Only extensions whose
		/// assembly location equals the DLL beside the given file are included, compared ignoring
		/// case.
		/// </summary>
		internal static XmlDocument CreateFallbackDocument(string filename)
		{
			XmlDocument Document = new XmlDocument();

			XmlElement rootElement = Document.CreateElement("doc");
			Document.AppendChild(rootElement);

			DocComments.AddAssemblyElement(
				rootElement,
				Path.GetFileNameWithoutExtension(filename).Trim('.'));

			XmlElement membersElement = Document.CreateElement("members");
			rootElement.AppendChild(membersElement);

			// This method runs only for a path that was not found, and ResolveDocumentationPath
			// returns a culture-specific name only when that file exists. The name here is
			// therefore the culture-neutral one, so "Lib.xml" maps back to "Lib.dll".
			string DllFile = Path.ChangeExtension(filename, ".dll");

			for (int i = 0; i < LibraryManager.Extensions.Count; i++)
			{
				ExtensionType extension = LibraryManager.Extensions[i];

				if (string.Compare(extension.ReflectedType.Assembly.Location, DllFile, true) == 0)
					AddTypeDoc(extension, membersElement);
			}

			return Document;
		}

		/// <summary>
		/// Writes a "T:" entry first, then one entry for each field, property and method. The names
		/// use the reflected full name, which NormalizeMemberName later rewrites to the extension
		/// name.
		/// </summary>
		internal static void AddTypeDoc(ExtensionType extension, XmlNode membersElement)
		{
			XmlNode memberElement = membersElement.OwnerDocument.CreateElement("member");
			membersElement.AppendChild(memberElement);

			XmlAttribute attrName = membersElement.OwnerDocument.CreateAttribute("name");
			attrName.Value = string.Format("T:{0}", extension.ReflectedType.FullName);

			memberElement.Attributes.Append(attrName);

			XmlNode memSummary = membersElement.OwnerDocument.CreateElement("summary");
			memSummary.InnerText = string.Format("A description for '{0}' is not available", extension.Name);
			memberElement.AppendChild(memSummary);

			for (int i = 0; i < extension.Fields.Count; i++)
				AddFieldDoc(extension, extension.Fields[i], membersElement);

			for (int i = 0; i < extension.Properties.Count; i++)
				AddPropertyDoc(extension, extension.Properties[i], membersElement);

			for (int i = 0; i < extension.Methods.Count; i++)
				AddMethodDoc(extension, extension.Methods[i], membersElement);
		}

		internal static void AddMethodDoc(ExtensionType extension, MethodInfo method, XmlNode membersElement)
		{
			XmlNode memberElement = membersElement.OwnerDocument.CreateElement("member");
			membersElement.AppendChild(memberElement);

			XmlAttribute attrName = membersElement.OwnerDocument.CreateAttribute("name");
			// Appends the list of parameter types, for example
			// "M:Ns.Cls.Draw(System.Int32,System.String)", so overloads get distinct names.
			// NormalizeMemberName removes the list again when the document is loaded.
			attrName.Value = string.Format("M:{0}.{1}", extension.ReflectedType.FullName, method.Name + BuildMethodSignature(method));

			memberElement.Attributes.Append(attrName);

			XmlNode memSummary = membersElement.OwnerDocument.CreateElement("summary");
			memSummary.InnerText = string.Format("A description of method '{0}.{1}' is not available", extension.Name, method.Name);
			memberElement.AppendChild(memSummary);

			foreach (ParameterInfo info in method.GetParameters())
			{
				AddParameterDoc(info, memberElement);
			}

			// A returns element is added only for methods that do not return void.
			if (!method.ReturnType.Equals(typeof(void)))
			{
				XmlNode memReturns = memberElement.OwnerDocument.CreateElement("returns");
				memReturns.InnerText = "A description of the return value is not available";
				memberElement.AppendChild(memReturns);
			}
		}

		/// <summary>
		/// Joins the Type.ToString form of each parameter type with commas and no spaces. A method
		/// with no parameters gives "()".
		/// </summary>
		internal static string BuildMethodSignature(MethodInfo method)
		{
			ParameterInfo[] parameters = method.GetParameters();
			StringBuilder builder = new StringBuilder();

			builder.Append("(");

			for (int i = 0; i < parameters.Length; i++)
			{
				if (i > 0)
					builder.Append(",");

				builder.Append(parameters[i].ParameterType.ToString());
			}

			builder.Append(")");

			return builder.ToString();
		}

		/// <summary>
		/// The element text names the parameter, and the name attribute carries the parameter's
		/// name.
		/// </summary>
		internal static void AddParameterDoc(ParameterInfo info, XmlNode memberElement)
		{
			XmlNode paraNode = memberElement.OwnerDocument.CreateElement("param");
			paraNode.InnerText = string.Format("A description of parameter '{0}' is not available", info.Name);
			memberElement.AppendChild(paraNode);

			XmlAttribute attrName = paraNode.OwnerDocument.CreateAttribute("name");
			attrName.Value = info.Name;

			paraNode.Attributes.Append(attrName);
		}

		internal static void AddPropertyDoc(ExtensionType extension, PropertyInfo property, XmlNode membersElement)
		{
			XmlNode memberElement = membersElement.OwnerDocument.CreateElement("member");
			membersElement.AppendChild(memberElement);

			XmlAttribute attrName = membersElement.OwnerDocument.CreateAttribute("name");
			attrName.Value = string.Format("P:{0}.{1}", extension.ReflectedType.FullName, property.Name);

			memberElement.Attributes.Append(attrName);

			XmlNode memSummary = membersElement.OwnerDocument.CreateElement("summary");
			memSummary.InnerText = string.Format("A description of property '{0}.{1}' is not available", extension.Name, property.Name);
			memberElement.AppendChild(memSummary);
		}

		internal static void AddFieldDoc(ExtensionType extension, FieldInfo field, XmlNode membersElement)
		{
			XmlNode memberElement = membersElement.OwnerDocument.CreateElement("member");
			membersElement.AppendChild(memberElement);

			XmlAttribute attrName = membersElement.OwnerDocument.CreateAttribute("name");
			attrName.Value = string.Format("F:{0}.{1}", extension.ReflectedType.FullName, field.Name);

			memberElement.Attributes.Append(attrName);

			XmlNode memSummary = membersElement.OwnerDocument.CreateElement("summary");
			memSummary.InnerText = string.Format("A description of field '{0}.{1}' is not available", extension.Name, field.Name);
			memberElement.AppendChild(memSummary);
		}

		/// <summary>
		/// Returns the new assembly node, which has already been attached under the root.
		/// </summary>
		internal static XmlNode AddAssemblyElement(XmlNode rootElement, string assembly)
		{
			XmlNode assemblyNode = rootElement.OwnerDocument.CreateElement("assembly");
			rootElement.AppendChild(assemblyNode);

			XmlNode nameElement = rootElement.OwnerDocument.CreateElement("name");
			nameElement.InnerText = assembly;
			assemblyNode.AppendChild(nameElement);

			return assemblyNode;
		}

		/// <summary>
		/// Tries the most specific culture file first. For UI culture en-US and base "Lib", it
		/// tries "Lib.en-US.xml", then "Lib.en.xml", and otherwise returns "Lib.xml" without
		/// checking that it exists.
		/// </summary>
		internal static string ResolveDocumentationPath(string baseFilename)
		{
			string filename = string.Format("{0}.{1}.xml",
				baseFilename,
				CultureInfo.CurrentUICulture.Name);

			if (File.Exists(filename))
				return filename;

			filename = string.Format("{0}.{1}.xml",
				baseFilename,
				CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

			if (File.Exists(filename))
				return filename;

			filename = string.Format("{0}.xml", baseFilename);

			return filename;
		}
	}
}
