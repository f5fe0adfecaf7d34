/*
 * Shows translation data for Greek words by passing the Greek language name to
 * TranslationSectionBase and giving the base a TranslationSectionSource built for that language.
 * The base class drives the work and calls back into OnSupportsKey, GetTranslationSectionSource
 * and OnCopyCore, while this class only fixes the section's identity, key kind and source.
 */
using System;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary;
using Sytato.Utility;
using Sytato.Utility.ViewModels;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	public sealed class GreekWordsSection : TranslationSectionBase
	{
		public GreekWordsSection(
			ReverseInterlinearManager reverseInterlinearManager,
			LibraryCatalog libraryCatalog,
			GuideServices guideServices)
			: base(reverseInterlinearManager, new LanguageName("el"), libraryCatalog, guideServices)
		{
			// The base constructor has already run, so the inherited m_language holds the language
			// passed to it and its Value can seed the source.
			m_source = new TranslationSectionSource(m_language.Value);
		}

		public override string Name
		{
			get { return "GreekWords"; }
		}

		public override string Title
		{
			get { return OurResources.GuidePanelGreekWordsSectionTitle; }
		}

		public override string Description
		{
			get { return OurResources.GuidePanelGreekWordsSectionDescription; }
		}

		public override string SortTitle
		{
			get { return OurResources.GuidePanelGreekWordsSectionTitle; }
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

		protected override GuideSection OnCopyCore(
			ReverseInterlinearManager reverseInterlinearManager,
			LibraryCatalog libraryCatalog,
			GuideServices guideServices)
		{
			// A copy is a fresh section on the supplied services, and its source is rebuilt by the
			// constructor rather than shared with this one.
			return new GreekWordsSection(reverseInterlinearManager, libraryCatalog, guideServices);
		}

		protected override bool OnSupportsKey(WordGuideKey key)
		{
			// Only word keys that carry a Word are accepted, so keys with a null Word are refused.
			return (key.Word != null);
		}

		protected override TranslationSectionSourceBase GetTranslationSectionSource()
		{
			return m_source;
		}

		private readonly TranslationSectionSource m_source;
	}
}
