// Stand-in for SyntaxEditor's undo/redo (written from 006's calls): the document's changes as
// steps, each with a description for the IDE's Undo and Redo drop-downs.
using System;
using System.Collections.Generic;

namespace ActiproSoftware.SyntaxEditor
{
	/// <summary>
	/// Undo and redo of a document's changes. Several changes between StartGroup and EndGroup
	/// make one step; characters typed one after another make one "Typing" step.
	/// </summary>
	public class UndoRedoManager
	{
		/// <summary>
		/// One change: Removed was replaced by Inserted at Offset.
		/// </summary>
		class Edit
		{
			public int Offset;
			public string Removed;
			public string Inserted;
		}

		class Step
		{
			public string Description;
			public bool Typing;
			public List<Edit> Edits = new List<Edit>();
		}

		readonly Document document;
		readonly List<Step> undoSteps = new List<Step>();
		readonly List<Step> redoSteps = new List<Step>();
		Step group;
		int groupDepth;

		internal UndoRedoManager(Document document)
		{
			this.document = document;
		}

		/// <summary>
		/// Also while a group is still open: its changes so far are undone as one step.
		/// </summary>
		public bool CanUndo
		{
			get { return undoSteps.Count > 0 || (group != null && group.Edits.Count > 0); }
		}

		public bool CanRedo
		{
			get { return redoSteps.Count > 0; }
		}

		/// <summary>
		/// The undo steps' descriptions, the next one to undo first.
		/// </summary>
		public string[] UndoDescriptions
		{
			get { return Descriptions(undoSteps); }
		}

		/// <summary>
		/// The redo steps' descriptions, the next one to redo first.
		/// </summary>
		public string[] RedoDescriptions
		{
			get { return Descriptions(redoSteps); }
		}

		/// <summary>
		/// Until the matching EndGroup, the document's changes go into one step with this
		/// description. Groups may nest; the outermost one counts.
		/// </summary>
		public void StartGroup(string description)
		{
			if (groupDepth++ == 0)
				group = new Step { Description = description };
		}

		public void EndGroup()
		{
			if (groupDepth == 0 || --groupDepth > 0)
				return;
			if (group.Edits.Count > 0)
				undoSteps.Add(group);
			group = null;
		}

		public void Undo()
		{
			if (!CanUndo)
				return;
			Step step = undoSteps[undoSteps.Count - 1];
			undoSteps.RemoveAt(undoSteps.Count - 1);
			redoSteps.Add(step);
			for (int i = step.Edits.Count - 1; i >= 0; i--)
			{
				Edit edit = step.Edits[i];
				document.Modify(edit.Offset, edit.Inserted.Length, edit.Removed, DocumentModificationFlags.None, true);
			}
		}

		public void Redo()
		{
			if (!CanRedo)
				return;
			Step step = redoSteps[redoSteps.Count - 1];
			redoSteps.RemoveAt(redoSteps.Count - 1);
			undoSteps.Add(step);
			foreach (Edit edit in step.Edits)
				document.Modify(edit.Offset, edit.Removed.Length, edit.Inserted, DocumentModificationFlags.None, true);
		}

		internal void Clear()
		{
			undoSteps.Clear();
			redoSteps.Clear();
		}

		/// <summary>
		/// Records a change before it is made. A typed character right after the previous typing
		/// step's text joins that step.
		/// </summary>
		internal void Record(int offset, string removed, string inserted, string description, bool typing)
		{
			redoSteps.Clear();
			Edit edit = new Edit { Offset = offset, Removed = removed, Inserted = inserted };
			if (group != null)
			{
				group.Edits.Add(edit);
				return;
			}
			Step last = undoSteps.Count > 0 ? undoSteps[undoSteps.Count - 1] : null;
			if (typing && last != null && last.Typing && removed.Length == 0 && inserted != "\n")
			{
				Edit previous = last.Edits[last.Edits.Count - 1];
				if (previous.Offset + previous.Inserted.Length == offset)
				{
					previous.Inserted += inserted;
					return;
				}
			}
			Step step = new Step { Description = description, Typing = typing && inserted != "\n" };
			step.Edits.Add(edit);
			undoSteps.Add(step);
		}

		static string[] Descriptions(List<Step> steps)
		{
			string[] descriptions = new string[steps.Count];
			for (int i = 0; i < steps.Count; i++)
				descriptions[i] = steps[steps.Count - 1 - i].Description;
			return descriptions;
		}
	}
}
