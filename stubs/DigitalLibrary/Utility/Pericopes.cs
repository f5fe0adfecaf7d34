// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary.Utility): a resource of
// pericope sets (the passages a Bible is divided into), as tests fill it.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes.Bible;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Utility
{
	/// <summary>
	/// One passage of a set.
	/// </summary>
	public sealed class Pericope
	{
		public Pericope(BibleReference reference, string title = null)
		{
			Reference = reference;
			Title = title;
		}

		public BibleReference Reference { get; }

		public string Title { get; }
	}

	/// <summary>
	/// The passages a Bible is divided into.
	/// </summary>
	public sealed class PericopeSet
	{
		public PericopeSet(BibleDataType dataType, string sourceResourceId, LanguageName language, IEnumerable<Pericope> pericopes)
		{
			DataType = dataType;
			SourceResourceId = sourceResourceId;
			Language = language;
			Pericopes = pericopes.ToList().AsReadOnly();
		}

		public BibleDataType DataType { get; }

		public string SourceResourceId { get; }

		public LanguageName Language { get; }

		public ReadOnlyCollection<Pericope> Pericopes { get; }
	}

	/// <summary>
	/// A query of pericopes.
	/// </summary>
	public sealed class PericopeQuery
	{
		public BibleReference Reference { get; set; }
	}

	/// <summary>
	/// A resource of pericope sets.
	/// </summary>
	public sealed class PericopeSetsResource : Resource
	{
		public PericopeSetsResource(string resourceId)
			: base(resourceId)
		{
		}

		public List<PericopeSet> AllPericopeSets { get; } = new List<PericopeSet>();

		/// <summary>
		/// The pericopes of the sets that touch the query's reference, in order.
		/// </summary>
		public ReadOnlyCollection<Pericope> FindPericopes(IEnumerable<PericopeSet> sets, PericopeQuery query)
		{
			return sets.SelectMany(set => set.Pericopes).Where(p => query.Reference == null || p.Reference.Intersects(query.Reference))
				.OrderBy(p => p.Reference).ToList().AsReadOnly();
		}
	}
}
