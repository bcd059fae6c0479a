using System;
using System.Collections;

namespace Velrenor.HelperClasses
{
    /// <summary>
    /// Creates a Collection object for EnumWindowsItem.
    /// </summary>
    class EnumWindowsCollection:ReadOnlyCollectionBase {
        #region Internal Methods
        /// <Summary>Add Method for EnumWIndowsCollection.</Summary>
        /// <param name="hWnd">The window pointer to pass to the item builder used to 
        ///     create the structure to send to the collection.</param>
        internal void Add(IntPtr hWnd) {
            // Outside code can only read; Add fills the collection with one item per handle, in
            // enumeration order.
            EnumWindowsItem item=new EnumWindowsItem (hWnd);
            InnerList.Add(item);
        }
        #endregion

        #region Internal Properties
        /// <summary>EnumWindowsCollection indexer.</summary>
        internal EnumWindowsItem this[int index] {
            // An index outside 0 to Count-1 throws ArgumentOutOfRangeException.
            get { return (EnumWindowsItem)InnerList[index]; }
        }
        #endregion
    }
}
