/*
 * Provides a Windows Forms control for browsing library namespaces, their types and those types'
 * members, with a formatted summary of whatever is selected. After Load, the namespace tree is
 * filled from LibraryManager. Selecting a namespace or type node refills the member tree through
 * SortTypeMembers and the ShowType methods. Selecting a member builds a small HTML-like string
 * that ShowSummary renders into a read-only RichTextBox. The selectedClass field carries the
 * selected library name or type full name from the namespace selection to the later DocComments
 * member lookups. FindReference drives the same selections from a code object.
 */
using System;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.CodeDom;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

using KPL.Compiler.CodeDom;
using KPL.Extensibility;
using KPL.Extensibility.Libraries;

namespace Velrenor.Controls
{
    /// <summary>
    /// Left pane lists namespaces with their types, the upper right pane lists members of the
    /// selection, and the lower right pane shows the rendered summary.
    /// </summary>
    internal class NamespaceBrowser : UserControl
    {
        /// <summary>
        /// Owns the image list created in InitializeComponent, so disposing it releases the images.
        /// </summary>
        private IContainer components;
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        /// <summary>
        /// Top-level nodes are namespaces and their children are types; each Tag holds an
        /// ExtensionType, or null for a namespace that has types but no library.
        /// </summary>
        private KplTreeView tvwNamespaces;
        private ImageList IntelliPromptImages;
        private Panel pnlBrowser;
        private RichTextBox Summary;

        /// <summary>
        /// A flat list with no root lines; each node's Tag holds the CodeDom member it shows, which
        /// tvwMembers_AfterSelect dispatches on.
        /// </summary>
        private TreeView tvwMembers;

        /// <summary>
        /// Image indices are looked up by key in NamespaceBrowser_Load, so they stay 0 until Load
        /// runs, and IndexOfKey gives -1 for a missing key.
        /// </summary>
        private int imgClass;
        private int imgEntryPoint;
        private int imgField;
        private int imgFolder;
        private int imgMethod;
        private int imgFunction;
        private int imgNamespace;
        private int imgConstant;
        private int imgConstructor;

