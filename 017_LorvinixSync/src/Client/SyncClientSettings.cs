/*
 * Plain container for a sync client's options; the delay and item cap stay null until set.
 */
using System;
using Lorvinix.UserEvents.Manager;

namespace Lorvinix.Sync.Client
{
    public class SyncClientSettings
    {
        public TimeSpan? SyncUploadDelay { get; set; }
        public int? MaxItemsPerSubmit { get; set; }
        public UserEventManager UserEventManager { get; set; }
        public string UserEventName { get; set; }
    }
}
