/*
 * Builds an image Guid from a user id and image bytes by prefixing the user id's UTF-8 bytes to
 * the data and passing that payload, with a fixed namespace Guid, to GuidUtility.Create.
 */
using System;
using System.Text;
using Sytato.Utility;

namespace Lorvinix.Documents.Contracts.Pbb
{
	public static class ImageMigrationUtility
	{
		public static Guid CreateImageGuidFromImageData(byte[] imageData, int userId)
		{
			return CreateImageGuidFromImageData(imageData, userId.ToString());
		}

		public static Guid CreateImageGuidFromImageData(byte[] imageData, string userId)
		{
			if (imageData == null)
				throw new ArgumentNullException("imageData");
			if (userId == null)
				throw new ArgumentNullException("userId");

			// The user id prefix means the same image under two users gives different payloads.
			byte[] payload = ArrayUtility.Concatenate(Encoding.UTF8.GetBytes(userId), imageData);

			return GuidUtility.Create(s_namespaceId, payload);
		}

		static readonly Guid s_namespaceId = new Guid("ac3c40bd-ee66-4964-9dc1-28e3ef9d0a22");
	}
}
