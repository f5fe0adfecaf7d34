using System.Collections.Generic;

namespace CommunityServices.Models
{
	/// <summary>
	/// A user or group account that is the source or destination of an item.
	/// </summary>
	public class AccountDto
	{
		#region properties
		public int? Id { get; set; }
		public string Name { get; set; }
		public AccountKind Kind { get; set; }
		public IEnumerable<PermissionKind> Permissions { get; set; }
		#endregion
	}
}
