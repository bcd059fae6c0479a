using System;
using System.Collections;

namespace Ixvozo.GUI {
	/// <summary>
	/// A versioned collection of user interface elements
	/// </summary>
	internal class UIElementCollection : ICollection {
		/// <summary>
		/// Handlers of each event are raised before the change is made, and again after it.
		/// </summary>
		internal delegate void UIElementCollectionChangedEventHandler(object sender, UIElement value);
		internal delegate void UIElementCollectionClearedEventHandler(object sender);

		private ArrayList items;
		private int listVersion;

		public UIElementCollection() {
			items = new ArrayList();
			listVersion = 0;
		}

		/// <summary>
		/// Gets the version of the list (only used internally)
		/// </summary>
		internal int Version {
			get { return listVersion; }
		}

		#region ICollection Members

		/// <summary>
		/// Gets the number of elements contained in the UIElementCollection
		/// </summary>
		public virtual int Count {
			get { return items.Count; }
		}

		/// <summary>
		/// Gets a value indicating whether access to the UIElementCollection
		/// is synchronized (thread-safe)
		/// </summary>
		public virtual bool IsSynchronized {
			get { return items.IsSynchronized; }
		}

		/// <summary>
		/// Gets an object that can be used to synchronize access to
		/// the UIElementCollection
		/// </summary>
		public virtual object SyncRoot {
			get { return items.SyncRoot; }
		}

		#endregion

		/// <summary>
		/// Gets the UIElement at the specified index
		/// </summary>
		public virtual UIElement this[int index] {
			get { return (UIElement)items[index]; }
		}

		#region Events

		internal event UIElementCollectionChangedEventHandler Inserting;
		internal event UIElementCollectionChangedEventHandler InsertComplete;
		internal event UIElementCollectionChangedEventHandler Removing;
		internal event UIElementCollectionChangedEventHandler RemoveComplete;
		internal event UIElementCollectionClearedEventHandler Clearing;
		internal event UIElementCollectionClearedEventHandler ClearComplete;
		#endregion

		/// <summary>
		/// Every change bumps the version, so a holder of an older version number can tell that the
		/// list has since changed.
		/// </summary>
		private void IncrementVersion() {
			listVersion++;
		}

		#region IEnumerable Members

		public virtual IEnumerator GetEnumerator() {
			return items.GetEnumerator();
		}

		#endregion

		#region ICollection Members

		public virtual void CopyTo(Array array, int index) {
			items.CopyTo(array, index);
		}

		#endregion

		public virtual int Add(UIElement value) {
			if (Inserting != null) Inserting(this, value);
			IncrementVersion();
			int retVal = items.Add(value);
			if (InsertComplete != null) InsertComplete(this, value);
			return retVal;
		}

		public virtual void Remove(UIElement value) {
			if (Removing != null) Removing(this, value);
			IncrementVersion();
			items.Remove(value);
			if (RemoveComplete != null) RemoveComplete(this, value);
		}

		/// <summary>
		/// Goes through Remove, so the Removing and RemoveComplete events are still raised.
		/// </summary>
		public virtual void RemoveAt(int index) {
			Remove((UIElement)items[index]);
		}

		public virtual void Insert(int index, UIElement value) {
			if (Inserting != null) Inserting(this, value);
			IncrementVersion();
			items.Insert(index, value);
			if (InsertComplete != null) InsertComplete(this, value);
		}

		public virtual bool Contains(UIElement value) {
			return items.Contains(value);
		}

		public virtual void Clear() {
			if (Clearing != null) Clearing(this);
			IncrementVersion();
			items.Clear();
			if (ClearComplete != null) ClearComplete(this);
		}

		/// <summary>
		/// Copies the item list shallowly and keeps the same version number. Event handlers are not
		/// carried over to the copy.
		/// </summary>
		public virtual UIElementCollection Clone() {
			UIElementCollection cl = new UIElementCollection();
			cl.items = (ArrayList)items.Clone();
			cl.listVersion = this.listVersion;
			return cl;
		}
	}
}
