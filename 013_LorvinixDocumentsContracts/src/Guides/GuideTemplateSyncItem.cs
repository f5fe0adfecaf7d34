using System;
using Sytato.Utility;
using Sytato.Utility.Json;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.Guides
{
    /// <summary>
    /// Guide template stored as XML; the title lives inside the XML.
    /// </summary>
    public sealed class GuideTemplateSyncItem : SyncItem, IHasTitle
    {
        public const string ServiceName = "GuideTemplates";

        [JsonProperty("xml", NullValueHandling = NullValueHandling.Ignore)]
        public string Xml { get; set; }


        public GuideTemplateSyncItem()
        {
        }


        [JsonIgnore]
        public string Title
        {
            // The title is not stored on its own; reading parses Xml and writing rebuilds all of
            // Xml.
            get { return TemplateXmlUtility.GetTitleFromXml(Xml); }
            set { Xml = TemplateXmlUtility.GenerateXmlWithNewTitle(Xml, value); }
        }


        public GuideTemplateSyncItem Clone()
        {
            return (GuideTemplateSyncItem)CloneCore();
        }

        /// <summary>
        /// "D" gives lowercase hex with dashes, the only id form that round-trips through
        /// TryConvertIdToGuid.
        /// </summary>
        public static string ConvertGuidToId(Guid guid)
        {
            return guid.ToString("D");
        }


        // Throws for an id that is not a GUID in the lower with dash format.
        public static Guid ConvertIdToGuid(string id)
        {
            Guid? result = TryConvertIdToGuid(id);
            if (result == null)
            {
                throw new SyncItemException("ID must be a GUID in the lower with dash format.");
            }
            return result.Value;
        }


        // Returning null is equal to throwing when ConvertIdToGuid is called.
        public static Guid? TryConvertIdToGuid(string id)
        {
            Guid guid;
            // Parses, then formats back and compares, so uppercase, braces or the no-dash form are
            // rejected even when they parse.
            if (!GuidUtility.TryParse(id, out guid) || id != ConvertGuidToId(guid))
            {
                return null;
            }

            return guid;
        }

        protected override bool IsEquivalentToCore(SyncItem other)
        {
            var otherGuide = other as GuideTemplateSyncItem;

            return otherGuide != null && otherGuide.Xml == Xml;
        }


        // This should return a copy of the item.  Call the copy constructor. This is to ensure that items are
        // passed by value and not accidentally modified.
        protected override SyncItem CloneCore()
        {
            return new GuideTemplateSyncItem(this);
        }


        protected override void ValidateCore()
        {
            // If this throws, then the syncItem's id is invalid.
            // Implicitly, id cannot be empty, since an empty string is not a guid.
            ConvertIdToGuid(Id);

            if (StringUtility.IsNullOrEmpty(Xml))
            {
                throw new SyncItemException("Xml cannot be null or empty.");
            }
        }


        private GuideTemplateSyncItem(GuideTemplateSyncItem item)
            : base(item)
        {
            Xml = item.Xml;
        }


        public static GuideTemplateSyncItem MergeChanges(MergeTriple<GuideTemplateSyncItem> mergeTriple)
        {
            // Starts from Newer so base SyncItem fields come from it; only Xml is merged three
            // ways.
            GuideTemplateSyncItem mergedGuideSyncItem = mergeTriple.Newer.Clone();

            mergedGuideSyncItem.Xml = mergeTriple.MergeProperty(x => x.Xml);

            return mergedGuideSyncItem;
        }
    }
}
