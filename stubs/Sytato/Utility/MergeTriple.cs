// Stand-in for the maker's utility library: the three versions of a conflicting value and three-way merges over them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sytato.Utility
{
	/// <summary>
	/// The common original of a value and two later versions of it; the merges take each side's changes against the
	/// original, and the newer side's change where both changed. A null original counts as both sides having changed.
	/// </summary>
	public class MergeTriple<T>
	{
		/// <summary>
		/// The version both sides started from (may be null).
		/// </summary>
		public T Original { get; set; }

		/// <summary>
		/// The newer changed version.
		/// </summary>
		public T Newer { get; set; }

		/// <summary>
		/// The older changed version.
		/// </summary>
		public T Older { get; set; }

		/// <summary>
		/// Three-way merge of one property.
		/// </summary>
		public TP MergeProperty<TP>(Func<T, TP> getProperty)
		{
			return MergeProperty(getProperty, GetComparer<TP>());
		}

		/// <summary>
		/// Three-way merge of one property, compared with the comparer.
		/// </summary>
		public TP MergeProperty<TP>(Func<T, TP> getProperty, IEqualityComparer<TP> comparer)
		{
			TP newer = Get(Newer, getProperty);
			TP older = Get(Older, getProperty);
			if (Original != null && comparer.Equals(newer, Get(Original, getProperty)))
				return older;
			return newer;
		}

		/// <summary>
		/// Three-way merge of a set: what either side added is kept, what either side removed is dropped. A null set is empty.
		/// </summary>
		public IEnumerable<TI> MergeSet<TI>(Func<T, IEnumerable<TI>> getItems)
		{
			IEqualityComparer<TI> comparer = GetComparer<TI>();
			var original = new HashSet<TI>(Get(Original, getItems).EmptyIfNull(), comparer);
			var newer = new HashSet<TI>(Get(Newer, getItems).EmptyIfNull(), comparer);
			var older = new HashSet<TI>(Get(Older, getItems).EmptyIfNull(), comparer);
			return newer.Concat(older).Distinct(comparer)
				.Where(x => !original.Contains(x) || (newer.Contains(x) && older.Contains(x)))
				.ToList();
		}

		/// <summary>
		/// Three-way merge of a keyed collection, in the newer side's order (then the older side's additions). An item
		/// changed on one side takes that change; an item removed on one side and unchanged on the other is dropped;
		/// onConflict decides an item of the original that both sides changed.
		/// </summary>
		public IEnumerable<TI> MergeCollection<TI, TK>(Func<T, IEnumerable<TI>> getItems, Func<TI, TK> getKey, Func<MergeTriple<TI>, IEnumerable<TI>> onConflict)
			where TI : IHasEquivalence<TI>
		{
			var original = Get(Original, getItems).EmptyIfNull().ToDictionary(getKey);
			var newerItems = Get(Newer, getItems).EmptyIfNull().ToList();
			var olderItems = Get(Older, getItems).EmptyIfNull().ToList();
			var newer = newerItems.ToDictionary(getKey);
			var older = olderItems.ToDictionary(getKey);

			var result = new List<TI>();
			foreach (TK key in newerItems.Select(getKey).Concat(olderItems.Select(getKey).Where(x => !newer.ContainsKey(x))))
			{
				bool inOriginal = original.TryGetValue(key, out TI originalItem);
				bool inNewer = newer.TryGetValue(key, out TI newerItem);
				bool inOlder = older.TryGetValue(key, out TI olderItem);
				if (!inOriginal)
				{
					result.Add(inNewer ? newerItem : olderItem);
				}
				else if (!inNewer || !inOlder)
				{
					// removed on one side: kept only if the other side changed it
					TI kept = inNewer ? newerItem : olderItem;
					if (!kept.AreEquivalent(originalItem))
						result.Add(kept);
				}
				else if (newerItem.AreEquivalent(originalItem))
				{
					result.Add(olderItem);
				}
				else if (olderItem.AreEquivalent(originalItem) || newerItem.AreEquivalent(olderItem))
				{
					result.Add(newerItem);
				}
				else
				{
					result.AddRange(onConflict(new MergeTriple<TI> { Original = originalItem, Newer = newerItem, Older = olderItem }).EmptyIfNull());
				}
			}
			return result;
		}

		static TP Get<TP>(T value, Func<T, TP> getProperty)
		{
			return value == null ? default(TP) : getProperty(value);
		}

		static IEqualityComparer<TP> GetComparer<TP>()
		{
			if (typeof(IHasEquivalence<TP>).IsAssignableFrom(typeof(TP)))
				return new EquivalentComparer<TP>();
			return EqualityComparer<TP>.Default;
		}

		sealed class EquivalentComparer<TP> : IEqualityComparer<TP>
		{
			public bool Equals(TP x, TP y)
			{
				if (x == null || y == null)
					return x == null && y == null;
				return ((IHasEquivalence<TP>) x).IsEquivalentTo(y);
			}

			public int GetHashCode(TP obj)
			{
				return 0;
			}
		}
	}
}
