using System;
using System.Collections.Generic;

namespace Collections
{
    //internally, this class uses .NET's generic Stack object
    [KPL.Extensibility.Extension]
    public class GenericStack
    {
        internal Stack<object> Storage;

        public GenericStack()
        {
            Storage = new Stack<object>();
        }

        //Clears the entries in the stack
        public void Clear()
        {
            Storage.Clear();
        }

        //The number of entries
        public int Count
        {
            get { return Storage.Count; }
        }

        public GenericStack Clone()
        {
            GenericStack result = new GenericStack();
            object[] entries = Storage.ToArray();
            // ToArray lists the top first, and the Stack constructor pushes in enumeration order,
            // so without reversing the copy would be upside down. For example, pushes 1, 2, 3 give
            // [3, 2, 1]; reversed to [1, 2, 3] and pushed again, 3 is on top once more.
            Array.Reverse(entries);
            result.Storage = new Stack<object>(entries);
            return result;
        }

        //Adds an entry to the stack (in the TOP location)
        public void Push(object Value)
        {
            Storage.Push(Value);
        }

        //Peeks the top value off
        public object Peek()
        {
            // This check makes an empty stack raise the localized message rather than the
            // library's own exception.
            if(Storage.Count == 0)
                throw new Exception(ResourceStrings.GetFormattedMessage("Stack", "StackEmpty", "The stack is empty", new object[0]));

            return Storage.Peek();
        }

        //Returns the top value
        public object Pop()
        {
            if(Storage.Count == 0)
                throw new Exception(ResourceStrings.GetFormattedMessage("Stack", "StackEmpty", "The stack is empty", new object[0]));

            return Storage.Pop();
        }

        //Returns the list as an array (useful for doing "for (i in)")
        [KPL.Extensibility.HiddenMember]
        public object[] items
        {
            // Index 0 is the top entry, the one Pop would return next.
            get { return Storage.ToArray(); }
        }
    }
}
