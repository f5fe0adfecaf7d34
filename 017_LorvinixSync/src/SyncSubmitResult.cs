/*
 * Server reply to an item submission, serialized with short property names. Null members and the
 * default version are left out of the JSON. Cast<T> retypes the reply for another item type.
 */
using Sytato.Utility;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Sytato.Utility.Json;
using Newtonsoft.Json;

namespace Lorvinix.Sync
{
	public class SyncSubmitResult<TSyncItem>
		where TSyncItem : SyncItem
	{
		public const int CurrentVersion = 0;

		[JsonProperty("v", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[DefaultValue(CurrentVersion)] // make it optional
		public int Version { get; set; }

		[JsonProperty("rev", NullValueHandling = NullValueHandling.Ignore)]
		public long? NewRevisionNumber { get; set; }

		[JsonProperty("success", NullValueHandling = NullValueHandling.Ignore)]
		public IEnumerable<string> SuccessfulItemIds { get; set; }

		[JsonProperty("conflicts", NullValueHandling = NullValueHandling.Ignore)]
		public IEnumerable<SyncConflict<TSyncItem>> Conflicts { get; set; }

		[JsonProperty("errors", NullValueHandling = NullValueHandling.Ignore)]
		public IEnumerable<SyncError> Errors { get; set; }

		/// <summary>
		/// Conflicts whose items can be cast to T are kept. Each other conflict becomes a SyncError
		/// with InvalidItemDownloaded for its submitted id and is appended to Errors. For example,
		/// three conflicts with one uncastable leave two conflicts and one extra error. Empty
		/// results become null. Version is not copied and stays 0, which is CurrentVersion.
		/// </summary>
		public SyncSubmitResult<T> Cast<T>() where T : SyncItem
		{
			return new SyncSubmitResult<T>()
			{
				NewRevisionNumber = NewRevisionNumber,
				SuccessfulItemIds = SuccessfulItemIds,
				Conflicts = Conflicts.EmptyIfNull()
					.Where(x => x.CanCast<T>())
					.Select(x => x.Cast<T>())
					.ToReadOnlyCollection()
					.NullIfEmpty(),
				Errors = Errors.EmptyIfNull()
					.Concat(Conflicts.EmptyIfNull()
						.Where(x => !x.CanCast<T>())
						.Select(x => new SyncError()
						{
							SubmittedItemId = x.SubmittedItemId,
							ErrorCode = SyncErrorCode.InvalidItemDownloaded
						}))
					.ToReadOnlyCollection()
					.NullIfEmpty()
			};
		}

		public override string ToString()
		{
			return JsonUtility.ToJson(this);
		}
	}
}
