using System.Collections;

namespace Elrora
{
	/// <summary>
	/// Abstract class that represents a collection that can become
	/// read only. Often used with objects that are "Transient" in nature.
	/// </summary>
    public abstract class TransientReadOnlyCollection : CollectionBase
    {
		/// <summary>
		/// Starts writable. Only MakeReadOnly changes it, and derived classes can clear it again
		/// through the protected overload.
		/// </summary>
		private bool _isReadOnly = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransientReadOnlyCollection"/> class.
        /// </summary>
        protected TransientReadOnlyCollection()
        {
        }

		/// <summary>
		/// Determines whether this instance is read only.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if this instance is read only; otherwise, <c>false</c>.
		/// </returns>
        public bool IsReadOnly
        {
            // Note, no need for the same on Set. MakeReadOnly already exists
            get { return _isReadOnly; }
        }

        /// <summary>
        /// Makes the collection permanently read only
        /// </summary>
        public void MakeReadOnly()
        {
            // The public path can only lock the collection. Unlocking is left to derived classes.
            MakeReadOnly(true);
        }

        /// <summary>
        /// Sets whether the collection is read only
        /// </summary>
        /// <param name="isReadOnly">if set to <c>true</c> [is read only].</param>
        protected void MakeReadOnly(bool isReadOnly)
        {
            _isReadOnly = isReadOnly;
        }

		#region Methods

        protected override void OnInsert(int index, object value)
        {
            // CollectionBase calls these hooks before it changes the inner list, so throwing here
            // leaves the contents untouched. Writes made directly through InnerList do not pass
            // through these hooks.
            if (_isReadOnly)
            {
                throw new ElroraException("E_CollectionReadOnly", new object[] { GetType().FullName });
            }
            base.OnInsert(index, value);
        }

        protected override void OnSet(int index, object oldValue, object value)
        {
            if (_isReadOnly)
            {
                throw new ElroraException("E_CollectionReadOnly", new object[] { GetType().FullName });
            }
            base.OnSet(index, oldValue, value);
        }

        protected override void OnRemove(int index, object value)
        {
            if (_isReadOnly)
            {
                throw new ElroraException("E_CollectionReadOnly", new object[] { GetType().FullName });
            }
            base.OnRemove(index, value);
        }

        protected override void OnClear()
        {

            // Clear is blocked even when the collection is already empty.
            if (_isReadOnly)
            {
                throw new ElroraException("E_CollectionReadOnly", new object[] { GetType().FullName });
            }
            base.OnClear();
        }
		#endregion
    }
}
