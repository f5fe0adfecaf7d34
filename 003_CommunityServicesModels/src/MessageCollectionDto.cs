/*
 * A page of messages with the paging fields from PagedCollectionBaseDto.
 */
using System.Collections.ObjectModel;

namespace CommunityServices.Models
{
	public class MessageCollectionDto : PagedCollectionBaseDto
	{
		#region properties

		public ReadOnlyCollection<MessageDto> Messages { get; set; }
		#endregion
	}
}
