// Stand-in for the maker's utility library: sequence helpers used by the sync framework.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Sytato.Utility
{
	public static partial class EnumerableUtility
	{
		/// <summary>
		/// Splits the sequence into consecutive batches, starting a new batch whenever startsNewBatch returns true for an item.
		/// </summary>
		public static IEnumerable<ReadOnlyCollection<T>> EnumerateBatches<T>(this IEnumerable<T> sequence, Func<T, bool> startsNewBatch)
		{
			var batch = new List<T>();
			foreach (T item in sequence)
			{
				if (startsNewBatch(item) && batch.Count != 0)
				{
					yield return batch.AsReadOnly();
					batch = new List<T>();
				}
				batch.Add(item);
			}
			if (batch.Count != 0)
				yield return batch.AsReadOnly();
		}
	}
}
