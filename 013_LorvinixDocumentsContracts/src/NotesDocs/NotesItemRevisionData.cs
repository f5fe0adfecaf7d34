/*
 * Holds one revision of a notes item as a JSON contract: id and revision GUIDs, a document id, the
 * attachment properties, text, styling, dates and import data. Clone and IsEquivalentTo each list
 * every property, so a new property must be added to both to be copied and compared. Validate
 * checks that the set of attachment properties matches Kind. GetApproximateJsonByteCount estimates
 * the serialized size from the properties that would be written.
 */
using System;
using System.ComponentModel;
using Sytato.Utility;
using Sytato.Utility.Json;
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.NotesDocs
{
    public sealed class NotesItemRevisionData : IHasEquivalence<NotesItemRevisionData>
    {
        /// <summary>
        /// Set once by the static constructor when the type is first used; as a static readonly
        /// field it cannot be reassigned afterwards.
        /// </summary>
        public static readonly Guid NotesItemRevisionImportNamespace;


        static NotesItemRevisionData()
        {
            NotesItemRevisionImportNamespace = new Guid("BD39FB8F-1357-46A8-BA7F-8A9216177CB1");
        }


        public NotesItemRevisionData()
        {
        }


        /// <summary>
        /// Serialized through GuidLowerNoDashJsonConverter. Guid.Empty is the default, so an empty
        /// id is omitted.
        /// </summary>
        [JsonConverter(typeof(GuidLowerNoDashJsonConverter))]
        [JsonProperty("id", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Guid Id { get; set; }

        [JsonConverter(typeof(GuidLowerNoDashJsonConverter))]
        [JsonProperty("rev", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Guid Revision { get; set; }

        [JsonProperty("docId", NullValueHandling = NullValueHandling.Ignore)]
        public string DocumentId { get; set; }

        /// <summary>
        /// Kind decides which attachment properties Validate requires. None is the declared
        /// default, so a None value is not written.
        /// </summary>
        [DefaultValue(NotesItemKind.None)]
        [JsonProperty("kind", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public NotesItemKind Kind { get; set; }

        [JsonProperty("resourceId", NullValueHandling = NullValueHandling.Ignore)]
        public string ResourceId { get; set; }

        [JsonProperty("textRange", NullValueHandling = NullValueHandling.Ignore)]
        public string TextRange { get; set; }

        [JsonProperty("dataTypeName", NullValueHandling = NullValueHandling.Ignore)]
        public string DataTypeName { get; set; }

        [JsonProperty("reference", NullValueHandling = NullValueHandling.Ignore)]
        public string DataTypeReference { get; set; }

        [JsonProperty("headword", NullValueHandling = NullValueHandling.Ignore)]
        public string Headword { get; set; }

        [JsonProperty("headwordLanguage", NullValueHandling = NullValueHandling.Ignore)]
        public string HeadwordLanguage { get; set; }

        [JsonProperty("userTitle", NullValueHandling = NullValueHandling.Ignore)]
        public string UserTitle{ get; set; }

        [JsonProperty("content", NullValueHandling = NullValueHandling.Ignore)]
        public string Content { get; set; }

        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
        public Color32? Color { get; set; }

        /// <summary>
        /// Highlight is the declared default and is not written. Because only Ignore, not Populate,
        /// is set, a missing key on deserialization leaves the property at its initial value.
        /// </summary>
        [JsonProperty("markupKind", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(NotesItemMarkupKind.Highlight)]
        public NotesItemMarkupKind MarkupKind { get; set; }

        [JsonProperty("markupStyle", NullValueHandling = NullValueHandling.Ignore)]
        public string MarkupStyleName { get; set; }

        /// <summary>
        /// DateTimeOffset is not nullable, so NullValueHandling never applies and the date is
        /// always written through IsoDateTimeOffsetJsonConverter.
        /// </summary>
        [JsonProperty("created", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
        public DateTimeOffset CreatedDate { get; set; }

        [JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
        [JsonProperty("modified", NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset ModifiedDate { get; set; }

        [JsonProperty("importId", NullValueHandling = NullValueHandling.Ignore)]
        public string ImportId { get; set; }

        /// <summary>
        /// A Level of 0 is omitted from the JSON.
        /// </summary>
        [JsonProperty("level", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0)]
        public int Level { get; set; }

        [JsonProperty("indicatorKind", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(NotesItemIndicatorKind.Box)]
        public NotesItemIndicatorKind IndicatorKind { get; set; }


        /// <summary>
        /// Every property is a string, Guid, enum, int, DateTimeOffset or nullable Color32 struct,
        /// so this member-by-member copy shares no mutable state with the source.
        /// </summary>
        public NotesItemRevisionData Clone()
        {
            return new NotesItemRevisionData
                   {
                       Id = Id,
                       Revision = Revision,
                       DocumentId = DocumentId,
                       Kind = Kind,
                       ResourceId = ResourceId,
                       TextRange = TextRange,
                       DataTypeName = DataTypeName,
                       DataTypeReference = DataTypeReference,
                       Headword = Headword,
                       HeadwordLanguage = HeadwordLanguage,
                       UserTitle = UserTitle,
                       Content = Content,
                       Color = Color,
                       MarkupKind = MarkupKind,
                       MarkupStyleName = MarkupStyleName,
                       CreatedDate = CreatedDate,
                       ModifiedDate = ModifiedDate,
                       ImportId = ImportId,
                       Level = Level,
                       IndicatorKind = IndicatorKind
                   };
        }


        /// <summary>
        /// Compares all twenty properties with ==. Strings match ordinally and case-sensitively,
        /// two nulls count as equal, and DateTimeOffset equality compares instants, so the same
        /// moment at different offsets is equal. A null other is never equivalent.
        /// </summary>
        public bool IsEquivalentTo(NotesItemRevisionData other)
        {
            return other != null &&
                   other.Id == Id &&
                   other.Revision == Revision &&
                   other.DocumentId == DocumentId &&
                   other.Kind == Kind &&
                   other.ResourceId == ResourceId &&
                   other.TextRange == TextRange &&
                   other.DataTypeName == DataTypeName &&
                   other.DataTypeReference == DataTypeReference &&
                   other.Headword == Headword &&
                   other.HeadwordLanguage == HeadwordLanguage &&
                   other.UserTitle == UserTitle &&
                   other.Content == Content &&
                   other.Color == Color &&
                   other.MarkupKind == MarkupKind &&
                   other.MarkupStyleName == MarkupStyleName &&
                   other.CreatedDate == CreatedDate &&
                   other.ModifiedDate == ModifiedDate &&
                   other.ImportId == ImportId &&
                   other.Level == Level &&
                   other.IndicatorKind == IndicatorKind;
        }


        public void Validate()
        {
            // A null ResourceId skips this syntax check; the Kind switch below decides whether
            // null is allowed.
            if (ResourceId != null && !ResourceIdUtility.IsLegalId(ResourceId))
            {
                throw new InvalidOperationException(StringUtility.FormatInvariant("Invalid resource id: '{0}'", ResourceId));
            }

            bool legalProperties;
            // Each kind requires its own pair of attachment properties and forbids the other four.
            // For example, a Reference item with ResourceId set fails even when DataTypeName and
            // DataTypeReference are present.
            switch (Kind)
            {
                case NotesItemKind.TextRange:
                    legalProperties = ResourceId != null &&
                                      TextRange != null &&
                                      DataTypeName == null &&
                                      DataTypeReference == null &&
                                      HeadwordLanguage == null &&
                                      Headword == null;
                    break;
                case NotesItemKind.Reference:
                    legalProperties = DataTypeName != null &&
                                      DataTypeReference != null &&
                                      ResourceId == null &&
                                      TextRange == null &&
                                      HeadwordLanguage == null &&
                                      Headword == null;
                    break;
                case NotesItemKind.Headword:
                    legalProperties = Headword != null &&
                                      HeadwordLanguage != null &&
                                      ResourceId == null &&
                                      TextRange == null &&
                                      DataTypeName == null &&
                                      DataTypeReference == null;
                    break;
                // None and Unattached share one rule: all six attachment properties must be null.
                case NotesItemKind.None:
                case NotesItemKind.Unattached:
                    legalProperties = ResourceId == null &&
                                      TextRange == null &&
                                      DataTypeName == null &&
                                      DataTypeReference == null &&
                                      Headword == null &&
                                      HeadwordLanguage == null;
                    break;
                // An enum value with no case here, such as an undefined numeric value, throws with
                // that value in the message instead of reaching the consistency check.
                default:
                    throw new InvalidOperationException(StringUtility.FormatInvariant("Unknown kind: {0}", Kind));
            }

            if (!legalProperties)
            {
                throw new InvalidOperationException(StringUtility.FormatInvariant("The object's state is not consistent with its kind: {0}", Kind));
            }
        }


        /// <summary>
        /// Starts from 159 and adds, for each property that would be written, a fixed amount for
        /// its key plus the value's length for most strings. For example, Content "hello" alone
        /// gives 159 + 4 + 9 + 5 = 177. Id, Revision, CreatedDate and ModifiedDate add nothing
        /// beyond the start. Lengths are counted in UTF-16 chars, so the result is an estimate.
        /// </summary>
        public int GetApproximateJsonByteCount()
        {
            int approximateJsonSize = 159;

            if (DocumentId != null)
            {
                approximateJsonSize += 4 + "docId\"\"".Length + DocumentId.Length;
            }

            if (Kind != NotesItemKind.None) // NotesItemKind.None is the default.
            {
                // Any Kind other than None adds a fixed 13 + 4 + 3 = 20.
                approximateJsonSize += 13 + "kind".Length + 3;
            }

            if (ResourceId != null)
            {
                approximateJsonSize += 4 + "resourceId\"\"".Length + ResourceId.Length;
            }

            if (TextRange != null)
            {
                approximateJsonSize += 4 + "textRange\"\"".Length + TextRange.Length;
            }

            if (DataTypeName != null)
            {
                approximateJsonSize += 4 + "dataTypeName\"\"".Length + DataTypeName.Length;
            }

            if (DataTypeReference != null)
            {
                approximateJsonSize += 4 + "reference\"\"".Length + DataTypeReference.Length;
            }

            if (Headword != null)
            {
                approximateJsonSize += 4 + "headword\"\"".Length + Headword.Length;
            }

            if (HeadwordLanguage != null)
            {
                // Adds a fixed 9 + 18 = 27 regardless of the value's length, unlike the other
                // strings.
                approximateJsonSize += 9 + "headwordLanguage\"\"".Length;
            }

            if (UserTitle != null)
            {
                approximateJsonSize += 4 + "userTitle\"\"".Length + UserTitle.Length;
            }

            if (Content != null)
            {
                approximateJsonSize += 4 + "content\"\"".Length + Content.Length;
            }

            if (Color != null)
            {
                // A non-null Color adds a fixed 13 + 7 = 20.
                approximateJsonSize += 13 + "color\"\"".Length;
            }

            if (MarkupKind != NotesItemMarkupKind.Highlight) // NotesItemMarkupKind.Highlight is the default.
            {
                // Any MarkupKind other than Highlight adds a fixed 8 + 10 + 13 = 31.
                approximateJsonSize += 8 + "markupKind".Length + "userUnderline".Length;
            }

            if (MarkupStyleName != null)
            {
                approximateJsonSize += 4 + "markupStyle\"\"".Length + MarkupStyleName.Length;
            }

            if (ImportId != null)
            {
                approximateJsonSize += 4 + "importId\"\"".Length + ImportId.Length;
            }

            if (Level != 0)
            {
                // A nonzero Level adds a fixed 5 + 7 = 12.
                approximateJsonSize += 5 + "level\"\"".Length;
            }

            if (IndicatorKind != NotesItemIndicatorKind.Box) // NotesItemIndicatorKind.Box is the default.
            {
                // Any IndicatorKind other than Box adds a fixed 6 + 15 + 9 = 30.
                approximateJsonSize += 6 + "indicatorKind\"\"".Length + "underline".Length;
            }

            return approximateJsonSize;
        }
    }
}
