// Stand-in for the maker's utility library: sequence helpers that the guide sections (011) use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sytato.Utility.Threading;

namespace Sytato.Utility
{
	public static partial class EnumerableUtility
	{
		/// <summary>
		/// The items until the work is cancelled: enumeration stops quietly before the first item read after that.
		/// </summary>
		public static IEnumerable<T> UntilCanceled<T>(this IEnumerable<T> sequence, IWorkState state)
		{
			foreach (T item in sequence)
			{
				if (state != null && state.Canceled)
					yield break;
				yield return item;
			}
		}

		/// <summary>
		/// The items until the running work (<see cref="AsyncWorkItem.Current"/>) is cancelled.
		/// </summary>
		public static IEnumerable<T> UntilCanceled<T>(this IEnumerable<T> sequence)
		{
			return UntilCanceled(sequence, TaskUtility.CurrentWorkState);
		}

		/// <summary>
		/// The sequence, or an empty one for null (for untyped sequences such as NotifyCollectionChangedEventArgs.NewItems).
		/// </summary>
		public static IEnumerable EmptyIfNull(this IEnumerable sequence)
		{
			return sequence ?? new object[0];
		}

		/// <summary>
		/// Adds the items to the collection (a set keeps one of equal items).
		/// </summary>
		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			foreach (T item in items)
				collection.Add(item);
		}

		/// <summary>
		/// True (with the item) if an item matches.
		/// </summary>
		public static bool TryFirst<T>(this IEnumerable<T> sequence, Func<T, bool> predicate, out T first)
		{
			foreach (T item in sequence)
			{
				if (predicate(item))
				{
					first = item;
					return true;
				}
			}
			first = default(T);
			return false;
		}

		/// <summary>
		/// The first item, or the default value for an empty sequence.
		/// </summary>
		public static T FirstOrDefault<T>(this IEnumerable<T> sequence, T defaultValue)
		{
			foreach (T item in sequence)
				return item;
			return defaultValue;
		}

		/// <summary>
		/// A sequence of the one item.
		/// </summary>
		public static IEnumerable<T> Enumerate<T>(this T item)
		{
			yield return item;
		}

		/// <summary>
		/// The items without those at the end that match (e.g. trailing stop words).
		/// </summary>
		public static IEnumerable<T> TrimEndWhere<T>(this IEnumerable<T> sequence, Func<T, bool> predicate)
		{
			var listPending = new List<T>();
			foreach (T item in sequence)
			{
				if (predicate(item))
				{
					listPending.Add(item);
					continue;
				}
				foreach (T pending in listPending)
					yield return pending;
				listPending.Clear();
				yield return item;
			}
		}

		/// <summary>
		/// The value, or null for an empty string (for callers that name this class).
		/// </summary>
		public static string NullIfEmpty(string value)
		{
			return string.IsNullOrEmpty(value) ? null : value;
		}

		/// <summary>
		/// The base type's view of the items.
		/// </summary>
		public static IEnumerable<TBase> Upcast<TDerived, TBase>(this IEnumerable<TDerived> sequence)
			where TDerived : TBase
		{
			return sequence.Select(item => (TBase) item);
		}

		/// <summary>
		/// The items of the derived type (others are skipped).
		/// </summary>
		public static IEnumerable<TDerived> Downcast<TBase, TDerived>(this IEnumerable<TBase> sequence)
			where TDerived : TBase
		{
			return sequence.OfType<TDerived>();
		}
	}
}
