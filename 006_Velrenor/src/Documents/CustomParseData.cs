/*
 * Holds semantic parse data that remembers the last two token keys: each assignment to Key shifts
 * the old value into PreviousKey, and both start at LastTokenValue.
 */
using ActiproSoftware.SyntaxEditor;

namespace Velrenor.Documents
{
    class CustomParseData : ISemanticParseData
    {
        private TokenKey previousKey = TokenKey.LastTokenValue;
        private TokenKey key = TokenKey.LastTokenValue;

        public CustomParseData() { }

        public TokenKey PreviousKey
        {
            get { return previousKey; }
        }

        public TokenKey Key
        {
            set
            {
                previousKey = key;
                key = value;
            }
            get
            {
                return key;
            }
        }
    }
}
