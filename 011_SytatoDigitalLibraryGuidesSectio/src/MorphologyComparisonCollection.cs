/*
 * Builds, for a passage, the morphological fields to highlight for each word, and looks them up
 * again later by word number or by tag. Create always maps each tagged word of the current content
 * to its part of speech and named field references. When word numbers are present, it also gathers
 * differing morphologies for the same word number from other resources, one resource per morph
 * name. It then splits the merged fields into a first layer, with the entries whose merged count
 * equals the number of collected morphologies, and a second layer with the rest. GetComparison
 * reads the two dictionaries that Create fills and does not change them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Sytato.DataTypes;
using Sytato.DataTypes.Morph;
using Sytato.DigitalLibrary.Utility;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	public class MorphologyComparisonCollection
	{
		#region Constructor

		/// <summary>
		/// Passes an empty word-number dictionary so GetComparison can look up word numbers without
		/// a null check.
		/// </summary>
		private MorphologyComparisonCollection(Dictionary<string, MorphologyComparison> dictTagToMorphFields)
			: this(dictTagToMorphFields, new Dictionary<StringReference, MorphologyComparison>())
		{
		}

		private MorphologyComparisonCollection(Dictionary<string, MorphologyComparison> dictTagToMorphFields, Dictionary<StringReference, MorphologyComparison> dictWordNumberToMorphFields)
		{
			m_dictTagToMorphFields = dictTagToMorphFields;
			m_dictWordNumberToMorphFields = dictWordNumberToMorphFields;
		}

		#endregion

		#region Static Methods

		public static MorphologyComparisonCollection Create(IWorkState state, ResourceInfo infoCurrent, IEnumerable<ResourceInfo> seqResourceInfos, IEnumerable<RichTextContentUnitOld> seqRichTextContentUnits, bool bHasWordNumbers, DataTypeReference reference, ResourceManager resourceManager, RichTextContentExtractor extractor)
		{
			// ToDictionary throws if two units carry a word with the same tag and a morphology.
			Dictionary<string, MorphologyComparison> dictTagToMorphFields =
				(from unit in seqRichTextContentUnits
				 from data in unit.ContentData
				 where data.Morphology != null
				 select new { data.Tag, MorphFields = new MorphologyComparison(GetMorphFieldReferences(data.Morphology).ToList().AsReadOnly()) }).ToDictionary(
					 item => item.Tag,
					 item => item.MorphFields);

			// Without word numbers the words can't be matched across resources, so only the tag
			// lookup is built.
			if (!bHasWordNumbers)
			{
                return new MorphologyComparisonCollection(dictTagToMorphFields);
			}

			// NOTE: Start off with the current resource, since we know it has morphology comparisons available.
            HashSet<string> hshMorphNamesUsed = new HashSet<string>();
			// FindMorphName may return null, and the HashSet accepts it.
			string strInitialMorphName = FindMorphName(infoCurrent);
			hshMorphNamesUsed.Add(strInitialMorphName);

			// NOTE: Seed with the morph references from the current resource.
			Dictionary<StringReference, List<MorphReference>> dictWordNumberToMorphRefs = (from unit in seqRichTextContentUnits
                                                                                           from data in unit.ContentData
                                                                                           where data.WordNumber != null && data.Morphology != null
                                                                                           select data).DistinctBy(data => data.WordNumber).ToDictionary(data => data.WordNumber, data => new List<MorphReference> { data.Morphology });

			foreach (ResourceInfo info in seqResourceInfos)
			{
				string strMorphName = FindMorphName(info);
				// Only the first resource found for each morph name is extracted, which keeps one
				// morphology scheme from being counted more than once.
				if (strMorphName != null && !hshMorphNamesUsed.Contains(strMorphName))
				{
					hshMorphNamesUsed.Add(strMorphName);

					IEnumerable<RichTextContentUnitOld> seqContentUnits = extractor.ExtractUnitsOld(AsyncWorkItem.Current,
                                                                                             info.ResourceId,
                                                                                             reference);

					foreach (RichTextContentWordData wordData in seqContentUnits.SelectMany(unit => unit.ContentData))
					{
						if (wordData.WordNumber == null || wordData.Morphology == null)
						{
							continue;
						}

						// Word numbers that don't occur in the current resource are ignored, so
						// other resources never add new keys.
						List<MorphReference> seqMorphRefs = dictWordNumberToMorphRefs.GetValueOrDefault(wordData.WordNumber);
						if (seqMorphRefs == null)
						{
							continue;
						}

						// A morphology is added only when no similar one is already in the list,
						// so nMorphCount later counts distinct readings.
						if (!seqMorphRefs.Any(dtr => IsSimilar(dtr, wordData.Morphology)))
						{
							seqMorphRefs.Add(wordData.Morphology);
						}
					}
				}
			}

			Dictionary<StringReference, MorphologyComparison> dictWordNumberToMorphFields = new Dictionary<StringReference, MorphologyComparison>();

			foreach (KeyValuePair<StringReference, List<MorphReference>> kvp in dictWordNumberToMorphRefs)
			{
				// Every entry created below starts with a Count of 1, and each merge adds the two
				// counts.
				int nMorphCount = kvp.Value.Count;

				List<MorphPartOfSpeechOrField> seqMorphPartOfSpeechesOrFields = new List<MorphPartOfSpeechOrField>();

				foreach (MorphReference dtrMorph in kvp.Value)
				{
					MorphPartOfSpeechOrField partOfSpeechOrField = new MorphPartOfSpeechOrField(dtrMorph.PartOfSpeech);

					// Similar entries are merged rather than added. For noun-masculine and
					// noun-feminine the noun entry reaches a Count of 2, while the two gender
					// fields stay at 1 each unless they are similar.
					int nIndex = seqMorphPartOfSpeechesOrFields.FindIndex(x => x.IsSimilarTo(partOfSpeechOrField));
					if (nIndex >= 0)
					{
						seqMorphPartOfSpeechesOrFields[nIndex] = seqMorphPartOfSpeechesOrFields[nIndex].UnionWith(partOfSpeechOrField);
					}
					else
					{
						seqMorphPartOfSpeechesOrFields.Add(partOfSpeechOrField);
					}

					foreach (MorphFieldValue morphFieldValue in dtrMorph.FieldValues)
					{
						// Field values without a reference have nothing to highlight and are
						// skipped.
						if (morphFieldValue.Reference == null)
						{
							continue;
						}

						MorphPartOfSpeechOrField morphFieldReferenceOrPartOfSpeech = new MorphPartOfSpeechOrField(morphFieldValue);

						int nMorphReferenceIndex = seqMorphPartOfSpeechesOrFields.FindIndex(x => x.IsSimilarTo(morphFieldReferenceOrPartOfSpeech));
						if (nMorphReferenceIndex >= 0)
						{
							seqMorphPartOfSpeechesOrFields[nMorphReferenceIndex] = seqMorphPartOfSpeechesOrFields[nMorphReferenceIndex].UnionWith(morphFieldReferenceOrPartOfSpeech);
						}
						else
						{
							seqMorphPartOfSpeechesOrFields.Add(morphFieldReferenceOrPartOfSpeech);
						}
					}
				}

				// NOTE: This grouping seems random, but it's testing a slightly different criterion
				// to determine whether or not to highlight.  This criterion makes another layer of
				// highlighted morphological field values look cleaner.
				var seqPartsOfSpeech = new List<MorphPartOfSpeechOrField>(seqMorphPartOfSpeechesOrFields.Where(x => x.IsPartOfSpeech));
				seqPartsOfSpeech.AddRange(seqMorphPartOfSpeechesOrFields.Where(x => !x.IsPartOfSpeech));

				// In the two-morphology example, noun has a Count equal to nMorphCount (2) and
				// lands here, while the gender fields go to the second layer.
				ReadOnlyCollection<MorphFieldReference> seqFirstLayer =
					seqPartsOfSpeech.Where(x => x.Count == nMorphCount).Select(x => x.Reference).ToList().AsReadOnly();

				ReadOnlyCollection<MorphFieldReference> seqSecondLayer =
					seqPartsOfSpeech.Where(x => x.Count != nMorphCount).Select(x => x.Reference).ToList().AsReadOnly();

				// NullIfEmpty is applied so that an empty second layer is passed as null.
				var morphologyComparison =
					new MorphologyComparison(seqFirstLayer,
											 seqSecondLayer.NullIfEmpty(),
											 kvp.Value.AsReadOnly());

				dictWordNumberToMorphFields[kvp.Key] = morphologyComparison;
			}

			return new MorphologyComparisonCollection(dictTagToMorphFields, dictWordNumberToMorphFields);
		}

		/// <summary>
		/// Morphologies match only with the same data type and part of speech (compared with ==)
		/// and the same named, referenced field values in the same order.
		/// </summary>
		private static bool IsSimilar(MorphReference dtrFirst, MorphReference dtrSecond)
		{
			if (dtrFirst.DataType == dtrSecond.DataType &&
				dtrFirst.PartOfSpeech == dtrSecond.PartOfSpeech)
			{
				IEnumerable<MorphFieldValue> seqFirstFieldValues = dtrFirst.FieldValues.Where(
					value =>
					!StringUtility.IsNullOrEmpty(value.Name) &&
					value.Reference != null);
				IEnumerable<MorphFieldValue> seqSecondFieldValues = dtrSecond.FieldValues.Where(
					value =>
					!StringUtility.IsNullOrEmpty(value.Name) &&
					value.Reference != null);

				return seqFirstFieldValues.SequenceEqual(seqSecondFieldValues);
			}

			return false;
		}

		/// <summary>
		/// Takes the text between the "supports-" prefix and the following "-morph" of the first
		/// matching trait. For example, "supports-x-morph" gives "x". Returns null when no trait
		/// matches or the text between them is empty.
		/// </summary>
		private static string FindMorphName(ResourceInfo info)
		{
			int nPrefixLength = "supports-".Length;

			var seqMorphNames = (from trait in info.Traits
				where trait.StartsWith("supports-")
				let nIndex = trait.IndexOf("-morph", nPrefixLength)
				where nIndex >= 1
				let strMorph = trait.Substring(nPrefixLength, nIndex - nPrefixLength)
				where !string.IsNullOrEmpty(strMorph)
				select strMorph);

			return seqMorphNames.FirstOrDefault();
		}

		/// <summary>
		/// Lazily yields the part-of-speech reference and then the reference of every named field.
		/// A null morphology yields nothing.
		/// </summary>
		private static IEnumerable<MorphFieldReference> GetMorphFieldReferences(MorphReference dtrMorph)
		{
			if (dtrMorph != null)
			{
				yield return dtrMorph.PartOfSpeech.Reference;

				foreach (MorphFieldValue field in dtrMorph.FieldValues)
				{
					if (!string.IsNullOrEmpty(field.Name))
					{
						yield return field.Reference;
					}
				}
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// A word-number match takes precedence over the tag match. Null is returned when neither
		/// dictionary has the word.
		/// </summary>
		public MorphologyComparison GetComparison(RichTextContentWordData data)
		{
			if (data.WordNumber != null &&
				m_dictWordNumberToMorphFields.ContainsKey(data.WordNumber))
			{
				return m_dictWordNumberToMorphFields[data.WordNumber];
			}
			else if (m_dictTagToMorphFields.ContainsKey(data.Tag))
			{
				return m_dictTagToMorphFields[data.Tag];
			}
			else
			{
				return null;
			}
		}

		#endregion

		#region Private, Nested Types

		/// <summary>
		/// Holds either a part of speech or a field value together with how many similar items have
		/// been merged into it.
		/// </summary>
		private sealed class MorphPartOfSpeechOrField
		{
			private readonly MorphFieldValue? m_field;
			private readonly MorphPartOfSpeech m_pos;
			private int m_nCount = 1;

			public MorphPartOfSpeechOrField(MorphPartOfSpeech pos)
			{
				if (pos == null)
				{
					throw new ArgumentNullException("pos");
				}

				m_pos = pos;
			}

			public MorphPartOfSpeechOrField(MorphFieldValue field)
			{
				m_field = field;
			}

			public bool IsPartOfSpeech
			{
				get
				{
					return m_pos != null;
				}
			}

			public MorphFieldReference Reference
			{
				get
				{
					// With no part of speech, the field value is assumed to be set, which both
					// constructors ensure unless a null part of speech was rejected.
					return m_pos != null ? m_pos.Reference : m_field.Value.Reference;
				}
			}

			public int Count
			{
				get
				{
					return m_nCount;
				}

				set
				{
					m_nCount = value;
				}
			}

			/// <summary>
			/// Returns a new instance and leaves both inputs unchanged. It keeps a part of speech
			/// if either side has one, otherwise this side's field, and sums the counts.
			/// </summary>
			public MorphPartOfSpeechOrField UnionWith(MorphPartOfSpeechOrField other)
			{
				if (!IsSimilarTo(other))
				{
					throw new ArgumentException("Items must be similar.", "other");
				}

				MorphPartOfSpeech pos = m_pos ?? other.m_pos;
				MorphPartOfSpeechOrField partOfSpeechOrField = pos != null ? new MorphPartOfSpeechOrField(pos) : new MorphPartOfSpeechOrField(m_field.Value);
				partOfSpeechOrField.Count = m_nCount + other.m_nCount;

				return partOfSpeechOrField;
			}

			/// <summary>
			/// When one side holds a part of speech and the other a field, they are similar if
			/// their Similarities arrays share any value. A null array counts as empty.
			/// </summary>
			public bool IsSimilarTo(MorphPartOfSpeechOrField other)
			{
				if (m_pos != null && other.m_pos != null)
				{
					return m_pos.IsSimilarToPartOfSpeech(other.m_pos);
				}
				else if (m_field != null && other.m_field != null)
				{
					return m_field.Value.IsSimilarToField(other.m_field.Value);
				}

				int[] arrSimilarities = m_pos != null ? m_pos.Similarities : m_field.Value.Similarities;
				int[] arrOtherSimilarities = other.m_pos != null ? other.m_pos.Similarities : other.m_field.Value.Similarities;

				return arrSimilarities.EmptyIfNull().Intersect(arrOtherSimilarities.EmptyIfNull()).Any();
			}
		}

		#endregion

		#region Private Fields

		/// <summary>
		/// Keyed by word tag and always filled by Create.
		/// </summary>
		private readonly Dictionary<string, MorphologyComparison>
			m_dictTagToMorphFields;

		/// <summary>
		/// Keyed by word number. It is empty when the content has no word numbers.
		/// </summary>
		private readonly Dictionary<StringReference, MorphologyComparison>
			m_dictWordNumberToMorphFields;

		#endregion
	}
}
