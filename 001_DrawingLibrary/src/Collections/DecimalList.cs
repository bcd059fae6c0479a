/*
 * DecimalList wraps a List<double> and shows it with 1-based positions: a public position p maps
 * to internal index p - 1, and searches return -1 when nothing matches. Methods that take a
 * position check that it lies in 1..Count and throw a localized message otherwise. Searches
 * compare with DecimalCompare, a tolerance test, but Remove uses the list's own equality. ToArray
 * and AddArray trade in 1-based arrays.
 */
using System;
using System.Collections.Generic;

namespace Collections
{
    //internally, this class uses .NET's generic List object
    [KPL.Extensibility.Extension]
    public class DecimalList : System.Collections.IEnumerable
    {
        internal List<double> Values;

        public DecimalList()
        {
            Values = new List<double>();
        }

        internal DecimalList(IEnumerable<double> Items)
        {
            // Copies the items into a new list, so a list made by Clone shares no storage with its
            // source.
            Values = new List<double>(Items);
        }

        public void Clear()
        {
            Values.Clear();
        }

        //The number of entries
        public int Count
        {
            get { return Values.Count; }
        }

        public void AddRange(DecimalList Value)
        {
            Values.AddRange(Value.Values);
        }

        public int Add(double Value)
        {
            // The position is taken before adding, so adding to a three-item list returns 4, the
            // new item's position.
            int result = Values.Count + 1;
            Values.Add(Value);
            return result;
        }

        public void AddArray([KPL.Extensibility.ArrayTypeAlias("Decimal")] Array Value)
        {
            if (Value.Rank != 1)
                throw new Exception("AddArray() only accepts single-dimension Decimal arrays");

            // Walks from the lower to the upper bound, so both 0-based arrays and the 1-based
            // arrays from ToArray are read in full; each element must be a boxed double, or the
            // cast throws InvalidCastException.
            for (int i = Value.GetLowerBound(0); i <= Value.GetUpperBound(0); i++)
                Values.Add((double)Value.GetValue(i));
        }

        [KPL.Extensibility.ArrayTypeAlias("Decimal")]
        public System.Array ToArray()
        {
            Type type = typeof(double);
            // The array has lower bound 1, which is why SetValue writes to index i + 1.
            System.Array result = System.Array.CreateInstance(type, new int[] { Values.Count }, new int[] { 1 });
            for (int i = 0; i < Values.Count; i++)
                result.SetValue(Values[i], i + 1);
            return result;
        }
        
        public void Remove(double Value)
        {
            // Removes only the first exact match and does nothing if none is found.
            Values.Remove(Value);
        }

        public double RemoveAt(int Index)
        {
            // On an empty list every index fails this check.
            if(Index < 1 || Index > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));

            double result = Values[Index - 1];
            Values.RemoveAt(Index - 1);
            return result;
        }

        public int IndexOf(double Value)
        {
            for (int i = 0; i < Values.Count; i++)
                if (DecimalCompare(Values[i], Value))
                    return i + 1;
            return -1;
        }

        public int LastIndexOf(double Value)
        {
            int result = -1;
            // Scans the whole list, keeping the last hit: in [2, 5, 2], searching for 2 gives 3.
            for (int i = 0; i < Values.Count; i++)
                if (DecimalCompare(Values[i], Value))
                    result = i + 1;
            return result;
        }

        public int NextIndexOf(double Value, int StartIndex)
        {
            if(StartIndex < 1 || StartIndex > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));

            // The search includes StartIndex itself: in [2, 5, 2], searching for 2 from 1 gives 1,
            // so the next match is found by passing the previous result + 1.
            for (int i = StartIndex - 1; i < Values.Count; i++)
                if (DecimalCompare(Values[i], Value))
                    return i + 1;
            return -1;
        }

        public int PreviousIndexOf(double Value, int StartIndex)
        {
            if(StartIndex < 1 || StartIndex > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));

            // Scans backwards from StartIndex, which is included.
            for (int i = StartIndex - 1; i >= 0; i--)
                if (DecimalCompare(Values[i], Value))
                    return i + 1;
            return -1;
        }

        public bool Contains(double Value)
        {
            return IndexOf(Value) != -1;
        }

        public void SetItem(int Index, double Value)
        {
            if(Index < 1 || Index > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));
            
            Values[Index - 1] = Value;
        }

        public double Item(int Index)
        {
            if(Index < 1 || Index > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));
            
            return Values[Index - 1];
        }

        public DecimalList Clone()
        {
            return new DecimalList(Values);
        }

        public void Sort()
        {
            Values.Sort();
        }

        public void Reverse()
        {
            Values.Reverse();
        }

        public void Insert(int Position, double Value)
        {
            // Inserts before the item at Position; Count + 1 is rejected, so an empty list accepts
            // no position.
            if (Position < 1 || Position > Values.Count)
                throw new Exception(ResourceStrings.GetFormattedMessage("General", "IndexOutOfRange", "Index out of range", new object[0]));

            Values.Insert(Position - 1, Value);
        }

        //Returns the list as an array (useful for doing "for (i in)")
        [KPL.Extensibility.HiddenMember]
        public double[] items
        {
            // Returns a new 0-based copy, unlike ToArray.
            get { return Values.ToArray(); }
        }
        
        static bool DecimalCompare(double value1, double value2)
        {
            // float.Epsilon is the smallest positive float, so only values that differ by almost
            // nothing count as equal.
            return Math.Abs(value1 - value2) <= float.Epsilon;
        }

        //IEnumerable Implementation - used for 'For...Each'
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Hands out the list's own enumerator, so changing the list during For...Each throws.
            return ((System.Collections.IEnumerable)this.Values).GetEnumerator();
        }
    }
}
