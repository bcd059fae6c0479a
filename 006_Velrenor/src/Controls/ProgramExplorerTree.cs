/*
 * Shows a CodeDOM compile unit as a sorted tree, with a read-only summary box under a splitter.
 * The first type of the first namespace becomes the root, the other types not flagged as library
 * become class nodes, and each type's fields, properties and methods become leaves whose icons
 * depend on kind and visibility. DisplayStructure stores the unit and runs ProcessStructure either
 * at once or queued through BeginInvoke. ProcessStructure rebuilds every node and restores the
 * expanded, top and selected nodes by matching FullPath strings. Double-clicking a leaf, or
 * choosing "Go to location" from the context menu, turns the node's CodeObject into a source
 * location and raises ItemDoubleClick.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using KPL.Compiler.Parsing;
using KPL.Compiler;
using ActiproSoftware.SyntaxEditor;
using System.CodeDom;
using KPL.Compiler.CodeDom;

namespace Velrenor.Controls
{
  // This control supports the tree view on the Program Explorer, which is a list of all classes and methods in the current program.

  class ProgramExplorerTree : System.Windows.Forms.UserControl
  {
    private System.ComponentModel.IContainer components;

    public delegate void ItemDoubleClickHandler(object sender, ItemDoubleClickEventArgs e);
    /// <summary>
    /// The add and remove accessors are marked Synchronized, so on this instance method they lock
    /// on this. They therefore wait on the same monitor that DisplayStructure, Select and
    /// ProcessStructure take with lock (this).
    /// </summary>
    public event ItemDoubleClickHandler ItemDoubleClick
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add {
        itemDoubleClickHandler += value;
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove {
        itemDoubleClickHandler -= value;
      }
    }
    private System.Windows.Forms.ImageList IntelliPromptImages1;
    /// <summary>
    /// Backing delegate for ItemDoubleClick. It is null while nothing is subscribed, and the
    /// double-click handler checks for that before navigating.
    /// </summary>
    private ItemDoubleClickHandler itemDoubleClickHandler;
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region "Component Designer generated code"

    /// <summary>
    /// The tree sits in the top panel, with a minimum of 250, and the summary box fills the bottom
    /// panel, with a minimum of 75. The tree draws from IntelliPromptImages, whose keys the
    /// constructor looks up by name.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(ProgramExplorerTree));
      this.IntelliPromptImages1 = new System.Windows.Forms.ImageList(this.components);
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.View_ProgramExplorer = new KplTreeView();
      this.mnuContext = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.mnuContextGotoDefinition = new System.Windows.Forms.ToolStripMenuItem();
      this.SummaryPanel = new System.Windows.Forms.Panel();
      this.Summary = new System.Windows.Forms.RichTextBox();
      this.IntelliPromptImages = new System.Windows.Forms.ImageList(this.components);
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.mnuContext.SuspendLayout();
      this.SummaryPanel.SuspendLayout();
      this.SuspendLayout();
      //
      //IntelliPromptImages1
      //
      this.IntelliPromptImages1.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("IntelliPromptImages1.ImageStream");
      this.IntelliPromptImages1.TransparentColor = System.Drawing.Color.Transparent;
      this.IntelliPromptImages1.Images.SetKeyName(0, "Field");
      this.IntelliPromptImages1.Images.SetKeyName(1, "Help.png");
      this.IntelliPromptImages1.Images.SetKeyName(2, "");
      this.IntelliPromptImages1.Images.SetKeyName(3, "Event");
      this.IntelliPromptImages1.Images.SetKeyName(4, "Method");
      this.IntelliPromptImages1.Images.SetKeyName(5, "Namespace");
      this.IntelliPromptImages1.Images.SetKeyName(6, "Class");
      this.IntelliPromptImages1.Images.SetKeyName(7, "EntryPoint");
      this.IntelliPromptImages1.Images.SetKeyName(8, "Folder");
      this.IntelliPromptImages1.Images.SetKeyName(9, "Function");
      this.IntelliPromptImages1.Images.SetKeyName(10, "PrivateField");
      this.IntelliPromptImages1.Images.SetKeyName(11, "");
      this.IntelliPromptImages1.Images.SetKeyName(12, "");
      this.IntelliPromptImages1.Images.SetKeyName(13, "");
      this.IntelliPromptImages1.Images.SetKeyName(14, "");
      this.IntelliPromptImages1.Images.SetKeyName(15, "");
      this.IntelliPromptImages1.Images.SetKeyName(16, "");
      this.IntelliPromptImages1.Images.SetKeyName(17, "");
      this.IntelliPromptImages1.Images.SetKeyName(18, "");
      this.IntelliPromptImages1.Images.SetKeyName(19, "");
      this.IntelliPromptImages1.Images.SetKeyName(20, "");
      this.IntelliPromptImages1.Images.SetKeyName(21, "");
      this.IntelliPromptImages1.Images.SetKeyName(22, "");
      this.IntelliPromptImages1.Images.SetKeyName(23, "");
      this.IntelliPromptImages1.Images.SetKeyName(24, "");
      this.IntelliPromptImages1.Images.SetKeyName(25, "PrivateMethod");
      this.IntelliPromptImages1.Images.SetKeyName(26, "");
      this.IntelliPromptImages1.Images.SetKeyName(27, "");
      this.IntelliPromptImages1.Images.SetKeyName(28, "");
      this.IntelliPromptImages1.Images.SetKeyName(29, "");
      this.IntelliPromptImages1.Images.SetKeyName(30, "");
      this.IntelliPromptImages1.Images.SetKeyName(31, "");
      this.IntelliPromptImages1.Images.SetKeyName(32, "");
      this.IntelliPromptImages1.Images.SetKeyName(33, "");
      this.IntelliPromptImages1.Images.SetKeyName(34, "");
      this.IntelliPromptImages1.Images.SetKeyName(35, "");
      this.IntelliPromptImages1.Images.SetKeyName(36, "");
      this.IntelliPromptImages1.Images.SetKeyName(37, "");
      this.IntelliPromptImages1.Images.SetKeyName(38, "");
      this.IntelliPromptImages1.Images.SetKeyName(39, "");
      this.IntelliPromptImages1.Images.SetKeyName(40, "");
      this.IntelliPromptImages1.Images.SetKeyName(41, "");
      this.IntelliPromptImages1.Images.SetKeyName(42, "");
      this.IntelliPromptImages1.Images.SetKeyName(43, "");
      this.IntelliPromptImages1.Images.SetKeyName(44, "");
      this.IntelliPromptImages1.Images.SetKeyName(45, "");
      this.IntelliPromptImages1.Images.SetKeyName(46, "");
      this.IntelliPromptImages1.Images.SetKeyName(47, "");
      this.IntelliPromptImages1.Images.SetKeyName(48, "");
      this.IntelliPromptImages1.Images.SetKeyName(49, "");
      this.IntelliPromptImages1.Images.SetKeyName(50, "");
      this.IntelliPromptImages1.Images.SetKeyName(51, "");
      this.IntelliPromptImages1.Images.SetKeyName(52, "");
      this.IntelliPromptImages1.Images.SetKeyName(53, "");
      this.IntelliPromptImages1.Images.SetKeyName(54, "");
      this.IntelliPromptImages1.Images.SetKeyName(55, "");
      this.IntelliPromptImages1.Images.SetKeyName(56, "PrivateFunction");
      //
      //splitContainer1
      //
      this.splitContainer1.BackColor = System.Drawing.SystemColors.ControlDark;
      this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainer1.Location = new System.Drawing.Point(1, 1);
      this.splitContainer1.Name = "splitContainer1";
      this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
      //
      //splitContainer1.Panel1
      //
      this.splitContainer1.Panel1.Controls.Add(this.View_ProgramExplorer);
      this.splitContainer1.Panel1MinSize = 250;
      //
      //splitContainer1.Panel2
      //
      this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Window;
      this.splitContainer1.Panel2.Controls.Add(this.SummaryPanel);
      this.splitContainer1.Panel2MinSize = 75;
      this.splitContainer1.Size = new System.Drawing.Size(194, 336);
      this.splitContainer1.SplitterDistance = 257;
      this.splitContainer1.TabIndex = 2;
      this.splitContainer1.Resize += new System.EventHandler(splitContainer1_Resize);
      //
      //View_ProgramExplorer
      //
      this.View_ProgramExplorer.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.View_ProgramExplorer.ContextMenuStrip = this.mnuContext;
      this.View_ProgramExplorer.Dock = System.Windows.Forms.DockStyle.Fill;
      this.View_ProgramExplorer.HideSelection = false;
      this.View_ProgramExplorer.ImageIndex = 0;
      this.View_ProgramExplorer.ImageList = this.IntelliPromptImages;
      this.View_ProgramExplorer.Location = new System.Drawing.Point(0, 0);
      this.View_ProgramExplorer.Name = "View_ProgramExplorer";
      this.View_ProgramExplorer.SelectedImageIndex = 0;
      this.View_ProgramExplorer.ShowRootLines = false;
      this.View_ProgramExplorer.Size = new System.Drawing.Size(194, 257);
      this.View_ProgramExplorer.TabIndex = 2;
      this.View_ProgramExplorer.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvwProgram_NodeMouseDoubleClick);
      this.View_ProgramExplorer.NodeMouseHover += new System.Windows.Forms.TreeNodeMouseHoverEventHandler(this.tvwProgram_NodeMouseHover);
      this.View_ProgramExplorer.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwProgram_AfterSelect);
      this.View_ProgramExplorer.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvwProgram_MouseDown);
      //
      //mnuContext
      //
      this.mnuContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.mnuContextGotoDefinition });
      this.mnuContext.Name = "mnuContext";
      this.mnuContext.Size = new System.Drawing.Size(141, 26);
      this.mnuContext.Opening += new System.ComponentModel.CancelEventHandler(this.mnuContext_Opening);
      //
      //mnuContextGotoDefinition
      //
      this.mnuContextGotoDefinition.Image = (System.Drawing.Image)resources.GetObject("mnuContextGotoDefinition.Image");
      this.mnuContextGotoDefinition.Name = "mnuContextGotoDefinition";
      this.mnuContextGotoDefinition.Size = new System.Drawing.Size(140, 22);
      this.mnuContextGotoDefinition.Text = "Go to location";
      this.mnuContextGotoDefinition.Click += new System.EventHandler(this.mnuContextGotoDefinition_Click);
      //
      //SummaryPanel
      //
      this.SummaryPanel.BackColor = System.Drawing.SystemColors.Control;
      this.SummaryPanel.Controls.Add(this.Summary);
      this.SummaryPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.SummaryPanel.Location = new System.Drawing.Point(0, 0);
      this.SummaryPanel.Name = "SummaryPanel";
      this.SummaryPanel.Padding = new System.Windows.Forms.Padding(3);
      this.SummaryPanel.Size = new System.Drawing.Size(194, 75);
      this.SummaryPanel.TabIndex = 1;
      //
      //Summary
      //
      this.Summary.BackColor = System.Drawing.SystemColors.Control;
      this.Summary.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.Summary.Dock = System.Windows.Forms.DockStyle.Fill;
      this.Summary.Location = new System.Drawing.Point(3, 3);
      this.Summary.Name = "Summary";
      this.Summary.ReadOnly = true;
      this.Summary.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
      this.Summary.Size = new System.Drawing.Size(188, 69);
      this.Summary.TabIndex = 1;
      this.Summary.Text = "";
      //
      //IntelliPromptImages
      //
      this.IntelliPromptImages.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("IntelliPromptImages.ImageStream");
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
      //ProgramExplorerTree
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.ControlDark;
      this.Controls.Add(this.splitContainer1);
      this.DoubleBuffered = true;
      this.Name = "ProgramExplorerTree";
      this.Padding = new System.Windows.Forms.Padding(1);
      this.Size = new System.Drawing.Size(196, 338);
      this.Load += new System.EventHandler(this.ProgramExplorerTree_Load);
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      this.splitContainer1.ResumeLayout(false);
      this.mnuContext.ResumeLayout(false);
      this.SummaryPanel.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion

    /// <summary>
    /// Image indexes are resolved by key once, so they follow the key names rather than positions
    /// in the list; IndexOfKey gives -1 for a key that is absent. The four expand and select
    /// handlers are attached here rather than in the designer code.
    /// </summary>
    public ProgramExplorerTree()
    {
      InitializeComponent();

      sorter = new NodeSorter();
      imgClass = IntelliPromptImages.Images.IndexOfKey("Class");
      imgEntryPoint = IntelliPromptImages.Images.IndexOfKey("EntryPoint");
      imgField = IntelliPromptImages.Images.IndexOfKey("Field");
      imgPrivateField = IntelliPromptImages.Images.IndexOfKey("PrivateField");
      imgMethod = IntelliPromptImages.Images.IndexOfKey("Method");
      imgPrivateMethod = IntelliPromptImages.Images.IndexOfKey("PrivateMethod");
      imgPrivateFunction = IntelliPromptImages.Images.IndexOfKey("PrivateFunction");
      imgFunction = IntelliPromptImages.Images.IndexOfKey("Function");
      imgFolder = IntelliPromptImages.Images.IndexOfKey("Folder");
      imgNamespace = IntelliPromptImages.Images.IndexOfKey("Namespace");
      imgProperty = IntelliPromptImages.Images.IndexOfKey("Property");
      imgPrivateProperty = IntelliPromptImages.Images.IndexOfKey("PrivateProperty");

      View_ProgramExplorer.BeforeExpand += tvwProgram_BeforeExpand;
      View_ProgramExplorer.BeforeSelect += tvwProgram_BeforeSelect;
      View_ProgramExplorer.AfterExpand += tvwProgram_AfterExpand;
      View_ProgramExplorer.AfterCollapse += tvwProgram_AfterCollapse;

    }
    
    /// <summary>
    /// This handler and the three below stamp lastExpand with the current tick count. Double-clicks
    /// and mouse-downs compare against that stamp.
    /// </summary>
    private void tvwProgram_AfterCollapse(object sender, TreeViewEventArgs e)
    {
      lastExpand = Environment.TickCount;
    }

    private void tvwProgram_BeforeSelect(object sender, TreeViewCancelEventArgs e)
    {
      // Only nodes that have children stamp the time on selection. Selecting a leaf therefore
      // leaves a following double-click free to navigate.
      if (e.Node != null && e.Node.Nodes.Count > 0) {
        lastExpand = Environment.TickCount;
      }
    }

    private void tvwProgram_AfterExpand(object sender, TreeViewEventArgs e)
    {
      lastExpand = Environment.TickCount;
    }

    private void tvwProgram_BeforeExpand(object sender, TreeViewCancelEventArgs e)
    {
      lastExpand = Environment.TickCount;
    }

    public void Clear()
    {
      // Rendering a null unit empties the tree. The work is always queued with BeginInvoke, which
      // needs the control's handle to exist already.
      this.BeginInvoke(new MethodInvoker(delegate () {
        DisplayStructure(null);
      }));
    }
    
    public void DisplayStructure(CodeCompileUnit Structure)
    {
      lock (this) {
        structure = Structure;

        // Reading Handle creates the window handle if it is missing, so InvokeRequired gives a
        // meaningful answer and BeginInvoke has a target.
        IntPtr handle = this.Handle;
        if (this.InvokeRequired) {
          this.BeginInvoke(new MethodInvoker(ProcessStructure));
        }
        else {
          // On the UI thread a hidden control is rebuilt at once, while a visible one defers the
          // rebuild to the message queue. Every path reads structure when it finally runs, so two
          // quick calls both render the unit stored last.
          if (!this.Visible || handle == IntPtr.Zero) {
            ProcessStructure();
          }
          else {
            this.BeginInvoke(new MethodInvoker(ProcessStructure));
          }
        }
      }
    }

    /// <summary>
    /// Selects the first class node named Class, then that node's first child named Method. If no
    /// child matches, the class node itself stays selected.
    /// </summary>
    public void Select(string Class, string Method)
    {
      lock (this) {
        try {
          // Paired with UnlockUpdate in the finally block, which also runs on the early return for
          // an empty tree.
          View_ProgramExplorer.LockUpdate();

          if (View_ProgramExplorer.Nodes.Count == 0) {
            return;
          }

          TreeNode prevTop = View_ProgramExplorer.TopNode;

          TreeNode node = null;
          // The flattened list is in depth-first preorder, so the root type, which also carries a
          // CodeTypeDeclaration tag, is tested first. With duplicate class names the first match
          // wins.
          foreach (TreeNode classNode in FlattenNodeCollection()) {
            if ((classNode.Tag is CodeTypeDeclaration) && classNode.Text == Class) {
              node = classNode;
              classNode.EnsureVisible();
              foreach (TreeNode methodNode in classNode.Nodes) {
                if (methodNode.Text == Method) {
                  node = methodNode;
                  methodNode.EnsureVisible();
                  break;
                }
              }
              break;
            }
          }
          if (node != null) {
            View_ProgramExplorer.SelectedNode = node;
          }
          
          // EnsureVisible may have scrolled the tree. If the old top node still lies within the
          // visible page, it becomes the top again. For example, with VisibleCount 10 and the old
          // top now fourth on screen, the view scrolls back by three rows.
          int visCount = View_ProgramExplorer.VisibleCount;
          TreeNode visibleNode = View_ProgramExplorer.TopNode;
          for (int i = 0; i < visCount && visibleNode != null; visibleNode = visibleNode.NextVisibleNode, i++) {
            if (visibleNode == prevTop) {
              View_ProgramExplorer.TopNode = visibleNode;
              break;
            }
          }

        }
        finally {
          View_ProgramExplorer.UnlockUpdate();
        }
      }
    }

    /// <summary>
    /// The rebuild clears the summary, saves the expanded paths, top path and selected path,
    /// rebuilds from structure, and then re-applies the saved state by path.
    /// </summary>
    private void ProcessStructure()
    {
      lock (this) {
        try {
          View_ProgramExplorer.LockUpdate();
          Summary.Text = "";

          // Remember which nodes were expanded before refreshing the list
          List<string> expandedNodes = SaveExpandedState();

          // An empty string stays unmatched later only if no node's FullPath is empty.
          string prevTop = "";
          string prevSelected = "";
          if (View_ProgramExplorer.TopNode != null) {
            prevTop = View_ProgramExplorer.TopNode.FullPath;
          }
          if (View_ProgramExplorer.SelectedNode != null) {
            prevSelected = View_ProgramExplorer.SelectedNode.FullPath;
          }
          // Mono keeps a removed node as SelectedNode, and the next rebuild then fails on it.
          View_ProgramExplorer.SelectedNode = null;
          View_ProgramExplorer.Nodes.Clear();

          // A null unit, an empty unit, or one whose first namespace has no types leaves the tree
          // empty, and the saved expanded state is discarded.
          if (structure == null || structure.Namespaces.Count == 0 || structure.Namespaces[0].Types.Count == 0)
            return;

          DisplayNamespace(structure.Namespaces[0]);
          
          RestoreExpandedState(expandedNodes);

          // FullPath joins node texts, so overloaded methods share a path. When paths repeat, the
          // last match in preorder becomes top or selected, and RestoreExpandedState expands every
          // node with that path.
          foreach (TreeNode node in FlattenNodeCollection()) {
            if (node.FullPath == prevTop) {
              View_ProgramExplorer.TopNode = node;
            }
            if (node.FullPath == prevSelected) {
              View_ProgramExplorer.SelectedNode = node;
            }
          }

          // Focus goes back to the tree only when this control itself holds focus.
          if (this.Focused) {
            View_ProgramExplorer.Focus();
          }
        }
        finally {
          View_ProgramExplorer.UnlockUpdate();
        }
      }

    }

    /// <summary>
    /// Only the first namespace is displayed. Its type zero is the root, tagged with that type so
    /// Select can match it as a class. Each AddChildNodes call sorts only its own batch, so the
    /// root lists classes, then fields and properties, then methods, each group alphabetical. For
    /// example, class "Zeta", field "alpha" and method "Main" appear in that order.
    /// </summary>
    private void DisplayNamespace(CodeNamespace codeNamespace)
    {
      CodeTypeDeclaration type = codeNamespace.Types[0];
      TreeNode node = CreateNode(type.Name, imgNamespace);
      node.Tag = type;
      DisplayTypes(node);
      DisplayFields(node, type);
      DisplayMethods(node, type);
      node.Expand();
    }

    private NodeSorter sorter;

    /// <summary>
    /// An empty list adds nothing. NodeSorter orders by Text using string.CompareTo, which compares
    /// with the current culture.
    /// </summary>
    private void AddChildNodes(TreeNode parent, List<TreeNode> list)
    {
      if (list.Count == 0) {
        return;
      }
      list.Sort(sorter);
      foreach (TreeNode tn in list) {
        parent.Nodes.Add(tn);
      }
    }

    // Put all of the classes into the tree
    private void DisplayTypes(TreeNode parent)
    {
      List<TreeNode> nodeList = new List<TreeNode>();
      // The loop starts at 1 because type zero is already the root. The bound Count - 1 is
      // inclusive, so every remaining type is visited.
      for (int i = 1; i <= structure.Namespaces[0].Types.Count - 1; i++) {
        CodeTypeDeclaration type = structure.Namespaces[0].Types[i];
        if (type.UserData.Contains("IsLibrary")) {
          continue;
        }
        // Class nodes get their members before they are attached, and AddChildNodes attaches them
        // together after sorting.
        TreeNode node = new TreeNode(type.Name, imgClass, imgClass);
        node.Tag = type;
        nodeList.Add(node);

        DisplayFields(node, type);
        DisplayMethods(node, type);
      }
      if (nodeList.Count > 0) {
        AddChildNodes(parent, nodeList );
      }
    }

    private bool IsPrivateMember(CodeTypeMember member)
    {
      // True when every bit of MemberAttributes.Private is set in the member's Attributes.
      return (member.Attributes & MemberAttributes.Private) == MemberAttributes.Private;
    }
    
    // Put all the fields for type into the tree
    private void DisplayFields(TreeNode parent, CodeTypeDeclaration type)
    {
      List<TreeNode> list = new List<TreeNode>();

      foreach (CodeTypeMember member in type.Members) {

        // Only fields and properties are listed here; events and nested types are not shown. The
        // icon is picked from four choices: field or property, each private or not.
        if (member is CodeMemberField || member is CodeMemberProperty) {
          bool privateMember = IsPrivateMember(member);
          bool isProp = member is CodeMemberProperty;
          int iconIndex = imgField;
          if (isProp) {
            if (privateMember) {
              iconIndex = imgPrivateProperty;
            }
            else {
              iconIndex = imgProperty;
            }
          }
          else {
            if (privateMember) {
              iconIndex = imgPrivateField;;
            }
            else {
              iconIndex = imgField;
            }
          }
          TreeNode node = new TreeNode(member.Name, iconIndex, iconIndex);
          node.Tag = member;
          node.ToolTipText = BuildTooltip(member);
          list.Add(node);
        }
      }

      AddChildNodes(parent, list);
    }

    // Put all the methods for class into the tree
    private void DisplayMethods(TreeNode parent, CodeTypeDeclaration type)
    {

      List<TreeNode> list = new List<TreeNode>();
      foreach (CodeTypeMember member in type.Members) {

        // Operators are left out, whether they were built as DomOperatorBuilder or flagged
        // "IsOperator" in UserData.
        if (member is DomOperatorBuilder || member.UserData.Contains("IsOperator"))
          continue;

        // Constructors and CodeEntryPointMethod also derive from CodeMemberMethod, so they are
        // listed here too.
        if (member is CodeMemberMethod) {
          CodeMemberMethod method = (CodeMemberMethod)member;
          bool privateMethod = IsPrivateMember(method);
          bool isFunction = IsFunction(method);
          int iconIndex = imgMethod;
          if (isFunction) {
            if (privateMethod) {
              iconIndex = imgPrivateFunction;
            }
            else {
              iconIndex = imgFunction;
            }
          }
          else {
            if (privateMethod) {
              iconIndex = imgPrivateMethod;
            }
            else {
              iconIndex = imgMethod;
            }
          }

          // The icon for the entry point methods should be different
          if (member is CodeEntryPointMethod) {
            iconIndex = imgEntryPoint;
          }
          else if (method is DomMethodBuilder && ((DomMethodBuilder)method).IsEntryPointMethod) {
            iconIndex = imgEntryPoint;
          }

          string tooltip = BuildTooltip(method);

          TreeNode node = new TreeNode(method.Name, iconIndex, iconIndex);
          node.Tag = method;
          node.ToolTipText = tooltip;
          list.Add(node);
        }
      }
    
      AddChildNodes(parent, list);
    }

    /// <summary>
    /// A DomMethodBuilder reports this through its own flag. Any other method counts as a function
    /// when its return type's BaseType is non-empty and is neither "void" nor "System.Void". For
    /// example, "System.Int32" gives true and "System.Void" gives false.
    /// </summary>
    private static bool IsFunction(CodeMemberMethod method)
    {
      if (method is DomMethodBuilder) {
        return ((DomMethodBuilder)method).IsFunction;
      }
      else {
        return method.ReturnType != null && method.ReturnType.BaseType != "" && method.ReturnType.BaseType != "void" && method.ReturnType.BaseType != "System.Void";
      }
    }
    
    // Return display value for tool-tip of an item
    private string BuildTooltip(CodeTypeMember member)
    {

      // Any other kind of member gets an empty tooltip, and so an empty summary.
      if (member is CodeMemberField) {
        return BuildTooltip((CodeMemberField)member);
      }
      else if (member is CodeMemberProperty) {
        return BuildTooltip((CodeMemberProperty)member);
      }
      else if (member is CodeMemberMethod) {
        return BuildTooltip((CodeMemberMethod)member);
      }
      return "";

    }

    // Return display value for tool-tip of member
    private string BuildTooltip(CodeMemberProperty property)
    {

      // Builder types supply their own text. Plain CodeDOM properties and fields are shown as
      // "Name As Type".
      if (property is DomPropertyBuilder) {
        return ((DomPropertyBuilder)property).ToString();
      }
      return property.Name + " As " + BuildTooltip(property.Type);

    }
    // Return display value for tool-tip of member
    private string BuildTooltip(CodeMemberField field)
    {

      if (field is DomFieldBuilder) {
        return ((DomFieldBuilder)field).ToString();
      }
      return field.Name + " As " + BuildTooltip(field.Type);

    }

    // Return display value for tool-tip of method
    private string BuildTooltip(CodeMemberMethod method)
    {
      // Builds text such as "Function Add( a As T1, b As T2 ) As T3", with type names from
      // DomTypeResolver. With no parameters there is no inner padding, as in "Method Main()".
      string result = "";
      if (IsFunction(method)) {
        result = "Function ";
      }
      else {
        result = "Method ";
      }
      result = result + method.Name;
      result = result + "(";
      string parameters = "";
      foreach (CodeParameterDeclarationExpression param in method.Parameters) {
        if (parameters != "") {
          parameters += ", ";
        }
        parameters = parameters + param.Name + " As " + BuildTooltip(param.Type);
      }
      if (parameters != "") {
        parameters = " " + parameters + " ";
      }
      result = result + parameters;
      result = result + ")";
      if (IsFunction(method)) {
        result = result + " As " + BuildTooltip(method.ReturnType);
      }

      return result;
    }

    // Return the display name of a type reference.
    private string BuildTooltip(CodeTypeReference type)
    {

      return DomTypeResolver.GetTypeName(type);

    }

    // Create a TreeNode, and set its icon index to the specified number
    private TreeNode CreateNode(string Text, int ImageIndex)
    {
      return CreateNode(null, Text, ImageIndex);
    }
    // Create a TreeNode, and set its icon index to the specified number
    private TreeNode CreateNode(TreeNode Parent, string Text, int ImageIndex)
    {

      TreeNode node = null;
      if (Parent == null) {
        node = View_ProgramExplorer.Nodes.Add(Text);
      }
      else {
        node = Parent.Nodes.Add(Text);
      }
      node.ImageIndex = ImageIndex;
      node.SelectedImageIndex = ImageIndex;
      return node;

    }

    /// <summary>
    /// Depth-first preorder, with parents before children. Nodes inside collapsed branches are
    /// included too.
    /// </summary>
    private void FlattenNodeCollection(TreeNodeCollection nodes, List<TreeNode> list)
    {

      foreach (TreeNode node in nodes) {
        list.Add(node);
        FlattenNodeCollection(node.Nodes, list);
      }

    }

    private class NodeSorter : IComparer<TreeNode>
    {
      public int Compare(TreeNode x, TreeNode y)
      {
        return x.Text.CompareTo(y.Text);
      }
    }

    private List<TreeNode> FlattenNodeCollection()
    {

      List<TreeNode> list = new List<TreeNode>();
      FlattenNodeCollection(View_ProgramExplorer.Nodes, list);
      return list;

    }

    /// <summary>
    /// Records the FullPath of each expanded node. Nodes in the new tree are matched by these paths
    /// only, so a renamed class does not keep its expanded state.
    /// </summary>
    private List<string> SaveExpandedState()
    {
      
      var nodes = FlattenNodeCollection();
      List<string> expandedNodes = new List<string>();
      foreach (TreeNode node in nodes) {
        if (node.IsExpanded) {
          expandedNodes.Add(node.FullPath);
        }
      }
      return expandedNodes;
    }

    private void RestoreExpandedState(List<string> expandedNodes)
    {
      var nodes = FlattenNodeCollection();
      foreach (TreeNode node in nodes) {
        if (expandedNodes.Contains(node.FullPath)) {
          node.Expand();
        }
      }
    }

    // This sizes the splitter to allow as much room as possible for the program explorer, once.
    bool splitterInitialized = false;
    /// <summary>
    /// The first resize pushes the splitter to the full height. Later splitter placement is left to
    /// splitContainer1_Resize.
    /// </summary>
    protected override void OnResize(EventArgs e)
    {
      if (!splitterInitialized) {
        splitContainer1.SplitterDistance = splitContainer1.Height;
        splitterInitialized = true;
      }
      base.OnResize(e);
    }
    
    private void ProgramExplorerTree_Load(object sender, EventArgs e)
    {
    }
    
    /// <summary>
    /// Set by a mouse-down on a node label and read by the context menu, which cancels opening
    /// while it is null.
    /// </summary>
    TreeNode contextNode;
    /// <summary>
    /// Holds an Environment.TickCount value in milliseconds. The int subtraction in the handlers
    /// still gives the right small difference when the tick counter wraps.
    /// </summary>
    int lastExpand;
    int imgClass;
    int imgEntryPoint;
    int imgField;
    int imgProperty;
    int imgPrivateProperty;
    int imgPrivateField;
    int imgFolder;
    int imgMethod;
    int imgFunction;
    int imgNamespace;
    int imgPrivateMethod;
    int imgPrivateFunction;

    private void tvwProgram_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      // Expanding, collapsing or selecting a node with children stamps lastExpand, so a double-click within 250 ms of
      // one of those is ignored. This keeps the second click of an expand toggle from also
      // navigating.
      if (Environment.TickCount - lastExpand < 250) {
        return;
      }
      // Only leaves navigate, and only when the event has a subscriber and the node's tag is a
      // CodeObject. The root and class nodes have children, so they never navigate here.
      if (e.Node.Nodes.Count > 0) {
        return;
      }
      if (itemDoubleClickHandler == null) {
        return;
      }
      if (e.Node.Tag == null || !(e.Node.Tag is CodeObject)) {
        return;
      }

      TreeNode treeNode = e.Node;
      GotoDefinition(treeNode);
    }

    /// <summary>
    /// The location comes from the first source that is present, in this order: an IHasRange
    /// range's start line and column, then a "ParseNode" entry in UserData, then a "Position"
    /// entry. If none is present, no event is raised. Expand has no effect on a leaf.
    /// </summary>
    private void GotoDefinition(TreeNode treeNode)
    {
      CodeObject memberObject = (CodeObject)treeNode.Tag;
      if (memberObject == null) {
        return;
      }

      ItemDoubleClickEventArgs args = null;
      if (memberObject is IHasRange) {
        SourceRange range = ((IHasRange)memberObject).Range;
        args = new ItemDoubleClickEventArgs(range.StartLine, range.StartColumn);
      }
      else if (memberObject.UserData.Contains("ParseNode")) {
        args = new ItemDoubleClickEventArgs((ParseNode)memberObject.UserData["ParseNode"]);
      }
      else if (memberObject.UserData.Contains("Position")) {
        args = new ItemDoubleClickEventArgs((Position)memberObject.UserData["Position"]);
      }
      else {
        return;
      }
      this.itemDoubleClickHandler(this, args);
      treeNode.Expand();
    }

    // Mouse is hovering over a tree view item.
    private void tvwProgram_NodeMouseHover(object sender, TreeNodeMouseHoverEventArgs e)
    {
    }

    // User selected a new tree view item.  Display the tooltip for that tree item.
    private void tvwProgram_AfterSelect(object sender, TreeViewEventArgs e)
    {
      // The summary shows the selected node's tooltip. Root and class nodes have no tooltip, so it
      // is blank for them.
      Summary.Text = e.Node.ToolTipText;
    }

    internal void Shutdown()
    {
    }

    private void splitContainer1_Resize(object sender, EventArgs e)
    {
      try {
        // Once the form is showing, the summary is kept at its minimum height: a client height of
        // 338 gives a distance of 263. Any exception, for example when no form contains the
        // control, is caught and ignored.
        if (this.Created && this.FindForm().Created && this.FindForm().Visible) {
          splitContainer1.SplitterDistance = (this.ClientSize.Height - splitContainer1.Panel2MinSize);
        }
      }
      catch {
      }
    }

    private void tvwProgram_MouseDown(object sender, MouseEventArgs e)
    {
      // A press within 250 ms of an expand stamp is ignored entirely, and contextNode keeps its
      // previous value.
      if (Environment.TickCount - lastExpand < 250) {
        return;
      }

      var hti = View_ProgramExplorer.HitTest(e.Location);
      // Only a hit on the label text targets a node. Presses on the icon, the indent or empty
      // space clear contextNode, so the context menu will not open.
      if (hti.Location!=TreeViewHitTestLocations.Label) {
        this.contextNode = null;
        return;
      }
      this.contextNode = hti.Node;
      View_ProgramExplorer.SelectedNode = hti.Node;
    }

    private void mnuContext_Opening(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (this.contextNode == null) {
        e.Cancel = true;
      }
    }

    private void mnuContextGotoDefinition_Click(object sender, EventArgs e)
    {
      GotoDefinition(this.contextNode);
    }

    #region "Private fields"

    /// <summary>
    /// Shared by DisplayStructure and ProcessStructure, which both read and write it inside lock
    /// (this).
    /// </summary>
    private CodeCompileUnit structure = null;
    private SplitContainer splitContainer1;
    private KplTreeView View_ProgramExplorer;
    private Panel SummaryPanel;
    private RichTextBox Summary;
    private ImageList IntelliPromptImages;
    private ContextMenuStrip mnuContext;
    private ToolStripMenuItem mnuContextGotoDefinition;
    #endregion

  }
}
