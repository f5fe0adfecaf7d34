using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// The readings one lectionary resource gives for the passage, in date order.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class LectionaryResourceResult
	{
		public LectionaryResourceResult(string strResourceTitle, string strResourceId, IEnumerable<LectionaryResult> seqLectionaryResults)
		{
			ResourceTitle = strResourceTitle;
			ResourceId = strResourceId;
			LectionaryResults = seqLectionaryResults.ToList().AsReadOnly();
		}

		public string ResourceTitle { get; }

		public string ResourceId { get; }

		public ReadOnlyCollection<LectionaryResult> LectionaryResults { get; }
	}
}
