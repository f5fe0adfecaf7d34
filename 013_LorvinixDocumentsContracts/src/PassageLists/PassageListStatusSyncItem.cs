/*
 * Holds a passage list's memorization statuses, keyed by string, and its quiz results, keyed by
 * Guid, as a JSON-serialized sync item. MergeChanges starts from a clone of the newer side and
 * rebuilds both dictionaries through MergeCollection. To do so it turns each entry into a private
 * Id-plus-value record, so entries can be matched by key and compared by equivalence. Cloning,
 * equivalence and validation reach the base class through the Core overrides, and cloning replaces
 * each value with its Clone() result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sytato.Utility;
using Lorvinix.Sync;
using Lorvinix.Sync.Patch;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.PassageLists
{
	public sealed class PassageListStatusSyncItem : JsonPatchableSyncItem<PassageListStatusSyncItem>
	{
		public const string ServiceName = "PassageListsStatuses";

		/// <summary>
		/// Declared explicitly because the private copy constructor below would otherwise remove
		/// the implicit parameterless one.
		/// </summary>
		public PassageListStatusSyncItem()
		{
		}

		/// <summary>
		/// Left out of JSON when null, but ValidateCore rejects null, so a validated item carries
		/// both dictionaries.
		/// </summary>
		[JsonProperty("memorizations", NullValueHandling = NullValueHandling.Ignore)]
		public ReadOnlyDictionary<string, PassageMemorizationStatus> PassageMemorizations { get; set; }
		
		[JsonProperty("quizzes", NullValueHandling = NullValueHandling.Ignore)]
		public ReadOnlyDictionary<Guid, PassageListQuizResults> QuizResults { get; set; }

		public static PassageListStatusSyncItem MergeChanges(MergeTriple<PassageListStatusSyncItem> mergeTriple)
		{				
			// Cloning the newer side first means every value other than the two dictionaries is
			// taken from Newer.
			var mergedItem = (PassageListStatusSyncItem)mergeTriple.Newer.Clone();
			
			// Entries are sorted by key so each side reaches MergeCollection in a stable order.
			// The last lambda answers with only the Newer entry, and ToDictionary throws if the
			// merged result repeats an Id.
			mergedItem.PassageMemorizations = mergeTriple.MergeCollection(
				x => x.PassageMemorizations.EmptyIfNull().OrderBy(y => y.Key).Select(y => new PassageListStatusMemorizationsWithId() { Id = y.Key, Status = y.Value }),
				x => x.Id,
				triple => new[] { new PassageListStatusMemorizationsWithId { Id = triple.Newer.Id, Status = triple.Newer.Status } })
				.ToDictionary(x => x.Id, x => x.Status)
				.AsReadOnly();
			
			// Same pattern as above, keyed by quiz Guid.
			mergedItem.QuizResults = mergeTriple.MergeCollection(
				x => x.QuizResults.EmptyIfNull().OrderBy(y => y.Key).Select(y => new PassageListStatusQuizResultWithId() { Id = y.Key, Results = y.Value }),
				x => x.Id,
				triple => new[] { new PassageListStatusQuizResultWithId { Id = triple.Newer.Id, Results = triple.Newer.Results } })
				.ToDictionary(x => x.Id, x => x.Results)
				.AsReadOnly();
				
			return mergedItem;
		}

		/// <summary>
		/// Checks whether the sync items are equivalent.
		/// </summary>
		/// <param name="other">The sync item to compare to.</param>
		protected override bool IsEquivalentToCore(SyncItem other)
		{
			// Null or any other SyncItem type is never equivalent.
			var item = other as PassageListStatusSyncItem;

			if (item == null)
				return false;

			// Both dictionaries must match entry for entry, with values compared by IsEquivalentTo
			// rather than by reference.
			return 1 == 1
			       && item.QuizResults.AreEqual(this.QuizResults, new GenericEqualityComparer<KeyValuePair<Guid, PassageListQuizResults>>((x, y) => x.Key == y.Key && x.Value.IsEquivalentTo(y.Value)))
			       && item.PassageMemorizations.AreEqual(this.PassageMemorizations, new GenericEqualityComparer<KeyValuePair<string, PassageMemorizationStatus>>((x, y) => x.Key == y.Key && x.Value.IsEquivalentTo(y.Value)));
		}

		/// <summary>
		/// Returns a clone of the sync item.
		/// </summary>
		protected override SyncItem CloneCore()
		{
			return new PassageListStatusSyncItem(this);
		}

		/// <summary>
		/// Validates the data stored in the sync item.
		/// </summary>
		protected override void ValidateCore()
		{
			// The null checks come first so ForEach is never reached on a missing dictionary.
			if (this.PassageMemorizations == null)
				throw new SyncItemException("PassageMemorizations must not be null");

			if (this.QuizResults == null)
				throw new SyncItemException("QuizResults must not be null");

			this.PassageMemorizations.ForEach(x =>
			{
				// For each entry the key is checked, then the value, before delegating to the
				// value's own Validate.
				if (x.Key.IsNullOrEmpty())
					throw new SyncItemException("PassageMemorization data reference must not be null or empty");

				if (x.Value == null)
					throw new SyncItemException("PassageMemorizationStatus must not be null");

				x.Value.Validate();
			});
			
			this.QuizResults.ForEach(x =>
			{
				if (x.Key == Guid.Empty)
					throw new SyncItemException("QuizResultId must not be set to Guid.Empty");

				if (x.Value == null)
					throw new SyncItemException("PassageListQuizResult must not be null");

				x.Value.Validate();
			});
		}

		/// <summary>
		/// Copies passage list status properties from source for cloning.
		/// </summary>
		private PassageListStatusSyncItem(PassageListStatusSyncItem source) : base(source)
		{
			// The dictionaries are rebuilt and each value replaced by its Clone() result, so
			// changing the clone's dictionaries leaves the source's untouched.
			this.PassageMemorizations = source.PassageMemorizations.EmptyIfNull().ToDictionary(x => x.Key, x => x.Value.Clone()).AsReadOnly();
			this.QuizResults = source.QuizResults.EmptyIfNull().ToDictionary(x => x.Key, x => x.Value.Clone()).AsReadOnly();
		}
		
		/// <summary>
		/// Pairs a dictionary key with its value so MergeCollection can match entries by Id and
		/// compare them by equivalence.
		/// </summary>
		private sealed class PassageListStatusMemorizationsWithId : IHasEquivalence<PassageListStatusMemorizationsWithId>
		{
			public string Id { get; set; }
			public PassageMemorizationStatus Status { get; set; }

			public bool IsEquivalentTo(PassageListStatusMemorizationsWithId other)
			{
				return other != null
					&& this.Id == other.Id
					&& this.Status.IsEquivalentTo(other.Status);
			}
		}
		
		private sealed class PassageListStatusQuizResultWithId : IHasEquivalence<PassageListStatusQuizResultWithId>
		{
			public Guid Id { get; set; }
			public PassageListQuizResults Results { get; set; }

			public bool IsEquivalentTo(PassageListStatusQuizResultWithId other)
			{
				return other != null
					&& this.Id == other.Id
					&& this.Results.IsEquivalentTo(other.Results);
			}
		}
	}
}
