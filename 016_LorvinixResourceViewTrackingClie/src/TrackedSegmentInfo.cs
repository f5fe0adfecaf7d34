/*
 * Describes a span of a resource as an offset and a positive length, plus the moment it was seen.
 * The values are validated in the constructor and cannot change afterwards. Equality and hashing
 * cover all three values, so the same span seen at two different times counts as two different
 * segments.
 */
using System;
using Sytato.Utility;

namespace Lorvinix.ResourceViewTracking.Client
{
	public sealed class TrackedSegmentInfo : IEquatable<TrackedSegmentInfo>
	{
		/// <summary>
		/// Stamps the segment with the current UTC time. For example, (10, 5) covers offsets 10
		/// through 14, seen now.
		/// </summary>
		public TrackedSegmentInfo(int offset, int length)
				: this(offset, length, new DateTimeOffset(DateTime.UtcNow))
		{
		}

		public TrackedSegmentInfo(int offset, int length, DateTimeOffset date)
		{
		    // An offset of 0 is allowed, but a length of 0 is not, so every segment covers at
		    // least one position.
		    if (offset < 0)
                throw new ArgumentOutOfRangeException("offset", "offset must be non-negative.");
            if (length <= 0)
                throw new ArgumentOutOfRangeException("length", "length must be positive.");
            if (date.UtcDateTime.Kind != DateTimeKind.Utc)
                throw new ArgumentOutOfRangeException("date", "date must be UTC.");

		    m_offset = offset;
		    m_length = length;
		    m_date = date;
		}

		public int Offset { get { return m_offset; } }
		public int Length { get { return m_length; } }
		public DateTimeOffset DateTimeOffset { get { return m_date; } }

		#region IEquatable<TrackedSegmentInfo> Members

		public bool Equals(TrackedSegmentInfo other)
		{
			// DateTimeOffset == compares instants, so two dates for the same moment with different
			// UTC offsets count as equal.
			return other != null && other.m_offset == m_offset && other.m_length == m_length && other.m_date == m_date;
		}

		#endregion

		public override bool Equals(object obj)
		{
			return Equals(obj as TrackedSegmentInfo);
		}

		public override int GetHashCode()
		{
			// The hash combines the same three fields that Equals compares. DateTimeOffset hashes
			// by instant, which keeps it consistent with that comparison.
			return HashCodeUtility.CombineHashCodes(m_offset.GetHashCode(), m_length.GetHashCode(), m_date.GetHashCode());
		}

		public override string ToString()
		{
			return "offset={0}, length={1}, date={2}".FormatInvariant(m_offset, m_length, m_date.ToIso8601());
		}

        public static bool operator ==(TrackedSegmentInfo left, TrackedSegmentInfo right)
        {
            return ObjectImpl.OperatorEquality(left, right);
        }

        public static bool operator !=(TrackedSegmentInfo left, TrackedSegmentInfo right)
        {
            return ObjectImpl.OperatorInequality(left, right);
        }

		#region Private fields

		readonly int m_offset;
		readonly int m_length;
		readonly DateTimeOffset m_date;

		#endregion
	}
}
