/*
 * Holds one revision of a clippings item as a JSON-serializable record, with copying,
 * field-by-field equivalence, required-field validation and a rough estimate of its serialized
 * size. Validate checks the fields that must be present before the record is used.
 * GetApproximateJsonByteCount adds a per-field allowance for each field that is set. The companion
 * extension reduces a record to its id and revision pair.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ClippingsDocs
{
	public sealed class ClippingsItemRevisionData : IHasEquivalence<ClippingsItemRevisionData>
	{
		public static readonly Guid ClippingsItemRevisionImportNamespace = new Guid("bd39fb8f-1357-46a8-ba7f-8a9216177cb1");

		/// <summary>
		/// An empty GUID equals the type's default value, so DefaultValueHandling.Ignore leaves
		/// "id" out of the JSON entirely; the same holds for "rev" below.
		/// </summary>
		[JsonProperty("id", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter(typeof(GuidLowerNoDashJsonConverter))]
		public Guid Id
		{
			get;
			set;
		}

		[JsonProperty("rev", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter(typeof(GuidLowerNoDashJsonConverter))]
		public Guid Revision
		{
			get;
			set;
		}

		[JsonProperty("docId", NullValueHandling = NullValueHandling.Ignore)]
		public string DocumentId
		{
			get;
			set;
		}

		[JsonProperty("resourceId", NullValueHandling = NullValueHandling.Ignore)]
		public string ResourceId
		{
			get;
			set;
		}

		[JsonProperty("startPosition", NullValueHandling = NullValueHandling.Ignore)]
		public string StartPosition
		{
			get;
			set;
		}

		[JsonProperty("endPosition", NullValueHandling = NullValueHandling.Ignore)]
		public string EndPosition
		{
			get;
			set;
		}

		/// <summary>
		/// DateTimeOffset is a value type and never null, so NullValueHandling.Ignore has no effect
		/// here and "created" is always written.
		/// </summary>
		[JsonProperty("created", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
		public DateTimeOffset CreatedDate
		{
			get;
			set;
		}

		[JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
		public string UserTitle
		{
			get;
			set;
		}

		[JsonProperty("content", NullValueHandling = NullValueHandling.Ignore)]
		public string Content
		{
			get;
			set;
		}

		[JsonProperty("notes", NullValueHandling = NullValueHandling.Ignore)]
		public string Notes
		{
			get;
			set;
		}

		[JsonProperty("tags", NullValueHandling = NullValueHandling.Ignore)]
		public ReadOnlyCollection<string> Tags
		{
			get;
			set;
		}

		/// <summary>
		/// Copies every property into a new instance. Strings are immutable, and Tags is assigned
		/// by reference, so the clone and the source hold the same collection object.
		/// </summary>
		public ClippingsItemRevisionData Clone()
		{
			return new ClippingsItemRevisionData
			{
				Id = this.Id,
				Revision = this.Revision,
				DocumentId = this.DocumentId,
				ResourceId = this.ResourceId,
				StartPosition = this.StartPosition,
				EndPosition = this.EndPosition,
				CreatedDate = this.CreatedDate,
				UserTitle = this.UserTitle,
				Content = this.Content,
				Notes = this.Notes,
				Tags = this.Tags,
			};
		}

		/// <summary>
		/// Returns false for null. Otherwise the string properties must match under ordinal == and
		/// the GUIDs must be equal. CreatedDate == compares the instant, so the same moment written
		/// with different offsets counts as equal. Tags is compared through the AreEqual extension.
		/// </summary>
		public bool IsEquivalentTo(ClippingsItemRevisionData other)
		{
			return other != null &&
				other.Id == Id &&
				other.Revision == Revision &&
				other.DocumentId == DocumentId &&
				other.ResourceId == ResourceId &&
				other.StartPosition == StartPosition &&
				other.EndPosition == EndPosition &&
				other.CreatedDate == CreatedDate &&
				other.UserTitle == UserTitle &&
				other.Content == Content &&
				other.Notes == Notes &&
				other.Tags.AreEqual(Tags)
				;
		}

		/// <summary>
		/// Throws InvalidOperationException on the first broken rule. The legality check on
		/// ResourceId runs first, so a non-null illegal resource id is reported even when
		/// DocumentId is also null. EndPosition, Notes and Tags may all be null.
		/// </summary>
		public void Validate()
		{
			if (ResourceId != null && !ResourceIdUtility.IsLegalId(ResourceId))
				throw new System.InvalidOperationException("Invalid resource id: '{0}'".FormatInvariant(ResourceId));

			if (DocumentId == null)
				throw new System.InvalidOperationException("Document Id of clippings item cannot be null");

			if (ResourceId == null)
				throw new System.InvalidOperationException("Resource Id of clippings item cannot be null");

			if (StartPosition == null)
				throw new System.InvalidOperationException("Start position of clippings item cannot be null");

			if (UserTitle == null)
				throw new System.InvalidOperationException("User Title of clippings item cannot be null");

			if (Content == null)
				throw new System.InvalidOperationException("Content of clippings item cannot be null");
		}

		/// <summary>
		/// Estimates the serialized size without serializing. It starts from a fixed base of 159.
		/// For each non-null field it adds a constant allowance for the key and punctuation, plus
		/// the string's length in UTF-16 characters. Example: DocumentId "abc" adds 11 + 3 = 14,
		/// and Tags ["a", "bc"] adds 11 + 4 + 5 = 20, giving 193 if nothing else is set.
		/// </summary>
		public int GetApproximateJsonByteCount()
		{
			int byteCount = 59 + // SyncItem properties
				+100; // guid has at least 100 bytes?
			if (DocumentId != null)
				byteCount += 11 + DocumentId.Length;
			if (ResourceId != null)
				byteCount += 16 + ResourceId.Length;
			if (StartPosition != null)
				byteCount += 19 + StartPosition.Length;
			if (EndPosition != null)
				byteCount += 17 + EndPosition.Length;
			if (UserTitle != null)
				byteCount += 15 + UserTitle.Length;
			if (Content != null)
				byteCount += 13 + Content.Length;
			if (Notes != null)
				byteCount += 11 + Notes.Length;
			if (Tags != null)
			{
				byteCount += 11;
				byteCount += Tags.Sum(tag => 3 + tag.Length);
			}

			return byteCount;
		}
	}

	public static class ClippingsItemRevisionDataUtility
	{
		/// <summary>
		/// Extension that pairs the record's Id and Revision into a ClippingsItemRevisionId; a null
		/// data argument throws NullReferenceException on the first property read.
		/// </summary>
		public static ClippingsItemRevisionId GetRevisionId(this ClippingsItemRevisionData data)
		{
			return new ClippingsItemRevisionId
			{
				Id = data.Id,
				Revision = data.Revision,
			};
		}
	}
}
