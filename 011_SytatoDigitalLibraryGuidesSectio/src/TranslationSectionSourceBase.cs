namespace Sytato.DigitalLibrary.Guides.Sections
{
	using System;
	using System.Collections.Generic;
	using Sytato.Utility.ViewModels;
	using Sytato.Utility.Threading;
	using Sytato.DigitalLibrary.GuideTransactions;
	using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
	using Sytato.DataTypes.Specific;
	using Sytato.DigitalLibrary;
	using Sytato.DigitalLibrary.Utility;

	/// <summary>
	/// Base for the translation section sources; GenerateData must run before the graph getters,
	/// which may return null when there is no data.
	/// </summary>
	public abstract class TranslationSectionSourceBase
	{
		protected TranslationSectionSourceBase()
		{
		}

		#region Abstract Methods

		/// <summary>
		/// Create a new TranslationSectionSource from the source data 
		/// </summary>
		/// <param name="state">Cancellation state</param>
		/// <param name="keyWord">Key word</param>
		/// <param name="strResourceOverride">Custom RIV resource or <c>null</c></param>
		/// <param name="strResourceAbbreviatedTitle">Abbreviated title of the RIV resource or <c>null</c></param>
		/// <param name="guideServices">guide services instance</param>
		internal abstract void GenerateData(IWorkState state, WordGuideKey keyWord, string strResourceOverride, string strResourceAbbreviatedTitle, GuideServices guideServices);

		/// <summary>
		/// Get the models for the density graph based on the source.
		/// </summary>
		/// <returns></returns>
		internal abstract DensityGraphModel GetDensityGraphModel();

		/// <summary>
		/// Create a new RingGraphModel from the source.
		/// </summary>
		/// <param name="workGroup">Work group that should be used to calculate the model</param>
		/// <param name="fnCreateTooltip">tooltip creator</param>
		/// <param name="context">context sent back to the tooltip creator</param>
		/// <returns></returns>
		internal abstract RingGraphModel GetRingGraphModel(AsyncWorkGroup workGroup, Func<object,RingGraphDataPoint,Action<object>,IEnumerable<AsyncAction>> fnCreateTooltip, object context);

		/// <summary>
		/// Create a concordance using RingGraphDataPoint.
		/// </summary>
		/// <param name="dataPoint">data point</param>
		/// <param name="resource">RIV resource</param>
		/// <param name="dtrLemma">Lemma for the context</param>
		/// <param name="transliterationManager">Transliteration manager</param>
		/// <param name="resourceLists">Collection of resource lists</param>
		/// <param name="nTotalHitCount">Total count of hits for the context</param>
		/// <param name="state">Cancellation state</param>
		/// <returns></returns>
		internal abstract TranslationSectionConcordanceResultBase GetConcordanceFromData(RingGraphDataPoint dataPoint, ReverseInterlinearResource resource, LemmaReference dtrLemma, TransliterationManager transliterationManager, ResourceLists resourceLists, int nTotalHitCount, IWorkState state);

		#endregion

		#region Properties

		/// <summary>
		/// Subtitle to go in the presenter title for this section.
		/// </summary>
		internal string Subtitle { get; set; }

		/// <summary>
		/// RIV resource associated with the data. Should not be null.
		/// </summary>
		internal ReverseInterlinearResource ReverseInterlinearResource { get; set; }

		/// <summary>
		/// Whether or not the section has content.
		/// </summary>
		internal bool HasContent { get; set; }

		/// <summary>
		/// Total number of hits for the current context
		/// </summary>
		internal int TotalHitCount { get; set; }
		#endregion
	}
}
