// Stand-in for the maker's utility library: a read-only view of a dictionary.
using System.Collections.Generic;

namespace Sytato.Utility
{
	/// <summary>
	/// A read-only dictionary.
	/// </summary>
	public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
	{
		public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary)
			: base(dictionary)
		{
		}
	}
}
