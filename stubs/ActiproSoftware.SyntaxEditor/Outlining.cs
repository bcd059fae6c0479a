// Stand-in for SyntaxEditor's semantic parser and outlining (written from 006's calls): after each
// lexing pass the document's parser names, token by token, where outlining blocks start and end;
// those become a tree of nodes under Document.Outlining.RootNode. (The editor does not fold them.)
using System;
using System.Collections.Generic;

namespace ActiproSoftware.SyntaxEditor
{
	public enum AutomaticOutliningSupportType
	{
		None,
		/// <summary>
		/// The outlining comes from GetTokenOutliningAction.
		/// </summary>
		TokenKey
	}

	public enum OutliningNodeAction
	{
		None,
		Start,
		End
	}

	/// <summary>
	/// A block of the text. End closes the innermost open node of the same key; nodes left open
	/// end with the text.
	/// </summary>
	public class OutliningNode
	{
		readonly List<OutliningNode> children = new List<OutliningNode>();

		internal OutliningNode(Document document, OutliningNode parentNode, string key, int startOffset, int endOffset)
		{
			Document = document;
			Key = key;
			StartOffset = startOffset;
			EndOffset = endOffset;
			if (parentNode != null)
				parentNode.children.Add(this);
		}

		public Document Document { get; private set; }

		/// <summary>
		/// The outlining key; null for the root.
		/// </summary>
		public string Key { get; private set; }

		public int StartOffset { get; private set; }

		public int EndOffset { get; internal set; }

		public bool Collapsed { get; set; }

		/// <summary>
		/// The text that stands for the block when it is collapsed.
		/// </summary>
		public string CollapsedText { get; set; }

		public int Count
		{
			get { return children.Count; }
		}

		public OutliningNode this[int index]
		{
			get { return children[index]; }
		}

		/// <summary>
		/// Collapses every node below this one with that key.
		/// </summary>
		public void CollapseDescendants(string key)
		{
			foreach (OutliningNode child in children)
			{
				if (child.Key == key)
					child.Collapsed = true;
				child.CollapseDescendants(key);
			}
		}
	}

	public class OutliningManager
	{
		readonly Document document;

		internal OutliningManager(Document document)
		{
			this.document = document;
			Clear();
		}

		public OutliningNode RootNode { get; private set; }

		internal void Clear()
		{
			RootNode = new OutliningNode(document, null, null, 0, document.Length);
		}
	}

	/// <summary>
	/// A document's semantic parser: the document calls PreParse, builds the outlining and calls
	/// PostParse after every lexing pass.
	/// </summary>
	public class SemanticDefaultParser
	{
		public virtual AutomaticOutliningSupportType AutomaticOutliningSupportType
		{
			get { return AutomaticOutliningSupportType.None; }
		}

		/// <summary>
		/// Says whether the token at the stream's position starts or ends an outlining node, and
		/// its key. The stream may be moved; the caller goes on from its own position.
		/// </summary>
		public virtual void GetTokenOutliningAction(TokenStream tokenStream, ref string outliningKey, ref OutliningNodeAction tokenAction)
		{
		}

		public virtual void PreParse(Document document, DocumentModification modification)
		{
		}

		public virtual void PostParse(Document document, DocumentModification modification)
		{
		}

		public virtual void SetOutliningNodeCollapsedText(OutliningNode node)
		{
		}

		internal void Parse(Document document, DocumentModification modification)
		{
			PreParse(document, modification);
			document.Outlining.Clear();
			if (AutomaticOutliningSupportType == AutomaticOutliningSupportType.TokenKey)
				BuildOutlining(document);
			PostParse(document, modification);
		}

		void BuildOutlining(Document document)
		{
			List<OutliningNode> open = new List<OutliningNode> { document.Outlining.RootNode };
			List<OutliningNode> nodes = new List<OutliningNode>();
			TokenCollection tokens = document.Tokens;
			for (int i = 0; i < tokens.Count - 1; i++)
			{
				string key = null;
				OutliningNodeAction action = OutliningNodeAction.None;
				GetTokenOutliningAction(new TokenStream(document, tokens, i), ref key, ref action);
				if (action == OutliningNodeAction.Start)
				{
					OutliningNode node = new OutliningNode(document, open[open.Count - 1], key, tokens[i].StartOffset, document.Length);
					open.Add(node);
					nodes.Add(node);
				}
				else if (action == OutliningNodeAction.End)
				{
					int index = open.FindLastIndex(node => node.Key == key);
					if (index > 0)
					{
						// Nodes still open inside it end with it.
						for (int k = index; k < open.Count; k++)
							open[k].EndOffset = tokens[i].EndOffset;
						open.RemoveRange(index, open.Count - index);
					}
				}
			}
			foreach (OutliningNode node in nodes)
				SetOutliningNodeCollapsedText(node);
		}
	}
}
