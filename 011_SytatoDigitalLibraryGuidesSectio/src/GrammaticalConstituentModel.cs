/*
 * Holds one constituent's display text and related words for a grammatical relationships section,
 * limiting the related words to five while more are flagged as available. ShowAllRelatedWords
 * clears that flag and has the owning section update this model, so RelatedWords then returns the
 * full list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;
using Sytato.Utility.Windows;
using System;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[ObjectiveCVisible]
	public sealed class GrammaticalConstituentModel : DataModel
	{
		private readonly String m_strDisplayText;
		private readonly ReadOnlyCollection<GrammaticalRelatedWordModel> m_collRelatedWords;
		private readonly GrammaticalRelationshipsSection m_section;
		private Boolean m_bMoreItemsAvailable;

		public GrammaticalConstituentModel(GrammaticalRelationshipsSection section, String displayText, IEnumerable<GrammaticalRelatedWordModel> seqRelatedWords, Boolean bMoreItemsAvailable)
		{
			this.m_section = section;
			this.m_strDisplayText = displayText;
			this.m_collRelatedWords =  seqRelatedWords.ToList().AsReadOnly();
			this.m_bMoreItemsAvailable = bMoreItemsAvailable;
		}

		public String DisplayText
		{
			get { return m_strDisplayText; }
		}

		public ReadOnlyCollection<GrammaticalRelatedWordModel> RelatedWords
		{
			// With 12 words and the flag set, a new five-item collection is built on each call;
			// with the flag clear, the stored collection is returned.
			get { return this.MoreItemsAvailable ? this.m_collRelatedWords.Take(5).ToList().AsReadOnly() : this.m_collRelatedWords; }
		}

		public Boolean MoreItemsAvailable
		{
			get { return this.m_bMoreItemsAvailable; }
			set { this.m_bMoreItemsAvailable = value; }
		}

		public Behavior ShowAllRelatedWordsBehavior
		{
			get
			{
				return new Behavior(this.ShowAllRelatedWords);
			}
		}

		public void ShowAllRelatedWords()
		{
			// Cleared before the update so the section sees the full list.
			this.m_bMoreItemsAvailable = false;
			this.m_section.UpdateConstituent(this);
		}
	}
}
