using System;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;
using Lorvinix.Sync;
using Lorvinix.Sync.Patch;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.CodeDocs
{
    /// <summary>
    /// A sync item representing a Code document and the data the document keeps track of.
    /// </summary>
    /// <remarks>The ServiceName attribute is required to make a sync item into a syncable document.</remarks>
    public sealed class CodeDocumentSyncItem : JsonPatchableSyncItem<CodeDocumentSyncItem>, IHasTitle, IHasGroup
    {
        /// <summary>
        /// The name of the service that validates sync item data and makes the sync item available within the application.
        /// </summary>
        public const string ServiceName = "CodeDocs";

        /// <summary>
        /// Empty constructor for serialization purposes.
        /// </summary>
        public CodeDocumentSyncItem()
        {
        }

        /// <summary>
        /// Title of the code document.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Array of code lines.
        /// </summary>
        public ReadOnlyCollection<string> Code { get; set; }

        /// <summary>
        /// The id of the collection this document is in.
        /// </summary>
        [JsonIgnore]
        public string GroupId { get; set; }

        /// <inheritdoc />
        public new CodeDocumentSyncItem Clone()
        {
            return (CodeDocumentSyncItem) CloneCore();
        }

        /// <summary>
        /// Converts a code document sync id returned from <see cref="ConvertIdToString"/> to a <see cref="Guid"/>.
        /// </summary>
        /// <param name="documentId">The sync item id of a code document.</param>
        /// <returns>The <see cref="Guid"/> that the sync id represents.</returns>
        public static Guid ConvertIdToGuid(string documentId)
        {
            return DocumentSyncUtility.ConvertDocumentIdToGuid(documentId);
        }

        /// <summary>
        /// Converts a <see cref="Guid"/> to the equivalent sync id.
        /// </summary>
        /// <param name="guid">The <see cref="Guid"/> to convert.</param>
        /// <returns>The sync id equivalent to the <see cref="Guid"/>.</returns>
        public static string ConvertGuidToId(Guid guid)
        {
            return DocumentSyncUtility.ConvertGuidToDocumentId("Code", guid);
        }

        /// <summary>
        /// Converts a <see cref="Guid"/> into a string to be used as a code document sync id
        /// </summary>
        /// <param name="id">The <see cref="Guid"/> to convert</param>
        /// <returns>A string to use as an code document sync item's id</returns>
        public static string ConvertIdToString(Guid id)
        {
            return DocumentSyncUtility.ConvertGuidToDocumentId("Code", id);
        }

        #region SyncItem Overrides

        /// <summary>
        /// Provides an implementation for determining whether a <see cref="CodeDocumentSyncItem"/>
        /// is equivalent to another <see cref="CodeDocumentSyncItem"/>
        /// </summary>
        /// <param name="other">The <see cref="CodeDocumentSyncItem"/> to compare this instance with</param>
        /// <returns><c>true</c> if the instances are equivalent to each other, <c>false</c> otherwise</returns>
        /// <remarks>A <see cref="CodeDocumentSyncItem"/> is equivalent to another provided that
        /// all of the base <see cref="SyncItem"/> properties are equal, and 
        /// all <see cref="CodeDocumentSyncItem"/> specific properties are equal.</remarks>
        protected override bool IsEquivalentToCore(SyncItem other)
        {
            // Calls the patchable base first so its state must also match; unlike the other items
            // here, this one does not skip base comparison.
            if (base.IsEquivalentToCore(other) == false)
            {
                return false;
            }

            var otherProject = other as CodeDocumentSyncItem;

            return otherProject != null
                && otherProject.Title == Title
                && EnumerableUtility.AreEqual(otherProject.Code, Code)
                && otherProject.GroupId == GroupId;
        }

        /// <summary>
        /// Provides a virtual method to clone the sync item but return a <see cref="SyncItem"/>
        /// </summary>
        /// <returns>The cloned <see cref="SyncItem"/></returns>
        protected override SyncItem CloneCore()
        {
            return new CodeDocumentSyncItem(this);
        }

        /// <inheritdoc />
        protected override void ValidateCore()
        {
            // Rejects ids that parse to a Guid but are not in the exact canonical form
            // ConvertIdToString produces, so each document has one id string.
            if ( ConvertIdToString(ConvertIdToGuid(Id)) != Id )
            {
                throw new SyncItemException("Id does not round-trip.");
            }
            // When a patch is present the item may hold only partial data, so Title and Code are
            // required only for a full document.
            if (Patch == null)
            {
                if (Title == null)
                {
                    throw new SyncItemException("Title cannot be null.");
                }
                if (Code == null)
                {
                    throw new SyncItemException("Code cannot be null.");
                }
            }
        }

        /// <summary>
        /// A private copy constructor for implementation of the <see cref="ICloneable{CodeDocumentSyncItem}"/> interface
        /// </summary>
        /// <param name="item">The <see cref="CodeDocumentSyncItem"/> to clone</param>
        private CodeDocumentSyncItem(CodeDocumentSyncItem item)
            : base(item)
        {
            Title = item.Title;
            // The read-only Code collection is shared rather than copied.
            Code = item.Code;
            GroupId = item.GroupId;
        }
        
        #endregion
    }
}
