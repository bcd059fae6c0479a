namespace Velrenor
{
    /// <summary>
    /// The data-protection scope that IsolatedSettings keeps for its encoder: the current user's
    /// store or the machine's. Nothing encodes through it yet.
    /// </summary>
    class DataProtection
    {
        public enum Store
        {
            USE_MACHINE_STORE,
            USE_USER_STORE
        }

        private Store store;

        public DataProtection(Store store)
        {
            this.store = store;
        }
    }
}
