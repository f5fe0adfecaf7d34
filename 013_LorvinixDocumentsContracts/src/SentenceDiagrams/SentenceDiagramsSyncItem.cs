/*
 * Represents a sentence diagram as a sync item with a title and an XML payload, and overrides the
 * SyncItem hooks for cloning, equivalence and validation. IDs must be GUIDs in exactly the text
 * form produced by ConvertGuidToId, and ConvertIdToGuid enforces this with a round trip.
 * Validation requires both Title and Xml to be non-empty. Merging starts from a clone of the newer
 * item and then resolves each property separately.
 */
#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
using System;
using Sytato.Utility;
using Lorvinix.Sync;

namespace Lorvinix.Documents.Contracts.SentenceDiagrams
{
    public sealed class SentenceDiagramsSyncItem : SyncItem, IHasTitle
    {
        public const string ServiceName = "SentenceDiagrams";
        
        public SentenceDiagramsSyncItem() { }

        [Newtonsoft.Json.JsonPropertyAttribute("title", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Title { get; set; }
    
        [Newtonsoft.Json.JsonPropertyAttribute("xml", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Xml { get; set; }

        public static System.Guid ConvertIdToGuid(string id)
        {
            System.Guid result;
            // Parsing alone is not enough. The parsed GUID is formatted again with ConvertGuidToId
            // and must equal the input exactly, so any other textual form of the same GUID throws
            // SyncItemException.
            if (!GuidUtility.TryParse(id, out result) || id != SentenceDiagramsSyncItem.ConvertGuidToId(result))
                throw new SyncItemException("ID must be a GUID in the default format.");
            return result;
        }

        public static string ConvertGuidToId(System.Guid guid)
        {
            return guid.ToLowerNoDashString();
        }

        public SentenceDiagramsSyncItem Clone()
        {
            return (SentenceDiagramsSyncItem)CloneCore();
        }

        /// <summary>
        /// Returns whether the other SyncItem is equivalent to this item.
        /// </summary>
        protected override bool IsEquivalentToCore(SyncItem other)
        {
            var x = other as SentenceDiagramsSyncItem;
            // Only Title and Xml are compared here, and a non-matching type is never equivalent.
            return x != null && Title == x.Title && Xml == x.Xml;
        }

        protected override SyncItem CloneCore()
        {
            return new SentenceDiagramsSyncItem(this);
        }

        protected override void ValidateCore()
        {
            // This call is made only for its exception on a bad ID; the returned GUID is
            // discarded.
            ConvertIdToGuid(Id);

            if (StringUtility.IsNullOrEmpty(Title)) throw new SyncItemException("Title must not be null or empty");
            if (StringUtility.IsNullOrEmpty(Xml)) throw new SyncItemException("Xml must not be null or empty");
        }

        /// <summary>
        /// Copy constructor used by CloneCore; the base constructor copies the SyncItem state, and
        /// the two strings are assigned by reference.
        /// </summary>
        private SentenceDiagramsSyncItem(SentenceDiagramsSyncItem item)
            : base(item)
        {
            Title = item.Title;
            Xml = item.Xml;
        }

        public static SentenceDiagramsSyncItem MergeChanges(MergeTriple<SentenceDiagramsSyncItem> mergeTriple)
        {
            SentenceDiagramsSyncItem mergeResult = mergeTriple.Newer.Clone();
            // Property-based changes are compared, with newer changes as the default
            mergeResult.Title = mergeTriple.MergeProperty<string>(x => x.Title);
            // Title and Xml each go through their own MergeProperty call rather than being merged
            // together as one pair value, so each property is resolved on its own.
            mergeResult.Xml = mergeTriple.MergeProperty<string>(x => x.Xml);
            return mergeResult;
        }
    }
}
