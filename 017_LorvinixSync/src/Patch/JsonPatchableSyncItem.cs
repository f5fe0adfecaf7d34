/*
 * Builds and applies compact JSON-diff patches between two revisions of the same sync item type.
 * CreatePatchFrom runs on the newer item and diffs it against an older one, returning a bare item
 * that carries only the operations and a hash of the expected result, or null when the saving is
 * too small. ApplyPatchTo runs on such a patch item, applies the operations to a base item's JSON
 * and rejects the result if its hash differs. Both sides remove the id, del, rev and mod
 * properties before diffing or hashing, so those values come from the patch item's own fields. The
 * JSON settings are static per closed generic type, so each TSyncItem shares one input and one
 * output set.
 */
using System;
using Sytato.Utility;
using Sytato.Utility.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lorvinix.Sync.Patch {
	/// <summary>
	/// Represents a SyncItem that can be serialized to JSON and patched.
	/// </summary>
	public abstract class JsonPatchableSyncItem<TSyncItem> : SyncItem, IPatchableSyncItem where TSyncItem : JsonPatchableSyncItem<TSyncItem>, new() {
		#region JSON PATCHING DATA ========================================================================================

		[JsonProperty("patch", NullValueHandling = NullValueHandling.Ignore)]
		public SyncItemPatch Patch { get; set; }

		[JsonProperty("patchCheck", NullValueHandling = NullValueHandling.Ignore)]
		public string PatchCheck { get; set; }

		/// <summary>
		/// Gets a SyncItem that is a patch for the given item, or <b>null</b> if one should not be created.
		/// </summary>
		public SyncItem CreatePatchFrom(SyncItem item) {
			if(item == null)
				throw new ArgumentNullException("item");
			if(Patch != null)
				throw new InvalidOperationException("A patch cannot be created from a patch.");

			TSyncItem oldItem = item as TSyncItem;
			// The exact runtime type must match, because the as cast alone would also accept a
			// subclass of TSyncItem.
			if(oldItem == null || oldItem.GetType() != GetType())
				throw new ArgumentException("The item is the wrong type.");
			if(oldItem.Patch != null)
				throw new InvalidOperationException("A patch cannot be created from a patch.");

			JObject oldJson = (JObject) JsonUtility.ToJToken(oldItem, s_jsonOutputSettings);
			PrepareJTokenForPatching(oldJson);
			JObject newJson = (JObject) JsonUtility.ToJToken(this, s_jsonOutputSettings);
			PrepareJTokenForPatching(newJson);

			// Null means the base revision equals this item's revision, and
			// GetPatchedRevisionNumber then falls back to RevisionNumber.
			var revisionNumberPatch = (item.RevisionNumber == RevisionNumber ? null : item.RevisionNumber);
			var jsonPatch = JsonPatch.Create(oldJson, newJson);
			int? byteCountSaved = jsonPatch.ByteCountSaved;
			// Thirty bytes are taken off the reported saving: a saving of 1100 leaves 1070, which
			// passes, while 1040 leaves 1010 and returns null. When the saving is null, the lifted
			// comparison is false and a patch is still made.
			int? patchSavings = (byteCountSaved != null ? byteCountSaved.GetValueOrDefault() - 30 : (int?) null);
			if(patchSavings < MinimumRequiredByteCountSaved)
				return null;
			var jArray = jsonPatch.ToJArray();

			var newItem = new TSyncItem {
				Id = Id,
				IsDeleted = IsDeleted,
				RevisionNumber = RevisionNumber,
				ModifiedDate = ModifiedDate,
			};
			newItem.Patch = new SyncItemPatch {
				RevisionNumber = revisionNumberPatch,
				Operations = jArray,
			};
			// The check hashes the stripped new JSON, so ApplyPatchTo must rebuild exactly this
			// token for it to match.
			newItem.PatchCheck = CreatePatchCheck(newJson);

			return newItem;
		}

		public bool IsPatch() {
			return (Patch != null);
		}

		public long? GetPatchedRevisionNumber() {
			if(Patch == null)
				return null;
			// Gives the revision of the base item this patch applies to.
			return Patch.RevisionNumber ?? RevisionNumber;
		}

		public bool ShouldCreatePatch() {
			return Patch == null;
		}

		/// <summary>
		/// Gets the SyncItem that results from applying the given patch to this item.
		/// </summary>
		public SyncItem ApplyPatchTo(SyncItem item) {
			if(item == null)
				throw new ArgumentNullException("item");
			if(Patch == null)
				throw new InvalidOperationException("This item is not a patch.");

			TSyncItem baseItem = item as TSyncItem;
			if(baseItem == null || baseItem.GetType() != GetType())
				throw new ArgumentException("The item is the wrong type.");
			if(baseItem.Patch != null)
				throw new InvalidOperationException("A patch cannot be applied to a patch.");

			var jsonPatch = JsonPatch.FromJArray(Patch.Operations);
			var jToken = JsonUtility.ToJToken(baseItem, s_jsonOutputSettings);
			// This stripping must mirror CreatePatchFrom, or the diff paths and the hash would not
			// line up.
			PrepareJTokenForPatching(jToken);
			jsonPatch.ApplyTo(ref jToken);

			VerifyPatchCheck(baseItem, jToken);

			// The patched JSON has no identity fields, so they are copied from the patch item.
			var patchedItem = JsonUtility.FromJToken<TSyncItem>(jToken, s_jsonInputSettings);
			patchedItem.Id = Id;
			patchedItem.IsDeleted = IsDeleted;
			patchedItem.RevisionNumber = RevisionNumber;
			patchedItem.ModifiedDate = ModifiedDate;

			return patchedItem;
		}

		/// <summary>
		/// A missing check throws JsonPatchException, and a mismatch throws SyncItemPatchException
		/// carrying both items.
		/// </summary>
		protected virtual void VerifyPatchCheck(TSyncItem patchableItem, JToken patched) {
			string storedCheck = PatchCheck;
			if(storedCheck == null)
				throw new JsonPatchException("The patch check is missing.");
			var computedCheck = CreatePatchCheck(patched);
			if(storedCheck != computedCheck)
				throw new SyncItemPatchException(StringUtility.FormatInvariant("The patch check is incorrect. '{0}' should be '{1}'", storedCheck, computedCheck), patchableItem, this);
		}

		public static string CreatePatchCheck(JToken token) {
			// Formats the hash as at least eight uppercase hex digits.
			return JsonUtility.GetPersistentHashCode(token).ToString("X08");
		}

		/// <summary>
		/// In order to avoid inefficient patches, the patch must save at least this many bytes.
		/// </summary>
		protected virtual int MinimumRequiredByteCountSaved {
			get { return 1024; }
		}

		/// <summary>
		/// Prepare a JToken for patching by removing properties that aren't part of the patch process.
		/// </summary>
		private static void PrepareJTokenForPatching(JToken token) {
			// The token must be a JObject or this cast throws. Removing a property that is absent
			// returns false and does not throw.
			var jObject = (JObject) token;
			jObject.Remove("id");
			jObject.Remove("del");
			jObject.Remove("rev");
			jObject.Remove("mod");
		}

		#endregion

		#region EQUALITY ==================================================================================================

		static readonly JsonInputSettings s_jsonInputSettings = SyncJsonUtility.CreateInputSettings<TSyncItem>();

		static readonly JsonOutputSettings s_jsonOutputSettings = SyncJsonUtility.CreateOutputSettings<TSyncItem>();

		/// <summary>
		/// Returns whether the given object is equivalent to this one.
		/// </summary>
		protected override bool IsEquivalentToCore(SyncItem other) {
			// Only the patch fields are compared here, and a null or differently typed item gives
			// false.
			var item = other as TSyncItem;
			return (item != null &&
					Equivalence.AreEquivalent(Patch, item.Patch) &&
					PatchCheck == item.PatchCheck);
		}

		#endregion

		#region CONSTRUCTION ==============================================================================================

		protected JsonPatchableSyncItem() {
		}

		/// <summary>
		/// Create a new instance by cloning the given one.
		/// </summary>
		protected JsonPatchableSyncItem(JsonPatchableSyncItem<TSyncItem> item)
			: base(item) {
			if(item.Patch != null)
				Patch = item.Patch.Clone();
			PatchCheck = item.PatchCheck;
		}

		#endregion
	}
}
