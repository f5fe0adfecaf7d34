/*
 * Stores a phone number string with a description, UserId and CreatedBy; Id and dates are
 * nullable, while CreatedBy and UserId read 0 when unset.
 */
using System;

namespace AccountServices.Models.UserPhoneNumbers
{
	public class UserPhoneNumberDto
	{
		public int? Id
		{
			get;
			set;
		}

		public int CreatedBy
		{
			get;
			set;
		}

		public DateTime? DateCreated
		{
			get;
			set;
		}

		public DateTime? DateModified
		{
			get;
			set;
		}

		public string Description
		{
			get;
			set;
		}

		public string PhoneNumber
		{
			get;
			set;
		}

		public int UserId
		{
			get;
			set;
		}
	}
}
