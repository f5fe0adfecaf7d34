/*
 * Result of a morphology comparison: the morph fields common to the compared items and,
 * optionally, the fields that vary along with the variant morph references.
 */
using System.Collections.ObjectModel;
using Sytato.Utility;
using Sytato.DataTypes.Morph;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[ObjectiveCVisible]
	public class MorphologyComparison
	{
		private readonly ReadOnlyCollection<MorphFieldReference> m_listCommonMorphs;
		private readonly ReadOnlyCollection<MorphFieldReference> m_listVariationMorphs;
		private readonly ReadOnlyCollection<MorphReference> m_listVariations;
		/// <summary>
		/// This form leaves VariationMorphs and Variations null, so code that reads them must check
		/// for null.
		/// </summary>
		public MorphologyComparison(ReadOnlyCollection<MorphFieldReference> listCommonMorphs) : this(listCommonMorphs, null, null)
		{
		}

		/// <summary>
		/// No argument is checked, and the collections are stored as given.
		/// </summary>
		public MorphologyComparison(ReadOnlyCollection<MorphFieldReference> listCommonMorphs, ReadOnlyCollection<MorphFieldReference> listVariationMorphs, ReadOnlyCollection<MorphReference> listVariations)
		{
			m_listCommonMorphs = listCommonMorphs;
			m_listVariationMorphs = listVariationMorphs;
			m_listVariations = listVariations;
		}

		public ReadOnlyCollection<MorphFieldReference> CommonMorphs
		{
			get { return m_listCommonMorphs; }
		}
		public ReadOnlyCollection<MorphFieldReference> VariationMorphs
		{
			get { return m_listVariationMorphs; }
		}
		public ReadOnlyCollection<MorphReference> Variations
		{
			get { return m_listVariations; }
		}
	}
}
