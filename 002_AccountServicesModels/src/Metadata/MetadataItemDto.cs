/*
 * One metadata entry for an account: Kind names the entry type, typed payload properties hold the
 * data, and creation details and a UserPrivacy level go with it.
 */
using AccountServices.Models.Users;
using System;

namespace AccountServices.Models.Metadata
{
	public sealed class MetadataItemDto
	{
		public int? MetadataItemId
		{
			get;
			set;
		}

		public MetadataItemKind Kind
		{
			get;
			set;
		}

		/// <summary>
		/// AccountId is a plain int while MetadataItemId is nullable, so an unset AccountId reads
		/// as 0.
		/// </summary>
		public int AccountId
		{
			get;
			set;
		}

		public DateTime? CreatedDate
		{
			get;
			set;
		}

		public DateTime? ModifiedDate
		{
			get;
			set;
		}

		public int? CreatedByUserId
		{
			get;
			set;
		}

		/// <summary>
		/// Fourteen payload properties follow, matching MetadataItemKind's fourteen non-None flags
		/// by name, with SocialNetworkInfo for SocialNetwork; each is an independent reference.
		/// </summary>
		public BandMembersDto BandMembers
		{
			get;
			set;
		}

		public BooksDto Books
		{
			get;
			set;
		}

		public ChurchDto Church
		{
			get;
			set;
		}

		public CourseNumberDto CourseNumber
		{
			get;
			set;
		}

		public DenominationDto Denomination
		{
			get;
			set;
		}

		public DiscographyDto Discography
		{
			get;
			set;
		}

		public LocationDto Location
		{
			get;
			set;
		}

		public MusicGenreDto MusicGenre
		{
			get;
			set;
		}

		public ProfessorDto Professor
		{
			get;
			set;
		}

		public SchoolDto School
		{
			get;
			set;
		}

		public SportDto Sport
		{
			get;
			set;
		}

		public WebLinkDto WebLink
		{
			get;
			set;
		}

		public SocialNetworkDto SocialNetworkInfo
		{
			get;
			set;
		}

		public EmailDto Email
		{
			get;
			set;
		}

		/// <summary>
		/// Non-nullable, so an unset value reads as UserPrivacy.Me, value 0.
		/// </summary>
		public UserPrivacy Privacy
		{
			get;
			set;
		}
	}
}
