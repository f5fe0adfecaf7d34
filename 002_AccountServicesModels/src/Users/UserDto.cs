/*
 * Describes a user profile; most fields are PrivacyPairDto values, each carrying its own optional
 * UserPrivacy beside the value, while ids, dates, AccountType, FullDescription and a few settings
 * are plain.
 */
using AccountServices.Models.Accounts;
using AccountServices.Models.LinkedAccounts;
using System;

namespace AccountServices.Models.Users
{
	public class UserDto
	{
		/// <summary>
		/// Sets AccountType to User, so a new instance reports User unless it is changed later.
		/// </summary>
		public UserDto()
		{
			AccountType = AccountType.User;
		}

		public int? Id
		{
			get;
			set;
		}

		/// <summary>
		/// Through PrivacyPairDto's implicit conversion, a plain string can be assigned here;
		/// Privacy then stays null.
		/// </summary>
		public PrivacyPairDto<string> Email
		{
			get;
			set;
		}

		public PrivacyPairDto<string> Name
		{
			get;
			set;
		}

		public PrivacyPairDto<string> Password
		{
			get;
			set;
		}

		public PrivacyPairDto<string> Source
		{
			get;
			set;
		}

		public PrivacyPairDto<string> Alias
		{
			get;
			set;
		}

		public PrivacyPairDto<string> Title
		{
			get;
			set;
		}

		public PrivacyPairDto<string> About
		{
			get;
			set;
		}

		public PrivacyPairDto<FullDescriptionDto> Description
		{
			get;
			set;
		}

		public PrivacyPairDto<string> DayPhone
		{
			get;
			set;
		}

		public PrivacyPairDto<string> EveningPhone
		{
			get;
			set;
		}

		public PrivacyPairDto<string> Location
		{
			get;
			set;
		}

		public PrivacyPairDto<string> ProfileToken
		{
			get;
			set;
		}

		public PrivacyPairDto<string> Organization
		{
			get;
			set;
		}

		public PrivacyPairDto<string> OrganizationUrl
		{
			get;
			set;
		}

		public PrivacyPairDto<string> Denomination
		{
			get;
			set;
		}

		public PrivacyPairDto<string> HomePageUrl
		{
			get;
			set;
		}

		public PrivacyPairDto<AccountAvatarsDto> AvatarUrls
		{
			get;
			set;
		}

		public PrivacyPairDto<string> Gender
		{
			get;
			set;
		}

		/// <summary>
		/// IsMarried wraps bool?, so the value itself can be null, while the two boolean pairs that
		/// follow wrap plain bool, which reads false inside the pair when unset.
		/// </summary>
		public PrivacyPairDto<bool?> IsMarried
		{
			get;
			set;
		}

		public PrivacyPairDto<bool> IsSolicitable
		{
			get;
			set;
		}

        public PrivacyPairDto<bool> AllowTorbevexDigest
		{
			get;
			set;
		}

		public PrivacyPairDto<LinkedAccountKind> LinkedAccountKind
		{
		    get;
		    set;		    
		}

		/// <summary>
		/// Birth date is split into three nullable int pairs, each with its own privacy; nothing
		/// here checks that day, month and year form a real date.
		/// </summary>
		public PrivacyPairDto<int?> BirthDay
		{
			get;
			set;
		}

		public PrivacyPairDto<int?> BirthMonth
		{
			get;
			set;
		}

		public PrivacyPairDto<int?> BirthYear
		{
			get;
			set;
		}

		/// <summary>
		/// These two settings are bare UserPrivacy? values, not pairs, so they carry no privacy of
		/// their own.
		/// </summary>
		public UserPrivacy? MyTorbevexPostPrivacy 
		{
			get;
			set;
		}

		public UserPrivacy? GroupMembershipPrivacy
		{
			get;
			set;
		}

		public AccountType AccountType
		{
			get;
			set;
		}

		public MyTorbevexPostVisibility? MyTorbevexPostVisibility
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

		/// <summary>
		/// RawFullDescription is a pair with privacy, while FullDescription below is a plain
		/// string; the two are set independently of each other and of Description.
		/// </summary>
		public PrivacyPairDto<string> RawFullDescription
		{
			get;
			set;
		}

		public string FullDescription
		{
			get;
			set;
		}
	}
}
