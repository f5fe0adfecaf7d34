/*
 * Builds the Bible-handout guide section for one Bible reference: a fresh handout draft plus the
 * saved handouts already tied to that reference. OnStartWork hands DoWork to the async runner.
 * DoWork reads the section's services on the calling thread, switches to the thread pool to gather
 * handout items and open the saved handout documents, then switches back to the sync context to
 * publish Handouts, NewHandout and HasContent. Reads of the two properties go through
 * VerifyAccess, and writes go through SetPropertyField under names taken from lambdas.
 * WordModelData is a separate read-only holder of lemma, word number, gloss, transliteration and
 * pronunciation.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using Sytato.DigitalLibrary.Documents;
using Sytato.Utility;
using Sytato.DigitalLibrary.Documents.Handout;
using Sytato.DigitalLibrary.Utility;
using Sytato.Utility.Preferences;
using Sytato.Utility.Threading;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes;
using Sytato.DataTypes.Specific;
using Sytato.Utility.Diagnostics;
using Sytato.Utility.Serialization;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.RichText;
#endregion

namespace Sytato.DigitalLibrary.Guides.Sections
{
   public sealed class HandoutSection : GuideSection
   {
      #region Construction
      /// <summary>
      /// Only stores the services; no work starts here. OnCopy passes these same instances on, so
      /// copies share them.
      /// </summary>
      public HandoutSection(DocumentManager dm, LicenseManager licenseManager, ResourceManager resourceManager, LibraryIndex libraryIndex,
         LibraryCatalog libraryCatalog, ResourceLists resourceLists, PreferencesSource userPreferences)
      {
         m_dm = dm;
         m_licenseManager = licenseManager;
         m_resourceManager = resourceManager;
         m_libraryIndex = libraryIndex;
         m_libraryCatalog = libraryCatalog;
         m_resourceLists = resourceLists;
         m_userPreferences = userPreferences;
      }
      #endregion
      #region Work
      /// <summary>
      /// Does nothing, so Handouts and NewHandout keep their earlier values until the next DoWork
      /// run overwrites them.
      /// </summary>
      protected override void Clear()
      {
      }

      protected override IEnumerable<AsyncAction> OnStartWork()
      {
         return DoWork(this);
      }

      /// <summary>
      /// The runner executes each yielded AsyncAction before resuming the iterator. Code before the
      /// first yield runs on the calling thread, which is why the section's fields and Dispatcher
      /// are copied into locals there.
      /// </summary>
      private static IEnumerable<AsyncAction> DoWork(HandoutSection section)
      {
         // The value from StartWorking stays alive across both thread switches and is disposed
         // only when the iterator finishes or is disposed early.
         using (section.StartWorking())
         {
            DocumentManager dm = section.m_dm;
            // Assumes the section's Key is a BibleReferenceGuideKey; any other key type throws
            // InvalidCastException here.
            BibleReferenceGuideKey keyBible = (BibleReferenceGuideKey)section.Key;
            LicenseManager licenseManager = section.m_licenseManager;
            ResourceManager resourceManager = section.m_resourceManager;
            LibraryCatalog libraryCatalog = section.m_libraryCatalog;
            LibraryIndex libraryIndex = section.m_libraryIndex;
            ResourceLists resourceLists = section.m_resourceLists;
            PreferencesSource userPreferences = section.m_userPreferences;
            Dispatcher dispatcher = section.Dispatcher;

            // From here until SwitchToSyncContext the code runs off the owning thread, so it must
            // not read Handouts or NewHandout, whose getters call VerifyAccess.
            yield return AsyncActions.SwitchToThreadPool;

            // The captured dispatcher and the current work item are passed on, because this code
            // is no longer running on the dispatcher thread.
            ReadOnlyCollection<HandoutItem> collHandoutItems = HandoutItemUtility.GetHandoutItems(keyBible.Reference, licenseManager, resourceManager, libraryCatalog,
               libraryIndex, dm, resourceLists, userPreferences, dispatcher, AsyncWorkItem.Current);
         
            // The draft's title is the reference rendered in full style for the current culture.
            // It is dated today, uses default print settings, and lists only this one reference.
            HandoutData handoutNew = new HandoutData(null, DataTypeUtility.RenderCurrentCulture(keyBible.Reference, DataTypeRenderStyle.Full), null, null,
               DateTime.Today, collHandoutItems, HandoutPrintSettings.Default, new BibleReference[] { keyBible.Reference });


            List<HandoutData> listHandouts = new List<HandoutData>();
            // Each matching document is opened, its data is read, and it is disposed by the using
            // block before the next one is opened.
            ReadOnlyCollection<DocumentInfo> collHandouts = dm.GetDocuments(HandoutDocument.DocumentKind, keyBible.Reference);
            foreach (DocumentInfo info in collHandouts)
            {
               using (HandoutDocument doc = (HandoutDocument)info.Open())
               {
                  // Documents whose Open returns null are skipped, so listHandouts can be shorter
                  // than collHandouts.
                  if (doc != null)
                     listHandouts.Add(doc.GetData());
               }
            }

            // Back on the owning context, the properties are set in order: Handouts, then
            // NewHandout, with HasContent last so it becomes true only after both are filled.
            yield return AsyncActions.SwitchToSyncContext;
            section.Handouts = listHandouts.AsReadOnly();
            section.NewHandout = handoutNew;

            section.HasContent = true;
         }
      }
      #endregion

      #region Handouts property
      /// <summary>
      /// Taking the name from a lambda keeps the string in step with the property if it is renamed.
      /// </summary>
      public static readonly string HandoutsProperty = ExpressionUtility.GetPropertyName((HandoutSection x) => x.Handouts);
      public ReadOnlyCollection<HandoutData> Handouts
      {
         get
         {
            // VerifyAccess keeps reads on the section's owning thread.
            VerifyAccess();
            return (m_collHandouts);
         }
         set
         {
            SetPropertyField(HandoutSection.HandoutsProperty, value, ref m_collHandouts);
         }
      }
      #endregion
      #region NewHandout property
      public static readonly string NewHandoutProperty = ExpressionUtility.GetPropertyName((HandoutSection x) => x.NewHandout);
      public HandoutData NewHandout
      {
         get
         {
            VerifyAccess();
            return (m_handoutNew);
         }
         set
         {
            SetPropertyField(HandoutSection.NewHandoutProperty, value, ref m_handoutNew);
         }
      }
      #endregion

      #region Member variables
      private readonly DocumentManager m_dm;
      private readonly LicenseManager m_licenseManager;
      private readonly ResourceManager m_resourceManager;
      private readonly LibraryIndex m_libraryIndex;
      private readonly LibraryCatalog m_libraryCatalog;
      private readonly ResourceLists m_resourceLists;
      private readonly PreferencesSource m_userPreferences;

      private ReadOnlyCollection<HandoutData> m_collHandouts;
      private HandoutData m_handoutNew;
      #endregion


      /// <summary>
      /// A fixed identifier; unlike Title and Description, it does not come from OurResources.
      /// </summary>
      public override string Name
      {
         get { return "Handout"; }
      }

      public override string Title
      {
         get { return OurResources.GuidePanelHandoutSectionTitle; }
      }

      public override string Description
      {
         get { return OurResources.GuidePanelHandoutSectionDescription; }
      }

      public override string SortTitle
      {
         get { return OurResources.GuidePanelHandoutSectionTitle; }
      }


      /// <summary>
      /// The copy gets the same services but none of the loaded handouts; it must run its own work
      /// to fill them.
      /// </summary>
      protected override GuideSection OnCopy()
      {
         return (new HandoutSection(m_dm, m_licenseManager, m_resourceManager, m_libraryIndex, m_libraryCatalog, m_resourceLists, m_userPreferences));
      }

      public override GuideKeyKind Kind
      {
         get { return GuideKeyKind.BibleHandout; }
      }


      public override int Version
      {
         get { return 1; }
      }

      /// <summary>
      /// Export writes only a heading and the notes, and only when Notes is non-empty; otherwise it
      /// returns an empty list. The handouts themselves are never exported.
      /// </summary>
      protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
      {
         List<RichTextElement> element = new List<RichTextElement>();
         if (!Notes.IsNullOrEmpty())
         {
            element.AddRange(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));
            element.AddRange(GuideSectionExportUtility.CreateNotesSection(Notes));
         }
         return (element);
      }
   }

   #region Helper structures
   /// <summary>
   /// Immutable after construction. The constructor stores every argument as given, with no checks,
   /// so any of them may be null.
   /// </summary>
   internal sealed class WordModelData
   {
      public WordModelData(LemmaReference dtrLemma, StringReference dtrWordNumber, string strGloss, 
         ReadOnlyCollection<RichTextElement> collTransliteration, Sytato.DigitalLibrary.Resources.Pronunciations.Pronunciation pronunciation)
      {
         m_dtrLemma = dtrLemma;
         m_dtrWordNumber = dtrWordNumber;
         m_strGloss = strGloss;
         m_collTransliteration = collTransliteration;
         m_pronunciation = pronunciation;
      }

      public LemmaReference Lemma
      {
         get { return (m_dtrLemma); }
      }

      public StringReference WordNumber
      {
         get { return (m_dtrWordNumber); }
      }

      public string Gloss
      {
         get { return (m_strGloss); }
      }

      public ReadOnlyCollection<RichTextElement> Transliteration
      {
         get { return (m_collTransliteration); }
      }

      public Sytato.DigitalLibrary.Resources.Pronunciations.Pronunciation Pronunciation
      {
         get { return (m_pronunciation); }
      }

      private readonly LemmaReference m_dtrLemma;
      private readonly StringReference m_dtrWordNumber;
      private readonly string m_strGloss;
      private readonly ReadOnlyCollection<RichTextElement> m_collTransliteration;
      private readonly Sytato.DigitalLibrary.Resources.Pronunciations.Pronunciation m_pronunciation;
   } 
   #endregion
}
