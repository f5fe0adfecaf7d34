// Stand-in for the maker's utility library: a pair as a value type. Only what the guide sections (011) use.
using System;
using System.Collections.Generic;

namespace Sytato.Utility
{
	/// <summary>
	/// Creates pairs.
	/// </summary>
	public static class TupleStruct
	{
		public static TupleStruct<T1, T2> Create<T1, T2>(T1 first, T2 second)
		{
			return new TupleStruct<T1, T2>(first, second);
		}
	}

	/// <summary>
	/// A pair of values; equal when both values are equal.
	/// </summary>
	public struct TupleStruct<T1, T2> : IEquatable<TupleStruct<T1, T2>>
	{
		public TupleStruct(T1 first, T2 second)
		{
			m_first = first;
			m_second = second;
		}

		public T1 First => m_first;

		public T2 Second => m_second;

		public bool Equals(TupleStruct<T1, T2> other)
		{
			return EqualityComparer<T1>.Default.Equals(m_first, other.m_first) && EqualityComparer<T2>.Default.Equals(m_second, other.m_second);
		}

		public override bool Equals(object obj)
		{
			return obj is TupleStruct<T1, T2> other && Equals(other);
		}

		public override int GetHashCode()
		{
			return (EqualityComparer<T1>.Default.GetHashCode(m_first) * 397) ^ EqualityComparer<T2>.Default.GetHashCode(m_second);
		}

		public override string ToString()
		{
			return "(" + m_first + ", " + m_second + ")";
		}

		public static bool operator ==(TupleStruct<T1, T2> left, TupleStruct<T1, T2> right) => left.Equals(right);
		public static bool operator !=(TupleStruct<T1, T2> left, TupleStruct<T1, T2> right) => !left.Equals(right);

		readonly T1 m_first;
		readonly T2 m_second;
	}
}
