/*
 * Builds a guide section that offers translations for original-language words, plus a result type
 * that combines aligned translation words with references. The section passes null as the second
 * base-constructor argument, accepts only keys that carry a lemma, and gets its translation source
 * from the key's language. CombinedTranslationResult keeps one word list per position, seeded from
 * the constructor's words and widened by AddWordSet, and keeps its references in sorted order.
 */
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.ViewModels;
using Sytato.Utility;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.Resources;
using System.Windows;
using System.Linq;
using Sytato.Utility.Windows;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.RichText;
using Sytato.Utility.Windows.Controls;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    public class OriginalLanguageTranslationSection : TranslationSectionBase
    {
        public OriginalLanguageTranslationSection(ReverseInterlinearManager reverseInterlinearManager, LibraryCatalog libraryCatalog, GuideServices guideServices) : base(reverseInterlinearManager, null, libraryCatalog, guideServices)
        {
        }
		
        public override string Name
        {
            get { return "OriginalLanguageTranslation"; }
        }

        public override string Title
        {
			get { return OurResources.GuidePanelOriginalLanguageTranslationSectionTitle; }
        }

        public override string Description
        {
			get { return OurResources.GuidePanelOriginalLanguageTranslationSectionDescription; }
        }

		public override string SortTitle
		{
			get { return OurResources.GuidePanelOriginalLanguageTranslationSectionTitle; }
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
		/// A copy is built fresh from the given services; no state of this instance is carried
		/// over.
		/// </summary>
		protected override GuideSection OnCopyCore(ReverseInterlinearManager reverseInterlinearManager, LibraryCatalog libraryCatalog, GuideServices guideServices)
		{
            return new OriginalLanguageTranslationSection(reverseInterlinearManager, libraryCatalog, guideServices);
		}

		protected override bool OnSupportsKey(WordGuideKey key)
		{
			// Keys without a lemma are rejected, so this section is not offered for them.
			return key.Lemma != null;
		}

		protected override TranslationSectionSourceBase GetTranslationSectionSource()
		{
			return new TranslationSectionSource(Key.Language);
		}
    }//class

	public sealed class CombinedTranslationResult
	{
		private const int c_nMaxWordCount = 3;
		private const string c_strEllipsis = "…";

		public CombinedTranslationResult(IEnumerable<string> seqWords, IEnumerable<string> seqStemmedWords, IEnumerable<DataTypeReference> seqReferences)
		{
			m_collStemmedWords = seqStemmedWords.ToList().AsReadOnly();
			// Each word starts its own list, so list i collects every alternative later added for
			// position i.
			m_listWordSets = seqWords.Select(str => new List<string> { str }).ToList();
			m_listReferences = new List<DataTypeReference>();
			AddReferences(seqReferences);
		}

		public ReadOnlyCollection<string> GetWords()
		{
			// Picks the shortest word per position; because GetLabelText sorts these lists in
			// place, which equal-length word wins can change once a label has been built.
			return m_listWordSets.Select(list => GetBestWord(list)).ToList().AsReadOnly();
		}

		public string GetLabelText()
		{
			var listParts = new List<string>();
			foreach (var list in m_listWordSets)
			{
				// This sorts the stored list itself, not a copy. Example:
				// {"Lord","God","Master","King"} becomes "God, King, Lord" followed by the
				// ellipsis, since only three words are shown.
				list.Sort(StringComparer.CurrentCultureIgnoreCase);
				string strPart = StringUtility.Join(list.Take(c_nMaxWordCount), ", ");
				if (list.Count > c_nMaxWordCount)
					strPart += c_strEllipsis;
				listParts.Add(strPart);
			}
			// A part that came out empty is shown as the ellipsis, and parts are separated by
			// single spaces.
			return StringUtility.Join(listParts.AsReadOnly().Select(x => StringUtility.DefaultIfEmpty(x, c_strEllipsis)), " ");
		}

		public ReadOnlyCollection<string> StemmedWords { get { return m_collStemmedWords; } }

		public ReadOnlyCollection<DataTypeReference> References { get { return m_listReferences.AsReadOnly(); } }

		public void AddReferences(IEnumerable<DataTypeReference> seqReferences)
		{
			foreach (BibleReference refNew in seqReferences.WhereNotNull())
			{
				int nIndex;
				// The index from the search is used as the insertion point, so the list stays in
				// CompareTo order; a reference equal to one already present is still inserted.
				ListUtility.BinarySearchForKey(m_listReferences, refNew, (left, right) => left.CompareTo(right), out nIndex);
				m_listReferences.Insert(nIndex, refNew);
			}
		}

		public void AddWordSet(IEnumerable<string> seqWordSet)
		{
			var listWordsNew = seqWordSet.ToList();
			// The new set must have exactly one word per existing position; a word already in that
			// position's list, compared ignoring case, is not added again.
			Verify.IsTrue(listWordsNew.Count == m_listWordSets.Count);
			for (int i = 0; i < listWordsNew.Count; ++i)
			{
				string strNew = listWordsNew[i];
				var listWords = m_listWordSets[i];
				if (!listWords.Contains(strNew, StringComparer.CurrentCultureIgnoreCase))
					listWords.Add(strNew);
			}
		}

		private static string GetBestWord(IEnumerable<string> listWords)
		{
			// The best word is the first of the shortest words.
			string strBest = null;
			int cchBest = int.MaxValue;
			foreach (string strOne in listWords)
			{
				// Nulls count as infinitely long and the test is strict, so a null is never picked
				// and an empty or all-null list yields null. Example: {"beloved","dear","love"}
				// gives "dear", the first of the length-4 words.
				int cchOne = strOne == null ? int.MaxValue : strOne.Length;
				if (cchOne < cchBest)
				{
					strBest = strOne;
					cchBest = cchOne;
				}
			}
			return strBest;
		}

		private readonly ReadOnlyCollection<string> m_collStemmedWords;
		private readonly List<List<string>> m_listWordSets;
		private readonly List<DataTypeReference> m_listReferences;
	}
}//namespace
