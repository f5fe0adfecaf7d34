namespace Sytato.DigitalLibrary.Guides.Sections
{
	using Sytato.Utility;
	using Sytato.Utility.ViewModels;
	using Sytato.Utility.Threading;
	using Sytato.Utility.Windows.Threading;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using Sytato.DataTypes;
	using Sytato.DataTypes.Bible;
	using Sytato.DataTypes.Morph;
	using Sytato.DataTypes.Specific;
	using Sytato.DigitalLibrary;
	using Sytato.DigitalLibrary.GuideTransactions;
	using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
	using Sytato.DigitalLibrary.Resources.WordByWord;
	using Sytato.DigitalLibrary.RichText;
	using Sytato.DigitalLibrary.Utility;
	using Sytato.Globalization;
	using Sytato.RichText;
	using Sytato.RichText.Filters;

	/// <summary>
	/// TranslationSectionSource for the word panel for the reverse interlinear presenter created guides.
	/// </summary>
	public class TranslationSectionSource : TranslationSectionSourceBase
	{
		#region Member Variables

		/// <summary>
		/// Language of the target content.
		/// </summary>
		readonly LanguageName m_language;

		/// <summary>
		/// The title for the ring graph
		/// </summary>
		string m_strRingTitle;

		/// <summary>
		/// The subtitle for the ring graph
		/// </summary>
		string m_strRingSubtitle;

		/// <summary>
		/// The ring graph data
		/// </summary>
		ReadOnlyCollection<RingGraphDataPoint> m_collDataPoints;

		/// <summary>
		/// The bar graph data
		/// </summary>
		ReadOnlyCollection<DensityData> m_collDensities;

		/// <summary>
		/// The source for the density model
		/// </summary>
		object m_sourceDensities;

		#endregion

		#region Construction / Destruction

		/// <summary>
		/// Construct from the members
		/// </summary>
		/// <param name="language">language of the target content</param>
		public TranslationSectionSource(LanguageName language)
		{
			this.m_language = language;
		}
		#endregion

		#region TranslationSectionSourceBase Members inherited

		/// <summary>
		/// Populates the guide view from the source.
		/// </summary>
		/// <param name="state">Cancellation state</param>
		/// <param name="keyWord">key word</param>
		/// <param name="strResourceOverride">Custom RIV resource or <c>null</c></param>
		/// <param name="strResourceAbbreviatedTitle">Abbreviated title of the RIV resource or <c>null</c></param>
		/// <param name="guideServices">guide services instance</param>
		internal override void GenerateData( IWorkState state, WordGuideKey keyWord, string strResourceOverride, string strResourceAbbreviatedTitle, GuideServices guideServices )
		{
			// The override resource wins over the resource named by the key; a null result from
			// opening it makes the private GenerateData return without setting any data.
			ReverseInterlinearResource resourceReverseInterlinearCopy = SectionsUtility.OpenSectionReverseInterlinear(strResourceOverride ?? keyWord.SourceResourceId, m_language, guideServices, state );
			// Hands off to the private overload, which leaves every graph field unset when the
			// resource is null, so both graph getters then return null.
			this.GenerateData( state, keyWord, resourceReverseInterlinearCopy, guideServices );
		}

		/// <summary>
		/// Get the models for the density graph based on the source.
		/// </summary>
		/// <returns></returns>
		internal override DensityGraphModel GetDensityGraphModel ()
		{
			// Null until GenerateData has found a resource, so callers must be ready for no
			// density model.
			if (m_collDensities == null)
				return null;
			else
				return new DensityGraphModel (OurResources.GuidePanelDensityGraphTitle, m_collDensities, m_sourceDensities);
		}

		/// <summary>
		/// Create a new RingGraphModel from the source.
		/// </summary>
		/// <returns></returns>
		internal override RingGraphModel GetRingGraphModel(AsyncWorkGroup workGroup, Func<object, RingGraphDataPoint, Action<object>, IEnumerable<AsyncAction>> fnCreateTooltip, object context)
		{
			// Null until GenerateData has run against a resource; callers treat a null model as an
			// empty ring.
			if (m_collDataPoints == null)
				return null;
			else
				return new RingGraphModel (m_strRingTitle, m_strRingSubtitle, m_collDataPoints, workGroup, fnCreateTooltip, context);
		}

		/// <summary>
		/// Create a concordance using RingGraphDataPoint.
		/// </summary>
		/// <param name="dataPoint">data point</param>
		/// <param name="resourceReverseInterlinear">RIV resource</param>
		/// <param name="lemmaKey">Lemma of the original word</param>
		/// <param name="transliterationManager">Transliteration manager</param>
		/// <param name="resourceLists">Collection of resource lists</param>
		/// <param name="nTotalHitCount">Total number of search hits for the lemma in the current presenter</param>
		/// <param name="state">Cancellation state</param>
		/// <returns></returns>
		[SuppressMessage( "Microsoft.Naming", "CA1719:ParameterNamesShouldNotMatchMemberNames", MessageId = "1", Justification = "The parameter name acurately reflects the meaning of the paramenter in context" )]
		internal override TranslationSectionConcordanceResultBase GetConcordanceFromData( RingGraphDataPoint dataPoint, ReverseInterlinearResource resourceReverseInterlinear, LemmaReference lemmaKey, TransliterationManager transliterationManager, ResourceLists resourceLists, int nTotalHitCount, IWorkState state )
		{
			// Ring points built for a translated word carry joined lemma results, while points
			// built for a lemma carry combined translation results; this type test picks the
			// matching concordance.
			ReverseInterlinearJoinedLemmaResult resultJoinedLemmas = dataPoint.Data as ReverseInterlinearJoinedLemmaResult;

			if (resultJoinedLemmas != null)
				return GetLemmaResultConcordance( resultJoinedLemmas, resourceReverseInterlinear, transliterationManager, nTotalHitCount, state );

			CombinedTranslationResult resultJoinedTranslation = dataPoint.Data as CombinedTranslationResult;

			if (resultJoinedTranslation != null)
				return GetTranslationResultConcordance( resultJoinedTranslation, resourceReverseInterlinear, lemmaKey, resourceLists, nTotalHitCount, state );

			// Data of any other type yields no concordance rather than an exception.
			return null;
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Get the data neccesarry to create this section
		/// </summary>
		/// <param name="state">Cancellation state</param>
		/// <param name="keyWord">Key word</param>
		/// <param name="resource">RIV resource</param>
		/// <param name="guideServices">guide services instance</param>
		private void GenerateData(IWorkState state, WordGuideKey keyWord, ReverseInterlinearResource resource, GuideServices guideServices)
		{
			// With no resource, every field stays as it was, so HasContent and TotalHitCount keep
			// their defaults.
			if (resource == null)
				return;

			ResourceManager resourceManager = guideServices.ResourceManager;
			LibraryCatalog libraryCatalog = guideServices.LibraryCatalog;
			ResourceLists resources = guideServices.ResourceLists;

			this.ReverseInterlinearResource = resource;
			this.Subtitle = libraryCatalog.GetShortTitle( this.ReverseInterlinearResource.GetAssociatedResourceId() );

			// Get the data points and densities
			LemmaReference dtrLemma = keyWord.Lemma;
			// Cleared first because only the lemma branch sets a subtitle; a word search must not
			// keep one left by an earlier run.
			m_strRingSubtitle = null;

			ReadOnlyCollection<DataTypeReference> collHits;
			// A key with a word searches by translation; otherwise the key's lemma is searched for
			// through its translations.
			if (keyWord.Word != null)
			{
				m_strRingTitle = keyWord.Word;

				ReadOnlyCollection<ReverseInterlinearJoinedLemmaResult> collLemmas = TranslationSectionUtility.GetJoinedLemmasForTranslation( this.ReverseInterlinearResource, libraryCatalog, keyWord.Word, state );
				// Hits are flattened across all joined lemmas before density is counted, so one
				// reference can appear once per lemma that holds it.
				collHits = collLemmas.SelectMany( r => r.References ).ToList().AsReadOnly();
				m_collDataPoints = TranslationSectionUtility.GetDataPointsForTranslation( resourceManager, resources, collLemmas, state );
			}
			else
			{
				string strLanguage = this.ReverseInterlinearResource.GetAnalysisForLanguage( keyWord.Lemma.Language );
				LemmaReference dtrLemmaDetailed = LemmaUtility.ConvertTo( keyWord.Lemma, keyWord.WordNumber, strLanguage, resources, state );
				// The detailed lemma replaces the key's lemma so that the density source below
				// matches the analysis language of this resource.
				dtrLemma = dtrLemmaDetailed;

				ReadOnlyCollection<CombinedTranslationResult> collTranslationResults = TranslationSectionUtility.GetJoinedTranslationsForLemma( this.ReverseInterlinearResource, dtrLemmaDetailed, state );
				collHits = collTranslationResults.SelectMany( r => r.References ).ToList().AsReadOnly();
				m_collDataPoints = TranslationSectionUtility.GetDataPointsForLemma( collTranslationResults, state );

				// The title and glosses come from the key's own lemma, not the converted one.
				m_strRingTitle = keyWord.Lemma.Text;
				m_strRingSubtitle = StringUtility.Join( LemmaUtility.GetGlosses( keyWord.Lemma, resources, state ), "; " );
			}

			m_collDensities = TranslationSectionUtility.GetDensityData( this.ReverseInterlinearResource, collHits, state );
			// The lemma source is chosen whenever a lemma is known, even on the word branch when
			// the key also carries a lemma.
			m_sourceDensities = dtrLemma != null ? (object) new DensityGraphModelLemmaSource( dtrLemma, this.ReverseInterlinearResource.GetAssociatedResourceId() ) :
				new DensityGraphModelWordSource( keyWord.Word, this.ReverseInterlinearResource.GetAssociatedResourceId() );
			// The total is the sum of the density hits, for example bars of 3, 0 and 5 give 8, so
			// it follows the density data and not the ring points.
			this.TotalHitCount = m_collDensities.Sum( d => d.Hits );

			// check if there are any results
			this.HasContent = m_collDataPoints.Count > 0;
		}

		/// <summary>
		/// Get the concordance results based on the ring graph data point
		/// </summary>
		/// <param name="resultJoinedLemmas">Datapoint item associated with a lemma</param>
		/// <param name="resourceReverseInterlinear">RIV resource</param>
		/// <param name="transliterationManager">Transliteration manager</param>
		/// <param name="nTotalHitCount">Total count of hits for the context</param>
		/// <param name="state">cancelation state</param>
		/// <returns></returns>
		static TranslationSectionConcordanceResultBase GetLemmaResultConcordance(ReverseInterlinearJoinedLemmaResult resultJoinedLemmas, ReverseInterlinearResource resourceReverseInterlinear, TransliterationManager transliterationManager, int nTotalHitCount, IWorkState state )
		{
			List<ReferenceHit> colHits = new List<ReferenceHit>();
			string strResourceId = resourceReverseInterlinear.GetAssociatedResourceId();

            // Distinct keeps a verse from being listed twice when several joined lemmas hit it,
            // while the count passed on below still uses the raw reference count.
            foreach( BibleReference reference in resultJoinedLemmas.References.Distinct() )
            {
                if( state.Canceled )
                {
                    return null;
                }

                ReadOnlyCollection<LemmaReference> lemmas = resultJoinedLemmas.Lemmas;
                colHits.Add( new ReferenceHit( reference, GetRichText( strResourceId, reference, lemmas, resourceReverseInterlinear, state ) ) );
            }

            // Checked again after the loop so that a cancel during the last verse still returns
            // null and not a partial result.
            if( state.Canceled )
            {
                return null;
            }

            return new TranslationSectionConcordanceResultLemmas( resultJoinedLemmas.Lemmas.Select( l => transliterationManager.Transliterate( l.Text, l.Language ) ).ToList().AsReadOnly(), resultJoinedLemmas.Lemmas, colHits, resultJoinedLemmas.References.Count, nTotalHitCount );

		}

		/// <summary>
		/// Get the concordance results based on the ring graph data point
		/// </summary>
		/// <param name="resultJoinedTranslation">Datapoint item associated with a translation</param>
		/// <param name="resourceReverseInterlinear">RIV resource</param>
		/// <param name="lemmaKey">Lemma of the original word</param>
		/// <param name="resourceLists">Collection of resource lists</param>
		/// <param name="nTotalHitCount">Total count of hits for the context</param>
		/// <param name="state">cancelation state</param>
		/// <returns></returns>
		static TranslationSectionConcordanceResultBase GetTranslationResultConcordance(CombinedTranslationResult resultJoinedTranslation, ReverseInterlinearResource resourceReverseInterlinear, LemmaReference lemmaKey, ResourceLists resourceLists, int nTotalHitCount, IWorkState state)
		{
			List<ReferenceHit> colHits = new List<ReferenceHit>();
            // The key lemma is converted to the resource's analysis language so that it can equal
            // the lemmas in the alignment data when GetRichText intersects them.
            LemmaReference[] lemmas = new LemmaReference[] {LemmaUtility.ConvertTo(lemmaKey, null, resourceReverseInterlinear.GetAnalysisForLanguage(lemmaKey.Language), resourceLists, state) };
            string strResourceId = resourceReverseInterlinear.GetAssociatedResourceId();

			foreach(BibleReference reference in resultJoinedTranslation.References.Distinct())
			{
				if (state.Canceled)
				{
					return null;
				}

				colHits.Add(new ReferenceHit(reference, GetRichText(strResourceId, reference, lemmas, resultJoinedTranslation.StemmedWords, resourceReverseInterlinear, state)));
			}

			if (state.Canceled)
			{
				return null;
			}

            ReadOnlyCollection<string> collWords = resultJoinedTranslation.GetWords();
            Sytato.Utility.LanguageName language = resourceReverseInterlinear.TranslationLanguage;

            // Lazy sequence; it is enumerated again by All and then by the result object.
            IEnumerable<WordGuideKey> seqKeys = collWords.Select( x => CreateGuideKey( x, language ) );

            if( state.Canceled )
            {
                return null;
            }

            // When every word is null or empty, the keys are rebuilt from the non-null words so
            // that the result never holds only null keys; empty strings still reach
            // WordGuideKey.Create here.
            bool bAllNull = seqKeys.All( x => x == null );

            if( bAllNull )
            {
                seqKeys = collWords.Where( x => x != null ).Select( x => WordGuideKey.Create( x, language ) );
            }

            return new TranslationSectionConcordanceResultWords( seqKeys, colHits, resultJoinedTranslation.References.Count, nTotalHitCount );

		}

		/// <summary>
		/// Gets the rich text for a reference where lemma terms match the data from the reverse interlinear resource
		/// </summary>
		/// <param name="strResourceId">Resource ID</param>
		/// <param name="reference">Reference to get the rich text for</param>
		/// <param name="seqLemmaHits">lemma hits from the RIV data associated with the reference</param>
		/// <param name="resourceReverseInterlinear">Reverse interlinear resource for the presenter</param>
		/// <param name="state">Cancellation state</param>
		/// <returns></returns>
		static ReadOnlyCollection<RichTextElement> GetRichText( string strResourceId, DataTypeReference reference, IEnumerable<LemmaReference> seqLemmaHits, ReverseInterlinearResource resourceReverseInterlinear, IWorkState state )
		{
			// A null stem list makes MatchWordToStems accept every word, so only the lemma test
			// decides the highlight.
			return GetRichText( strResourceId, reference, seqLemmaHits, null, resourceReverseInterlinear, state );
		}

		/// <summary>
		/// Gets the rich text for a reference where stemmed words match the data from the reverse interlinear resource
		/// </summary>
		/// <param name="strResourceId">Resource ID</param>
		/// <param name="reference">Reference to get the rich text for</param>
		/// <param name="seqLemmaHits">lemma hits from the RIV data associated with the reference</param>
		/// <param name="seqStemmedWords">stemmed words from the RIV data associated with the reference</param>
		/// <param name="resourceReverseInterlinear">Reverse interlinear resource for the presenter</param>
		/// <param name="state">Cancellation state</param>
		/// <returns></returns>
		static ReadOnlyCollection<RichTextElement> GetRichText( string strResourceId, DataTypeReference reference, IEnumerable<LemmaReference> seqLemmaHits, IEnumerable<string> seqStemmedWords, ReverseInterlinearResource resourceReverseInterlinear, IWorkState state )
		{
            // Only alignment containers are kept; other elements of the alignment are skipped.
            IEnumerable<TextAlignmentContainer> collAlignmentContainers = resourceReverseInterlinear.GetTextAlignment( state, reference ).OfType<TextAlignmentContainer>();

            Culture translationCulture = Culture.Create( resourceReverseInterlinear.TranslationLanguage );
            LanguageInfo translationLanguage = new LanguageInfo( resourceReverseInterlinear.TranslationLanguage );
            // Only the first original language's stop list is used, even when the resource has
            // several.
            ReadOnlyCollection<string> collOriginalLanguageStopList = StopListUtility.GetStopList( resourceReverseInterlinear.OriginalLanguages.First() );
            List<RichTextElement> colRichTextElements = new List<RichTextElement>();

            foreach( TextAlignmentContainer container in collAlignmentContainers )
            {
                TextAlignmentTranslationWord translationWord = container.TranslationLine as TextAlignmentTranslationWord;

                if( translationWord != null )
                {

                    // A word with no word character is taken as punctuation, so the space added
                    // after the previous word is dropped to join them, for example "word ,"
                    // becomes "word,".
                    if( !WordBreaker.ContainsWordCharacter( translationWord.Value, translationCulture ) && colRichTextElements.Count > 0 )
                    {
                        // punctuation mark -- take off the last space added
                        colRichTextElements.RemoveAt( colRichTextElements.Count - 1 );
                    }

                    // Lemmas of all original words aligned to this translation word are gathered
                    // here.
                    IEnumerable<LemmaReference> seqUniqueLemmas = container.GetOriginalWords( true ).SelectMany( word => word.Lemmas );

                    // Filter out the stop words for the original language
                    IEnumerable<LemmaReference> seqNonStopWordLemmas = seqUniqueLemmas.Where( lemma => !collOriginalLanguageStopList.Contains( lemma.Text ) ).ToList();

                    // If there are no non-stopword reftexts left then just leave as is. 
                    if( seqNonStopWordLemmas.Count() > 0 )
                    {
                        // Stop words are dropped only while at least one other lemma remains; a
                        // word aligned only to stop words still keeps them and can still match.
                        seqUniqueLemmas = seqNonStopWordLemmas;
                    }

                    // A highlight needs both a shared lemma and, when stems are given, a full stem
                    // match of the translation word.
                    if( seqUniqueLemmas.Intersect( seqLemmaHits ).FirstOrDefault() != null && MatchWordToStems( translationWord.Value, seqStemmedWords, translationCulture, translationLanguage ) )
                    {
                        // If any associated reftext from the original language matches the associated reftext in the reverse interlinear translation row, highlight
                        // it in the concordance results.
                        colRichTextElements.Add( new RichTextReverseInterlinearReferenceLink { ResourceId = strResourceId, Reference = reference, DocumentPosition = container.FirstDocumentPosition } );
                        colRichTextElements.AddRange( translationWord.ValueRichText );
                        // Closes the link opened above, so the link covers only this word's rich
                        // text.
                        colRichTextElements.Add( new RichTextEndElement() );

                    }
                    else
                    {
                        colRichTextElements.AddRange( translationWord.ValueRichText );
                    }

                    // Split the terms for now until callout issues are fixed.
                    colRichTextElements.Add( new RichTextRun { Text = " " } );
                }
            }

            // merge the rich text so that there are no breaks in a continuous span
            RichTextFilter filterMergeRuns = new RichTextMergeRunsFilter();
            // The merge joins adjacent runs split by the added spaces into one continuous span.
            colRichTextElements = filterMergeRuns.Execute( colRichTextElements ).ToList();

            return colRichTextElements.AsReadOnly();
		}

		/// <summary>
		/// Whether the word matches the stemmed words
		/// </summary>
		static bool MatchWordToStems(string strWord, IEnumerable<string> seqStemmedWords, Culture culture, LanguageInfo language)
		{
			// if no stemmed words are specified or stemming isn't available, any word is a match
			if (seqStemmedWords.IsNullOrEmpty() || !language.CanStem)
				return true;

			// get all the stems of the words, removing whitespace
			List<string> collWordStems = WordBreaker.GetWords( strWord, culture )
				.Select( str => language.Stem( str.ToString() ) )
				.ToList();

			// return true if all of the words in the context's string are found in the stemmed words of terms
			return collWordStems.All( str => seqStemmedWords.Contains( str ) );
		}

		/// <summary>
		/// Creates a WordGuideKey for a word and language
		/// </summary>
		/// <param name="strWord">The word</param>
		/// <param name="language">Language for the word</param>
		/// <returns>A key, or null if the word wasn't specified.</returns>
		private static WordGuideKey CreateGuideKey( string strWord, LanguageName language )
		{
			// Null and empty words both give a null key, which the caller then checks for.
			if( !String.IsNullOrEmpty( strWord ) )
			{
				return WordGuideKey.Create( strWord, language );
			}
			else
			{
				return null;
			}
		}

		#endregion

	}
}
