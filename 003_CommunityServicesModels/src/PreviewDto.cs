/*
 * Pairs a URL with the content metadata that describes it.
 */
namespace CommunityServices.Models
{
	public sealed class PreviewDto
	{
		public string Url { get; set; }

		public ContentMetadataDto Metadata { get; set; }
	}
}
