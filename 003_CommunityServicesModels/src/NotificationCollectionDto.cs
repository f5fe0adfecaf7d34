/*
 * A page of notifications with count, start and total inherited from PagedCollectionBaseDto.
 */
using System.Collections.ObjectModel;

namespace CommunityServices.Models
{
	public class NotificationCollectionDto : PagedCollectionBaseDto
	{
		#region properties
    public ReadOnlyCollection<NotificationDto> Notifications { get; set; }
		#endregion
	}
}
