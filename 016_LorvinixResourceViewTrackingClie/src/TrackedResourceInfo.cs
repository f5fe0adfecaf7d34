/*
 * Identifies a resource by an id and a version string. Both are validated in the constructor and
 * cannot change afterwards. Value equality makes it usable as a dictionary key, as in the grouping
 * done by WebServiceResourceViewTrackerClientService.
 */
using System;
using Sytato.Utility;

namespace Lorvinix.ResourceViewTracking.Client
{
	public sealed class TrackedResourceInfo : IEquatable<TrackedResourceInfo>
	{
		public TrackedResourceInfo(string id, string version)
		{
            // Both nulls are rejected first, so the Length and Trim calls below cannot dereference
            // null.
            if (id == null)
                throw new ArgumentNullException("id");
            if (version == null)
                throw new ArgumentNullException("version");
            // Trim() != id rejects leading or trailing whitespace: " abc" throws, while "a bc" is
            // accepted.
            if (id.Length == 0 || id.Trim() != id)
                throw new ArgumentException("id must not be empty or have leading or trailing whitespace.", "id");
            if (version.Length == 0 || version.Trim() != version)
                throw new ArgumentException("version must not be empty or have leading or trailing whitespace.", "version");

		    m_id = id;
		    m_version = version;
		}

		public string Id { get { return m_id; } }
		public string Version { get { return m_version; } }

		#region IEquatable<TrackedResourceInfo> Members

		public bool Equals(TrackedResourceInfo other)
		{
			// String == compares ordinally, so "Doc" and "doc" are different resources, and both
			// id and version must match.
			return other != null && other.m_id == m_id && other.m_version == m_version;
		}

		#endregion

		public override bool Equals(object obj)
		{
			return Equals(obj as TrackedResourceInfo);
		}

		public override int GetHashCode()
		{
			// The hash is built from the same two fields that Equals compares, so equal instances
			// hash the same way.
			return HashCodeUtility.CombineHashCodes(m_id.GetHashCode(), m_version.GetHashCode());
		}

		public override string ToString()
		{
			return "id='{0}', version='{1}'".FormatInvariant(m_id, m_version);
		}

        public static bool operator ==(TrackedResourceInfo left, TrackedResourceInfo right)
        {
            return ObjectImpl.OperatorEquality(left, right);
        }

        public static bool operator !=(TrackedResourceInfo left, TrackedResourceInfo right)
        {
            return ObjectImpl.OperatorInequality(left, right);
        }

		#region Private fields

		readonly string m_id;
		readonly string m_version;

		#endregion
	}
}
