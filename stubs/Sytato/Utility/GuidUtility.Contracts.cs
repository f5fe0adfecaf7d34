// Stand-in for the maker's utility library: name-based Guids (RFC 4122 version 5, SHA-1).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Sytato.Utility
{
	public static partial class GuidUtility
	{
		/// <summary>
		/// The name-based Guid of a name (as UTF-8) in a namespace: the same namespace and name always give the same Guid.
		/// </summary>
		public static Guid Create(Guid namespaceId, string name)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));
			return Create(namespaceId, Encoding.UTF8.GetBytes(name));
		}

		/// <summary>
		/// The name-based Guid of a name in a namespace: the same namespace and name always give the same Guid.
		/// </summary>
		public static Guid Create(Guid namespaceId, byte[] name)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));

			byte[] namespaceBytes = namespaceId.ToByteArray();
			SwapByteOrder(namespaceBytes);

			byte[] hash;
			using (SHA1 sha1 = SHA1.Create())
			{
				sha1.TransformBlock(namespaceBytes, 0, namespaceBytes.Length, null, 0);
				sha1.TransformFinalBlock(name, 0, name.Length);
				hash = sha1.Hash;
			}

			byte[] guidBytes = new byte[16];
			Array.Copy(hash, guidBytes, 16);
			guidBytes[6] = (byte) ((guidBytes[6] & 0x0F) | (5 << 4));
			guidBytes[8] = (byte) ((guidBytes[8] & 0x3F) | 0x80);
			SwapByteOrder(guidBytes);
			return new Guid(guidBytes);
		}

		// Converts between the Guid byte order of .NET and network order.
		private static void SwapByteOrder(byte[] guid)
		{
			Swap(guid, 0, 3);
			Swap(guid, 1, 2);
			Swap(guid, 4, 5);
			Swap(guid, 6, 7);
		}

		private static void Swap(byte[] bytes, int left, int right)
		{
			byte temp = bytes[left];
			bytes[left] = bytes[right];
			bytes[right] = temp;
		}
	}
}
