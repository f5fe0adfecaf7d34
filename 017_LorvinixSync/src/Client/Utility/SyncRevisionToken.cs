/*
 * Pairs a fixed item id with a revision number that may be null. Code in this assembly can change
 * the number later through SetRevisionNumber, while outside code can only read both values.
 */
using System;

namespace Lorvinix.Sync.Client.Utility
{
    public sealed class SyncRevisionToken
    {
        public string ItemId { get { return m_itemId; } }
        public Nullable<long> RevisionNumber { get { return m_revisionNumber; } }


        internal SyncRevisionToken(string itemId, Nullable<long> revisionNumber)
        {
            m_itemId = itemId;
            m_revisionNumber = revisionNumber;
        }

        internal void SetRevisionNumber(Nullable<long> revisionNumber)
        {
            m_revisionNumber = revisionNumber;
        }

        readonly string m_itemId;
        Nullable<long> m_revisionNumber;
    }
}
