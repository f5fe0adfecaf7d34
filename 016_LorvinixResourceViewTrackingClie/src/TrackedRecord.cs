/*
 * Immutable triple of source, resource and segment that the tracker saves and submits, with
 * equality over all three parts.
 */
using System;
using Sytato.Utility;

namespace Lorvinix.ResourceViewTracking.Client
{
	public sealed class TrackedRecord : IEquatable<TrackedRecord>
	{
		public TrackedRecord(TrackedSourceInfo source, TrackedResourceInfo resource, TrackedSegmentInfo segment)
		{
			// Nulls are rejected here, so Equals, GetHashCode and ToString need no null checks on
			// the parts.
			if (source == null)
				throw new ArgumentNullException("source");
			if (resource == null)
				throw new ArgumentNullException("resource");
			if (segment == null)
				throw new ArgumentNullException("segment");

			m_source = source;
			m_resource = resource;
			m_segment = segment;
		}

		public TrackedSourceInfo Source
		{
			get { return m_source; }
		}

		public TrackedResourceInfo Resource
		{
			get { return m_resource; }
		}

		public TrackedSegmentInfo Segment
		{
			get { return m_segment; }
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as TrackedRecord);
		}

		public bool Equals(TrackedRecord other)
		{
			// Each part is compared with its own type's == operator, so equality follows however
			// those types define it.
			return other != null &&
				   other.m_source == m_source &&
				   other.m_resource == m_resource &&
				   other.m_segment == m_segment;
		}

		public override int GetHashCode()
		{
			// Combines the hashes of the same three parts that Equals compares, keeping equal
			// records' hashes equal.
			return HashCodeUtility.CombineHashCodes(m_source.GetHashCode(), m_resource.GetHashCode(), m_segment.GetHashCode());
		}

		public override string ToString()
		{
			return StringUtility.FormatInvariant("source='{0}', resource='{1}', segment='{2}'", m_source, m_resource, m_segment);
		}

		public static bool operator ==(TrackedRecord left, TrackedRecord right)
		{
			return ObjectImpl.OperatorEquality(left, right);
		}

		public static bool operator !=(TrackedRecord left, TrackedRecord right)
		{
			return ObjectImpl.OperatorInequality(left, right);
		}

		private readonly TrackedSourceInfo m_source;
		private readonly TrackedResourceInfo m_resource;
		private readonly TrackedSegmentInfo m_segment;
	}
}
