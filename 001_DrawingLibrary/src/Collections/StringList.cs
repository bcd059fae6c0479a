using System;
using System.Collections.Generic;
using System.Text;

namespace Collections
{
    //internally, this class uses .NET's generic List object
    [KPL.Extensibility.Extension]
    public class StringList : System.Collections.IEnumerable
    {
        /// <summary>
        /// Callers see 1-based positions: each method subtracts one before touching Values and adds
        /// one to what it returns. A result of -1 means not found.
        /// </summary>
        internal List<string> Values;

        public StringList()
        {
            Values = new List<string>();
        }

        internal StringList(IEnumerable<string> Items)
        {
            Values = new List<string>(Items);
        }

        /// <summary>
        /// The separator goes only between entries, so ["a", "b", "c"] joined with ", " gives "a,
        /// b, c". A single entry gets no separator, and an empty list yields an empty result.
        /// </summary>
        public string Join(string Seperator)
        {
            StringBuilder result = new StringBuilder();
            bool first = true;
            foreach (string s in Values)
            {
                if (!first)
                    result.Append(Seperator);
                first = false;
                // A null entry appends nothing, but the separators around it are still written.
                result.Append(s);
            }
            return result.ToString();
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

        public void AddRange(StringList Value)
        {
            Values.AddRange(Value.Values);
        }

        //Adds an entry to the end of the list
        public int Add(string Value)
        {
            // This is read before the add, so it is the new entry's 1-based position. On an empty
            // list, Add returns 1.
            int result = Values.Count + 1;
            Values.Add(Value);
            return result;
        }

        //Removes the first entry with the given value
        public void Remove(string Value)
        {
            // Remove matches case-sensitively, unlike IndexOf and Contains, so "ABC" does not
            // remove "abc". Only the first equal entry is dropped.
            Values.Remove(Value);
        }

        //Removes an item at the specified index
        public string RemoveAt(int Index)
        {
            if(Index < 1 || Index > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));

            //grab the item we are discarding
            string result = Values[Index - 1];
            Values.RemoveAt(Index - 1);
            return result;
        }

        //Returns the first index of the given value
        public int IndexOf(string Value)
        {
            // The comparison ignores case under the current culture, and null matches only null.
            // The same rule holds in the other IndexOf searches.
            for (int i = 0; i < Values.Count; i++)
                if (string.Compare(Values[i], Value, true) == 0)
                    return i + 1;
            return -1;
        }

        //Returns the last index of the given value
        public int LastIndexOf(string Value)
        {
            int result = -1;
            // The whole list is scanned and the result keeps being overwritten, so the last match
            // wins.
            for (int i = 0; i < Values.Count; i++)
                if (string.Compare(Values[i], Value, true) == 0)
                    result = i + 1;
            return result;
        }

        //Returns the next index of the given value
        public int NextIndexOf(string Value, int StartIndex)
        {
            if(StartIndex < 1 || StartIndex > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));

            // The search includes StartIndex itself and moves toward the end.
            for (int i = StartIndex - 1; i < Values.Count; i++)
                if (string.Compare(Values[i], Value, true) == 0)
                    return i + 1;
            return -1;
        }

        //Returns the previous index of the given value
        public int PreviousIndexOf(string Value, int StartIndex)
        {
            if(StartIndex < 1 || StartIndex > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));

            // The search includes StartIndex itself and moves toward the start.
            for (int i = StartIndex - 1; i >= 0; i--)
                if (string.Compare(Values[i], Value, true) == 0)
                    return i + 1;
            return -1;
        }

        public void AddArray([KPL.Extensibility.ArrayTypeAlias("String")] Array Value)
        {
            if(Value.Rank != 1)
                throw new Exception("AddArray() only accepts single-dimension String arrays");

            // ToString is called on each element, so any element type is accepted, but a null
            // element throws.
            for (int i = Value.GetLowerBound(0); i <= Value.GetUpperBound(0); i++)
                Values.Add(Value.GetValue(i).ToString());
        }

        [KPL.Extensibility.ArrayTypeAlias("String")]
        public System.Array ToArray()
        {
            Type type = typeof(string);
            // A lower bound of 1 matches the list's own numbering, so three entries land at
            // indices 1 to 3.
            System.Array result = System.Array.CreateInstance(type, new int[] { Values.Count }, new int[] { 1 });
            for (int i = 0; i < Values.Count; i++)
                result.SetValue(Values[i], i + 1);
            return result;
        }

        //Does the list contain the given value?
        public bool Contains(string Value)
        {
            // Like IndexOf, this ignores case, so Contains("ABC") is true for a list holding
            // "abc".
            return IndexOf(Value) != -1;
        }
        
        //Sets an item at the given index
        public void SetItem(int Index, string Value)
        {
            if(Index < 1 || Index > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));
            
            Values[Index - 1] = Value;
        }

        //Returns an item at the given index
        public string Item(int Index)
        {
            if(Index < 1 || Index > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));
            
            return Values[Index - 1];
        }

        public StringList Clone()
        {
            return new StringList(Values);
        }

        //Sorts the list into a sensible order
        public void Sort()
        {
            // This uses the default string comparer, which is culture-sensitive, not the
            // case-insensitive match used by IndexOf.
            Values.Sort();
        }

        //Reverses the order of the items
        public void Reverse()
        {
            Values.Reverse();
        }

        public void Insert(int Position, string Value)
        {
            // Position must name an existing entry, so an empty list always throws. The value
            // takes that slot and later entries shift up by one.
            if (Position < 1 || Position > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));

            Values.Insert(Position - 1, Value);
        }

        //Returns the list as an array (useful for doing "for (i in)")
        [KPL.Extensibility.HiddenMember]
        public string[] items
        {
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
