using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Sytato.Utility;
using Sytato.Utility.Windows;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// Contains info about a single context in a usage summary.
	/// Information includes the context title and a lis of hits associated with this context.
	/// </summary>
	/// <remarks>
	/// Do not change the name or namespaces of this class without also updating the objectivec bridge.
	/// </remarks>
	[ObjectiveCVisible]
	public sealed class UsageSummaryContextModel : NotifyPropertyChangedImmutableBase
	{
		/// <summary>
		/// Constructs a <see cref="UsageSummaryContextModel"/>.
		/// </summary>
		/// <param name="strTitle">The title of the context.</param>
		/// <param name="seqHits">The hits that are associated with this context.</param>
		public UsageSummaryContextModel(string strTitle, IEnumerable<UsageSummaryHitModel> seqHits)
		{
			m_strTitle = strTitle;
			// The sequence is copied into a new list, so later changes to the caller's sequence do
			// not show in Hits; a null sequence throws here.
			m_collHits = seqHits.ToList().AsReadOnly();
		}

		/// <summary>
		/// Gets the title of the context.
		/// </summary>
		public string Title
		{
			get { return m_strTitle; }
		}

		/// <summary>
		/// Gets the collection of hits that are associated with the context.
		/// </summary>
		public ReadOnlyCollection<UsageSummaryHitModel> Hits
		{
			get { return m_collHits; }
		}

		/// <summary>
		/// Both fields are readonly and set only in the constructor, so a built context never
		/// changes after construction.
		/// </summary>
		private readonly string m_strTitle;
		private readonly ReadOnlyCollection<UsageSummaryHitModel> m_collHits;
	}
}
