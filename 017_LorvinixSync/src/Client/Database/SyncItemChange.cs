namespace Lorvinix.Sync.Client.Database
{
	///<summary>
	///Stores info about a change to one item in the database
	///</summary>
	public sealed class SyncItemChange
	{
		/// <summary>
		/// Immutable once built, so one instance can be handed to several listeners without
		/// copying.
		/// </summary>
		private readonly string m_itemId;
		private readonly SyncItemChangeKind m_kind;
		/// <summary>
		/// May be null; several changes raised by the same event share one hint instance, so
		/// compare hints by reference.
		/// </summary>
		private readonly object m_hint;

		///<summary>
		///Creates a new SyncItemChange instance
		///</summary>
		///<param name="itemId">the item ID that was changed in the database</param>
		///<param name="kind">the kind of change</param>
		public SyncItemChange(string itemId, SyncItemChangeKind kind) : this(itemId, kind, null)
		{
		}

		///<summary>
		///Creates a new SyncItemChange instance
		///</summary>
		///<param name="itemId">the item ID that was changed in the database</param>
		///<param name="kind">the kind of change</param>
		///<param name="hint">used to help improve performance of the sync client</param>
		public SyncItemChange(string itemId, SyncItemChangeKind kind, object hint)
		{
			m_itemId = itemId;
			m_kind = kind;
			// The hint is stored as given and never inspected here.
			m_hint = hint;
		}

		///<summary>
		///Gets the item id change
		///</summary>
		public string ItemId
		{
			get { return m_itemId; }
		}

		///<summary>
		///Gets the kind of change that occurred
		///</summary>
		public SyncItemChangeKind Kind
		{
			get { return m_kind; }
		}

		///<summary>
		///Gets additional data used to help performance of the sync client
		///</summary>
		///<remarks><para>Although the <see cref="Database.ISyncClientRepository.SyncItemsChanged"/>
		///notification might consist of a series of individual notifications, the hint is set to the
		///same value for notifications that occurred as a result of the same event.  For example, if the
		///user deletes a series of items, the hint object for all of the item changes will be the same
		///instance.  The sync client might use this information to avoid invalidating entire collections
		///over and over after each individual item change notification.</para>
		///</remarks>
		public object Hint
		{
			get { return m_hint; }
		}
	}
}
