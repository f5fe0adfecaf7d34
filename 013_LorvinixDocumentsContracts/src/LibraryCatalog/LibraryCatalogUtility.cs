/*
 * Splits and joins sync ids of the form userId/resourceId, where the resource part may itself
 * contain slashes.
 */
using System;

using Sytato.Utility;

namespace Lorvinix.Documents.Contracts.LibraryCatalog
{
	public sealed class LibraryCatalogUtility
	{
		public static void SplitSyncId(string syncId, out int userId, out string resourceId)
		{
			try
			{
				// A count of 2 splits at the first slash only, so "42/a/b" gives 42 and "a/b".
				string[] idParts = syncId.Split(new char[] { '/' }, 2);

				if (idParts.Length != 2)
				{
					throw new FormatException("Invalid sync Id");
				}

				// A number outside the int range raises OverflowException, which the
				// FormatException catch does not wrap.
				userId = int.Parse(idParts[0]);
				resourceId = idParts[1];
			}
			catch (FormatException e)
			{
				throw new Lorvinix.Sync.SyncItemException(StringUtility.FormatInvariant("Failed to parse sync Id: '{0}'. Should be in the format '(userId)/(resourceId)'", syncId), e);
			}
		}

		public static bool TrySplitSyncId(string syncId, out int userId, out string resourceId)
		{
			string[] idParts = syncId.Split(new[] { '/' }, count: 2);

			if (idParts.Length != 2 ||
				!int.TryParse(idParts[0], out userId))
			{
				// Both outputs must be assigned on every path, so a failure yields 0 and null.
				userId = 0;
				resourceId = null;
				return false;
			}

			resourceId = idParts[1];
			return true;
		}

		public static string JoinSyncId(int userId, string resourceId)
		{
			return userId + "/" + resourceId;
		}
	}
}
