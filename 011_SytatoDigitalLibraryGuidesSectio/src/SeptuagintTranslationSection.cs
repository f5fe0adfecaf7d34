/*
 * Provides Septuagint translations of Greek lemmas as a guide section. Unlike the Greek words
 * section, it passes no language to the base and builds its source from the library index. The
 * index is kept in a field so that Clear can reset the base and then swap in a new source over the
 * same index.
 */
using System;
using System.Collections.Generic;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Utility;
using Sytato.Utility;
using Sytato.Utility.Threading;
using Sytato.Utility.ViewModels;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	public sealed class SeptuagintTranslationSection : TranslationSectionBase
	{
		public SeptuagintTranslationSection(
			ReverseInterlinearManager reverseInterlinearManager,
			LibraryCatalog libraryCatalog,
			GuideServices guideServices)
			: base(reverseInterlinearManager, null, libraryCatalog, guideServices)
		{
			m_libraryIndex = guideServices.LibraryIndex;
			m_source = new SeptuagintTranslationSource(m_libraryIndex);
		}

		public override string Name
		{
			get { return "SeptuagintTranslation"; }
		}

		public override string Title
		{
			get { return OurResources.GuidePanelSeptuagintTranslationSectionTitle; }
		}

		public override string Description
		{
			get { return OurResources.GuidePanelSeptuagintTranslationSectionDescription; }
		}

		public override string SortTitle
		{
			get { return OurResources.GuidePanelSeptuagintTranslationSectionTitle; }
		}

		public override int Version
		{
			get { return 1; }
		}

		public override bool HasRequiredResources(ResourceManager resourceManager, LibraryCatalog libraryCatalog,
			ResourceLists resourceLists, HashSet<string> availableResourceTypes, IWorkState workState)
		{
			// The availability test depends only on the catalog, and the other arguments are not
			// used.
			return SeptuagintTranslationSource.HasRequiredResources(libraryCatalog);
		}

		protected override GuideSection OnCopyCore(
			ReverseInterlinearManager reverseInterlinearManager,
			LibraryCatalog libraryCatalog,
			GuideServices guideServices)
		{
			return new SeptuagintTranslationSection(reverseInterlinearManager, libraryCatalog, guideServices);
		}

		protected override void Clear()
		{
			base.Clear();
			// This runs after base.Clear and replaces the source with a new one over the same
			// index, so anything held by the old source is dropped.
			m_source = new SeptuagintTranslationSource(m_libraryIndex);
		}

		protected override bool OnSupportsKey(WordGuideKey key)
		{
			// A key qualifies only when it has a lemma and its language equals "el", so a Greek
			// key without a lemma, or a lemma in another language, is refused.
			return ((key.Lemma != null) && (key.Language == s_languageGreek));
		}

		protected override TranslationSectionSourceBase GetTranslationSectionSource()
		{
			return m_source;
		}

		private static readonly LanguageName s_languageGreek = new LanguageName("el");

		LibraryIndex m_libraryIndex;
		SeptuagintTranslationSource m_source;
	}
}
