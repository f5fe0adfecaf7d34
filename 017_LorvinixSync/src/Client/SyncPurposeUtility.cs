/*
 * Extension helpers that say what a sync purpose implies and combine two pending purposes into one
 * when requests pile up before a round.
 */
namespace Lorvinix.Sync.Client
{
    public static class SyncPurposeUtility
    {
        public static bool ShouldRetryErrors(this SyncPurpose purpose)
        {
            return purpose == SyncPurpose.RetryErrors || purpose == SyncPurpose.Refresh;
        }

        public static bool ShouldDownload(this SyncPurpose purpose)
        {
            // Every purpose except Upload and Shutdown downloads.
            return purpose != SyncPurpose.Upload && purpose != SyncPurpose.Shutdown;
        }

        /// <summary>
        /// Precedence runs Refresh, then RetryErrors, Shutdown and Startup. Any other unequal pair,
        /// such as Upload with Download, becomes Normal.
        /// </summary>
        public static SyncPurpose Merge(this SyncPurpose purpose, SyncPurpose otherPurpose)
        {
            // equal, so no merging necessary
            if (purpose == otherPurpose)
                return purpose;

            // not equal; choose more significant one
            if (purpose == SyncPurpose.Refresh || otherPurpose == SyncPurpose.Refresh)
                return SyncPurpose.Refresh;
            if (purpose == SyncPurpose.RetryErrors || otherPurpose == SyncPurpose.RetryErrors)
                return SyncPurpose.RetryErrors;
            if (purpose == SyncPurpose.Shutdown || otherPurpose == SyncPurpose.Shutdown)
                return SyncPurpose.Shutdown;
            if (purpose == SyncPurpose.Startup || otherPurpose == SyncPurpose.Startup)
                return SyncPurpose.Startup;
            return SyncPurpose.Normal;
        }
    }
}
