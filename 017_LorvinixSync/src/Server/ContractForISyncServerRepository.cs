/*
 * Declares the Code Contracts preconditions for ISyncServerRepository. The rewriter attaches the
 * Contract.Requires checks to every implementation of the interface, so clientIds must be non-null
 * for both operations and items must be non-null for SubmitItems. The method bodies only throw,
 * and just the Requires calls carry meaning.
 */
using System;
using System.Collections.Generic;

using System.Diagnostics.Contracts;

namespace Lorvinix.Sync.Server
{
    [ContractClassFor(typeof (ISyncServerRepository))]
    abstract class ContractForISyncServerRepository : ISyncServerRepository
    {
        public string ServerId
        {
            get { throw new NotImplementedException(); }
        }

        public string ServerName
        {
            get { throw new NotImplementedException(); }
        }

        public SyncSubmitResult<SyncItem> SubmitItems(
            SyncClientIds clientIds, IEnumerable<SyncItem> items, SyncSubmitItemsSettings settings)
        {
            Contract.Requires<ArgumentNullException>(clientIds != null, "clientIds");
            Contract.Requires<ArgumentNullException>(items != null, "items");

            throw new NotImplementedException();
        }

        public SyncLatestItemsResult<SyncItem> GetLatestItems(
            SyncClientIds clientIds, SyncMilestones milestones, SyncLatestItemsSettings settings)
        {
            Contract.Requires<ArgumentNullException>(clientIds != null, "clientIds");
            throw new NotImplementedException();
        }
    }
}
