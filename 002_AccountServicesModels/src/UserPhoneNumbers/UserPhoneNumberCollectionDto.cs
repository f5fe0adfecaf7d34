/*
 * Page of phone numbers as a read-only collection; Offset, Limit and Total are nullable, unlike
 * the plain ints in PinCollectionDto.
 */
using System.Collections.ObjectModel;

namespace AccountServices.Models.UserPhoneNumbers
{
	public class UserPhoneNumberCollectionDto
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

		public ReadOnlyCollection<UserPhoneNumberDto> UserPhoneNumbers
		{
			get;
			set;
		}
	}
}