        /// <summary>
        /// Releases the designer components only on an explicit dispose, not from the finalizer
        /// path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// splitContainer1 puts the namespace tree beside splitContainer2, which stacks the member
        /// tree above the summary panel; both trees share one image list.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NamespaceBrowser));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tvwNamespaces = new KplTreeView();
            this.IntelliPromptImages = new System.Windows.Forms.ImageList(this.components);
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.tvwMembers = new System.Windows.Forms.TreeView();
            this.pnlBrowser = new System.Windows.Forms.Panel();
            this.Summary = new System.Windows.Forms.RichTextBox();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.pnlBrowser.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tvwNamespaces);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(524, 518);
            this.splitContainer1.SplitterDistance = 147;
            this.splitContainer1.TabIndex = 0;
            // 
            // tvwNamespaces
            // 
            this.tvwNamespaces.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvwNamespaces.HideSelection = false;
            this.tvwNamespaces.ImageIndex = 0;
            this.tvwNamespaces.ImageList = this.IntelliPromptImages;
            this.tvwNamespaces.Location = new System.Drawing.Point(0, 0);
            this.tvwNamespaces.Name = "tvwNamespaces";
            this.tvwNamespaces.SelectedImageIndex = 0;
            this.tvwNamespaces.Size = new System.Drawing.Size(147, 518);
            this.tvwNamespaces.TabIndex = 0;
            this.tvwNamespaces.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwNamespaces_AfterSelect);
            this.tvwNamespaces.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwNamespaces_BeforeSelect);
            // 
            // IntelliPromptImages
            // 
            this.IntelliPromptImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IntelliPromptImages.ImageStream")));
            this.IntelliPromptImages.TransparentColor = System.Drawing.Color.Transparent;
            this.IntelliPromptImages.Images.SetKeyName(0, "Event");
            this.IntelliPromptImages.Images.SetKeyName(1, "Namespace");
            this.IntelliPromptImages.Images.SetKeyName(2, "Class");
            this.IntelliPromptImages.Images.SetKeyName(3, "EntryPoint");
            this.IntelliPromptImages.Images.SetKeyName(4, "Folder");
            this.IntelliPromptImages.Images.SetKeyName(5, "PrivateConstant");
            this.IntelliPromptImages.Images.SetKeyName(6, "");
            this.IntelliPromptImages.Images.SetKeyName(7, "");
            this.IntelliPromptImages.Images.SetKeyName(8, "Constant");
            this.IntelliPromptImages.Images.SetKeyName(9, "");
            this.IntelliPromptImages.Images.SetKeyName(10, "");
            this.IntelliPromptImages.Images.SetKeyName(11, "");
            this.IntelliPromptImages.Images.SetKeyName(12, "");
            this.IntelliPromptImages.Images.SetKeyName(13, "");
            this.IntelliPromptImages.Images.SetKeyName(14, "");
            this.IntelliPromptImages.Images.SetKeyName(15, "");
            this.IntelliPromptImages.Images.SetKeyName(16, "");
            this.IntelliPromptImages.Images.SetKeyName(17, "");
            this.IntelliPromptImages.Images.SetKeyName(18, "");
            this.IntelliPromptImages.Images.SetKeyName(19, "PrivateProperty");
            this.IntelliPromptImages.Images.SetKeyName(20, "");
            this.IntelliPromptImages.Images.SetKeyName(21, "");
            this.IntelliPromptImages.Images.SetKeyName(22, "");
            this.IntelliPromptImages.Images.SetKeyName(23, "");
            this.IntelliPromptImages.Images.SetKeyName(24, "");
            this.IntelliPromptImages.Images.SetKeyName(25, "");
            this.IntelliPromptImages.Images.SetKeyName(26, "");
            this.IntelliPromptImages.Images.SetKeyName(27, "Constructor");
            this.IntelliPromptImages.Images.SetKeyName(28, "");
            this.IntelliPromptImages.Images.SetKeyName(29, "");
            this.IntelliPromptImages.Images.SetKeyName(30, "");
            this.IntelliPromptImages.Images.SetKeyName(31, "");
            this.IntelliPromptImages.Images.SetKeyName(32, "");
            this.IntelliPromptImages.Images.SetKeyName(33, "");
            this.IntelliPromptImages.Images.SetKeyName(34, "");
            this.IntelliPromptImages.Images.SetKeyName(35, "");
            this.IntelliPromptImages.Images.SetKeyName(36, "");
            this.IntelliPromptImages.Images.SetKeyName(37, "");
            this.IntelliPromptImages.Images.SetKeyName(38, "");
            this.IntelliPromptImages.Images.SetKeyName(39, "");
            this.IntelliPromptImages.Images.SetKeyName(40, "");
            this.IntelliPromptImages.Images.SetKeyName(41, "");
            this.IntelliPromptImages.Images.SetKeyName(42, "");
            this.IntelliPromptImages.Images.SetKeyName(43, "");
            this.IntelliPromptImages.Images.SetKeyName(44, "Property");
            this.IntelliPromptImages.Images.SetKeyName(45, "");
            this.IntelliPromptImages.Images.SetKeyName(46, "");
            this.IntelliPromptImages.Images.SetKeyName(47, "");
            this.IntelliPromptImages.Images.SetKeyName(48, "");
            this.IntelliPromptImages.Images.SetKeyName(49, "");
            this.IntelliPromptImages.Images.SetKeyName(50, "");
            this.IntelliPromptImages.Images.SetKeyName(51, "");
            this.IntelliPromptImages.Images.SetKeyName(52, "Interface");
            this.IntelliPromptImages.Images.SetKeyName(53, "Method");
            this.IntelliPromptImages.Images.SetKeyName(54, "PrivateField");
            this.IntelliPromptImages.Images.SetKeyName(55, "PrivateFunction");
            this.IntelliPromptImages.Images.SetKeyName(56, "PrivateInterface");
            this.IntelliPromptImages.Images.SetKeyName(57, "PrivateMethod");
            this.IntelliPromptImages.Images.SetKeyName(58, "Field");
            this.IntelliPromptImages.Images.SetKeyName(59, "Function");
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.tvwMembers);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.pnlBrowser);
            this.splitContainer2.Size = new System.Drawing.Size(373, 518);
            this.splitContainer2.SplitterDistance = 383;
            this.splitContainer2.TabIndex = 0;
            // 
            // tvwMembers
            // 
            this.tvwMembers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvwMembers.HideSelection = false;
            this.tvwMembers.ImageIndex = 0;
            this.tvwMembers.ImageList = this.IntelliPromptImages;
            this.tvwMembers.Location = new System.Drawing.Point(0, 0);
            this.tvwMembers.Name = "tvwMembers";
            this.tvwMembers.SelectedImageIndex = 0;
            this.tvwMembers.ShowRootLines = false;
            this.tvwMembers.Size = new System.Drawing.Size(373, 383);
            this.tvwMembers.TabIndex = 1;
            this.tvwMembers.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwMembers_AfterSelect);
            // 
            // pnlBrowser
            // 
            this.pnlBrowser.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlBrowser.BackColor = System.Drawing.SystemColors.Window;
            this.pnlBrowser.Padding = new System.Windows.Forms.Padding(5);
            this.pnlBrowser.Controls.Add(this.Summary);
            this.pnlBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlBrowser.Location = new System.Drawing.Point(0, 0);
            this.pnlBrowser.Name = "pnlBrowser";
            this.pnlBrowser.Size = new System.Drawing.Size(373, 131);
            this.pnlBrowser.TabIndex = 3;
            // 
            // Summary
            //
            this.Summary.BackColor = System.Drawing.SystemColors.Window;
            this.Summary.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Summary.DetectUrls = false;
            this.Summary.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Summary.Location = new System.Drawing.Point(0, 0);
            this.Summary.Name = "Summary";
            this.Summary.ReadOnly = true;
            this.Summary.Size = new System.Drawing.Size(369, 127);
            this.Summary.TabIndex = 3;
            // 
            // NamespaceBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "NamespaceBrowser";
            this.Size = new System.Drawing.Size(524, 518);
            this.Load += new System.EventHandler(this.NamespaceBrowser_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.pnlBrowser.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// An empty string means no library or type is selected; ShowFieldSummary checks it before
        /// any lookup.
        /// </summary>
        private string selectedClass = "";

        public NamespaceBrowser()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// Looking images up by key keeps the icons correct even if the order of images in the
        /// resource stream changes.
        /// </summary>
        private void NamespaceBrowser_Load(object sender, EventArgs e)
        {
            this.imgClass = this.IntelliPromptImages.Images.IndexOfKey("Class");
            this.imgEntryPoint = this.IntelliPromptImages.Images.IndexOfKey("EntryPoint");
            this.imgField = this.IntelliPromptImages.Images.IndexOfKey("Field");
            this.imgConstant = this.IntelliPromptImages.Images.IndexOfKey("Constant");
            this.imgMethod = this.IntelliPromptImages.Images.IndexOfKey("Method");
            this.imgFunction = this.IntelliPromptImages.Images.IndexOfKey("Function");
            this.imgFolder = this.IntelliPromptImages.Images.IndexOfKey("Folder");
            this.imgNamespace = this.IntelliPromptImages.Images.IndexOfKey("Namespace");
            this.imgConstructor = this.IntelliPromptImages.Images.IndexOfKey("Constructor");
            // BeginInvoke defers filling the namespace tree until after Load returns.
            this.BeginInvoke(new MethodInvoker(this.RefreshNamespaceTree));
        }


        private void Summary_Enter(object sender, EventArgs e)
        {
            this.tvwMembers.Focus();
        }

        /// <summary>
        /// Shares the lock with the selection handler and FindReference; setting SelectedNode
        /// raises AfterSelect on the same thread, and Monitor locks are reentrant, so that does not
        /// block.
        /// </summary>
        private void RefreshNamespaceTree()
        {
            lock (this)
            {
                // Nodes are only added here, never cleared, so FindReference calls this only while
                // the tree is still empty.
                List<string> namespaceList = LibraryManager.GetNamespaces();
                foreach (string namespaceName in namespaceList)
                {
                    this.AddLibraryNode(namespaceName);
                }

                // Selecting the first namespace fills the member pane at once instead of leaving
                // it blank.
                if (this.tvwNamespaces.Nodes.Count > 0)
                    this.tvwNamespaces.SelectedNode = this.tvwNamespaces.Nodes[0];
            }
        }

        /// <summary>
        /// A namespace is skipped only when it has neither a library nor any non-static types.
        /// </summary>
        private void AddLibraryNode(string namespaceName)
        {
            ExtensionType runtimeLibrary = LibraryManager.GetNamespaceLibrary(namespaceName);
            List<ExtensionType> runtimeTypes = LibraryManager.GetNamespaceTypes(namespaceName, false);

            if (runtimeLibrary == null && runtimeTypes.Count == 0)
                return;

            TreeNode namespaceNode = new TreeNode(namespaceName, this.imgNamespace, imgNamespace);
            // runtimeLibrary may be null here, in which case selecting this node shows nothing in
            // the member pane.
            namespaceNode.Tag = runtimeLibrary;
            this.tvwNamespaces.Nodes.Add(namespaceNode);

            foreach (ExtensionType runtimeType in runtimeTypes)
                this.AddLibraryTypeNode(namespaceNode, runtimeType);
        }

        private void AddLibraryTypeNode(TreeNode parentNode, ExtensionType libraryType)
        {
            TreeNode typeNode = new TreeNode(libraryType.Name, this.imgClass, this.imgClass);
            typeNode.Tag = libraryType;
            parentNode.Nodes.Add(typeNode);
        }


        private void tvwNamespaces_AfterSelect(object sender, TreeViewEventArgs e)
        {
            lock (this)
            {
                this.ProcessNamespaceNodeSelection(this.tvwNamespaces.SelectedNode);
            }
        }

        /// <summary>
        /// Both panes are cleared before the tag check, so selecting a node with no library leaves
        /// them empty.
        /// </summary>
        private void ProcessNamespaceNodeSelection(TreeNode node)
        {
            this.selectedClass = "";
            this.tvwMembers.Nodes.Clear();
            ClearSummary();

            // if this is a non-library node, jump out
            if (!(node.Tag is ExtensionType))
                return;

            ExtensionType librarytype = (ExtensionType)node.Tag;
            // A static class is a library and lists its non-instance members; any other type lists
            // its instance members.
            if (librarytype.IsStaticClass)
            {
                this.SelectRuntimeLibrary(librarytype);
                this.tvwNamespaces.Focus();
            }
            else
            {
                // else show the class summary with ctors, methods and fields
                this.SelectRuntimeType(librarytype);
                this.tvwNamespaces.Focus();
            }
        }

        private void ClearSummary()
        {
            Summary.Clear();
        }

        private void SelectRuntimeType(ExtensionType runtimeType)
        {
            // The full name is kept so DocComments.GetMember can find this type's members later.
            this.selectedClass = runtimeType.FullName;
            this.ShowTypeMembers(runtimeType, false);
            this.ShowTypeSummary(runtimeType);
        }

        private void ShowTypeSummary(ExtensionType runtimeType)
        {
            CodeTypeDeclaration type = runtimeType.TypeDeclaration;
            
            StringBuilder sb = new StringBuilder();
            // The class name comes from the CodeDom declaration and the namespace from the runtime
            // type.
            sb.Append("Class <b>" + runtimeType.Namespace + "." + type.Name + "</b>" + "\r\n");
            sb.Append("\r\n");

            DocComment comment = DocComments.GetType(runtimeType.FullName);
            if (comment != null)
            {
                sb.Append("<b>Summary:</b>" + "\r\n");
                sb.Append(comment.Summary);
            }

            ShowSummary(sb.ToString());
        }

        private void SelectRuntimeLibrary(ExtensionType runtimeLibrary)
        {
            // Libraries are keyed by their short Name, whereas types use FullName.
            this.selectedClass = runtimeLibrary.Name;
            this.ShowTypeMembers(runtimeLibrary, true);
            this.ShowNamespaceSummary(runtimeLibrary);
        }

        private void ShowNamespaceSummary(ExtensionType runtimeLibrary)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Library <b>" + runtimeLibrary.Namespace + "</b>" + "\r\n");

            string dllfile = runtimeLibrary.DeclaringAssembly.Location;
            // The "Created" line reports the assembly file's last write time.
            FileInfo fileInfo = new FileInfo(runtimeLibrary.DeclaringAssembly.Location);
            sb.Append("\tAssembly: " + Path.GetFileName(dllfile) + "\r\n");
            sb.Append("\tCreated: " + fileInfo.LastWriteTime.ToLongDateString() + "\r\n");
            sb.Append("\tVersion: " + NativeMethods.GetFileVersionInfo(dllfile) + "\r\n");

            DocComment comment = DocComments.GetLibrary(runtimeLibrary.Name);
            if (comment != null)
            {
                sb.Append("\r\n");
                sb.Append("<b>Summary:</b>" + "\r\n");
                sb.Append(comment.Summary);
            }

            ShowSummary(sb.ToString());
        }


        /// <summary>
        /// Methods are added before fields and properties, so all methods appear first, each group
        /// in the order SortTypeMembers produced.
        /// </summary>
        private void ShowTypeMembers(ExtensionType library, bool showStaticMembers)
        {
            List<CodeTypeMember> members = this.SortTypeMembers(library, showStaticMembers);
            this.ShowTypeMethods(members, library.IsStaticClass);
            this.ShowTypeFields(members);
        }


        /// <summary>
        /// For example, with showStaticMembers true the Instance scope gives (true != true), false,
        /// and is skipped, while Global gives (false != true), true, and is collected.
        /// </summary>
        private List<CodeTypeMember> SortTypeMembers(ExtensionType library, bool showStaticMembers)
        {
            // Change based on static/non-static to allow distinguishing between
            // staticlib.method and object.method. 004 gives every member of a type Instance scope
            // and a library's members the scope of their MemberVisibility (Global by default), so
            // the static members are those of every other scope.
            List<MemberInfo> scoped = new List<MemberInfo>();
            foreach (MemberScope scope in Enum.GetValues(typeof(MemberScope)))
            {
                if ((scope == MemberScope.Instance) != showStaticMembers)
                    scoped.AddRange(library.GetMembers(scope));
            }

            // The declarations of those members are listed (constructors have none in the list).
            List<CodeTypeMember> members = new List<CodeTypeMember>();
            for (int i = 0; i < library.TypeDeclaration.Members.Count; i++)
            {
                CodeTypeMember member = library.TypeDeclaration.Members[i];
                // Matching is by name only, so every declaration sharing a collected member's
                // name, including overloads, is listed.
                if (scoped.Exists(info => info.Name == member.Name))
                    members.Add(member);
            }

            members.Sort(new TypeMemberSorter());

            return members;
        }


        /// <summary>
        /// Displays all the fields and properties in a class.
        /// </summary>
        private void ShowTypeFields(List<CodeTypeMember> members)
        {
            foreach (CodeTypeMember typeMember in members)
            {
                if (typeMember is CodeMemberField)
                {
                    CodeMemberField field = (CodeMemberField)typeMember;

                    int index = this.imgField;
                    // An "IsLiteral" key in UserData marks a constant and picks its icon.
                    if (typeMember.UserData.Contains("IsLiteral"))
                        index = this.imgConstant;

                    TreeNode child = new TreeNode(field.Name, index, index);
                    child.Tag = typeMember;
                    this.tvwMembers.Nodes.Add(child);
                }

                else if (typeMember is CodeMemberProperty)
                {
                    CodeMemberProperty property = (CodeMemberProperty)typeMember;
                    // Properties reuse the field icon.
                    TreeNode child = new TreeNode(property.Name, this.imgField, imgField);
                    child.Tag = typeMember;
                    this.tvwMembers.Nodes.Add(child);
                }
            }
        }

        /// <summary>
        /// IsStaticLibrary is not read here; constructors are never added to the member list.
        /// </summary>
        private void ShowTypeMethods(List<CodeTypeMember> members, bool IsStaticLibrary)
        {
            foreach (CodeTypeMember typeMember in members)
            {
                if (typeMember is CodeMemberMethod)
                {
                    CodeMemberMethod method = (CodeMemberMethod)typeMember;
                    // A method counts as a function unless its return base type is "System.Void",
                    // "void" or empty, which chooses the icon.
                    bool isFunction = method.ReturnType.BaseType != "System.Void" && method.ReturnType.BaseType != "void" && method.ReturnType.BaseType != "";
                    int index = isFunction ? this.imgFunction : this.imgMethod;

                    if (!(method is CodeConstructor))
                    {
                        TreeNode child = new TreeNode(GetMethodSignature(method), index, index);
                        child.Tag = method;
                        this.tvwMembers.Nodes.Add(child);
                    }
                }
            }
        }

        /// <summary>
        /// Builds node text such as "Move ( x As T1, y As T2 )" with type names from
        /// DomTypeResolver; a method with no parameters gives just "Move". FindMember relies on the
        /// " (" after the name.
        /// </summary>
        private string GetMethodSignature(CodeMemberMethod method)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(method.Name);

            if (method.Parameters.Count > 0)
            {
                builder.Append(" ( ");
                for (int i = 0; i < method.Parameters.Count; i++)
                {
                    if (i > 0)
                        builder.Append(", ");
                    builder.Append(method.Parameters[i].Name);
                    builder.Append(" As ");
                    builder.Append(DomTypeResolver.GetTypeName(method.Parameters[i].Type));
                }
                builder.Append(" )");
            }

            return builder.ToString();
        }

        /// <summary>
        /// A null ReturnType also counts as not a function.
        /// </summary>
        private static bool IsFunction(CodeMemberMethod method)
        {
            return method.ReturnType != null && method.ReturnType.BaseType != "" && method.ReturnType.BaseType != "void" && method.ReturnType.BaseType != "System.Void";
        }


        /// <summary>
        /// Renders a field as "&lt;b&gt;Name&lt;/b&gt; As Type" for ShowSummary.
        /// </summary>
        private string BuildTooltip(CodeMemberField field)
        {
            return "<b>" + field.Name + "</b> As " + BuildTooltip(field.Type);
        }

        /// <summary>
        /// Produces text such as "Function &lt;b&gt;Max&lt;/b&gt; ( a As T, b As T ) As T"; a
        /// parameterless method gives "Method &lt;b&gt;Clear&lt;/b&gt; ()" with no spaces inside
        /// the parentheses.
        /// </summary>
        private string BuildTooltip(CodeMemberMethod method)
        {
            string methodType = "";
            if (method is CodeConstructor)
                methodType = "Constructor ";
            else if (IsFunction(method))
                methodType = "Function ";
            else
                methodType = "Method ";

            methodType = methodType + "<b>" + method.Name + "</b> (";

            string paramList = "";
            foreach (CodeParameterDeclarationExpression parameter in method.Parameters)
            {
                if (paramList != "")
                    paramList += ", ";
                paramList = paramList + parameter.Name + " As " + BuildTooltip(parameter.Type);
            }
            if (paramList != "")
                paramList = " " + paramList + " ";

            methodType = methodType + paramList + ")";

            if (IsFunction(method))
                methodType = methodType + " As " + this.BuildTooltip(method.ReturnType);

            return methodType;
        }

        private string BuildTooltip(CodeTypeReference type)
        {
            return DomTypeResolver.GetTypeName(type);
        }


        private void tvwNamespaces_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
        }




        /// <summary>
        /// Nodes whose Tag is none of the handled member kinds leave the summary cleared.
        /// </summary>
        private void tvwMembers_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.ClearSummary();

            if (e.Node.Tag is CodeMemberMethod)
            {
                this.ShowMethodSummary((CodeMemberMethod)e.Node.Tag);
            }
            else if (e.Node.Tag is CodeMemberField || e.Node.Tag is CodeMemberProperty)
            {
                this.ShowFieldSummary((CodeTypeMember)e.Node.Tag);
            }
        }

        /// <summary>
        /// With a doc comment, parameter names are shown in italics with their documented text, and
        /// the Returns section appears only when it is non-empty; without one, each parameter is
        /// shown with its type instead.
        /// </summary>
        private void ShowMethodSummary(CodeMemberMethod method)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.BuildTooltip(method) + "\r\n");
            sb.Append("\r\n");

            DocComment comment = DocComments.GetMember(this.selectedClass, method);
            if (comment != null)
            {
                sb.Append("<b>Summary:</b>" + "\r\n");
                sb.Append(comment.Summary.Trim() + "\r\n");

                for (int i = 0; i < method.Parameters.Count; i++)
                {
                    // The Parameters header is written only before the first parameter, so a
                    // method with none gets no header.
                    if (i == 0)
                        sb.Append("\r\n" + "<b>Parameters:</b>" + "\r\n");
                    sb.Append(string.Format("<i>{0}</i>", method.Parameters[i].Name, method.Parameters[i].Type));

                    ParameterSummary param = comment.FindParameter(method.Parameters[i].Name);
                    if (param != null)
                        sb.Append(" - " + param.Summary);

                    sb.Append("\r\n");
                }

                if (comment.Returns != "")
                {
                    sb.Append("\r\n" + "<b>Returns:</b>" + "\r\n");
                    sb.Append(comment.Returns);
                    sb.Append("\r\n");
                }
            }
            else
            {
                sb.Append("<b>Summary:</b>" + "\r\n");
                sb.Append("Summary information not available" + "\r\n");
                sb.Append("\r\n");

                if (method.Parameters.Count > 0)
                {
                    sb.Append("<b>Parameters:</b>" + "\r\n");
                    for (int i = 0; i < method.Parameters.Count; i++)
                        sb.Append(string.Format("<b>{0}</b> As {1}" + "\r\n", method.Parameters[i].Name, this.BuildTooltip(method.Parameters[i].Type)));

                    sb.Append("\r\n");
                }
            }

            ShowSummary(sb.ToString());
        }

        /// <summary>
        /// Splitting on '\n' leaves '\r' on each line, which Trim removes; for example "  a\r\n   b
        /// " becomes "a\r\nb".
        /// </summary>
        private string CleanText(string text)
        {
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
                lines[i] = lines[i].Trim();

            return String.Join("\r\n", lines).Trim();
        }

        /// <summary>
        /// An empty summary is shown when nothing is selected or no doc comment exists for the
        /// member.
        /// </summary>
        private void ShowFieldSummary(CodeTypeMember field)
        {
            if (field == null || this.selectedClass == "")
            {
                ShowSummary("");
                return;
            }

            StringBuilder sb = new StringBuilder();

            // The lookup uses the member name, so the whole summary depends on DocComments having
            // an entry for selectedClass plus that name.
            DocComment comment = DocComments.GetMember(this.selectedClass, field.Name);
            if (comment != null)
            {
                if (field is CodeMemberField)
                {
                    // Whether a field is a constant is taken from reflection on the defining type,
                    // not from the UserData flag used for the icon.
                    FieldInfo info = (FieldInfo)comment.DefiningType.GetMember(field.Name);
                    if (info.IsLiteral)
                        sb.Append("<b>Constant: </b>");
                    else
                        sb.Append("<b>Field: </b>");
                }
                else if (field is CodeMemberProperty)
                {
                    sb.Append("<b>Property: </b>");
                }

                sb.Append(comment.DefiningType.Name + "." + field.Name);
                sb.Append("\r\n");

                // A member the defining type treats as global also gets an "Alternate" line with
                // its bare name.
                if (comment.DefiningType.IsMemberGlobal(field))
                    sb.Append("<b>Alternate: </b>" + field.Name + "\r\n");

                sb.Append("\r\n");

                string fieldType = "";

                if (field is CodeMemberField)
                {
                    fieldType = this.GetTypeTextFromTypeReference(((CodeMemberField)field).Type);
                }
                else
                {
                    fieldType = this.GetTypeTextFromTypeReference(((CodeMemberProperty)field).Type);
                }

                sb.Append("<b>Data Type: </b>" + fieldType);
                sb.Append("\r\n");
                sb.Append("\r\n");

                sb.Append("<b>Summary</b>:" + "\r\n");
                sb.Append(comment.Summary);
            }

            ShowSummary(sb.ToString());
        }

        private string GetTypeTextFromTypeReference(CodeTypeReference type)
        {
            return DomTypeResolver.GetTypeName(type);
        }

        /// <summary>
        /// Example: "Class &lt;b&gt;X&lt;/b&gt;" yields plain text "Class X" with runs (0,
        /// Regular), (6, Bold) and (7, Regular), plus an end marker at 7, so only the "X" at offset
        /// 6 with length 1 is made bold.
        /// </summary>
        private void ShowSummary(string Text)
        {
            // Clean up the summary information from the libraries
            Text = CleanText(Text).Replace("\r\n", "\n");

            // The summary is simple HTML (<b>, <i>, entities), once shown in a WebBrowser, whose
            // Document Mono leaves null. Here the tags become bold and italic runs in the browsed
            // font; other tags are dropped, as HTML would not show them either. The text is set
            // first and the runs styled afterwards, which is what Mono's RichTextBox keeps.
            StringBuilder plain = new StringBuilder();
            List<KeyValuePair<int, FontStyle>> runs = new List<KeyValuePair<int, FontStyle>>();
            FontStyle style = FontStyle.Regular;
            // The capturing group makes Regex.Split return the tags as parts of their own, between
            // the text parts.
            foreach (string part in Regex.Split(Text, "(<[^>]*>)"))
            {
                switch (part.ToLowerInvariant())
                {
                    case "<b>": style |= FontStyle.Bold; break;
                    case "</b>": style &= ~FontStyle.Bold; break;
                    case "<i>": style |= FontStyle.Italic; break;
                    case "</i>": style &= ~FontStyle.Italic; break;
                    default:
                        // Tags other than b and i are dropped so their markup never reaches the
                        // text.
                        if (part.StartsWith("<"))
                            break;
                        // Each text part starts a run at the current plain length with the style
                        // active at that point, before entities are decoded.
                        runs.Add(new KeyValuePair<int, FontStyle>(plain.Length, style));
                        plain.Append(WebUtility.HtmlDecode(part));
                        break;
                }
            }
            // An end marker lets the last real run compute its length from the next run's start.
            runs.Add(new KeyValuePair<int, FontStyle>(plain.Length, FontStyle.Regular));

            Summary.Font = tvwMembers.Font;
            Summary.Text = plain.ToString();
            for (int i = 0; i < runs.Count - 1; i++)
            {
                if (runs[i].Value != FontStyle.Regular)
                {
                    Summary.Select(runs[i].Key, runs[i + 1].Key - runs[i].Key);
                    // Only non-regular runs are restyled, since the whole text already carries the
                    // member tree's regular font.
                    Summary.SelectionFont = new Font(tvwMembers.Font, runs[i].Value);
                }
            }
            // Collapses the selection to the start, so no styled run stays highlighted.
            Summary.Select(0, 0);
        }

        /// <summary>
        /// DoEvents first lets any queued work, such as the deferred tree fill from Load, run
        /// before the tree is checked and searched.
        /// </summary>
        internal void FindReference(CodeObject reference)
        {
            lock (this)
            {
                Application.DoEvents();

                if (tvwNamespaces.Nodes.Count == 0)
                    RefreshNamespaceTree();

                if (reference is DomTypeReference)
                {
                    this.FindTypeReference((DomTypeReference)reference);
                }
                else if (reference is IExposesDefiningType)
                {
                    this.FindTypeReference(((IExposesDefiningType)reference).DefiningType);
                    // FindLibrary selects through BeginInvoke, so messages are pumped here to let
                    // that selection and the resulting member list finish before FindMember
                    // searches it.
                    Application.DoEvents();

                    if (reference is DomFieldReference)
                    {
                        this.FindMember(((DomFieldReference)reference).FieldName);
                    }
                    else if (reference is DomMethodReference)
                    {
                        this.FindMember(((DomMethodReference)reference).MethodName);
                    }
                    else if (reference is DomMethodInvoke)
                    {
                        this.FindMember(((DomMethodInvoke)reference).Method.MethodName);
                    }
                }
            }
        }

        /// <summary>
        /// A reference that is neither a library nor a library type changes nothing.
        /// </summary>
        private void FindTypeReference(DomTypeReference reference)
        {
            if (reference.IsLibrary)
            {
                this.FindLibrary(reference);
            }
            else if (reference.IsLibraryType)
            {
                this.FindType(reference);
            }
        }

        /// <summary>
        /// Focus is moved through BeginInvoke, so it happens after the current message, once the
        /// selection has settled.
        /// </summary>
        private void FindMember(string Member)
        {
            for (int i = 0; i < this.tvwMembers.Nodes.Count; i++)
            {
                TreeNode node = this.tvwMembers.Nodes[i];

                // The first node in display order whose text is the name exactly, or the name
                // followed by its parameter list (" ( ", see GetMethodSignature), wins.
                if (node.Text == Member || node.Text.StartsWith(Member + " ("))
                {
                    this.tvwMembers.SelectedNode = node;
                    node.EnsureVisible();
                    MethodInvoker mi = new MethodInvoker(delegate()
                    {
                        this.tvwMembers.Focus();
                    });
                    this.BeginInvoke(mi);
                    return;
                }
            }
        }

        /// <summary>
        /// Searches the whole namespace tree depth first and selects the first type whose FullName
        /// equals the reference's BaseType; the selection is made synchronously.
        /// </summary>
        private void FindType(DomTypeReference reference)
        {
            List<TreeNode> list = this.FlattenNodeCollection();

            for (int i = 0; i < list.Count; i++)
            {
                TreeNode node = list[i];

                if (node.Tag is ExtensionType && ((ExtensionType)node.Tag).FullName == reference.BaseType)
                {
                    this.tvwNamespaces.SelectedNode = node;
                    node.Expand();
                    node.EnsureVisible();
                    return;
                }
            }
        }

        private void FindLibrary(DomTypeReference reference)
        {
            // Only the last dotted segment is compared; for example "A.B.Math" becomes "Math",
            // which is then matched against the top-level node texts.
            string Namespace = reference.BaseType;
            int index = Namespace.LastIndexOf('.');
            if (index != -1)
                Namespace = Namespace.Substring(index + 1);

            List<TreeNode> list = this.FlattenNodeCollection();

            for (int i = 0; i < this.tvwNamespaces.Nodes.Count; i++)
            {
                TreeNode node = this.tvwNamespaces.Nodes[i];

                if (node.Text.Equals(Namespace))
                {
                    // The selection is deferred with BeginInvoke, which is why FindReference pumps
                    // messages after calling this.
                    MethodInvoker mi = new MethodInvoker(delegate()
                    {
                        this.tvwNamespaces.SelectedNode = node;
                        node.Expand();
                        node.EnsureVisible();
                    });

                    this.BeginInvoke(mi);
                    return;
                }
            }
        }

        /// <summary>
        /// Visits nodes in pre-order, adding each parent before its children.
        /// </summary>
        private void FlattenNodeCollection(TreeNodeCollection nodes, List<TreeNode> list)
        {
            foreach (TreeNode node in nodes)
            {
                list.Add(node);
                this.FlattenNodeCollection(node.Nodes, list);
            }
        }

        private List<TreeNode> FlattenNodeCollection()
        {
            List<TreeNode> list = new List<TreeNode>();
            this.FlattenNodeCollection(this.tvwNamespaces.Nodes, list);
            return list;
        }
    }

}
