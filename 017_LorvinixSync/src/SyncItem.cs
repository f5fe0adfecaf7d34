/*
 * Base type for synchronized items. It holds the id, deleted flag, revision number and modified
 * date, serialized first under short JSON names. Equivalence, cloning and validation go through
 * abstract hooks that subclasses implement for their own content.
 */
using System;
using System.ComponentModel;
using Sytato.Utility;
using Sytato.Utility.Json;
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;

namespace Lorvinix.Sync
{
	public abstract class SyncItem : IHasEquivalence<SyncItem>
	{
		#region EquivalenceOptions

		/// <summary>
		/// Flags combine; each set bit skips one comparison in IsEquivalentTo.
		/// </summary>
		[Flags]
		public enum EquivalenceOptions
		{
			None = 0x0,

			IgnoreRevisionNumber = 0x1,

			IgnoreModifiedDate = 0x2,
		}

		#endregion
		
		#region Properties

		[JsonProperty("id", Order=-999, NullValueHandling = NullValueHandling.Ignore)]
		public String Id
		{ get; set; }

		[JsonProperty("del", Order = -999, DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(false)]
		public Boolean IsDeleted
		{ get; set; }

		[JsonProperty("rev", Order=-999, NullValueHandling = NullValueHandling.Ignore)]
		public Int64? RevisionNumber
		{ get; set; }

		[JsonProperty("mod", Order = -999, NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
		public DateTimeOffset? ModifiedDate
		{ get; set; }

		#endregion

		#region Constructors

		protected SyncItem()
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Id and deleted flag are always compared, revision and date only when not ignored;
		/// subclass content is checked last, and only when every earlier comparison matched.
		/// </summary>
		public Boolean IsEquivalentTo(SyncItem other, EquivalenceOptions options)
		{
			if(other == null)
				return false;

			if(this.Id != other.Id || this.IsDeleted != other.IsDeleted)
				return false;

			if((options & EquivalenceOptions.IgnoreRevisionNumber) == 0)
			{
				if(this.RevisionNumber != other.RevisionNumber)
					return false;
			}

			if((options & EquivalenceOptions.IgnoreModifiedDate) == 0)
			{
				if(this.ModifiedDate != other.ModifiedDate)
					return false;
			}

			return this.IsEquivalentToCore(other);
		}

		public Boolean IsEquivalentTo(SyncItem other)
		{
			return this.IsEquivalentTo(other, EquivalenceOptions.None);
		}

		public SyncItem Clone()
		{
			return this.CloneCore();
		}

		public void Validate()
		{
			// Since null Ids are used to create new items, we must allow that.
			if(this.Id != null && !SyncUtility.IsLegalId(this.Id))
				throw new SyncItemException("Id must be a non-empty string without leading or trailing whitespace.");

			// Subclass rules run only after the id check passes, because a bad id throws first.
			this.ValidateCore();
		}

		protected abstract Boolean IsEquivalentToCore(SyncItem other);

		protected abstract SyncItem CloneCore();

		protected abstract void ValidateCore();

		public virtual void ClearContent()
		{ }

		/// <summary>
		/// Copies only the four shared sync fields; a null info throws NullReferenceException.
		/// </summary>
		protected SyncItem(SyncItem info)
		{
			this.Id = info.Id;
			this.IsDeleted = info.IsDeleted;
			this.RevisionNumber = info.RevisionNumber;
			this.ModifiedDate = info.ModifiedDate;
		}

		#endregion

		/// <summary>
		/// Returns the item's JSON form, so the sync fields appear under their short names.
		/// </summary>
		public override String ToString()
		{
			return JsonUtility.ToJson(this);
		}
	}
}
