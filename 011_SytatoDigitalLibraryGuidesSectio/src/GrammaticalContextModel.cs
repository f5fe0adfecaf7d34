/*
 * Holds a titled list of grammatical hits and shows at most five of them until the user asks for
 * all. The constructor takes a snapshot of the hits and sets the more-items flag when there are
 * more than five. While that flag is set, Hits returns only the first five. ShowAllRelatedWords
 * clears the flag and passes this model back to its owning section.
 */
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Sytato.Utility;
using Sytato.Utility.Controls;
using Sytato.Utility.Windows;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[ObjectiveCVisible]
	public sealed class GrammaticalContextModel
	{
		private const int c_nSmallCollectionSize = 5;
		private readonly string m_strTitle;
		private readonly ReadOnlyCollection<GrammaticalHitModel> m_collHits;
		private readonly GrammaticalRelationshipsSection m_section;

		private bool m_bMoreItemsAvailable;

		public GrammaticalContextModel(GrammaticalRelationshipsSection section, string strTitle, IEnumerable<GrammaticalHitModel> seqHits)
		{
			m_section = section;
			m_strTitle = strTitle;
			// ToList copies the incoming sequence once, so later changes to the source do not
			// reach Hits or TotalCount.
			m_collHits = seqHits.ToList().AsReadOnly();

			m_bMoreItemsAvailable = m_collHits.Count > c_nSmallCollectionSize;
		}

		public string Title
		{
			get
			{
				return m_strTitle;
			}
		}

		public ReadOnlyCollection<GrammaticalHitModel> Hits
		{
			get
			{
				// While the flag is set, each read builds a new five-item collection; for example,
				// with 8 hits it returns the first 5, while TotalCount still reports 8.
				return MoreItemsAvailable
					? m_collHits.Take(c_nSmallCollectionSize).ToList().AsReadOnly()
					: m_collHits;
			}
		}

		public int TotalCount
		{
			get
			{
				return m_collHits.Count;
			}
		}

		public bool MoreItemsAvailable
		{
			get
			{
				return m_bMoreItemsAvailable;
			}
			
            set
            {
                m_bMoreItemsAvailable = value;
            }
		}

		/// <summary>
		/// Whenever the hit count is greater than 5,
		/// a link to show all related words is displayed instead of a listing
		/// of all the words. This behavior shows all of them.
		/// </summary>
		public Behavior ShowAllRelatedWordsBehavior
		{
			get
			{
				return new Behavior(ShowAllRelatedWords);
			}
		}

		public void ShowAllRelatedWords()
		{
			// The flag is cleared before UpdateContext, so the section reads the full Hits list
			// rather than the trimmed one.
			MoreItemsAvailable = false;
			m_section.UpdateContext(this);
		}
    }
}
