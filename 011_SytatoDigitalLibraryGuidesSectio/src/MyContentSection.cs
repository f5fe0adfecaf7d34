/*
 * Lists the documents that cite the Bible reference a guide is keyed on, leaving out documents
 * indexed from that same guide. OnStartWork runs as a sequence of async steps. It reads the parent
 * guide's key, does the search on the thread pool, and switches back to the sync context to
 * publish IntersectingDocumentIds and HasContent. Copies share the document manager but start with
 * no results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DigitalLibrary.Documents;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    #region public sealed class MyContentSection : GuideSection
    [ObjectiveCVisible]
    public sealed class MyContentSection : GuideSection
    {
        #region public static readonly string IntersectingDocumentIdsProperty
        /// <summary>
        /// The name is taken from the property expression and passed to SetPropertyField, so change
        /// notification uses the same name as the property.
        /// </summary>
        public static readonly string IntersectingDocumentIdsProperty =
                    ExpressionUtility.GetPropertyName<MyContentSection, ReadOnlyCollection<string>>(
                    x => x.IntersectingDocumentIds);
        #endregion

        #region private readonly Sytato.DigitalLibrary.Documents.DocumentManager m_documentManager
        private readonly Sytato.DigitalLibrary.Documents.DocumentManager m_documentManager;
        #endregion

        #region private System.Collections.ObjectModel.ReadOnlyCollection<string> m_collDocumentIds
        private System.Collections.ObjectModel.ReadOnlyCollection<string> m_collDocumentIds;
        #endregion

        public MyContentSection(Sytato.DigitalLibrary.Documents.DocumentManager documentManager)
        {
            m_documentManager = documentManager;
        }

        public override string Name { get => "MyContent"; }

        public override string Title { get => OurResources.MyContentSectionTitle; }

        public override string Description { get => OurResources.MyContentSectionDescription; }

        public override string SortTitle { get => "My Content"; }

        public override GuideKeyKind Kind { get => GuideKeyKind.BibleReference; }

        public override int Version { get => 1; }

        #region public System.Collections.ObjectModel.ReadOnlyCollection<string> IntersectingDocumentIds
        public System.Collections.ObjectModel.ReadOnlyCollection<string> IntersectingDocumentIds
        {
            get { return m_collDocumentIds; }
            private set
            {
                // VerifyAccess runs before the field changes, which is why OnStartWork switches
                // back to the sync context before assigning.
                VerifyAccess();
                SetPropertyField(IntersectingDocumentIdsProperty, value, ref m_collDocumentIds);
            }
        }
        #endregion

        #region protected override GuideSection OnCopy()
        protected override GuideSection OnCopy()
        {
            return new MyContentSection(m_documentManager);
        }
        #endregion

        #region protected override System.Collections.Generic.IEnumerable<Sytato.Utility.Threading.AsyncAction> OnStartWork()
        protected override IEnumerable<AsyncAction> OnStartWork()
        {
            yield return AsyncActions.AllowCancel;

            using (StartWorking())
            {
                // The parent and key are read before the switch to the thread pool. A missing
                // parent or a non-Bible-reference key leaves the list null.
                GuideDocument docParent = Parent as GuideDocument;
                GuideKey guideKey = (docParent == null ? null : docParent.Key);

                ReadOnlyCollection<string> listDocumentIds = null;

                yield return AsyncActions.SwitchToThreadPool;

                if (guideKey is BibleReferenceGuideKey)
                {
                    var brgk = (BibleReferenceGuideKey)guideKey;
                    var strGuideId = docParent.GuideId;
                    // Asks for results 1 through int.MaxValue and uses only the first result's
                    // documents. The filter keeps ids that are not guide-indexed, or that come
                    // from another guide. For example, an id indexed from guide "A" is dropped
                    // when strGuideId is "A".
                    listDocumentIds = m_documentManager
                            .SearchForDocumentsWithReference(brgk.Reference, 1, int.MaxValue, AsyncWorkItem.Current)
                        .First.Documents.Where(id => !GuideManager.IsGuideIndexedDocumentId(id) || GuideManager.ExtractGuideIdFromIndexedDocumentId(id) != strGuideId)
                        .ToList().AsReadOnly();
                }

                yield return AsyncActions.SwitchToSyncContext;

                // A null list becomes an empty collection, so the Count check below never sees
                // null.
                IntersectingDocumentIds = listDocumentIds ?? ListUtility.CreateReadOnlyCollection<string>();

                // The one search already asked for every result, so the section reports that it
                // cannot continue.
                CanContinue = false;
                HasContent = IntersectingDocumentIds.Count > 0;
            }
        }
        #endregion

        /// <summary>
        /// Does nothing, so IntersectingDocumentIds keeps its last value.
        /// </summary>
        protected override void Clear()
        {
        }
    }
    #endregion
}
