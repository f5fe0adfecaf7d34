using System;

namespace CommunityServices.Models
{
	/// <summary>
	/// A news feed bulletin, such as a user joining a group.
	/// </summary>
	public sealed class BulletinDto
	{
		#region properties
		public long? Id { get; set; }
		public BulletinKind Kind { get; set; }
		public DateTime? CreatedDate { get; set; }
		public AccountDto Source { get; set; }
		public AccountDto Destination { get; set; }
		#endregion
	}
}
