/*
 * Builds a guide section that summarises how a lemma is used, grouped by grammatical context, with
 * one set of results in a reverse interlinear's translation language and one in the lemma's
 * original language. DoWork is an iterator of async actions. It reads the key and dependencies,
 * then moves to the thread pool to open the grammatical-relationships and reverse-interlinear
 * resources. It returns to the sync context to publish the two languages, goes back to the pool to
 * build deduplicated hit models per context, and finally stores both collections on the sync
 * context. SelectedLanguage and SetLanguage choose which collection GrammaticalContexts exposes,
 * and ExportToRichTextCore renders that collection as headed tables.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary.Guides;
using Sytato.DigitalLibrary.Resources.GrammaticalRelationships;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Utility;
using Sytato.Globalization;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Threading;
using SList = System.Collections.Generic.List<Sytato.DigitalLibrary.Guides.Sections.UsageSummaryContextModel>;
using UsageHitList = System.Collections.Generic.List<Sytato.DigitalLibrary.Guides.Sections.UsageSummaryHitModel>;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// Lemma-keyed guide section whose visible contexts are switched between two precomputed
	/// collections rather than recomputed when the language changes.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class UsageSummarySection : GuideSection
	{
		// Keep up to four hits per context.
		private const int c_nMaxResults = 4;

		/// <summary>
		/// Property names come from expression lambdas, so SetPropertyField raises change
		/// notifications under exactly the property names used by the getters.
		/// </summary>
		public static readonly String GrammaticalContextsProperty = ExpressionUtility.GetPropertyName<UsageSummarySection, ReadOnlyCollection<UsageSummaryContextModel>>(x => x.GrammaticalContexts);
		public static readonly String AvailableLanguagesProperty = ExpressionUtility.GetPropertyName<UsageSummarySection, ReadOnlyCollection<LanguageName>>(x => x.AvailableLanguages);
		public static readonly String SelectedLanguageProperty = ExpressionUtility.GetPropertyName<UsageSummarySection, LanguageName>(x => x.SelectedLanguage);

		// We'll remove punctuation before we stem things for comparision.
		private static readonly Regex s_rePunctuation = new Regex(@"\p{P}");
		/// <summary>
		/// Removes a single whitespace character at the end and runs after punctuation removal, so
		/// "word, " becomes "word " and then "word"; two trailing spaces would leave one.
		/// </summary>
		private static readonly Regex s_reEndWhiteSpace = new Regex(@"\s$");

		/// <summary>
		/// Opaque light grey used by funcRichNoneCreator for the runs the concordance helpers build
		/// through their "none" creator.
		/// </summary>
		private static readonly Color32 s_colorNoneForeground = Color32.FromArgb(0xFF, 0xBE, 0xBE, 0xBE);

		/// <summary>
		/// The constructor only stores the four dependencies; OnCopy passes the same four to build
		/// a fresh section.
		/// </summary>
		public UsageSummarySection(ResourceManager resourceManager, LibraryCatalog libraryCatalog, ResourceLists resourceLists, ReverseInterlinearManager reverseInterlinearManager)
		{
			m_resourceManager = resourceManager;
			m_reverseInterlinearManager = reverseInterlinearManager;
			m_resourceLists = resourceLists;
			m_libraryCatalog = libraryCatalog;
		}

		/// <summary>
		/// Always assigned through SetLanguage, which points it at either the translated or the
		/// original collection; other code reads it on the owning context.
		/// </summary>
		public ReadOnlyCollection<UsageSummaryContextModel> GrammaticalContexts
		{
			get
			{
				VerifyAccess();
				return m_collGrammaticalContexts;
			}
			set { SetPropertyField(GrammaticalContextsProperty, value, ref m_collGrammaticalContexts); }
		}

		#region IGuideSection Members

		public override String Name
		{
			get { return "UsageSummary"; }
		}
		
		public override String Title
		{
			get { return OurResources.GuidePanelUsageSummarySectionTitle; }
		}
		
		public override String Description
		{
			get { return OurResources.GuidePanelUsageSummarySectionDescription; }
		}

		public override string SortTitle
		{
			get { return OurResources.GuidePanelUsageSummarySectionTitle; }
		}
		
		public override GuideTransactions.GuideKeyKind Kind
		{
			get { return GuideTransactions.GuideKeyKind.Lemma; }
		}

		/// <summary>
		/// The section reports version 1.
		/// </summary>
		public override Int32 Version
		{
			get { return 1; }
		}

		public ReadOnlyCollection<LanguageName> AvailableLanguages
		{
			get
			{
				VerifyAccess();
				return m_collAvailableLanguages;
			}
			set { SetPropertyField(AvailableLanguagesProperty, value, ref m_collAvailableLanguages); }
		}
		
		/// <summary>
		/// Setting this stores the value and immediately calls SetLanguage, so GrammaticalContexts
		/// swaps at once. Any value other than the translation language selects the
		/// original-language collection.
		/// </summary>
		public LanguageName SelectedLanguage
		{
			get
			{
				VerifyAccess();
				return m_languageSelected;
			}
			set
			{
				SetPropertyField(SelectedLanguageProperty, value, ref m_languageSelected);
				SetLanguage();
			}
		}

		/// <summary>
		/// Only the two resource-type names are checked; the other arguments are not consulted.
		/// </summary>
		public override bool HasRequiredResources(ResourceManager resourceManager, LibraryCatalog libraryCatalog, ResourceLists resourceLists, HashSet<String> availableResourceTypes, IWorkState workState)
		{
			return (availableResourceTypes.Contains("lbx.reverse-interlinear") && availableResourceTypes.Contains("lbx.grammar"));
		}

		/// <summary>
		/// Emits the section heading, then for each context a bold title paragraph and a table with
		/// one row per hit. The row's cells span 4 + 10 + 5 + 10 columns: reference, text before,
		/// the hit, text after. Notes are appended last.
		/// </summary>
		protected override IEnumerable<RichTextElement> ExportToRichTextCore(System.Windows.Size pageSize)
		{
			List<RichTextElement> listElements = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));

			if (GrammaticalContexts != null)
			{
				foreach (UsageSummaryContextModel context in GrammaticalContexts)
				{
					//// Heading
					if (context.Title != null)
					{
						using (listElements.AddScopedElement(new RichTextParagraph {Margin = new RichTextFrameThickness(0, 4, 0, 0)}))
						{
							listElements.Add(new RichTextRun {FontBold = true, Text = context.Title});
						}
					}

					//// Hits
					if (context.Hits != null)
					{
						using (listElements.AddScopedElement(new RichTextTable()))
						{
							foreach (UsageSummaryHitModel hit in context.Hits)
							{
								// Holds the length of the hit's first run and shrinks the space
								// left for the text before and after it; it stays 0 when the hit
								// has no reference.
								int nCharCount = 0;
								using (listElements.AddScopedElement(new RichTextTableRow {KeepRowsTogether = true}))
								{
									//// Reference

									using (listElements.AddScopedElement(new RichTextTableCell {ColumnSpan = 4}))
									{
										using (listElements.AddScopedElement(new RichTextParagraph()))
										{
											if (hit.Reference != null)
											{
												// Only the first element of hit.Text is measured,
												// taken as a RichTextRun.
												var rich = hit.Text.FirstOrDefault() as RichTextRun;
												nCharCount = rich.Text.ToString().Length;
												using (listElements.AddScopedElement(new RichTextResourceLinkFromResource { Reference = hit.Reference.BibleReference }))
												{
													listElements.AddRange(hit.Reference.BibleReference.RenderRichTextCurrentCulture(DataTypeRenderStyle.AbbreviatedBook));
												}
											}
										}
									}

									//// Pre hit

									using (listElements.AddScopedElement(new RichTextTableCell { ColumnSpan = 10 }))
									{
										using (listElements.AddScopedElement(new RichTextParagraph { TextAlignment = RichTextAlignment.Right }))
										{
											// Each side gets 34 characters minus the hit length;
											// for an 8-character hit that leaves 26.
											int maximumCharacterCount = 34;
											string strPreRun = "";
											for (int x=0; x<=hit.PreText.Count-1; x++)
											{
												var rich = hit.PreText[x] as RichTextRun;
												if (rich != null)
												{
													strPreRun = strPreRun + rich.Text;
												}
											}

												// Picks the smallest word-break index whose tail
												// still fits the budget, keeping the longest ending
												// that fits. With a 50-character run and a budget of
												// 26, only breaks at index 24 or later qualify, and
												// the first of them is used.
												int nWordBreak = TextBreaker.GetWordBreaks(strPreRun, Culture.Current)
													.Where(nBreak => (strPreRun.Length - nBreak) <= (maximumCharacterCount - nCharCount))
													.Min();

												// The kept tail starts at the chosen break, with
												// leading whitespace trimmed so the right-aligned
												// text sits flush against the hit.
												listElements.Add(new RichTextRun() {
													Text=strPreRun.Substring( nWordBreak).TrimStart()});
										}
									}

									//// Summary

									using (listElements.AddScopedElement(new RichTextTableCell { ColumnSpan = 5 }))
									{
										// The hit cell is centred on the mark background and links
										// to its resource at the hit's reference; without a
										// reference the cell stays empty.
										using (listElements.AddScopedElement(new RichTextParagraph { TextAlignment = RichTextAlignment.Center, BackgroundColor = GrammarUtility.MarkBackgroundColor }))
										{
											if (hit.Reference != null)
											{
												using (listElements.AddScopedElement(new RichTextResourceLink { ResourceId = hit.Reference.ResourceId, Reference = (BibleReference)hit.Reference.BibleReference, HasUnderline = false }))
												{
													listElements.AddRange(hit.Text);
												}
											}
										}
									}

									using (listElements.AddScopedElement(new RichTextTableCell { ColumnSpan = 10 }))
									{
										using (listElements.AddScopedElement(new RichTextParagraph { TextAlignment = RichTextAlignment.Left }))
										{
											//// Post hit
											int maximumCharacterCount = 34;
											string strPostRun = "";
											for (int x = 0; x <= hit.PostText.Count - 1; x++)
											{
												var rich = hit.PostText[x] as RichTextRun;
												if (rich != null)
												{
													strPostRun = strPostRun + rich.Text;
												}
											}

												// Picks the largest word break at or before the
												// budget, keeping the longest head that fits. With a
												// budget of 26 and breaks at 19, 24 and 31, the text
												// is cut at 24.
												int nWordBreak = TextBreaker.GetWordBreaks(strPostRun, Culture.Current)
													.Where(nBreak => nBreak <= (maximumCharacterCount - nCharCount))
													.Max();

												// Trailing whitespace is trimmed so the left-aligned
												// text ends at a word.
												listElements.Add(new RichTextRun() 
												{Text=strPostRun.Substring(0, nWordBreak).TrimEnd()});
										}
									}
								}
							}
						}
					}
				}
			}

			listElements.AddRange(GuideSectionExportUtility.CreateNotesSection(Notes));

			return listElements;
		}

		/// <summary>
		/// Only the dependencies are carried over; languages and computed contexts are rebuilt when
		/// the copy does its own work.
		/// </summary>
		protected override GuideSection OnCopy()
		{
			return new UsageSummarySection(m_resourceManager, m_libraryCatalog, m_resourceLists, m_reverseInterlinearManager);
		}
		
		protected override void Clear()
		{
		}

		/// <summary>
		/// Only keys carrying a lemma are handled; DoWork relies on this when it reads key.Lemma.
		/// </summary>
		protected override Boolean OnSupportsKey(GuideTransactions.WordGuideKey key)
		{
			return (key.Lemma != null);
		}

		/// <summary>
		/// Returns a lazy iterator, so none of DoWork runs until the caller enumerates the actions.
		/// </summary>
		protected override IEnumerable<AsyncAction> OnStartWork()
		{
			return DoWork(this);
		}

		/// <summary>
		/// Each yielded SwitchToThreadPool or SwitchToSyncContext moves the code that follows onto
		/// that context. Section properties and fields are written only after a switch back to the
		/// sync context.
		/// </summary>
		private static IEnumerable<AsyncAction> DoWork(UsageSummarySection section)
		{
			// The StartWorking scope is disposed when the iterator finishes, including on every
			// yield break.
			using (section.StartWorking())
			{
				#region Cache The Key

				// The hit colour is looked up from the application's resources before the first
				// switch to the thread pool and converted to a Color32 for funcMarkCreator.
				var colorMark = (System.Windows.Media.Color)System.Windows.Application.Current.FindResource("SearchResultHitForegroundColor");
				Color32 colorMarkForeground = Color32.FromArgb(colorMark.A, colorMark.R, colorMark.G, colorMark.B);

				var key = (GuideTransactions.WordGuideKey)section.Key;
				var lemmaReference = key.Lemma;

				// Keeps the key's lemma as a DataTypeReference so it can be passed to ConvertTo
				// alongside lemmaReference.
				DataTypeReference dtrKeyLanguageLemma = (DataTypeReference)((GuideTransactions.WordGuideKey)section.Key).Lemma;
				ResourceManager resourceManager = section.m_resourceManager;
				ReverseInterlinearManager reverseInterlinearManager = section.m_reverseInterlinearManager;
				ResourceLists resourceLists = section.m_resourceLists;

				// Caches aligned columns per merged reference, so hits that resolve to the same
				// verse range share a single alignment lookup.
				var dicDictionaryReferences = new Dictionary<BibleReference, ReadOnlyCollection<TextAlignmentColumnBase>>();

				#endregion

				yield return AsyncActions.SwitchToThreadPool;

				#region Grammatical Relationship Resource

				// First try to find grammatical relationships corresponding to the key resource.
				ResourceInfo? riGrammaticalRelationships = resourceLists.GetGrammaticalRelationships(lemmaReference.Analysis, lemmaReference.Language, ResourceFieldSet.ResourceId, AsyncWorkItem.Current);

				// If not found, try to find preferred grammatical relationship resources for the target language.
				riGrammaticalRelationships = riGrammaticalRelationships != null ? riGrammaticalRelationships : resourceLists.GetPreferredGrammaticalRelationships(lemmaReference.Language, ResourceFieldSet.ResourceId, AsyncWorkItem.Current);

				// Open the relationships resource.
				GrammaticalRelationshipsResource rrGrammaticalRelationships = ResourceManagerUtility.OpenResource<GrammaticalRelationshipsResource>(resourceManager, riGrammaticalRelationships);

				// If no grammatical-relationships resource can be opened, work stops with no
				// content assigned.
				if (rrGrammaticalRelationships == null)
				{
					yield break;
				}

				#endregion

				// Convert the key language to a lemma in the resource's analysis.
				lemmaReference = LemmaUtility.ConvertTo(lemmaReference, dtrKeyLanguageLemma, rrGrammaticalRelationships.Analysis, resourceLists, AsyncWorkItem.Current);

				// Get the context associated with the lemma.
				var riGrammaticalContextResource = rrGrammaticalRelationships.GetLemmaHitsByContext(lemmaReference, AsyncWorkItem.Current);

				// Make lists for results.
				var listUsageSummaryContextModelTranslated = new SList();
				var listUsageSummaryContextModelOriginal = new SList();

				#region Reverse Interlinear

				ReverseInterlinearResource rriReverseInterlinear = SectionsUtility.OpenSectionReverseInterlinear(key.SourceResourceId, lemmaReference.Language, reverseInterlinearManager, resourceManager, resourceLists, AsyncWorkItem.Current);

				// Without a reverse interlinear for the key's source resource and lemma language
				// there is nothing to align, so work stops.
				if (rriReverseInterlinear == null)
				{
					yield break;
				}

				BibleDataType riBookmarkModelReferenceBibleDataType = rriReverseInterlinear.DataType as BibleDataType;
				// The reverse interlinear must be Bible-typed, because hit references are merged
				// and enumerated as BibleReferences.
				if (riBookmarkModelReferenceBibleDataType == null)
				{
					yield break;
				}

				// These reference supersets are the fallback GrammarUtility uses when it merges
				// each hit's references.
				IEnumerable<BibleReference> enumerableFallbackVersePartReferences = rriReverseInterlinear.GetReferenceSupersets().Cast<BibleReference>();

				// Whether the original language is right-to-left decides the order of the before
				// and after columns when original-language hits are built.
				var boolIsRightToLeft = UnicodeUtility.IsRightToLeft(lemmaReference.Language);

				#endregion

				// Languages are published on the sync context before any hits exist; setting
				// SelectedLanguage calls SetLanguage, which shows whatever translated collection
				// the section already holds.
				yield return AsyncActions.SwitchToSyncContext;

				#region Content

				section.m_languageOriginal = lemmaReference.Language;
				section.m_languageTranslated = rriReverseInterlinear.TranslationLanguage;

				// The translation language is listed first and is the initial selection.
				section.AvailableLanguages = new List<LanguageName> { section.m_languageTranslated, section.m_languageOriginal }.AsReadOnly();
				section.SelectedLanguage = section.m_languageTranslated;

				yield return AsyncActions.SwitchToThreadPool;

				#region Get Applicable References in Grammatical Context

				// Each context gets its own translated and original hit lists. Both languages
				// share one dedup map keyed by stem plus context title.
				foreach (GrammaticalContext grammaticalContext in riGrammaticalContextResource.UntilCanceled())
				{
					var hitListTranslated = new UsageHitList();
					var hitListOriginal = new UsageHitList();

					var mapHits = new Dictionary<String, UsageSummaryHitModel>();

					// Cycle through each individual hit in the grammatical context.
					foreach (var hit in grammaticalContext.Hits.UntilCanceled())
					{
						IEnumerable<StringReference> arDataTypeReferenceLemmas;
						IEnumerable<StringReference> arMarkReferences;
						IEnumerable<RichTextElement> richAfter;
						IEnumerable<RichTextElement> richAfterHighlight;
						IEnumerable<RichTextElement> richBefore;
						Int32 nResultHitFirstPosition;
						Int32 nResultHighlightCount;
						Int32 nCenterColumnWordVersePosition;
						String strDataTypeElement;
						ReadOnlyCollection<TupleStruct<string, ConcordanceUtility.ConcordanceHighlight>> tuplereadableArStrings;
						ReadOnlyCollection<TupleStruct<TextAlignmentOriginalWord, ConcordanceUtility.ConcordanceHighlight>> tuplereadableArWords;
						UsageSummaryHitModel usageHitTranslated;
						UsageSummaryHitModel usageHitOriginal;

						#region Get The Applicable References

						// Hits whose references cannot be merged into a single BibleReference are
						// skipped.
						BibleReference bibleReferenceKey = GrammarUtility.ConvertAndMergeReferences(hit.References, enumerableFallbackVersePartReferences);
						if (bibleReferenceKey == null)
						{
							continue;
						}

						arDataTypeReferenceLemmas = hit.Hits.Downcast<DataTypeReference, StringReference>();
						arMarkReferences = hit.Marks.Downcast<DataTypeReference, StringReference>();

						#endregion

						// The creators make plain runs, bold runs for lemma highlights in the
						// surrounding text, mark-coloured runs for the centre text, and grey runs
						// for the "none" case.
						Func<string, RichTextRun> funcRichTextElementCreator = (s) => new RichTextRun { Text = s };
						Func<string, RichTextRun> funcHighlightCreator = (s) => new RichTextRun { Text = s, FontBold = true };
						Func<string, RichTextRun> funcMarkCreator = (s) => new RichTextRun { Text = s, FontColor = colorMarkForeground };
						Func<String, RichTextRun> funcRichNoneCreator = s => new RichTextRun { Text = s, FontColor = s_colorNoneForeground };

						#region Cache The Reference

						// Enumerates every verse from the merged reference's start point to its
						// end point and concatenates their alignment columns, once per reference.
						ReadOnlyCollection<TextAlignmentColumnBase> riTextAlignmentColumnBase = dicDictionaryReferences.GetOrAddValue(bibleReferenceKey,
							() => (from dtr in BibleReferenceUtility.EnumerateVerses((BibleReference)bibleReferenceKey.StartPoint, (BibleReference)bibleReferenceKey.EndPoint)
								   from textAlignmentColumnBase in rriReverseInterlinear.GetTextAlignment(AsyncWorkItem.Current, dtr)
								   select textAlignmentColumnBase).ToList().AsReadOnly());

						#endregion

						var rddReferenceForgKey = default(ReverseInterlinearReference);

						#region Create Reverse Interlinear Reference from Concordance Element

						// The reference stays at its default unless the first hit position is
						// greater than 0, so a hit at position 0 gets a default reference.
						nResultHitFirstPosition = ConcordanceUtility.GetFirstHitDocumentPosition(riTextAlignmentColumnBase, arMarkReferences);

						if (nResultHitFirstPosition > 0)
						{
							rddReferenceForgKey = new ReverseInterlinearReference(rriReverseInterlinear.GetAssociatedResourceId(), bibleReferenceKey, nResultHitFirstPosition);
						}

						#endregion

						#region Strings

						// The out parameter overwrites nResultHitFirstPosition with a tuple index.
						// With 10 tuples, a first position of 3 and a highlight count of 2,
						// "before" is tuples 0–2, the highlight is 3–4, and "after" is 5–9.
						tuplereadableArStrings = ConcordanceUtility.GetTranslatedTuples(riTextAlignmentColumnBase, arDataTypeReferenceLemmas, arMarkReferences, out nResultHitFirstPosition, out nResultHighlightCount, out strDataTypeElement);

						richBefore = new RichTextElement[] { };
						richAfterHighlight = new RichTextElement[] { };
						richAfter = new RichTextElement[] { };

						if (nResultHitFirstPosition >= 0)
						{
							// With a first position of zero, the before text stays an empty
							// slice.
							richBefore = (nResultHitFirstPosition > 0) ? ConcordanceUtility.GetTranslatedSummaryRichTextForReference(tuplereadableArStrings.Take(nResultHitFirstPosition), arDataTypeReferenceLemmas, arMarkReferences, funcRichTextElementCreator, funcHighlightCreator, funcRichNoneCreator) : new RichTextElement[] { };

							if (nResultHitFirstPosition >= 0)
							{
								richAfterHighlight = ConcordanceUtility.GetTranslatedSummaryRichTextForReference(tuplereadableArStrings.Skip(nResultHitFirstPosition).Take(nResultHighlightCount), arDataTypeReferenceLemmas, arMarkReferences, funcRichTextElementCreator, funcMarkCreator, funcRichNoneCreator);
								richAfter = ConcordanceUtility.GetTranslatedSummaryRichTextForReference(tuplereadableArStrings.Skip(nResultHitFirstPosition + nResultHighlightCount), arDataTypeReferenceLemmas, arMarkReferences, funcRichTextElementCreator, funcHighlightCreator, funcRichNoneCreator);
							}
						}

						#endregion

						#region Words

						// Original words are split by verse position around the centre word: lower
						// positions go to the left column, the equal position to the centre,
						// higher positions to the trailing column.
						tuplereadableArWords = ConcordanceUtility.GetOriginalTuples(riTextAlignmentColumnBase, arDataTypeReferenceLemmas, arMarkReferences, out nCenterColumnWordVersePosition);

						if (nCenterColumnWordVersePosition >= 0)
						{
							IEnumerable<RichTextElement> rtaLeftColumn = ConcordanceUtility.GetOriginalSummaryRichTextForReference(tuplereadableArWords.Where(word => word.First.VersePosition < nCenterColumnWordVersePosition), arDataTypeReferenceLemmas, arMarkReferences, funcRichTextElementCreator, funcHighlightCreator, funcRichNoneCreator);
							IEnumerable<RichTextElement> rtaCenterColumn = ConcordanceUtility.GetOriginalSummaryRichTextForReference(tuplereadableArWords.Where(word => word.First.VersePosition == nCenterColumnWordVersePosition), arDataTypeReferenceLemmas, arMarkReferences, funcRichTextElementCreator, funcMarkCreator, funcRichNoneCreator);
							IEnumerable<RichTextElement> rtaTrailingColumn = ConcordanceUtility.GetOriginalSummaryRichTextForReference(tuplereadableArWords.Where(word => word.First.VersePosition > nCenterColumnWordVersePosition), arDataTypeReferenceLemmas, arMarkReferences, funcRichTextElementCreator, funcHighlightCreator, funcRichNoneCreator);
							// The model is built as (reference, hit text, before, after); for
							// right-to-left languages the trailing words are passed as "before"
							// and the left words as "after".
							usageHitOriginal = boolIsRightToLeft ? new UsageSummaryHitModel(rddReferenceForgKey, rtaCenterColumn, rtaTrailingColumn, rtaLeftColumn) : new UsageSummaryHitModel(rddReferenceForgKey, rtaCenterColumn, rtaLeftColumn, rtaTrailingColumn);
							LanguageInfo languageOriginal = new LanguageInfo(section.m_languageOriginal);
							// The dedup key is the centre text's first run, with punctuation
							// removed, one trailing space trimmed and the result stemmed, plus the
							// context title.
							String strStem = languageOriginal.Stem(s_reEndWhiteSpace.Replace(s_rePunctuation.Replace(((RichTextRun)rtaCenterColumn.First()).Text ?? string.Empty, ""), "")) + grammaticalContext.Title;
							UsageSummaryHitModel usageHitExisting;

							// The first hit with a key is kept; later hits with the same key only
							// raise its SimilarMarkCount, which ranks it when the top hits are
							// chosen.
							if (!mapHits.TryGetValue(strStem, out usageHitExisting))
							{
								mapHits.Add(strStem, usageHitOriginal);
								hitListOriginal.Add(usageHitOriginal);
							}
							else
							{
								usageHitExisting.SimilarMarkCount += 1;
							}
						}

						if (nResultHitFirstPosition >= 0)
						{
							usageHitTranslated = new UsageSummaryHitModel(rddReferenceForgKey, richAfterHighlight, richBefore, richAfter);
							LanguageInfo languageTranslated = new LanguageInfo(section.m_languageTranslated);
							// Translated hits are keyed the same way, but from the aligned element
							// text returned by GetTranslatedTuples.
							String strStem = languageTranslated.Stem(s_reEndWhiteSpace.Replace(s_rePunctuation.Replace(strDataTypeElement, ""), "")) + grammaticalContext.Title;
							UsageSummaryHitModel usageHitExisting;

							if (!mapHits.TryGetValue(strStem, out usageHitExisting))
							{
								mapHits.Add(strStem, usageHitTranslated);
								hitListTranslated.Add(usageHitTranslated);
							}
							else
							{
								usageHitExisting.SimilarMarkCount += 1;
							}
						}

						#endregion
					}

					// Keeps the four hits with the highest SimilarMarkCount; OrderByDescending is
					// stable, so ties keep the order in which they were found. A context is added
					// even when it has no hits.
					listUsageSummaryContextModelTranslated.Add(new UsageSummaryContextModel(grammaticalContext.Title, hitListTranslated.OrderByDescending(x => x.SimilarMarkCount).Take(c_nMaxResults)));
					listUsageSummaryContextModelOriginal.Add(new UsageSummaryContextModel(grammaticalContext.Title, hitListOriginal.OrderByDescending(x => x.SimilarMarkCount).Take(c_nMaxResults)));
				}

				#endregion

				// Results are assigned only after switching back, because the section's fields and
				// properties are touched from the sync context.
				yield return AsyncActions.SwitchToSyncContext;

				#region Assign Everything When Done!

				section.m_collGrammaticalContextsTranslated = GrammaticalRelationshipsUtility.OrderModels(listUsageSummaryContextModelTranslated).ToList().AsReadOnly();
				section.m_collGrammaticalContextsOriginal = GrammaticalRelationshipsUtility.OrderModels(listUsageSummaryContextModelOriginal).ToList().AsReadOnly();

				// Republishes for the current selection, so a language chosen while the hits were
				// being built is respected.
				section.SetLanguage();

				// True when any context was processed, even a context whose hit list is empty.
				section.HasContent = (listUsageSummaryContextModelTranslated.Count > 0) || (listUsageSummaryContextModelOriginal.Count > 0);

				#endregion

				#endregion
			}
		}

		/// <summary>
		/// Compares against the translation language only; any other selection shows the
		/// original-language collection.
		/// </summary>
		private void SetLanguage()
		{
			GrammaticalContexts = (m_languageSelected == m_languageTranslated) ? m_collGrammaticalContextsTranslated : m_collGrammaticalContextsOriginal;
		}
		
		private readonly ResourceManager m_resourceManager;
		private readonly ReverseInterlinearManager m_reverseInterlinearManager;
		private readonly LibraryCatalog m_libraryCatalog;
		private readonly ResourceLists m_resourceLists;

		private ReadOnlyCollection<LanguageName> m_collAvailableLanguages;
		private ReadOnlyCollection<UsageSummaryContextModel> m_collGrammaticalContexts;
		/// <summary>
		/// Both collections are filled only at the end of DoWork and remain null until then.
		/// </summary>
		private ReadOnlyCollection<UsageSummaryContextModel> m_collGrammaticalContextsTranslated;
		private ReadOnlyCollection<UsageSummaryContextModel> m_collGrammaticalContextsOriginal;

		private LanguageName m_languageTranslated;
		private LanguageName m_languageOriginal;
		private LanguageName m_languageSelected;
	}

	#endregion
}
