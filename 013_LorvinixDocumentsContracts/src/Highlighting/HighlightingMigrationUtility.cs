/*
 * Builds GUIDs and fallback names for migrated highlighting data. Both GUID overloads join the
 * user ID and name as "userId/name" and pass that text, with a fixed namespace GUID, to
 * GuidUtility.Create.
 */
using System;
using Sytato.Utility;

namespace Lorvinix.Documents.Contracts.Highlighting
{
	public static class HighlightingMigrationUtility
	{
		public static readonly string MissingPaletteName = "—";

		private static readonly Guid s_importNamespace = new Guid("001303fa-109b-44e7-ad94-0cb88d644e20");

		public static Guid CreateNamespacedGuidForMigration(string userId, string name)
		{
			return GuidUtility.Create(s_importNamespace, userId + "/" + name);
		}

		public static Guid CreateNamespacedGuidForMigration(int userId, string name)
		{
			return CreateNamespacedGuidForMigration(userId.ToString(), name);
		}

		public static string CreateNameForEmptyStyleName(Guid styleId)
		{
			byte[] bytes = styleId.ToByteArray();
			// XORs the GUID's four 32-bit words and keeps the remainder modulo 1000000000. "d9"
			// pads it to nine digits, so an XOR of 5 gives "000000005".
			return (((BitConverter.ToUInt32(bytes, 0x0) ^ BitConverter.ToUInt32(bytes, 0x4) ^ BitConverter.ToUInt32(bytes, 0x8) ^ BitConverter.ToUInt32(bytes, 0xC)) % 1000000000))
				.ToString("d9");
		}
	}
}
