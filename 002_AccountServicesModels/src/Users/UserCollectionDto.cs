using System.Collections.ObjectModel;

namespace AccountServices.Models.Users
{
	/// <summary>
	/// One page of users.
	/// </summary>
	public class UserCollectionDto
	{
		public int? Offset
		{
			get;
			set;
		}

		public int? Limit
		{
			get;
			set;
		}

		public int? Total
		{
			get;
			set;
		}

		public ReadOnlyCollection<UserDto> Users
		{
			get;
			set;
		}
	}
}
