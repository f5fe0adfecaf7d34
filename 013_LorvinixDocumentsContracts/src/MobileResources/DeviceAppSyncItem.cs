/*
 * A sync item for the mobile resources service that adds no data of its own. Cloning goes through
 * the protected CloneCore into the private copy constructor, which hands the copying to the base
 * class. Validation throws SyncItemException for any Id that ResourceIdUtility rejects.
 */
using System;
using Lorvinix.Sync;

namespace Lorvinix.Documents.Contracts.MobileResources
{
    public sealed class DeviceAppSyncItem : SyncItem
    {
        public static String ServiceName = "MobileResources";

        // Need a parameterless constructor for convenience of deserialization.
        public DeviceAppSyncItem()
        {
        }

        private DeviceAppSyncItem(DeviceAppSyncItem source)
            : base(source)
        {
            // Convenience "copy constructor" for implementing Clone.
        }

        public DeviceAppSyncItem Clone()
        {
            // The cast cannot fail because CloneCore below always builds a DeviceAppSyncItem.
            return (DeviceAppSyncItem)CloneCore();
        }

        protected override Boolean IsEquivalentToCore(SyncItem other)
        {
            return true;
        }

        protected override SyncItem CloneCore()
        {
            return new DeviceAppSyncItem(this);
        }

        protected override void ValidateCore()
        {
            if (!ResourceIdUtility.IsLegalId(Id))
            {
                throw new SyncItemException("Id \"" + Id + "\" is in an invalid format.");
            }
        }
    }
}
