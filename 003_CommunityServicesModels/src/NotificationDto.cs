using System;

namespace CommunityServices.Models
{
	/// <summary>
	/// A notification of an item for the current user.
	/// </summary>
	public sealed class NotificationDto
	{
		#region properties
		public long? Id { get; set; }
		public NotificationKind Kind { get; set; }
		public NotificationStatus Status { get; set; }
		public long? ItemId { get; set; }
		public string Text { get; set; }
		public DateTime? CreatedDate { get; set; }
		public AccountDto Source { get; set; }
		#endregion
	}
}
