using System.Collections.ObjectModel;

using Newtonsoft.Json;

using Sytato.Utility;
using Lorvinix.Sync;

namespace Lorvinix.Documents.Contracts.VisualFilters
{
	/// <summary>
	/// The filters that are active on a visual filter.
	/// </summary>
	public sealed class VisualFilterSelection : IHasEquivalence<VisualFilterSelection>
	{
		public VisualFilterSelection()
		{
		}

		/// <summary>
		/// The synthetic styles that this selection matches against.
		/// </summary>
		[JsonProperty("styles", NullValueHandling = NullValueHandling.Ignore)]
		public ReadOnlyCollection<string> Styles { get; set; }

		/// <summary>
		/// The fields that this selection matches against
		/// </summary>
		[JsonProperty("fields", NullValueHandling = NullValueHandling.Ignore)]
		public ReadOnlyCollection<string> Fields { get; set; }

		/// <summary>
		/// Two null collections compare equal, and a null selection is never equivalent.
		/// </summary>
		public bool IsEquivalentTo(VisualFilterSelection otherSelection)
		{
			return
				otherSelection != null &&
				EnumerableUtility.AreEqual(otherSelection.Styles, Styles) &&
				EnumerableUtility.AreEqual(otherSelection.Fields, Fields);
		}

		/// <summary>
		/// Empty collections are rejected so that "no filter" has a single representation, null,
		/// which equivalence relies on.
		/// </summary>
		public void Validate()
		{
			if (Styles != null && Styles.Count == 0)
			{
				throw new SyncItemException("Visual Filter Selection Styles must be null if empty.");
			}

			if (Fields != null && Fields.Count == 0)
			{
				throw new SyncItemException("Visual Filter Selection Fields must be null if empty.");
			}
		}

		/// <summary>
		/// The clone shares the Styles and Fields collections with the source rather than copying
		/// them.
		/// </summary>
		public VisualFilterSelection Clone()
		{
			return new VisualFilterSelection(this);
		}

		private VisualFilterSelection(VisualFilterSelection source) :
			this()
		{
			Styles = source.Styles;
			Fields = source.Fields;
		}
	}
}
