// Stand-in for the maker's utility library: splits a run of items into batches of bounded count and size.
using System;

namespace Sytato.Utility
{
	/// <summary>
	/// Tracks the current batch; <see cref="StartsNewBatch"/> says when an item must begin a new one.
	/// </summary>
	public sealed class BatchTracker<T>
	{
		/// <summary>
		/// The most items in one batch (no limit if 0 or less).
		/// </summary>
		public int MaxCountPerBatch { get; set; }

		/// <summary>
		/// The largest total size of one batch (no limit if 0 or less); an item larger than this is a batch of its own.
		/// </summary>
		public int MaxSizePerBatch { get; set; }

		/// <summary>
		/// Gives an item's size.
		/// </summary>
		public Func<T, int> ItemSizeGetter { get; set; }

		/// <summary>
		/// Adds the item to the current batch and returns true if it had to start a new batch because the count or
		/// size of the current one would be exceeded.
		/// </summary>
		public bool StartsNewBatch(T item)
		{
			int size = MaxSizePerBatch > 0 && ItemSizeGetter != null ? ItemSizeGetter(item) : 0;
			bool startsNew = m_count != 0 &&
				((MaxCountPerBatch > 0 && m_count + 1 > MaxCountPerBatch) || (MaxSizePerBatch > 0 && m_size + size > MaxSizePerBatch));
			if (startsNew)
			{
				m_count = 0;
				m_size = 0;
			}
			m_count++;
			m_size += size;
			return startsNew;
		}

		int m_count;
		int m_size;
	}
}
