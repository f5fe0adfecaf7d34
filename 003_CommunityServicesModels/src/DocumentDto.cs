/*
 * Identifies a document by its id alone, as used in news feed items.
 */
namespace CommunityServices.Models
{
	public sealed class DocumentDto
	{
		public long Id { get; set; }
	}
}
