/*
 * Adds change events to TransientReadOnlyCollection. Before events (Adding, Removing) are raised
 * from the base hooks that run ahead of a change, and after events (Added, Removed) from the
 * ...Complete hooks. Every override calls the base hook first, then raises its events.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace Elrora
{
	/// <summary>
	/// A collection that can become read only and that raises events before and after elements
	/// are added or removed (a replaced element counts as removed and added; Clear removes each
	/// element in turn).
	/// </summary>
	public abstract class WithEventsCollection : TransientReadOnlyCollection
	{
		public event CollectionChangeEventHandler Adding;
		public event CollectionChangeEventHandler Added;
		public event CollectionChangeEventHandler Removing;
		public event CollectionChangeEventHandler Removed;

		protected WithEventsCollection()
		{
		}

		/// <summary>
		/// Each of the four raisers fires its event only when a handler is attached, and subclasses
		/// may override them.
		/// </summary>
		protected virtual void OnAdding(CollectionChangeEventArgs e)
		{
			if (Adding != null)
				Adding(this, e);
		}

		protected virtual void OnAdded(CollectionChangeEventArgs e)
		{
			if (Added != null)
				Added(this, e);
		}

		protected virtual void OnRemoving(CollectionChangeEventArgs e)
		{
			if (Removing != null)
				Removing(this, e);
		}

		protected virtual void OnRemoved(CollectionChangeEventArgs e)
		{
			if (Removed != null)
				Removed(this, e);
		}

		protected override void OnInsert(int index, object value)
		{
			base.OnInsert(index, value);
			OnAdding(new CollectionChangeEventArgs(CollectionChangeAction.Add, value));
		}

		protected override void OnInsertComplete(int index, object value)
		{
			base.OnInsertComplete(index, value);
			OnAdded(new CollectionChangeEventArgs(CollectionChangeAction.Add, value));
		}

		protected override void OnRemove(int index, object value)
		{
			base.OnRemove(index, value);
			OnRemoving(new CollectionChangeEventArgs(CollectionChangeAction.Remove, value));
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			base.OnRemoveComplete(index, value);
			OnRemoved(new CollectionChangeEventArgs(CollectionChangeAction.Remove, value));
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			base.OnSet(index, oldValue, newValue);
			// A replace gives Removing(old) then Adding(new) here, and Removed(old) then
			// Added(new) once the set completes.
			OnRemoving(new CollectionChangeEventArgs(CollectionChangeAction.Remove, oldValue));
			OnAdding(new CollectionChangeEventArgs(CollectionChangeAction.Add, newValue));
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			base.OnSetComplete(index, oldValue, newValue);
			OnRemoved(new CollectionChangeEventArgs(CollectionChangeAction.Remove, oldValue));
			OnAdded(new CollectionChangeEventArgs(CollectionChangeAction.Add, newValue));
		}

		// The elements are kept between OnClear and OnClearComplete, so each can be reported.
		private object[] _clearing = null;

		protected override void OnClear()
		{
			base.OnClear();
			// With three elements, the snapshot holds all three, so three Removing events fire now
			// and three Removed events in OnClearComplete.
			_clearing = new object[Count];
			InnerList.CopyTo(_clearing);
			foreach (object value in _clearing)
				OnRemoving(new CollectionChangeEventArgs(CollectionChangeAction.Remove, value));
		}

		protected override void OnClearComplete()
		{
			base.OnClearComplete();
			// The snapshot is taken and reset before any handler runs, so a later clear starts
			// from a new snapshot. Without a preceding OnClear it is null and nothing is reported.
			object[] cleared = _clearing;
			_clearing = null;
			if (cleared != null)
			{
				foreach (object value in cleared)
					OnRemoved(new CollectionChangeEventArgs(CollectionChangeAction.Remove, value));
			}
		}
	}
}
