/*
 * Sets up a translation guide section for Hebrew words. It passes the base class a Hebrew language
 * name and builds one translation source from that language, which the base class gets back
 * through GetTranslationSectionSource. The section reports word keys, has settings, can appear
 * more than once per template, and accepts only word keys that carry a word.
 */
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Utility;
using Sytato.Globalization;
using Sytato.Utility;
using Sytato.DigitalLibrary.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	public sealed class HebrewWordsSection : TranslationSectionBase
	{
		public HebrewWordsSection(ReverseInterlinearManager reverseInterlinearManager, LibraryCatalog libraryCatalog, GuideServices guideServices) :
			base(reverseInterlinearManager, new LanguageName("he"), libraryCatalog, guideServices)
		{
			// The base constructor runs before this body, so m_language is already available here.
			m_source = new TranslationSectionSource(m_language.Value);
		}

		public override string Name
		{
			get { return "HebrewWords"; }
		}

		public override string Title
		{
			get { return OurResources.GuidePanelHebrewWordsSectionTitle; }
		}

		public override string Description
		{
			get { return OurResources.GuidePanelHebrewWordsSectionDescription; }
		}

		public override string SortTitle
		{
			get { return OurResources.GuidePanelHebrewWordsSectionTitle; }
		}

		public override GuideKeyKind Kind
		{
			get { return GuideKeyKind.Word; }
		}

		public override int Version
		{
			get { return 1; }
		}

		public override bool HasSettings
		{
			get { return true; }
		}

		public override bool SupportsManyPerTemplate
		{
			get { return true; }
		}

		/// <summary>
		/// The copy gets the same services and builds its own source in its constructor, so no
		/// state from this instance is carried over.
		/// </summary>
		protected override GuideSection OnCopyCore(ReverseInterlinearManager reverseInterlinearManager, LibraryCatalog libraryCatalog, GuideServices guideServices)
		{
			return new HebrewWordsSection(reverseInterlinearManager, libraryCatalog, guideServices);
		}
		/// <summary>
		/// A word key whose Word is null is rejected.
		/// </summary>
		protected override bool OnSupportsKey(WordGuideKey key)
		{
			return key.Word != null;
		}

		protected override TranslationSectionSourceBase GetTranslationSectionSource()
		{
			return m_source;
		}

		private readonly TranslationSectionSource m_source;
	}
}
