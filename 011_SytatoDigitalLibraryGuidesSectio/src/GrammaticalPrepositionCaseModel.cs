/*
 * Holds the hits for one grammatical case of a preposition as a fixed read-only list, with a
 * singular or plural count label and an expansion flag that starts out true.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility.Windows;

using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    [ObjectiveCVisible]
	public sealed class GrammaticalPrepositionCaseModel : NotifyPropertyChangedImmutableBase
	{
		private readonly ReadOnlyCollection<GrammaticalHitModel> m_collHits;

		private readonly string m_strCase;

		public bool IsExpanded { get; set; }

		public string Case
		{
			get
			{
				return this.m_strCase;
			}
		}

		public ReadOnlyCollection<GrammaticalHitModel> Hits
		{
			get
			{
				return this.m_collHits;
			}
		}

		public string UsageCount
		{
			get
			{
				int count = this.m_collHits.Count;
				return string.Format("{0} {1}", count, (count == 1) ? "result" : "results");
			}
		}

		public GrammaticalPrepositionCaseModel(string strCase, IEnumerable<GrammaticalHitModel> seqHits)
		{
			this.m_strCase = strCase;
			// The sequence is copied into a list once here, so Hits and UsageCount never
			// re-enumerate the caller's sequence; a null sequence throws.
			this.m_collHits = seqHits.ToList<GrammaticalHitModel>().AsReadOnly();
			this.IsExpanded = true;
		}
	}
}
