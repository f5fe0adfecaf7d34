/*
 * Holds one lemma concordance result: a collection of transliterations, each a sequence of
 * rich-text elements, and a collection of lemma references, with the hit data handed to the base
 * class. The constructor rejects null collections, and both properties return the stored
 * instances.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Sytato.DataTypes.Specific;
using Sytato.RichText;
using Sytato.Utility;

#endregion

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// Base result node for a Lemmas concordance
	/// </summary>
	[ObjectiveCVisible]
	public sealed class TranslationSectionConcordanceResultLemmas : TranslationSectionConcordanceResultBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public TranslationSectionConcordanceResultLemmas(ReadOnlyCollection<ReadOnlyCollection<RichTextElement>> collTransliteration, ReadOnlyCollection<LemmaReference> collLemmas, IEnumerable<ReferenceHit> seqReferenceHits, int nHitCount, int nTotalHitCount) : base(seqReferenceHits, nHitCount, nTotalHitCount)
		{
			// These checks run only after the base constructor has already received the hit
			// arguments.
			if (collTransliteration == null) throw new ArgumentNullException("collTransliteration");
			if (collLemmas == null) throw new ArgumentNullException("collLemmas");

			// The collections are stored as given, not copied.
			m_collTransliteration = collTransliteration;
			m_collLemmas = collLemmas;
		}

		/// <summary>
		/// Gets the transliterations
		/// </summary>
		public ReadOnlyCollection<ReadOnlyCollection<RichTextElement>> Transliterations
		{
			get { return m_collTransliteration; }
		}

		/// <summary>
		/// Gets the lemmas
		/// </summary>
		public ReadOnlyCollection<LemmaReference> Lemmas
		{
			get { return m_collLemmas; }
		}

		#region Member variables

		/// <summary>
		/// Each inner collection holds one transliteration's rich-text elements; no check ties its
		/// count to the lemma count.
		/// </summary>
		private readonly ReadOnlyCollection<ReadOnlyCollection<RichTextElement>> m_collTransliteration;
		private readonly ReadOnlyCollection<LemmaReference> m_collLemmas;

		#endregion
	}
}
