/*
 * Builds a guide section that shows, for the lemma of a word key, which prepositions occur with it
 * in a grammar resource, grouped by grammatical case and backed by Bible hits aligned through a
 * reverse interlinear. OnStartWork hands back the DoWork iterator. DoWork records the lemma's
 * language, moves to the thread pool to gather one GrammaticalPrepositionData per preposition,
 * then returns to the sync context to publish GrammaticalPrepositions and HasContent.
 * ExportToRichTextCore writes the picture from the view model matching LemmaLanguageName, then the
 * entries of SelectedPreposition with their cases and expanded hits, then the notes. Property
 * reads call VerifyAccess, and writes go through SetPropertyField with a static property-name
 * string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media.Imaging;
using Sytato.Utility;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary.Guides;
using Sytato.DigitalLibrary.Resources.GrammaticalRelationships;
using Sytato.DigitalLibrary.Resources.Pronunciations;
using Sytato.DigitalLibrary.ViewModels;
using Sytato.RichText;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Documents;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.RichText;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	#region Preposition Usage Section
	/// <summary>
	/// Section keyed by a word (Kind is Word) that accepts only keys carrying a lemma, as checked
	/// in OnSupportsKey.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class PrepositionUsageSection : GuideSection
	{
		#region Private Constructors
		#endregion Private Constructors

		#region Public Constructors
		/*------------------------------------------------------------------------------------------
		 * Constructor              Constructs a Preposition Usage Guide Section.
		 *----------------------------------------------------------------------------------------*/
		public PrepositionUsageSection(ResourceManager resourceManager, LibraryCatalog libraryCatalog,
			ResourceLists resourceLists, ReverseInterlinearManager reverseInterlinearManager,
			TransliterationManager transliterationManager, Sytato.Utility.Preferences.PreferencesSource preferencesSource)
		{
			// These collaborators are kept for DoWork to read and are handed unchanged to the new
			// section that OnCopy creates.
			m_resourceManager = resourceManager;
			m_resourceLists = resourceLists;
			m_libraryCatalog = libraryCatalog;
			m_reverseInterlinearManager = reverseInterlinearManager;
			m_transliterationManager = transliterationManager;
			m_preferencesSource = preferencesSource;

			// Graphics data structures
			m_genericViewModelAramaic = new GenericViewModelWithBitmap();
			// All three models are created up front, so the export can call GetBitmap on the one
			// matching the language code without a null check.
			m_genericViewModelGreek = new GenericViewModelWithBitmap();
			m_genericViewModelHebrew = new GenericViewModelWithBitmap();

		}
		#endregion Public Constructors

		#region Public Properties
		/*------------------------------------------------------------------------------------------
		 * Property AramaicGenericViewModel          Returns the Graphics data model for the Aramaic columns.
		 *----------------------------------------------------------------------------------------*/
		public GenericViewModelWithBitmap AramaicGenericViewModel
		{
			get
			{
				VerifyAccess();
				return m_genericViewModelAramaic;
			}
			set
			{
				SetPropertyField(AramaicGenericViewModelProperty, value, ref m_genericViewModelAramaic);
			}
		}
		/// <summary>
		/// The name is computed once from the lambda and passed to SetPropertyField in the setter
		/// above, so it follows the property if it is renamed.
		/// </summary>
		public static readonly string AramaicGenericViewModelProperty = ExpressionUtility.GetPropertyName((PrepositionUsageSection s) => s.AramaicGenericViewModel);
		
		/*------------------------------------------------------------------------------------------
		 * Property GreekGenericViewModel              Returns the Graphics data model for the Greek columns.
		 *----------------------------------------------------------------------------------------*/
		public GenericViewModelWithBitmap GreekGenericViewModel
		{
			get
			{
				VerifyAccess();
				return m_genericViewModelGreek;
			}
			set
			{
				SetPropertyField(GreekGenericViewModelProperty, value, ref m_genericViewModelGreek);
			}
		}
		public static readonly string GreekGenericViewModelProperty = ExpressionUtility.GetPropertyName((PrepositionUsageSection s) => s.GreekGenericViewModel);
		
		/*------------------------------------------------------------------------------------------
		 * Property HebrewGenericViewModel               Returns the Graphics data model for the Hebrew columns.
		 *----------------------------------------------------------------------------------------*/
		public GenericViewModelWithBitmap HebrewGenericViewModel
		{
			get
			{
				VerifyAccess();
				return m_genericViewModelHebrew;
			}
			set
			{
				SetPropertyField(HebrewGenericViewModelProperty, value, ref m_genericViewModelHebrew);
			}
		}
		public static readonly string HebrewGenericViewModelProperty = ExpressionUtility.GetPropertyName((PrepositionUsageSection s) => s.HebrewGenericViewModel);

		/// <summary>
		/// Filled by DoWork on the sync context, with one model per preposition found, and
		/// HasContent is derived from whether it has any entries.
		/// </summary>
		public ReadOnlyCollection<GrammaticalPrepositionModel> GrammaticalPrepositions
		{
			get
			{
				VerifyAccess();
				return m_collGrammaticalPrepositions;
			}
			set
			{
				SetPropertyField(GrammaticalPrepositionsProperty, value, ref m_collGrammaticalPrepositions);
			}
		}
		public static readonly string GrammaticalPrepositionsProperty = ExpressionUtility.GetPropertyName((PrepositionUsageSection x) => x.GrammaticalPrepositions);

		/// <summary>
		/// Holds the language code of the key's lemma, set by DoWork. The export shows a picture
		/// only for "arc", "el" or "he"; any other code, or null, gives no picture.
		/// </summary>
		public string LemmaLanguageName
		{
			get
			{
				VerifyAccess();
				return m_strLemmaLanguage;
			}
			set
			{
				SetPropertyField(LemmaLanguageProperty, value, ref m_strLemmaLanguage);
			}
		}
		public static readonly string LemmaLanguageProperty = ExpressionUtility.GetPropertyName((PrepositionUsageSection x) => x.LemmaLanguageName);

		/// <summary>
		/// Despite the singular name this is a collection, and the export writes one block per
		/// entry. The worker never sets it, so it stays null until something outside this class
		/// assigns it.
		/// </summary>
		public ReadOnlyCollection<GrammaticalPrepositionModel> SelectedPreposition
		{
			get
			{
				VerifyAccess();
				return m_selectedPreposition;
			}
			set
			{
				SetPropertyField(SelectedPrepositionProperty, value, ref m_selectedPreposition);
			}
		}
		public static readonly string SelectedPrepositionProperty = ExpressionUtility.GetPropertyName((PrepositionUsageSection x) => x.SelectedPreposition);

		/// <summary>
		/// Fixed, culture-independent identifier, unlike Title and Description, which come from
		/// localized resources.
		/// </summary>
		public override string Name
		{
			get { return "PrepositionUsage"; }
		}

		public override string Title
		{
			get { return OurResources.GuidePanelPrepositionUsageSectionTitle; }
		}

		public override string Description
		{
			get { return OurResources.GuidePanelPrepositionUsageSectionDescription; }
		}

		/// <summary>
		/// Sorting uses the same localized text as Title.
		/// </summary>
		public override string SortTitle
		{
			get
			{
				return OurResources.GuidePanelPrepositionUsageSectionTitle;
			}
		}

		public override GuideKeyKind Kind
		{
			get { return GuideKeyKind.Word; }
		}

		public override int Version
		{
			get { return 1; }
		}

		/*------------------------------------------------------------------------------------------
		 * HasRequiredResources          HasRequiredResources returns true if this section can operate with the given 
		 *		sources, false otherwise. The given sources may or may not all be available.
		 *----------------------------------------------------------------------------------------*/
		public override bool HasRequiredResources(ResourceManager resourceManager,
			LibraryCatalog libraryCatalog, ResourceLists resourceLists, HashSet<string> availableResourceTypes,
			IWorkState workState)
		{
			// Both resource types must be present; the other arguments are ignored. A set holding
			// only "lbx.grammar" returns false.
			return availableResourceTypes.Contains("lbx.reverse-interlinear")
				&& availableResourceTypes.Contains("lbx.grammar");
		}

		/// <summary>
		/// Builds one flat list in reading order: heading, picture paragraph, one paragraph per
		/// selected preposition followed by its case lines and hit tables, then notes. Elements
		/// added inside each using block are nested in the scoped element that block opened.
		/// </summary>
		protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
		{
			List<RichTextElement> listElements = new List<RichTextElement>(
				GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));
			using (RichTextUtility.AddScopedElement(listElements, new RichTextParagraph()))
			{
				if (LemmaLanguageName != null)
				{
					BitmapSource source = null;
					// An unmatched language code leaves source null, so the picture paragraph
					// stays empty.
					switch (LemmaLanguageName)
					{
						case "arc":
							source = m_genericViewModelAramaic.GetBitmap();
							break;
						case "el":
							source = m_genericViewModelGreek.GetBitmap();
							break;
						case "he":
							source = m_genericViewModelHebrew.GetBitmap();
							break;
					}
					if (source != null)
					{
						// Pixel limits are the page size scaled from 96 DPI to the high-quality
						// DPI. If that DPI were 300, the scale is 3.125, so a 600 by 800 page
						// allows 1875 by 2500 pixels.
						double dbScale = BitmapSourceUtility.GetDpiForQuality(BitmapRenderQuality.High) / 96.0;
						BitmapSizeConstraint bitmapSizeConstraint = new BitmapSizeConstraint
						{
							Kind = BitmapSizeConstraintKind.ScaleAsNeededUniformToFit,
							Width = (int)(pageSize.Width * dbScale),
							Height = (int)(pageSize.Height * dbScale)
						};
						// The displayed size is kept in page units and fitted uniformly into the
						// page, separately from the pixel limit used for resampling.
						Size sizeSource = new Size(source.Width, source.Height);
						SizeUtility.ScaleUniformToFit(ref sizeSource, pageSize);

						// The bitmap is resampled only when it exceeds the pixel limit. If scaling
						// returns null, the ?? keeps the original bitmap.
						if (source.PixelWidth > bitmapSizeConstraint.Width || source.PixelHeight > bitmapSizeConstraint.Height)
						{
							source = BitmapSourceUtility.ScaleToUniformlyFitOrFill(source, bitmapSizeConstraint) ?? source;
						}
						listElements.Add(new RichTextBitmap
						{
							Bitmap = source,
							Width = sizeSource.Width,
							Height = sizeSource.Height
						});
					}
				}
			}
			// With no selection, nothing is written between the picture and the notes.
			if (SelectedPreposition != null)
			{
				foreach (GrammaticalPrepositionModel grammPrepModel in SelectedPreposition)
				{
					// One paragraph per preposition holds the lemma, transliteration, glosses and
					// usage count, each followed by a space. Any part that is null is skipped.
					using (RichTextUtility.AddScopedElement(listElements,
										   new RichTextParagraph() { }))
					{
						if (grammPrepModel.LemmaText != null)
						{
							listElements.Add(
								new RichTextRun
								{
									Text = grammPrepModel.LemmaText + " "
								});
						}
						if (grammPrepModel.Transliteration != null)
						{
							// A separate space run follows each transliteration run, so adjacent
							// runs never merge.
							foreach (RichTextRun elem in grammPrepModel.Transliteration)
							{
								listElements.Add(elem);
								listElements.Add(new RichTextRun { Text = " " });
							}

						}
						if (grammPrepModel.Glosses != null)
						{
							listElements.Add(
								new RichTextRun
								{
									Text = grammPrepModel.Glosses + " "
								});
						}

						if (grammPrepModel.UsageCountDisplayText != null)
						{
							listElements.Add(
								new RichTextRun
								{
									Text = grammPrepModel.UsageCountDisplayText + " "
								});
						}
					}

					// Insert Hit information
					foreach (GrammaticalPrepositionCaseModel currentCase in grammPrepModel.Usages)
                    {
						// A case lacking its name or count is skipped entirely, including its
						// hits.
						if (currentCase.Case != null && currentCase.UsageCount != null)
						{
							// The bottom padding of 8 separates each case line from the table or
							// line below it.
							using (RichTextUtility.AddScopedElement(listElements,
								new RichTextParagraph
								{
									Padding = new RichTextFrameThickness(0, 0, 0, 8)
								}))
							{
								listElements.Add(
									new RichTextRun
									{
										Text = currentCase.Case + " " + currentCase.UsageCount
									});
							}
							// Hits are written only for cases that are expanded and have hits;
							// collapsed cases show just their name and count line.
							if (currentCase.Hits != null && currentCase.IsExpanded == true)
							{
								// Each hit becomes one row of three cells spanning 5, 15 and 15
								// columns, so the reference column is narrower than the two text
								// columns.
								using (RichTextUtility.AddScopedElement(listElements, new RichTextTable()))
								{
									foreach (GrammaticalHitPresent currentHit in currentCase.Hits)
                                    {
										using (RichTextUtility.AddScopedElement(listElements, new RichTextTableRow
										{
											KeepRowsTogether = true
										}))
										{
											using (RichTextUtility.AddScopedElement(listElements, new RichTextTableCell
											{
												ColumnSpan = 5
											}))
											using (RichTextUtility.AddScopedElement(listElements,new RichTextParagraph()))
											{
												// The reference link is written only when both the
												// resource id and the Bible reference are present;
												// otherwise the cell holds an empty paragraph.
												if (currentHit.Reference.ResourceId != null
													&& currentHit.Reference.BibleReference != null)
												{
													using (RichTextUtility.AddScopedElement(listElements, new RichTextResourceLink
													{
														ResourceId = currentHit.Reference.ResourceId,
														Reference = currentHit.Reference.BibleReference
													}))
													{
														listElements.AddRange(currentHit.Reference.BibleReference.RenderRichTextCurrentCulture(DataTypeRenderStyle.Abbreviation));

													}
												}
											}
											// The flow direction is cast from the hit's own value,
											// so the original text keeps its direction inside the
											// row.
											using (RichTextUtility.AddScopedElement(listElements, new RichTextTableCell
											{
												ColumnSpan = 15
											}))
											using (RichTextUtility.AddScopedElement(listElements, new RichTextParagraph
											{
												Margin = new RichTextFrameThickness(5),
												FlowDirection = (RichTextFlowDirection) currentHit.OriginalTextFlowDirection
											}))
											{
												// The original and translated texts are gray links
												// without underline pointing to the same resource
												// and reference as the first cell.
												if (currentHit.OriginalText != null)
												{
													using (RichTextUtility.AddScopedElement(listElements,
														new RichTextResourceLink
														{
															ResourceId = currentHit.Reference.ResourceId,
															Reference = currentHit.Reference.BibleReference,
															HasUnderline = false,
															FontColor = GuideSectionExportUtility.GrayColor,
														}))
													{
														listElements.AddRange(currentHit.OriginalText);
													}

												}
											}
											using (RichTextUtility.AddScopedElement(listElements,
												new RichTextTableCell
												{
													ColumnSpan = 15
												}))
											{
												using (RichTextUtility.AddScopedElement(listElements,
													new RichTextParagraph
													{
														Margin = new RichTextFrameThickness(5)
													}))
												{
													if (currentHit.TranslatedText != null)
													{
														using (RichTextUtility.AddScopedElement(listElements,
															new RichTextResourceLink
															{
																ResourceId = currentHit.Reference.ResourceId,
																Reference = currentHit.Reference.BibleReference,
																HasUnderline = false,
																FontColor = GuideSectionExportUtility.GrayColor,
															}))
														{
															listElements.AddRange(currentHit.TranslatedText);
														}

													}
												}
											}

										}
									}
								}

							}
						}

					}
				}
			}
			// Notes always come last, after the heading and all the preposition content.
			listElements.AddRange(GuideSectionExportUtility.CreateNotesSection(Notes));
			return listElements;
		}

		/// <summary>
		/// The copy gets the same collaborators but fresh view models from the constructor. Loaded
		/// prepositions, the selection and the language code are not carried over.
		/// </summary>
		protected override GuideSection OnCopy()
		{
			return new PrepositionUsageSection(m_resourceManager, m_libraryCatalog, m_resourceLists, 
				m_reverseInterlinearManager, m_transliterationManager, m_preferencesSource);
		}

		protected override void Clear()
		{
			// no stored values to clear
		}

		/// <summary>
		/// DoWork reads the lemma from the key and relies on this check to have rejected keys
		/// without one.
		/// </summary>
		protected override bool OnSupportsKey(WordGuideKey key)
		{
			return key.Lemma != null;
		}

		/// <summary>
		/// DoWork is an iterator, so none of its code runs until the caller starts enumerating the
		/// returned actions.
		/// </summary>
		protected override IEnumerable<AsyncAction> OnStartWork()
		{
			return DoWork(this);
		}

		/// <summary>
		/// Static, with the section passed in, so every member access below is explicit about which
		/// section it touches.
		/// </summary>
		private static IEnumerable<AsyncAction> DoWork(PrepositionUsageSection section)
		{
			// The working scope is disposed when the iterator finishes, including at each yield
			// break below.
			using (section.StartWorking())
			{
				// Casts Key to WordGuideKey; a key of another type would throw here.
				LemmaReference lemma = ((WordGuideKey)section.Key).Lemma;

				ResourceManager resourceManager = section.m_resourceManager;
				LibraryCatalog catalog = section.m_libraryCatalog;
				ReverseInterlinearManager reverseInterlinearManager = section.m_reverseInterlinearManager;
				ResourceLists resourceLists = section.m_resourceLists;
				WordGuideKey wordGuideKey = (WordGuideKey)section.Key;
				Sytato.Utility.Preferences.PreferencesSource preferencesSource = section.m_preferencesSource;
				// Set before the switch to the thread pool, while still on the starting context.
				section.LemmaLanguageName = lemma.Language.Language;

				// For now, just switch to the thread pool
				yield return AsyncActions.SwitchToThreadPool;

				// One cache is shared by every hit of every preposition, so alignment data for a
				// reference already seen can be reused by CreateGrammaticalHits.
				Dictionary<BibleReference, ReadOnlyCollection<TextAlignmentColumnBase>> alignmentCache
					= new Dictionary<BibleReference, ReadOnlyCollection<TextAlignmentColumnBase>>();

				// Uses the preferred grammar resource for the lemma's language. If none opens,
				// work stops and GrammaticalPrepositions and HasContent are left untouched.
				GrammaticalRelationshipsResource grammarResource = resourceManager.OpenResource<GrammaticalRelationshipsResource>(
					resourceLists.GetPreferredGrammaticalRelationships(lemma.Language, ResourceFieldSet.ResourceId, AsyncWorkItem.Current));
				if (grammarResource == null)
				{
					yield break;
				}

				// The resource associated with the grammar data is passed to every hit conversion
				// below.
				Resource resource = resourceManager.OpenResource(grammarResource.GetAssociatedResourceId());

				// The lemma is converted to the grammar resource's analysis, using the key's word
				// number, before it is used to look up hits.
				lemma = Utility.LemmaUtility.ConvertTo(lemma, wordGuideKey.WordNumber,
					grammarResource.Analysis, resourceLists, AsyncWorkItem.Current);
				ReadOnlyCollection<GrammaticalPreposition> grammaticalHits = grammarResource.GetLemmaHitsByPreposition(lemma, AsyncWorkItem.Current);

				// Reverse interlinear
				ReverseInterlinearResource reverseInterlinear = SectionsUtility.OpenSectionReverseInterlinear(
					wordGuideKey.SourceResourceId, lemma.Language,
					reverseInterlinearManager, resourceManager, resourceLists, AsyncWorkItem.Current);
				// Work stops without a Bible reverse interlinear; the later cast of supersets to
				// BibleReference depends on this check.
				if (reverseInterlinear == null || !(reverseInterlinear.DataType is BibleDataType))
				{
					yield break;
				}
				ReadOnlyCollection<DataTypeReference> supersets = reverseInterlinear.GetReferenceSupersets();

				// Capacity is sized to the number of prepositions, since each one adds exactly one
				// entry.
				List<GrammaticalPrepositionData> listGramPrepData = new List<GrammaticalPrepositionData>(grammaticalHits.Count);
				foreach (GrammaticalPreposition gramPrep in grammaticalHits.UntilCanceled())
				{
					// The glosses are joined with a comma and space, so "in" and "among" give "in,
					// among".
					string glosses = StringUtility.Join(Utility.LemmaUtility.GetGlosses(gramPrep.Lemma, resourceLists, AsyncWorkItem.Current), ", ");

					List<GrammaticalPrepositionCaseModel> prepModelCases = new List<GrammaticalPrepositionCaseModel>();

					IEnumerable<GrammaticalHit> usages = gramPrep.Usages;
					// Distinct case names are taken in sorted order. Usages with cases B, A, B
					// yield cases A then B, and each is filtered from the full usages again.
					using (IEnumerator<string> eUniqueCases =
					(from h in usages select h.Case).Distinct().Order().UntilCanceled().GetEnumerator())
					{
						while( eUniqueCases.MoveNext())
						{
							string strCase = eUniqueCases.Current;
							List<GrammaticalHitModel> modelHits = new List<GrammaticalHitModel>();
							IEnumerable<GrammaticalHit> hits = from u in usages
																				 where u.Case == strCase
																				 select u;
							// Within a case, hits are ordered by their smallest reference. For a
							// hit with no references, FirstOrDefault gives the default value as
							// its key.
							foreach (GrammaticalHit hit in (from u in hits
																							orderby u.References.Order().FirstOrDefault()
																							select u).UntilCanceled())
							{
								GrammaticalHitModel modelHit = GrammarUtility.CreateGrammaticalHits(AsyncWorkItem.Current, catalog, reverseInterlinear,
									hit, supersets.Cast<BibleReference>(),
									resource, alignmentCache);
								// Hits that cannot be converted are dropped, so a case can still
								// be added with an empty hit list.
								if (modelHit != null)
								{
									modelHits.Add(modelHit);
								}
							}

							prepModelCases.Add(new GrammaticalPrepositionCaseModel(strCase, modelHits));

						}
					}

					// Gathers each preposition's cases, glosses and pronunciation into one entry
					// for the sync-context step.
					listGramPrepData.Add(new GrammaticalPrepositionData(
						gramPrep,
						prepModelCases,
						glosses,
						Resources.Pronunciations.PronunciationUtility.GetPronunciation(preferencesSource, catalog, resourceManager,
							gramPrep.Lemma)));
				}
				// The properties below are set only after returning to the sync context.
				yield return AsyncActions.SwitchToSyncContext;
				// Models are built here rather than on the thread pool. ToList().AsReadOnly()
				// publishes a fixed snapshot.
				section.GrammaticalPrepositions = (from d in listGramPrepData
												   select new GrammaticalPrepositionModel(d.Preposition.Lemma, d.Preposition.Case, d.Cases, d.Glosses,
														d.Pronunciation, resourceManager, section.m_transliterationManager)).ToList().AsReadOnly();

				// Content is reported only when at least one preposition was found.
				section.HasContent = section.GrammaticalPrepositions.Any();
			}
		}

		#endregion Public Properties

		#region Override Protected Methods

		#endregion Override Protected Methods

		#region Private Methods
		#endregion Private Methods

		#region Private Properties
		#endregion Private Properties

		#region Private Data Members
		/// <summary>
		/// These three models are not readonly; the public setters can replace them.
		/// </summary>
		private GenericViewModelWithBitmap m_genericViewModelAramaic;
		private GenericViewModelWithBitmap m_genericViewModelGreek;
		private GenericViewModelWithBitmap m_genericViewModelHebrew;

		private readonly ResourceManager m_resourceManager;
		private readonly ResourceLists m_resourceLists;

		private readonly LibraryCatalog m_libraryCatalog;
		private ReadOnlyCollection<GrammaticalPrepositionModel> m_selectedPreposition;
		private ReadOnlyCollection<GrammaticalPrepositionModel> m_collGrammaticalPrepositions;
		private string m_strLemmaLanguage;

		private readonly ReverseInterlinearManager m_reverseInterlinearManager;
		private readonly TransliterationManager m_transliterationManager;

		private readonly Sytato.Utility.Preferences.PreferencesSource m_preferencesSource;
		#endregion Private Data Members

		/// <summary>
		/// Carries one preposition's results from the thread-pool phase to the sync-context phase;
		/// its fields are readonly once constructed.
		/// </summary>
		struct GrammaticalPrepositionData
		{
			public GrammaticalPrepositionData(GrammaticalPreposition preposition, List<GrammaticalPrepositionCaseModel> listCases,
				string strGlosses, Pronunciation pronunciation)
			{
				m_preposition = preposition;
				m_listCases = listCases;
				m_strGlosses = strGlosses;
				m_pronunciation = pronunciation;
			}

			public GrammaticalPreposition Preposition
			{
				get	{ return m_preposition; }
			}
			readonly GrammaticalPreposition m_preposition;

			public List<GrammaticalPrepositionCaseModel> Cases
			{
				get { return m_listCases; }
			}
			readonly List<GrammaticalPrepositionCaseModel> m_listCases;

			public string Glosses
			{
				get { return m_strGlosses; }
			}
			readonly string m_strGlosses;

			public Pronunciation Pronunciation
			{
				get { return m_pronunciation; }
			}
			readonly Pronunciation m_pronunciation;
		}
	}
	#endregion Preposition Usage Section
}
