/*
 * Models a preposition lemma together with its usages grouped by case, built on the shared lemma
 * base for glosses, pronunciation and transliteration. UsageCount totals the hits over every case
 * group, and DisplayText appends case letters taken from the case string to the lemma text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Guides;
using Sytato.DigitalLibrary.Resources.Pronunciations;
using Sytato.RichText;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;
using Sytato.Utility.Windows.Threading;

using System.Windows.Controls;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    [ObjectiveCVisible]
	public sealed class GrammaticalPrepositionModel : LemmaWordModelBase
	{
		private readonly string m_strCase;

		private readonly ReadOnlyCollection<GrammaticalPrepositionCaseModel> m_collUsages;

		/// <summary>
		/// Only these initial letters are appended to DisplayText; any other case name is dropped.
		/// </summary>
		private static readonly List<char> c_validCaseAbbreviations = new List<char> { 'A', 'D', 'G' };

		public int UsageCount
		{
			get
			{
				// Sums hit counts across the case groups, so two groups of 3 and 2 hits give 5 and
				// the label "5 results".
				return this.m_collUsages.Sum((GrammaticalPrepositionCaseModel w) => w.Hits.Count);
			}
		}

		public string UsageCountDisplayText
		{
			get
			{
				int usageCount = this.UsageCount;
				return string.Format("{0} {1}", usageCount, (usageCount == 1) ? "result" : "results");
			}
		}

		public LanguageName Language
		{
			get
			{
				return base.Lemma.Language;
			}
		}

		public ReadOnlyCollection<GrammaticalPrepositionCaseModel> Usages
		{
			get
			{
				return this.m_collUsages;
			}
		}

		public string DisplayText
		{
			get
			{
				string text = base.Lemma.Text;
				if (!string.IsNullOrEmpty(this.m_strCase))
				{
					// Example: lemma "epi" with case "gen+acc" splits into GEN and ACC, sorts
					// descending to GEN, ACC, and yields "epiGA"; a case string of "dat" yields
					// "epiD".
					string[] array = this.m_strCase.ToUpper().Split("+".ToCharArray());
					foreach (string current in from c in array
					orderby c descending
					select c)
					{
						char c2 = current.First<char>();
						if (GrammaticalPrepositionModel.c_validCaseAbbreviations.Contains(c2))
						{
							text += c2;
						}
					}
				}
				return text;
			}
		}

		public Control ParentControl { get; set; }

		public GrammaticalPrepositionModel(LemmaReference dtrLemma, string strCase, IEnumerable<GrammaticalPrepositionCaseModel> seqUsages, string strGlosses, Pronunciation pronunciation, ResourceManager resourceManager, TransliterationManager transliterationManager) : base(dtrLemma, strGlosses, pronunciation, transliterationManager, resourceManager)
		{
			this.m_strCase = strCase;
			this.m_collUsages = seqUsages.ToList<GrammaticalPrepositionCaseModel>().AsReadOnly();
		}
	}
}
