namespace Sytato.DigitalLibrary.Guides.Sections
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Sytato.DataTypes.Specific;
	using Sytato.DigitalLibrary;
	using Sytato.DigitalLibrary.GuideTransactions;
	using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
	using Sytato.DigitalLibrary.Utility;
	using Sytato.Utility;
	using Sytato.Utility.Threading;
	using Sytato.Utility.ViewModels;

	/// <summary>
	/// Translation source of the Septuagint section: the Hebrew words that the Septuagint renders with the key's Greek
	/// lemma. It reads the reverse interlinear of a Septuagint resource (Hebrew original, Greek translation) the way
	/// TranslationSectionSource reads a Bible's, looking up the lemma's text as the translated word.
	/// </summary>
	public sealed class SeptuagintTranslationSource : TranslationSectionSourceBase
	{
		/// <summary>
		/// The trait of the Septuagint resources in the catalog.
		/// </summary>
		private const string c_strSeptuagintTraitName = "septuagint";

		private static readonly LanguageName s_languageHebrew = new LanguageName("he");

		private readonly LibraryIndex m_libraryIndex;
		private readonly TranslationSectionSource m_source;

		public SeptuagintTranslationSource(LibraryIndex libraryIndex)
		{
			m_libraryIndex = libraryIndex;
			m_source = new TranslationSectionSource(s_languageHebrew);
		}

		/// <summary>
		/// True if the catalog holds a Septuagint resource.
		/// </summary>
		public static bool HasRequiredResources(LibraryCatalog libraryCatalog)
		{
			return libraryCatalog.GetResourcesHavingTrait(c_strSeptuagintTraitName, ResourceFieldSet.None).Count > 0;
		}

		internal override void GenerateData(IWorkState state, WordGuideKey keyWord, string strResourceOverride, string strResourceAbbreviatedTitle, GuideServices guideServices)
		{
			// The override wins; otherwise the first Septuagint resource of the catalog is read.
			string strResourceId = strResourceOverride ?? guideServices.LibraryCatalog.GetResourcesHavingTrait(c_strSeptuagintTraitName, ResourceFieldSet.ResourceId)
				.Select(info => info.ResourceId).FirstOrDefault();
			WordGuideKey keyTranslated = WordGuideKey.Create(keyWord.Lemma.Text, keyWord.Lemma.Language);

			m_source.GenerateData(state, keyTranslated, strResourceId, strResourceAbbreviatedTitle, guideServices);
			ReverseInterlinearResource = m_source.ReverseInterlinearResource;
			Subtitle = m_source.Subtitle;
			HasContent = m_source.HasContent;
			TotalHitCount = m_source.TotalHitCount;
		}

		internal override DensityGraphModel GetDensityGraphModel()
		{
			return m_source.GetDensityGraphModel();
		}

		internal override RingGraphModel GetRingGraphModel(AsyncWorkGroup workGroup, Func<object, RingGraphDataPoint, Action<object>, IEnumerable<AsyncAction>> fnCreateTooltip, object context)
		{
			return m_source.GetRingGraphModel(workGroup, fnCreateTooltip, context);
		}

		internal override TranslationSectionConcordanceResultBase GetConcordanceFromData(RingGraphDataPoint dataPoint, ReverseInterlinearResource resource, LemmaReference dtrLemma, TransliterationManager transliterationManager, ResourceLists resourceLists, int nTotalHitCount, IWorkState state)
		{
			return m_source.GetConcordanceFromData(dataPoint, resource, dtrLemma, transliterationManager, resourceLists, nTotalHitCount, state);
		}
	}
}
