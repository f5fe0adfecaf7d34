/*
 * Marks a position in the sync stream as a revision number, an optional item id within it, and a
 * last-completed revision number. Milestones compare by revision and then by item id. They
 * round-trip through a compact string, which the JSON converter uses as their wire form.
 */
using System;
using System.Collections.Generic;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;
using StringUtility = Sytato.Utility.StringUtility;

namespace Lorvinix.Sync
{
	[JsonConverter(typeof(SyncMilestoneJsonConverter))]
	public struct SyncMilestone : IEquatable<SyncMilestone>, IComparable<SyncMilestone>, IComparable
	{
		public static SyncMilestone Create(long? revisionNumber, string itemId, long? lastCompletedRevisionNumber)
		{
			return new SyncMilestone(revisionNumber, itemId, lastCompletedRevisionNumber);
		}

		public static SyncMilestone FromRevisionNumberAndItemId(long? revisionNumber, string itemId = null)
		{
			return new SyncMilestone(revisionNumber, itemId);
		}

		public static SyncMilestone FromSyncItem(SyncItem syncItem)
		{
			return new SyncMilestone(syncItem.RevisionNumber, syncItem.Id);
		}

		public static SyncMilestone FromPermission(SyncPermission permission)
		{
			return new SyncMilestone(permission.RevisionNumber, permission.Id);
		}

		/// <summary>
		/// Inverse of ToString. Null text gives null, and empty text gives the default milestone
		/// with every field null. For example, "42:abc¦40" gives revision 42, item abc and last
		/// completed 40. "42" gives revision 42 with no item, so the constructor sets last
		/// completed to 42. long.Parse throws on non-numeric parts.
		/// </summary>
		public static SyncMilestone? FromString(string text)
		{
			if (text == null)
				return null;
			if (text.Length == 0)
				return new SyncMilestone();
			// Only the first colon splits, so an item id may itself contain colons.
			var parts = text.Split(new[] { ':' }, 2);
			var revisionNumber = parts[0].Length == 0 ? (long?) null : long.Parse(parts[0]);
			string itemId;
			long? lastCompletedRevisionNumber;
			if (parts.Length == 2)
			{
				var topParts = parts[1].Split(new[] { '\u00A6' /*¦*/ });
				// If the rest does not split into exactly two pieces on ¦, the whole rest becomes
				// the item id and last completed stays null.
				if (topParts.Length == 2)
				{
					itemId = topParts[0];
					lastCompletedRevisionNumber = topParts[1].Length == 0 ? (long?) null : long.Parse(topParts[1]);
				}
				else
				{
					itemId = parts[1];
					lastCompletedRevisionNumber = null;
				}
			}
			else
			{
				itemId = null;
				lastCompletedRevisionNumber = null;
			}
			return new SyncMilestone(revisionNumber, itemId, lastCompletedRevisionNumber);
		}

		public long? RevisionNumber { get { return m_revisionNumber; } }
		public string ItemId { get { return m_itemId; } }
		public long? LastCompletedRevisionNumber { get { return m_lastCompletedRevisionNumber; } }

		/// <summary>
		/// LastCompletedRevisionNumber is ignored here and in GetHashCode, so milestones that
		/// differ only in it are equal.
		/// </summary>
		public bool Equals(SyncMilestone other)
		{
			return m_revisionNumber == other.m_revisionNumber && m_itemId == other.m_itemId;
		}

		public override bool Equals(object obj)
		{
			return obj is SyncMilestone && Equals((SyncMilestone) obj);
		}

		public override int GetHashCode()
		{
			return HashCodeUtility.CombineHashCodes(
				m_revisionNumber.GetHashCode(),
				ObjectUtility.GetHashCode(m_itemId));
		}

		public int CompareTo(SyncMilestone other)
		{
			// A null revision sorts before any number, and the ordinal comparer puts a null item
			// id first. So the revision-only milestone precedes every item milestone of the same
			// revision.
			int result = Comparer<long?>.Default.Compare(m_revisionNumber, other.m_revisionNumber);
			if (result != 0)
				return result;
			return StringComparer.Ordinal.Compare(m_itemId, other.m_itemId);
		}

		int IComparable.CompareTo(object obj) { return ComparableImpl.CompareToObject(this, obj); }
		public static bool operator ==(SyncMilestone left, SyncMilestone right) { return left.Equals(right); }
		public static bool operator !=(SyncMilestone left, SyncMilestone right) { return !left.Equals(right); }
		public static bool operator <(SyncMilestone left, SyncMilestone right) { return left.CompareTo(right) < 0; }
		public static bool operator >(SyncMilestone left, SyncMilestone right) { return left.CompareTo(right) > 0; }
		public static bool operator <=(SyncMilestone left, SyncMilestone right) { return left.CompareTo(right) <= 0; }
		public static bool operator >=(SyncMilestone left, SyncMilestone right) { return left.CompareTo(right) >= 0; }

		public override string ToString()
		{
			if (m_itemId == null)
			{
				// Without an item id, last completed equals the revision, so only the number is
				// written. A null revision gives an empty string, which FromString reads back as
				// the default milestone.
				return m_revisionNumber.ToString();
			}
			// ¦ is Broken Bar U+00A6
			return m_revisionNumber + ":" + m_itemId + Char.ConvertFromUtf32(0xA6) + m_lastCompletedRevisionNumber;
		}

		private SyncMilestone(long? revisionNumber, string itemId, long? lastCompletedRevisionNumber = null)
		{
			m_revisionNumber = revisionNumber;
			m_itemId = itemId;
			m_lastCompletedRevisionNumber = itemId == null ? revisionNumber : lastCompletedRevisionNumber;
		}

		readonly string m_itemId;
		readonly long? m_revisionNumber;                // null if not specified
		readonly long? m_lastCompletedRevisionNumber;
	}
}
