using System;
using System.Collections.Generic;
using System.Linq;
using Sytato.Utility;

namespace Lorvinix.Sync.Server
{
	///<summary>
	///Represents a synchronization server
	///</summary>
	public sealed class SyncServer
	{
		private readonly ISyncServerRepository m_repository;

		///<summary>
		///Creates a new server instance
		///</summary>
		///<param name="repository">the repository to use for the underlying storage</param>
		///<exception cref="ArgumentNullException"><paramref name="repository"/> is
		///<c>null</c></exception>
		public SyncServer(ISyncServerRepository repository)
		{
			if (repository == null)
				throw new ArgumentNullException("repository");

			m_repository = repository;
		}

		///<summary>
		///Gets the Server ID
		///</summary>
		public string ServerId
		{
			get { return m_repository.ServerId; }
		}

		///<summary>
		///Gets the Server Name
		///</summary>
		public string ServerName
		{
			get { return m_repository.ServerName; }
		}

		///<summary>
		///Submits items from a client to the server
		///</summary>
		///<param name="clientIds">a collection of the client IDs whose items should be included</param>
		///<param name="items">a collection of the items to publish</param>
		///<param name="settings">the optional settings</param>
		///<returns>Details of what happened</returns>
		///<exception cref="ArgumentNullException"><paramref name="clientIds"/> is <c>null</c></exception>
		///<exception cref="ArgumentNullException"><paramref name="items"/> is <c>null</c></exception>
		public SyncSubmitResult<SyncItem> SubmitItems(SyncClientIds clientIds, IEnumerable<SyncItem> items, SyncSubmitItemsSettings settings)
		{
			if (clientIds == null)
				throw new ArgumentNullException("clientIds");
			if (items == null)
				throw new ArgumentNullException("items");

			// The duplicate check runs before the null-id check, so two items with null ids throw
			// instead of producing two errors.
			var processed = new HashSet<string>();

			var validItems = new List<SyncItem>();
			var preValidationErrors = new List<SyncError>();
			foreach (SyncItem item in items)
			{
				string id = item.Id;
				if (!processed.Add(id))
					throw new ArgumentException("Two revisions to the same item cannot be published in the same batch.", "items");

				// These errors skip the repository; the repository sees only items that passed
				// every check here.
				if (id == null) preValidationErrors.Add(new SyncError {ErrorMessage = "Id must be specified."});
				else if (!item.ModifiedDate.HasValue) preValidationErrors.Add(new SyncError {SubmittedItemId = id, ErrorMessage = "ModifiedDate must be specified."});
				else
				{
					try
					{
						item.Validate();
						validItems.Add(item);
					}
					catch (SyncItemException ex)
					{
						// A SyncError carried by the exception is preferred over the generated
						// one, so the repository can report error details of its own.
						preValidationErrors.Add(ex.SyncError ?? new SyncError {SubmittedItemId = id, ErrorMessage = ex.Message});
					}
				}
			}

			long? newRevisionNumber = null;
			var successfulItemIds = new List<string>();
			var errorsProcessed = new List<SyncError>(preValidationErrors);
			var conflictsProcessed = new List<SyncConflict<SyncItem>>();
			// With no valid items the repository is not called, and NewRevisionNumber stays null.
			if (validItems.Count > 0)
			{
				SyncSubmitResult<SyncItem> result = m_repository.SubmitItems(clientIds, validItems, settings);

				newRevisionNumber = result.NewRevisionNumber;
				successfulItemIds.AddRange(result.SuccessfulItemIds.EmptyIfNull());
				errorsProcessed.AddRange(result.Errors.EmptyIfNull());
				conflictsProcessed.AddRange(result.Conflicts.EmptyIfNull());
			}

			// Empty lists become null, so callers must treat null and empty collections alike, as
			// IsValidSubmitResult does.
			return new SyncSubmitResult<SyncItem>
			{
				NewRevisionNumber = newRevisionNumber,
				SuccessfulItemIds = successfulItemIds.AsReadOnly().NullIfEmpty(),
				Conflicts = conflictsProcessed.AsReadOnly().NullIfEmpty(),
				Errors = errorsProcessed.AsReadOnly().NullIfEmpty()
			};
		}

		///<summary>
		///Gets the latest items from the server
		///</summary>
		///<param name="clientIds">a collection of the client IDs whose items should be included</param>
		///<param name="milestones">the milestones from the last sync operation</param>
		///<param name="settings">the settings on which criteria to include / exclude items from the result</param>
		///<returns>A collection of the latest milestones on each item ID / client ID combination, the
		///milestones for each collection of items, and the map of item indices to document indices,
		///if appropriate.</returns>
		public SyncLatestItemsResult<SyncItem> GetLatestItems(SyncClientIds clientIds, SyncMilestones milestones,
			SyncLatestItemsSettings settings)
		{
			if (clientIds == null)
				throw new ArgumentNullException("clientIds");

			// Milestones and settings are passed through without checks here; null handling is
			// left to the repository.
			return m_repository.GetLatestItems(clientIds, milestones, settings);
		}
	}
}
