using System;
using System.Collections.Generic;

namespace Collections
{
    //internally, this class uses .NET's generic List object
    [KPL.Extensibility.Extension]
    public class IntegerList : System.Collections.IEnumerable
    {
        /// <summary>
        /// Callers see 1-based positions: each method subtracts one before touching Values and adds
        /// one to what it returns. A result of -1 means not found.
        /// </summary>
        internal List<int> Values;

        public IntegerList()
        {
            Values = new List<int>();
        }

        internal IntegerList(IEnumerable<int> Items)
        {
            Values = new List<int>(Items);
        }

        //Clears the entries in the list
        public void Clear()
        {
            Values.Clear();
        }

        //The number of entries
        public int Count
        {
            get { return Values.Count; }
        }

        //Adds an entry to the end of the list
        public int Add(int Value)
        {
            // This is read before the add, so it is the new entry's 1-based position. On an empty
            // list, Add returns 1.
            int result = Values.Count + 1;
            Values.Add(Value);
            return result;
        }

        public void AddRange(IntegerList Value)
        {
            Values.AddRange(Value.Values);
        }

        public void AddArray([KPL.Extensibility.ArrayTypeAlias("Integer")] Array Value)
        {
            if(Value.Rank != 1)
                throw new Exception("AddArray() only accepts single-dimension Integer arrays");

            // The loop runs from the lower bound to the upper bound, so 1-based arrays from
            // ToArray are read whole. Each element must be a boxed int, because a long or short
            // element fails the unboxing cast.
            for (int i = Value.GetLowerBound(0); i <= Value.GetUpperBound(0); i++)
                Values.Add((int)Value.GetValue(i));
        }

        [KPL.Extensibility.ArrayTypeAlias("Integer")]
        public System.Array ToArray()
        {
            Type type = typeof(int);
            // A lower bound of 1 matches the list's own numbering, so three entries land at
            // indices 1 to 3.
            System.Array result = System.Array.CreateInstance(type, new int[] { Values.Count }, new int[] { 1 });
            for (int i = 0; i < Values.Count; i++)
                result.SetValue(Values[i], i + 1);
            return result;
        }

        //Removes the first entry with the given value
        public void Remove(int Value)
        {
            // Only the first equal entry is dropped, and an absent value is ignored.
            Values.Remove(Value);
        }

        //Removes an item at the specified index
        public int RemoveAt(int Index)
        {
            if(Index < 1 || Index > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));

            //grab the item we are discarding
            int result = Values[Index - 1];
            Values.RemoveAt(Index - 1);
            return result;
        }

        //Returns the first index of the given value
        public int IndexOf(int Value)
        {
            for (int i = 0; i < Values.Count; i++)
                if (Values[i] == Value)
                    return i + 1;
            return -1;
        }

        //Returns the last index of the given value
        public int LastIndexOf(int Value)
        {
            // The whole list is scanned and the result keeps being overwritten, so the last match
            // wins. In [5, 7, 5], searching for 5 gives 3.
            int result = -1;
            for (int i = 0; i < Values.Count; i++)
                if (Values[i] == Value)
                    result = i + 1;
            return result;
        }

        //Returns the next index of the given value
        public int NextIndexOf(int Value, int StartIndex)
        {
            if(StartIndex < 1 || StartIndex > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));

            // The search includes StartIndex itself and moves toward the end.
            for (int i = StartIndex - 1; i < Values.Count; i++)
                if (Values[i] == Value)
                    return i + 1;
            return -1;
        }

        //Returns the previous index of the given value
        public int PreviousIndexOf(int Value, int StartIndex)
        {
            if(StartIndex < 1 || StartIndex > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));

            // The search includes StartIndex itself and moves toward the start.
            for (int i = StartIndex - 1; i >= 0; i--)
                if (Values[i] == Value)
                    return i + 1;
            return -1;
        }

        //Does the list contain the given value?
        public bool Contains(int Value)
        {
            return Values.Contains(Value);
        }
        
        //Returns an item at the given index
        public int Item(int Index)
        {
            if(Index < 1 || Index > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));
            
            return Values[Index - 1];
        }

        //Sets an item at the given index
        public void SetItem(int Index, int Value)
        {
            if(Index < 1 || Index > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));
            
            Values[Index - 1] = Value;
        }

        public IntegerList Clone()
        {
            return new IntegerList(Values);
        }

        //Sorts the list into a sensible order
        public void Sort()
        {
            // This sorts in ascending numeric order.
            Values.Sort();
        }

        //Reverses the order of the items
        public void Reverse()
        {
            Values.Reverse();
        }

        public void Insert(int Position, int Value)
        {
            // Position must name an existing entry, so an empty list always throws. The value
            // takes that slot and later entries shift up by one.
            if (Position < 1 || Position > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));

            Values.Insert(Position - 1, Value);
        }

        //Returns the list as an array (useful for doing "for (i in)")
        [KPL.Extensibility.HiddenMember]
        public int[] items
        {
            // This is a 0-based copy, so changes to the array never reach the list.
            get { return Values.ToArray(); }
        }
        
        //IEnumerable Implementation - used for 'For...Each'
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Changing the list during For...Each makes the enumerator throw on its next step.
            return ((System.Collections.IEnumerable)this.Values).GetEnumerator();
        }
    }
}
