/*
 * Describes a saved syntax search sync item that holds a title and its XML text. Ids are Guids
 * written in lowercase without dashes, and ConvertIdToGuid accepts no other spelling. Clone copies
 * both strings through CloneCore and the private constructor.
 */
using System;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.SyntaxSearches
{
    public sealed class SyntaxSearchSyncItem : SyncItem, IHasTitle
    {
        public const string ServiceName = "SyntaxSearches";
        public static readonly long DefaultRankGap = 1000000000;

        public SyntaxSearchSyncItem()
        {
        }
        
        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        [JsonProperty("xml", NullValueHandling = NullValueHandling.Ignore)]
        public string Xml { get; set; }

        public static string ConvertGuidToId(Guid guid)
        {
            return guid.ToLowerNoDashString();
        }

        public static Guid ConvertIdToGuid(string id)
        {
            Guid guid;
            // Parses the id, formats the Guid back and compares the result with the input, so an
            // uppercase or dashed id is rejected even when it parses.
            if (!GuidUtility.TryParse(id, out guid) || id != ConvertGuidToId(guid))
            {
                throw new SyncItemException("ID must be a GUID in the default format.");
            }
            return guid;
        }

        public SyntaxSearchSyncItem Clone()
        {
            return (SyntaxSearchSyncItem)this.CloneCore();
        }

        /// <summary>
        /// Compares title and XML text with ordinal string equality, and items of another type are
        /// never equivalent.
        /// </summary>
        protected override bool IsEquivalentToCore(SyncItem other)
        {
            var item = other as SyntaxSearchSyncItem;
            return item != null &&
                this.Title == item.Title &&
                this.Xml == item.Xml;
        }

        protected override SyncItem CloneCore()
        {
            return new SyntaxSearchSyncItem(this);
        }

        /// <summary>
        /// An empty title is accepted, but the XML must be neither null nor empty.
        /// </summary>
        protected override void ValidateCore()
        {
            if (Title == null)
            {
                throw new SyncItemException("SyntaxSearch must have a title");
            }
            if (Xml.IsNullOrEmpty())
            {
                throw new SyncItemException("SyntaxSearch must have an xml content");
            }
        }

        private SyntaxSearchSyncItem(SyntaxSearchSyncItem source)
            : base(source)
        {
            this.Title = source.Title;
            this.Xml = source.Xml;
        }
    }
}
