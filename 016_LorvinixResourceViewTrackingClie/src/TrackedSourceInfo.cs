/*
 * Identifies where tracking data came from, using a user id, a device-app id and a user agent
 * string. All three are validated in the constructor and cannot change afterwards. Value equality
 * over all three fields lets WebServiceResourceViewTrackerClientService group records from equal
 * sources together, even when they come from separate instances.
 */
using System;
using Sytato.Utility;

namespace Lorvinix.ResourceViewTracking.Client
{
	public sealed class TrackedSourceInfo : IEquatable<TrackedSourceInfo>
	{
		public TrackedSourceInfo(string userId, string deviceAppId, string userAgent)
		{
		    // All three nulls are rejected before any length or whitespace check, so those checks
		    // never dereference null.
		    if (userId == null)
                throw new ArgumentNullException("userId");
            if (deviceAppId == null)
                throw new ArgumentNullException("deviceAppId");
            if (userAgent == null)
                throw new ArgumentNullException("userAgent");
            // Empty strings and values with surrounding whitespace throw. For example, "u1 " is
            // rejected, while "u 1" is accepted.
            if (userId.Length == 0 || userId.Trim() != userId)
                throw new ArgumentException("userId must not be empty or have leading or trailing whitespace.", "userId");
            if (deviceAppId.Length == 0 || deviceAppId.Trim() != deviceAppId)
                throw new ArgumentException("deviceAppId must not be empty or have leading or trailing whitespace.", "deviceAppId");
            if (userAgent.Length == 0 || userAgent.Trim() != userAgent)
                throw new ArgumentException("userAgent must not be empty or have leading or trailing whitespace.", "userAgent");

		    m_userId = userId;
		    m_deviceAppId = deviceAppId;
		    m_userAgent = userAgent;
		}

		public string UserId { get { return m_userId; } }
		public string DeviceAppId { get { return m_deviceAppId; } }
		public string UserAgent { get { return m_userAgent; } }

		#region IEquatable<TrackedSourceInfo> Members

		public bool Equals(TrackedSourceInfo other)
		{
			// All three strings must match ordinally, so values that differ only in letter case
			// are different sources.
			return other != null && other.m_userId == m_userId && other.m_deviceAppId == m_deviceAppId && other.m_userAgent == m_userAgent;
		}

		#endregion

		public override bool Equals(object obj)
		{
			return Equals(obj as TrackedSourceInfo);
		}

		public override int GetHashCode()
		{
			// The hash combines all three fields that Equals compares, so equal sources hash
			// alike.
			return HashCodeUtility.CombineHashCodes(m_userId.GetHashCode(), m_deviceAppId.GetHashCode(), m_userAgent.GetHashCode());
		}

		public override string ToString()
		{
			// Each value is quoted, so embedded spaces stay visible in the output.
			return "userId='{0}', deviceAppId='{1}', userAgent='{2}'".FormatInvariant(m_userId, m_deviceAppId, m_userAgent);
		}

        public static bool operator ==(TrackedSourceInfo left, TrackedSourceInfo right)
        {
            return ObjectImpl.OperatorEquality(left, right);
        }

        public static bool operator !=(TrackedSourceInfo left, TrackedSourceInfo right)
        {
            return ObjectImpl.OperatorInequality(left, right);
        }

		#region Private fields

		readonly string m_userId;
		readonly string m_deviceAppId;
		readonly string m_userAgent;

		#endregion
	}
}
