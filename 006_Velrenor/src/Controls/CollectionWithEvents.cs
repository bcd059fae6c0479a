using System;
using System.Collections.ObjectModel;

namespace Velrenor.Controls
{
    /// <summary>
    /// A list that announces each item added (the rows of a data tip).
    /// </summary>
    public class CollectionWithEvents<T> : Collection<T>
    {
        public event EventHandler<CollectionItemEventArgs<T>> Added;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (Added != null)
                Added(this, new CollectionItemEventArgs<T>(item));
        }
    }

    public class CollectionItemEventArgs<T> : EventArgs
    {
        public readonly T Item;

        public CollectionItemEventArgs(T item)
        {
            Item = item;
        }
    }
}
