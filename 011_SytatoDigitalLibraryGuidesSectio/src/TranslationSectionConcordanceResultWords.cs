#region Imports

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.Utility;

#endregion

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// The concordance of a ring segment that stands for translated words: a key for each word (null where the word
	/// is empty) and the verses.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class TranslationSectionConcordanceResultWords : TranslationSectionConcordanceResultBase
	{
		public TranslationSectionConcordanceResultWords(IEnumerable<WordGuideKey> seqKeys, IEnumerable<ReferenceHit> seqReferenceHits, int nHitCount, int nTotalHitCount)
			: base(seqReferenceHits, nHitCount, nTotalHitCount)
		{
			if (seqKeys == null) throw new ArgumentNullException("seqKeys");

			m_collKeys = seqKeys.ToList().AsReadOnly();
		}

		public ReadOnlyCollection<WordGuideKey> Keys
		{
			get { return m_collKeys; }
		}

		#region Member variables

		private readonly ReadOnlyCollection<WordGuideKey> m_collKeys;

		#endregion
	}
}
