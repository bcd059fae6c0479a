using System;
using System.Collections.Generic;

namespace Collections
{
    //internally, this class uses .NET's generic Queue object
    [KPL.Extensibility.Extension]
    public class GenericQueue
    {
        /// <summary>
        /// Entries leave in the order they were added, so Pop always takes the oldest.
        /// </summary>
        internal Queue<object> Storage;

        public GenericQueue()
        {
            Storage = new Queue<object>();
        }

        //Clears the entries in the queue
        public void Clear()
        {
            Storage.Clear();
        }

        //The number of entries
        public int Count
        {
            get { return Storage.Count; }
        }

        public GenericQueue Clone()
        {
            GenericQueue result = new GenericQueue();
            // The Queue constructor enumerates oldest first, so the copy keeps the same order. The
            // entries themselves are shared, not copied.
            result.Storage = new Queue<object>(Storage);
            return result;
        }

        //Adds an entry to the end of the queue
        public void Add(object Value)
        {
            Storage.Enqueue(Value);
        }

        //Peeks the top value off
        public object Peek()
        {
            // This check makes an empty queue raise the localized message rather than the
            // library's own exception.
            if(Storage.Count == 0)
                throw new Exception(ResourceStrings.GetFormattedMessage("Queue", "QueueEmpty", "The queue is empty", new object[0]));

            return Storage.Peek();
        }

        //Returns the top value
        public object Pop()
        {
            if(Storage.Count == 0)
                throw new Exception(ResourceStrings.GetFormattedMessage("Queue", "QueueEmpty", "The queue is empty", new object[0]));

            return Storage.Dequeue();
        }
        
        //Returns the list as an array (useful for doing "for (i in)")
        [KPL.Extensibility.HiddenMember]
        public object[] items
        {
            // Index 0 is the entry Pop would return next.
            get { return Storage.ToArray(); }
        }
    }
}
