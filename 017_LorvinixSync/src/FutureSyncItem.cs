namespace Lorvinix.Sync
{
	// Some sync items will add fields that an old client won't be able to process. When an old client
	// tries to parse the new format, an exception is thrown. In some cases, the client doesn't actually
	// need to know about this format. The client can filter out all of the new sync items that failed to be
	// parsed so that it can still make use of the supported data. The client does need to store the new data,
	// though, for when it does upgrade to the new version; if the new data isn't stored it is effectively lost.
	// FutureSyncItem is used for this purpose.
	public sealed class FutureSyncItem : SyncItem
	{
		private FutureSyncItem(FutureSyncItem info)
			: base(info)
		{
		}

		public FutureSyncItem()
		{
		}

		public new FutureSyncItem Clone()
		{
			return (FutureSyncItem) CloneCore();
		}

		/// <summary>
		/// Any two FutureSyncItems count as equivalent, whatever data they hold.
		/// </summary>
		protected override bool IsEquivalentToCore(SyncItem other)
		{
			return other is FutureSyncItem;
		}

		protected override SyncItem CloneCore()
		{
			return new FutureSyncItem(this);
		}

		/// <summary>
		/// Nothing is checked because this client does not know the item's format.
		/// </summary>
		protected override void ValidateCore()
		{
		}
	}
}
