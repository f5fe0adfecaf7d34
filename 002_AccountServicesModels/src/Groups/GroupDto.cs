/*
 * Describes a group with identity, descriptions, avatar URLs, kind, privacy, member permission
 * settings, a RelationshipDto, location, contact details, metadata, counts and timestamps.
 */
using System;
using AccountServices.Models.Memberships;
using AccountServices.Models.Metadata;

namespace AccountServices.Models.Groups
{
	public class GroupDto
	{
		public int? GroupId
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		public string Token
		{
			get;
			set;
		}

		public string Description
		{
			get;
			set;
		}

		/// <summary>
		/// Raw and processed full descriptions are stored separately, so setting one does not
		/// update the other.
		/// </summary>
		public string RawFullDescription
		{
			get;
			set;
		}

		public string FullDescription
		{
			get;
			set;
		}

		public bool IsDescriptionWikiBacked
		{
			get;
			set;
		}

		public string WikiUrl
		{
			get;
			set;
		}

		public string SearchName
		{
			get;
			set;
		}

		public string AvatarUrl
		{
			get;
			set;
		}

		public string AvatarUrlLarge
		{
			get;
			set;
		}

		/// <summary>
		/// Kind is a non-nullable enum, so an unset value reads as GroupKind.General, the first
		/// member.
		/// </summary>
		public GroupKind Kind
		{
			get;
			set;
		}

		/// <summary>
		/// Nullable unlike Kind, so an absent privacy stays null rather than becoming Open.
		/// </summary>
		public Privacy? Privacy
		{
			get;
			set;
		}

		public MemberPermissionSettingsDto PermissionSettings
		{
			get;
			set;
		}

		public AvailableActionsDto AvailableActions
		{
			get;
			set;
		}

		public RelationshipDto Relationship
		{
			get;
			set;
		}

		/// <summary>
		/// RawLocation sits beside parsed parts (address, city, state and country abbreviations,
		/// coordinates); these are plain settable properties and are not derived from it here.
		/// </summary>
		public string RawLocation
		{
			get;
			set;
		}

		public string FormattedAddress
		{
			get;
			set;
		}

		public string City
		{
			get;
			set;
		}

		public string StateAbbrev
		{
			get;
			set;
		}

		public string CountryAbbrev
		{
			get;
			set;
		}

		/// <summary>
		/// Coordinates use decimal? so an absent position is null rather than zero.
		/// </summary>
		public decimal? Latitude
		{
			get;
			set;
		}

		public decimal? Longitude
		{
			get;
			set;
		}

		public string Email
		{
			get;
			set;
		}

		public string OrganizationUrl
		{
			get;
			set;
		}

		public string Phone
		{
			get;
			set;
		}

		public MetadataItemCollectionDto Metadata
		{
			get;
			set;
		}

		public int? CreatedByUserId
		{
			get;
			set;
		}

		public int? MemberCount
		{
			get;
			set;
		}

		public int? FollowerCount
		{
			get;
			set;
		}

		public int? ObserverCount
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
		/// Nullable MembershipKind; without the null, an unset value would read as Admin, value 0.
		/// </summary>
		public MembershipKind? PreferredMembershipKind
		{
			get;
			set;
		}

		public bool? IsPinned
		{
			get;
			set;
		}
	}
}
