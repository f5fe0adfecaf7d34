// Stand-in for Wintellect.PowerCollections: a double-ended queue.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
	/// <summary>
	/// A double-ended queue, enumerated from front to back.
	/// </summary>
	public class Deque<T> : IEnumerable<T>
	{
		/// <summary>
		/// The number of items.
		/// </summary>
		public int Count
		{
			get { return m_items.Count; }
		}

		/// <summary>
		/// Adds the item at the back.
		/// </summary>
		public void AddToBack(T item)
		{
			m_items.AddLast(item);
		}

		/// <summary>
		/// The item at the front; throws if the deque is empty.
		/// </summary>
		public T GetAtFront()
		{
			if (m_items.Count == 0)
				throw new InvalidOperationException("The deque is empty.");
			return m_items.First.Value;
		}

		/// <summary>
		/// Removes and returns the item at the front; throws if the deque is empty.
		/// </summary>
		public T RemoveFromFront()
		{
			T item = GetAtFront();
			m_items.RemoveFirst();
			return item;
		}

		/// <summary>
		/// Removes all items.
		/// </summary>
		public void Clear()
		{
			m_items.Clear();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return m_items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		readonly LinkedList<T> m_items = new LinkedList<T>();
	}
}
