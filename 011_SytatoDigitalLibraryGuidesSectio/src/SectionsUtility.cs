/*
 * Builds and registers the guide sections, and picks the reverse interlinear that a section should
 * read. RegisterSections creates one instance of each built-in section from the shared services in
 * a fixed order. It keeps those whose HasRequiredResources check passes against the catalog's
 * available resource types and registers them with the guide library in that order.
 * CreateWebSections registers a section for each Bible-reference web resource and adds a uniquely
 * named copy to the passage guide template. OpenSectionReverseInterlinear finds a reverse
 * interlinear for a source resource and language, and otherwise falls back to the preferred one
 * from the resource lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.DigitalLibrary.Utility;
using Sytato.Utility;
using Sytato.Utility.Globalization;
using Sytato.Utility.Net;
using Sytato.Utility.Logging;
using Sytato.Utility.Threading;
using Sytato.DigitalLibrary.ViewModels;
using Sytato.DigitalLibrary.ViewModels.ResourceList;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    public static class SectionsUtility
    {
		private static readonly Logger Log = LogManager.GetLogger("SectionsUtility");

		public static void RegisterSections(IDigitalLibraryServices services, GuideLibrary guideLibrary, ResourceListProviderManager managerResourceLists, ResourceListServices servicesResourceLists)
		{
			// The timed guard wraps the whole build, filter and register sequence and is disposed
			// when that sequence ends.
			using (var guard = LogUtility.TimedInfo(Log, "Registering sections"))
			{
				// One GuideServices wrapper is shared by the sections that take it. The three
				// CommentariesSection entries below reuse one class under different names:
				// Apparatus and Commentaries fill the first type list and leave the second empty,
				// while Visualizations does the reverse.
				var guideServices = new GuideServices(services);
				// don't forget to register sections in the correct order
				var sections = new GuideSection[]
				{
					new LectionariesSection(services.ResourceManager, services.ResourceLists, services.LibraryIndex, services.LibraryCatalog, services.KeyLinkManager),
					  
					new CollectionsSection(services.ResourceManager, services.LibraryCatalog, services.LibraryIndex, services.PersonalBookIndex, services.ResourceCollectionManager),
					new GrammarsSection(services.ResourceManager, services.LibraryCatalog, services.LibraryIndex, services.PersonalBookIndex, services.ResourceCollectionManager),
					new TopicsSection(services.ResourceManager, services.KeyLinkManager, services.LibraryCatalog, services.LibraryIndex, services.PersonalBookIndex, services.ResourceLists, services.UserPreferencesManager.UserPreferences),
					new PreachingThemesSection(services.ResourceManager, services.LibraryCatalog, services.ResourceLists, services.UserPreferencesManager.UserPreferences),
					new IllustrationsSection(services.ResourceManager, services.LibraryCatalog, services.LibraryIndex, services.PersonalBookIndex, services.ResourceLists, services.UserPreferencesManager.UserPreferences),
					new DefinitionSection(services.ResourceCollectionManager, services.LibraryCatalog, services.KeyLinkManager),
					new LiteraryTypingSection(services.ResourceManager, services.LibraryCatalog),
					new WordByWordSection(guideServices),
					new VersionComparisonSection(services.ResourceManager, services.VersifiedResourceManager, services.LibraryCatalog, services.LibraryIndex, services.KeyLinkManager, services.ResourceLists, managerResourceLists, servicesResourceLists),
					new BiblicalPeopleSection(services.ResourceManager, services.LibraryCatalog, services.LibraryIndex, services.ResourceLists, services.UserPreferencesManager.UserPreferences),
					new BiblicalPlacesSection(services.ResourceManager, services.LibraryCatalog, services.LibraryIndex, services.ResourceLists, services.UserPreferencesManager.UserPreferences),
					new BiblicalThingsSection(services.ResourceManager, services.LibraryCatalog, services.LibraryIndex, services.ResourceLists, services.UserPreferencesManager.UserPreferences),
					new MediaResourcesSection(services.ResourceManager, services.LibraryCatalog, services.LibraryIndex, services.ResourceLists, services.UserPreferencesManager.UserPreferences),
					new MusicSection(services.ResourceManager, services.LibraryCatalog, services.LibraryIndex, services.ResourceLists, services.UserPreferencesManager.UserPreferences),
					new ImportantWordsSection(services.ResourceManager, services.ResourceLists, services.LibraryCatalog, services.LibraryIndex, services.KeyLinkManager, services.ReverseInterlinearManager, services.RichTextContentExtractor),
					new CrossReferencesSection(services.ResourceManager, services.LibraryCatalog, services.KeyLinkManager, services.ResourceLists),
					new MyContentSection(services.DocumentManager),
					new OriginalLanguageDefinitionSection(guideServices),
					new CommentariesSection(services.ResourceCollectionManager, services.ResourceManager, services.LibraryCatalog, services.KeyLinkManager, services.ResourceLists, "Apparatus", OurResources.GuidePanelApparatusSectionTitle, OurResources.GuidePanelApparatusSectionDescription, OurResources.GuidePanelApparatusSectionTitle, ListUtility.CreateReadOnlyCollection("text.monograph.critical-apparatus.bible"), ListUtility.CreateReadOnlyCollection<string>()),
					new CommentariesSection(services.ResourceCollectionManager, services.ResourceManager, services.LibraryCatalog, services.KeyLinkManager, services.ResourceLists, "Commentaries", OurResources.GuidePanelCommentariesSectionTitle, OurResources.GuidePanelCommentariesSectionDescription, OurResources.GuidePanelCommentariesSectionTitle, ListUtility.CreateReadOnlyCollection("text.monograph.commentary.bible", "text.monograph.notes.bible"), ListUtility.CreateReadOnlyCollection<string>()),
					new CommentariesSection(services.ResourceCollectionManager, services.ResourceManager, services.LibraryCatalog, services.KeyLinkManager, services.ResourceLists, "Visualizations", OurResources.GuidePanelVisualizationsSectionTitle, OurResources.GuidePanelVisualizationsSectionDescription, OurResources.GuidePanelVisualizationsSectionTitle, ListUtility.CreateReadOnlyCollection<string>(), ListUtility.CreateReadOnlyCollection("visualization")),
					new HandoutSection(services.DocumentManager, services.LicenseManager, services.ResourceManager,  services.LibraryIndex, services.LibraryCatalog, services.ResourceLists, services.UserPreferencesManager.UserPreferences),
					new HebrewWordsSection(services.ReverseInterlinearManager, services.LibraryCatalog, guideServices),
					new GreekWordsSection(services.ReverseInterlinearManager, services.LibraryCatalog, guideServices),
					new SeptuagintTranslationSection(services.ReverseInterlinearManager, services.LibraryCatalog, guideServices),
					new OriginalLanguageTranslationSection(services.ReverseInterlinearManager, services.LibraryCatalog, guideServices),
					new GrammaticalRelationshipsSection(services.ResourceManager, services.LibraryCatalog, services.ResourceLists, services.ReverseInterlinearManager, services.TransliterationManager),
					new UsageSummarySection(services.ResourceManager, services.LibraryCatalog, services.ResourceLists, services.ReverseInterlinearManager),
					new TextualSearchesSection(services.ResourceManager, services.ResourceLists, services.LibraryIndex, services.KeyLinkManager, services.LibraryCatalog),
					new ParallelPassagesSection(services.ResourceManager, services.LibraryCatalog, services.KeyLinkManager),
					new PrepositionUsageSection(services.ResourceManager, services.LibraryCatalog, services.ResourceLists, services.ReverseInterlinearManager, services.TransliterationManager, services.UserPreferencesManager.UserPreferences),
				};
				// Available resource types are gathered once into a set and passed to every
				// section's HasRequiredResources check.
				var availableResourceTypes = services.LibraryCatalog.GetAvailableResourceTypes().ToSet();
				// Sections without their required resources are dropped without notice. Where and
				// ToList keep array order, so the remaining sections keep the order listed above.
				var sectionsToRegister = sections.Where(s => s.HasRequiredResources(services.ResourceManager, services.LibraryCatalog, services.ResourceLists, availableResourceTypes, WorkState.None)).ToList();
				// Registration starts only after all checks have run, so an exception thrown by
				// any check leaves no section registered.
				sectionsToRegister.ForEach(guideLibrary.RegisterSection);
			}
		}

		/// <summary>
		/// Only resources whose QueryType is BibleReference become sections; any other query type
		/// is skipped.
		/// </summary>
		public static void CreateWebSections(GuideLibrary guideLibrary, ImageLoader imageLoader, IEnumerable<WebResource> seqWebResources, IHttpWebRequestFactory webRequestFactory)
		{
			// The template is fetched once, and every web section created in the loop is added to
			// this passage guide template.
			GuideTemplate template = guideLibrary.PassageGuideTemplate;

			// setup the web based guide sections
			foreach (WebResource resource in seqWebResources.Where(r => r.QueryType == WebResourceQueryType.BibleReference))
			{
				// Each resource's name, templates, texts and credentials go straight into the
				// section's constructor.
				var section = new WebResourceSection(webRequestFactory, imageLoader, resource.Name, resource.UrlTemplate, resource.XsltUri,
													  resource.Title, resource.Description, resource.UserName, resource.Password);

				// The original is registered with the library under the resource's name.
				guideLibrary.RegisterSection(section);
				// The template receives a copy made with unique-section-name options, not the
				// registered instance itself.
				template.AddSection(section.Copy(GuideSectionXmlOptions.CopyWithUniqueSectionName));
			}						
		}

		/// <summary>
		/// Takes the managers from guideServices and delegates to the overload below.
		/// </summary>
		public static ReverseInterlinearResource OpenSectionReverseInterlinear(string sourceResourceId, LanguageName language, GuideServices guideServices, IWorkState state)
		{
			return OpenSectionReverseInterlinear(sourceResourceId, language, guideServices.ReverseInterlinearManager, guideServices.ResourceManager, guideServices.ResourceLists, state);
		}

		/// <summary>
		/// Tries three steps in order. First, the reverse interlinear associated with the source
		/// resource for this language. Next, the source itself, if it is a known reverse
		/// interlinear covering the language. Last, the resource lists' preferred one for the
		/// language. For example, if the source is itself a reverse interlinear without the
		/// requested language, it is discarded and the preferred one is returned.
		/// </summary>
		public static ReverseInterlinearResource OpenSectionReverseInterlinear(string sourceResourceId, LanguageName language, Sytato.DigitalLibrary.ReverseInterlinearManager reverseInterlinearManager, ResourceManager resourceManager, ResourceLists resourceLists, IWorkState state)
		{
			ReverseInterlinearResource resRi = null;

			// A null or empty source skips both lookups and goes straight to the preferred
			// fallback.
			if (!string.IsNullOrEmpty(sourceResourceId))
			{
				string strRIReference = reverseInterlinearManager.GetAssociatedReverseInterlinearResource(sourceResourceId, language);

				if (!string.IsNullOrEmpty(strRIReference))
				{
					// A null result here falls through to the next step.
					resRi = ResourceManagerUtility.OpenResource<ReverseInterlinearResource>(resourceManager, strRIReference);
				}

				// The source is tried as a reverse interlinear only when the associated lookup
				// produced nothing.
				if ((resRi == null) && reverseInterlinearManager.GetAllReverseInterlinears().Contains(sourceResourceId))
				{
					resRi = ResourceManagerUtility.OpenResource<ReverseInterlinearResource>(resourceManager, sourceResourceId);

					// A resource that lacks the requested original language is discarded, so the
					// fallback below runs.
					if (!resRi.OriginalLanguages.Contains(language))
					{
						resRi = null;
					}
				}
			}

			// A resource found by the first two steps is kept only if its data type is
			// BibleDataType; otherwise it is replaced by the preferred one.
			if (resRi == null || !(resRi.DataType is Sytato.DataTypes.Bible.BibleDataType))
			{
				resRi = resourceLists.OpenPreferredReverseInterlinear(language, state);
			}

			return resRi;
		}
	}
}
