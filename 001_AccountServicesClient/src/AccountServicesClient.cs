using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Globalization;
using AccountServices.Client.Properties;
using AccountServices.Models;
using AccountServices.Models.Accounts;
using AccountServices.Models.Devices;
using AccountServices.Models.GroupOwnershipClaims;
using AccountServices.Models.Groups;
using AccountServices.Models.Invites;
using AccountServices.Models.LinkedAccounts;
using AccountServices.Models.Memberships;
using AccountServices.Models.Metadata;
using AccountServices.Models.Pins;
using AccountServices.Models.Requests;
using AccountServices.Models.UserPhoneNumbers;
using AccountServices.Models.Users;
using Sytato.Utility;
using Sytato.Utility.Json;
using Sytato.Utility.Json.Web;
using Sytato.Utility.Net;

namespace AccountServices.Client
{
	/// <summary>
	/// The client object to the AccountServices web service API and its uris.
	/// </summary>
	public class AccountServicesClient
	{
		private readonly Uri m_baseUri;
		private readonly string m_storefront;
		private readonly WebServiceRequestSettings m_requestSettings;
		private readonly Func<WebServiceRequestSettings> m_requestSettingsCreator;
		private readonly JsonInputSettings m_jsonInputSettings;
		private readonly JsonOutputSettings m_jsonOutputSettings;

		/// <summary>
		/// Creates a new client object to the configured AccountServices web service resource uri.
		/// </summary>
		public AccountServicesClient()
			: this(Settings.Default.BaseUri, new AccountServicesClientSettings())
		{
		}

		/// <summary>
		/// Creates a new client object using the supplied settings for the configured AccountServices web service resource uri.
		/// </summary>
		/// <param name="settings">The settings for the AccountServices client. Cannot be null.</param>
		/// <exception cref="ArgumentNullException"><paramref name="settings"/> is null.</exception>
		public AccountServicesClient(AccountServicesClientSettings settings)
			: this(Settings.Default.BaseUri, settings)
		{
		}

		/// <summary>
		/// Creates a new client object using the supplied settings for the supplied AccountServices web service resource uri.
		/// </summary>
		/// <param name="baseUri">The base uri of the AccountServices web service. Cannot be null.</param>
		/// <param name="settings">The settings for the AccountServices client. Cannot be null.</param>
		/// <exception cref="ArgumentNullException"><paramref name="baseUri"/> or <paramref name="settings"/> is null.</exception>
		public AccountServicesClient(Uri baseUri, AccountServicesClientSettings settings)
		{
			if (baseUri == null) throw new ArgumentNullException("baseUri");
			if (settings == null) throw new ArgumentNullException("settings");

			// Both RequestSettings and RequestSettingsCreator cannot be honoured at once, because
			// DoCreateRequest would silently prefer the fixed settings. Rejecting the combination
			// here makes that conflict visible to the caller.
			if (settings.RequestSettings != null && settings.RequestSettingsCreator != null)
				throw new ArgumentException("Only one of RequestSettings and RequestSettingsCreator may be set.", "settings");

			m_baseUri = baseUri;
			// A null storefront falls back to the configured default. Every request that carries a
			// storefront sends this one value.
			m_storefront = settings.Storefront ?? Settings.Default.Storefront;
			m_requestSettings = settings.RequestSettings;
			m_requestSettingsCreator = settings.RequestSettingsCreator;
			m_jsonInputSettings = settings.JsonInputSettings;
			m_jsonOutputSettings = settings.JsonOutputSettings;
		}

		/// <summary>
		/// Gets a group.
		/// </summary>
		/// <param name="groupId">The identifier of the group to retrieve.</param>
		/// <param name="fetchFullDescription">Indicates whether to fetch the full or preview group descriptions from the content service.</param>
		/// <param name="fullDescriptionKind">The kind of group description to fetch from the cms (e.g. Html, TiggerMarkup).</param>
		/// <returns>The <see cref="GetGroupResponse"/>.</returns>
		public GetGroupResponse GetGroup(int groupId, 
			bool fetchFullDescription = false, 
			FullDescriptionKind fullDescriptionKind = FullDescriptionKind.Html)
		{
			// groupId and both description options are sent on this request.
			var request = CreateRequest<GetGroupResponse>("groups/{groupId}", new { groupId, fullDescriptionKind, fetchFullDescription });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a group.
		/// </summary>
		/// <param name="token">The token of the group to retrieve.</param>
		/// <returns>The <see cref="GetGroupResponse"/>.</returns>
		public GetGroupResponse GetGroup(string token)
		{
			// The same "groups/" path is used as the id overload, with the token in the id's
			// place.
			var request = CreateRequest<GetGroupResponse>("groups/{token}", new { token });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a group.
		/// </summary>
		/// <param name="searchName">The search name.</param>
		/// <returns>The <see cref="GetGroupBySearchNameResponse"/>.</returns>
		public GetGroupBySearchNameResponse GetGroupBySearchName(string searchName)
		{
			var request = CreateRequest<GetGroupBySearchNameResponse>("groups", new { searchName });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a paged list of groups.
		/// </summary>
		/// <param name="userId">The identifier of the user associated with the groups.</param>
		/// <param name="ids">The optional identifiers of the groups to filter by.</param>
		/// <param name="query">The optional query to filter by.</param>
		/// <param name="relationshipsList">The optional relationships associated with the user on the groups.</param>
		/// <param name="groupKinds">The optional kinds of groups to filter by.</param>
		/// <param name="start">The index of the first group to return.</param>
		/// <param name="count">The number of groups to return.</param>
		/// <returns>The <see cref="GetGroupsResponse"/>.</returns>
		public GetGroupsResponse GetGroups(int? userId,
			IEnumerable<int> ids = null,
			string query = null,
			IEnumerable<SearchableRelationship> relationshipsList = null,
			IEnumerable<GroupKind> groupKinds = null,
			int? start = null,
			int? count = null)
		{
			var idsParameter = CreateArrayParameterString(ids);
			var relationshipsParameter = CreateArrayParameterString(relationshipsList);
			var groupKindsParameter = CreateArrayParameterString(groupKinds);
			// Each collection is flattened to a comma-separated string before it goes into the
			// parameter object. The property names on the left (ids, relationshipsList,
			// groupKinds) are the names the values are sent under.
			var request = CreateRequest<GetGroupsResponse>("groups", new { userId, ids = idsParameter, query, relationshipsList = relationshipsParameter, groupKinds = groupKindsParameter, start, count });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a paged list of groups as super.
		/// </summary>
		/// <param name="userId">The identifier of the user associated with the groups.</param>
		/// <param name="ids">The optional identifiers of the groups to filter by.</param>
		/// <param name="relationshipsList">The optional relationships associated with the user on the groups.</param>
		/// <param name="start">The index of the first group to return.</param>
		/// <param name="count">The number of groups to return.</param>
		/// <returns>The <see cref="GetGroupsAsSuperResponse"/>.</returns>
		public GetGroupsAsSuperResponse GetGroupsAsSuper(int? userId,
			IEnumerable<int> ids = null,
			IEnumerable<SearchableRelationship> relationshipsList = null,
			int? start = null,
			int? count = null)
		{
			var idsParameter = CreateArrayParameterString(ids);
			var relationshipsParameter = CreateArrayParameterString(relationshipsList);
			var request = CreateRequest<GetGroupsAsSuperResponse>("super/groups", new { userId, ids = idsParameter, relationshipsList = relationshipsParameter, start, count });
			return request.GetResponse();
		}

		/// <summary>
		/// Creates a group.
		/// </summary>
		/// <param name="group">The group to create.</param>
		/// <returns>The <see cref="CreateGroupResponse"/>.</returns>
		public CreateGroupResponse CreateGroup(GroupDto group)
		{
			// storefront is sent with every call that creates or changes data.
			var request = CreateRequest<CreateGroupResponse>("groups", new { storefront = m_storefront })
				.WithPostMethod()
				.WithJsonContent(group, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Updates a group.
		/// </summary>
		/// <param name="groupId">The identifier of the group to update.</param>
		/// <param name="group">The group representation.</param>
		/// <returns>The <see cref="UpdateGroupResponse"/>.</returns>
		public UpdateGroupResponse UpdateGroup(int groupId, GroupDto group)
		{
			var request = CreateRequest<UpdateGroupResponse>("groups/{groupId}", new { groupId, storefront = m_storefront })
				.WithPutMethod()
				.WithJsonContent(group, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Updates a group.
		/// </summary>
		/// <param name="groupId">The identifier of the group to update.</param>
		/// <param name="group">The group representation.</param>
		/// <returns>The <see cref="UpdateGroupAsSuperResponse"/>.</returns>
		public UpdateGroupAsSuperResponse UpdateGroupAsSuper(int groupId, GroupDto group)
		{
			var request = CreateRequest<UpdateGroupAsSuperResponse>("super/groups/{groupId}", new { groupId, storefront = m_storefront })
				.WithPutMethod()
				.WithJsonContent(group, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Deletes a group.
		/// </summary>
		/// <param name="groupId">The identifier of the group to delete.</param>
		/// <returns>The <see cref="DeleteGroupResponse"/>.</returns>
		public DeleteGroupResponse DeleteGroup(int groupId)
		{
			var request = CreateRequest<DeleteGroupResponse>("groups/{groupId}", new { groupId, storefront = m_storefront }).WithDeleteMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Gets the current user.
		/// </summary>
		/// <param name="fetchFullDescription">Indicates whether to fetch the full or preview group descriptions from the content service.</param>
		/// <param name="fullDescriptionKind">The kind of group description to fetch from the cms (e.g. Html, TiggerMarkup).</param>
		/// <returns>The <see cref="GetCurrentUserResponse"/>.</returns>
		public GetCurrentUserResponse GetCurrentUser(
			bool fetchFullDescription = false, 
			FullDescriptionKind fullDescriptionKind = FullDescriptionKind.Html)
		{
			// Both description options are sent as parameters on this request.
			var request = CreateRequest<GetCurrentUserResponse>("users/me", new { fullDescriptionKind, fetchFullDescription });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a user.
		/// </summary>
		/// <param name="userId">The identifier of the user to retrieve.</param>
		/// <param name="fetchFullDescription">Indicates whether to fetch the full or preview group descriptions from the content service.</param>
		/// <param name="fullDescriptionKind">The kind of group description to fetch from the cms (e.g. Html, TiggerMarkup).</param>
		/// <returns>The <see cref="GetUserResponse"/>.</returns>
		public GetUserResponse GetUser(
			int userId, 
			bool fetchFullDescription = false,
			FullDescriptionKind fullDescriptionKind = FullDescriptionKind.Html)
		{
			// userId and both description options are sent on this request.
			var request = CreateRequest<GetUserResponse>("users/{userId}", new { userId, fullDescriptionKind, fetchFullDescription });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a user as super.
		/// </summary>
		/// <param name="userId">The identifier of the user to retrieve.</param>
		/// <returns>The <see cref="GetUserAsSuperResponse"/>.</returns>
		public GetUserAsSuperResponse GetUserAsSuper(int userId)
		{
			var request = CreateRequest<GetUserAsSuperResponse>("super/users/{userId}", new { userId });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a paged list of users.
		/// </summary>
		/// <param name="ids">The optional identifiers to filter by.</param>
		/// <param name="query">The optional query to filter by.</param>
		/// <param name="offset">The optional index of the first user to return.</param>
		/// <param name="limit">The optional number of users to return.</param>
		/// <returns>The <see cref="GetUsersResponse"/>.</returns>
		public GetUsersResponse GetUsers(
			IEnumerable<int> ids = null, 
			string query = null, 
			int? offset = null, 
			int? limit = null)
		{
			var idsParameter = CreateArrayParameterString(ids);
			var request = CreateRequest<GetUsersResponse>("users", new { ids = idsParameter, query, offset, limit });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a paged list of users as super.
		/// </summary>
		/// <param name="lastModifiedSince">The optional modified date to filter users by.</param>
		/// <param name="offset">The optional index of the first user to return.</param>
		/// <param name="limit">the optional number of users to return.</param>
		/// <returns>The <see cref="GetUsersAsSuperResponse"/>.</returns>
		public GetUsersAsSuperResponse GetUsersAsSuper(
			DateTime? lastModifiedSince = null, 
			int? offset = null, 
			int? limit = null)
		{
			var request = CreateRequest<GetUsersAsSuperResponse>("super/users", new { lastModifiedSince, offset, limit });
			return request.GetResponse();
		}

		/// <summary>
		/// Creates a user.
		/// </summary>
		/// <param name="user">The user to create.</param>
		/// <param name="referralSource">The optional string or identifier representing the source from which the user came to the website (e.g. a website db or cms identifier/name).</param>
		/// <returns>The <see cref="CreateUserResponse"/>.</returns>
		public CreateUserResponse CreateUser(UserDto user, string referralSource)
		{
			var request = CreateRequest<CreateUserResponse>("users", new { storefront = m_storefront })
				.WithPostMethod()
				.WithJsonContent(user, m_jsonOutputSettings);
			// Setting the header replaces any headers already on the request. A null
			// referralSource is still handed to the header collection as is.
			request.AdditionalHeaders = new WebHeaderCollection { { "X-LorvinixReferralSource", referralSource } };
			return request.GetResponse();
		}

		/// <summary>
		/// Updates a user.
		/// </summary>
		/// <param name="userId">The identifier of the user to update.</param>
		/// <param name="user">The user representation.</param>
		/// <returns>The <see cref="UpdateUserResponse"/>.</returns>
		public UpdateUserResponse UpdateUser(int userId, UserDto user)
		{
			var request = CreateRequest<UpdateUserResponse>("users/{userId}", new { userId, storefront = m_storefront })
				.WithPutMethod()
				.WithJsonContent(user, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Signs a user into the website.
		/// </summary>
		/// <param name="user">The user to authenticate.</param>
		/// <returns>The <see cref="SignInResponse"/>.</returns>
		public SignInResponse SignIn(UserDto user)
		{
			var request = CreateRequest<SignInResponse>("users/signin")
				.WithPostMethod()
				.WithJsonContent(user, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a specified account type.
		/// </summary>
		/// <param name="token">The token of the specified account.</param>
		/// <returns>The <see cref="GetAccountTypeResponse"/>.</returns>
		public GetAccountTypeResponse GetAccountType(string token)
		{
			var request = CreateRequest<GetAccountTypeResponse>("accounts/{token}", new { token });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a list of account and its subtypes with counts.
		/// </summary>
		/// <param name="ids">The optional ids to filter by.</param>
		/// <returns>The <see cref="GetAccountTypesResponse"/>.</returns>
		public GetAccountTypesResponse GetAccountTypes(IEnumerable<int> ids)
		{
			var request = CreateRequest<GetAccountTypesResponse>("accounts/types", new { ids = CreateArrayParameterString(ids) });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets the devices associated with the current user.
		/// </summary>
		/// <returns>The <see cref="GetDevicesForCurrentUserResponse"/>.</returns>
		public GetDevicesForCurrentUserResponse GetDevicesForCurrentUser()
		{
			var request = CreateRequest<GetDevicesForCurrentUserResponse>("devices");
			return request.GetResponse();
		}

		/// <summary>
		/// Gets the registrations associated with the current user.
		/// </summary>
		/// <returns>The <see cref="GetRegistrationsForCurrentUserResponse"/>.</returns>
		public GetRegistrationsForCurrentUserResponse GetRegistrationsForCurrentUser()
		{
			var request = CreateRequest<GetRegistrationsForCurrentUserResponse>("registrations");
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a paged list of memberships under a group.
		/// </summary>
		/// <param name="groupId">The identifier of the group associated with the memberships.</param>
		/// <param name="query">The optional query to filter by.</param>
		/// <param name="relationships">The optional relationships associated with the memberships to filter by.</param>
		/// <param name="sortKind">The kind by which to sort the memberships.</param>
		/// <param name="start">The index of the first membership to return.</param>
		/// <param name="count">The number of memberships to return.</param>
		/// <returns>The <see cref="GetGroupMembershipsResponse"/>.</returns>
		public GetGroupMembershipsResponse GetGroupMemberships(int groupId,
			string query = null,
			IEnumerable<SearchableRelationship> relationships = null,
			MembershipSortKind sortKind = MembershipSortKind.FriendlyName,
			int? start = null,
			int? count = null)
		{
			var relationshipsParameter = CreateArrayParameterString(relationships);
			var request = CreateRequest<GetGroupMembershipsResponse>("groups/{groupId}/memberships", new { groupId, query, relationships = relationshipsParameter, sortKind, start, count });
			return request.GetResponse();
		}

		/// <summary>
		/// Creates a membership.
		/// </summary>
		/// <param name="groupId">The identifier of the group in which to join.</param>
		/// <param name="membership">The membership to create.</param>
		/// <returns>The <see cref="CreateMembershipResponse"/>.</returns>
		public CreateMembershipResponse CreateMembership(int groupId, MembershipDto membership)
		{
			var request = CreateRequest<CreateMembershipResponse>("groups/{groupId}/join", new { groupId, storefront = m_storefront })
				.WithPostMethod()
				.WithJsonContent(membership, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Updates a membership.
		/// </summary>
		/// <param name="groupId">The identifier of the group associated with the membership.</param>
		/// <param name="membershipId">The identifier of the membership to update.</param>
		/// <param name="membership">The membership representation.</param>
		/// <returns>The <see cref="UpdateMembershipResponse"/>.</returns>
		public UpdateMembershipResponse UpdateMembership(int groupId, int membershipId, MembershipDto membership)
		{
			var request = CreateRequest<UpdateMembershipResponse>("groups/{groupId}/memberships/{membershipId}", new { groupId, membershipId, storefront = m_storefront })
				.WithPutMethod()
				.WithJsonContent(membership, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Deletes a membership.
		/// </summary>
		/// <param name="groupId">The identifier of the group associated with the membership.</param>
		/// <param name="membershipId">The identifier of the membership to delete.</param>
		/// <returns>The <see cref="DeleteMembershipResponse"/>.</returns>
		public DeleteMembershipResponse DeleteMembership(int groupId, int membershipId)
		{
			var request = CreateRequest<DeleteMembershipResponse>("groups/{groupId}/memberships/{membershipId}", new { groupId, membershipId, storefront = m_storefront }).WithDeleteMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Gets an invite.
		/// </summary>
		/// <param name="inviteToken">The token of the invite to get.</param>
		/// <returns>The <see cref="GetInviteResponse"/>.</returns>
		public GetInviteResponse GetInvite(Guid inviteToken)
		{
			var request = CreateRequest<GetInviteResponse>("invites/{inviteToken}", new { inviteToken });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a paged list of invites for the current user.
		/// </summary>
		/// <param name="query">The optional query to filter by.</param>
		/// <param name="start">The index of the first invite to return.</param>
		/// <param name="count">The number of invites to return.</param>
		/// <returns>The <see cref="GetInvitesForCurrentUserResponse"/>.</returns>
		public GetInvitesForCurrentUserResponse GetInvitesForCurrentUser(string query = null, int? start = null, int? count = null)
		{
			var request = CreateRequest<GetInvitesForCurrentUserResponse>("invites", new { query, start, count });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a paged list of invites under a group.
		/// </summary>
		/// <param name="groupId">The identifier of the group associated with the invites.</param>
		/// <param name="query">The optional query to filter by.</param>
		/// <param name="start">The index of the first invite to return.</param>
		/// <param name="count">The number of invites to return.</param>
		/// <returns>The <see cref="GetInvitesForGroupResponse"/>.</returns>
		public GetInvitesForGroupResponse GetInvitesForGroup(
			int groupId,
			string query = null,
			int? start = null,
			int? count = null)
		{
			var request = CreateRequest<GetInvitesForGroupResponse>("groups/{groupId}/invites", new { groupId, query, start, count });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets the paged list of email invited users for a group.
		/// </summary>
		/// <param name="groupId">The identifier of the group associated with the email invites.</param>
		/// <param name="start">The index of the first invite to return.</param>
		/// <param name="count">The number of invites to return.</param>
		/// <returns>The <see cref="GetEmailInvitesForGroupResponse"/>.</returns>
		public GetEmailInvitesForGroupResponse GetEmailInvitesForGroup(int groupId, int? start = null, int? count = null)
		{
			var request = CreateRequest<GetEmailInvitesForGroupResponse>("groups/{groupId}/emailinvites", new { groupId,  start, count });
			return request.GetResponse();
		}

		/// <summary>
		/// Creates one or more invites.
		/// </summary>
		/// <param name="groupId">The identifier of the group for which to create invites.</param>
		/// <param name="invites">The invites to create.</param>
		/// <returns>The <see cref="CreateInvitesResponse"/>.</returns>
		public CreateInvitesResponse CreateInvites(int groupId, InviteCollectionDto invites)
		{
			var request = CreateRequest<CreateInvitesResponse>("groups/{groupId}/invites", new { groupId, storefront = m_storefront })
				.WithPostMethod()
				.WithJsonContent(invites, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Accepts an invite.
		/// </summary>
		/// <param name="groupId">The identifier of the group associated with the invite.</param>
		/// <param name="inviteId">The identifier of the invite to accept.</param>
		/// <returns>The <see cref="AcceptInviteResponse"/>.</returns>
		public AcceptInviteResponse AcceptInvite(int groupId, int inviteId)
		{
			var request = CreateRequest<AcceptInviteResponse>("groups/{groupId}/invites/{inviteId}/accept", new { groupId, inviteId, storefront = m_storefront }).WithPostMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Accepts an invite.
		/// </summary>
		/// <param name="groupId">The identifier of the group associated with the invite.</param>
		/// <param name="inviteToken">The token of the invite to accept.</param>
		/// <returns>The <see cref="AcceptInviteResponse"/>.</returns>
		public AcceptInviteResponse AcceptInvite(int groupId, Guid inviteToken)
		{
			var request = CreateRequest<AcceptInviteResponse>("groups/{groupId}/invites/{inviteToken}/accept", new { groupId, inviteToken, storefront = m_storefront }).WithPostMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Accepts a list of invites.
		/// </summary>
		/// <param name="inviteIds">The identifiers of the invites to accept.</param>
		/// <returns>The <see cref="AcceptInvitesResponse"/>.</returns>
		public AcceptInvitesResponse AcceptInvites(ICollection<int> inviteIds)
		{
			var inviteIdsCommaDelimited = CreateArrayParameterString(inviteIds);
			// The ids travel as one comma-separated value, so an empty collection sends an empty
			// string.
			var request = CreateRequest<AcceptInvitesResponse>("invites/accept", new { ids = inviteIdsCommaDelimited, storefront = m_storefront }).WithPostMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Deletes an invite.
		/// </summary>
		/// <param name="groupId">The identifier of the group associated with the invite.</param>
		/// <param name="inviteId">The identifier of the invite to delete.</param>
		/// <returns>The <see cref="DeleteInviteResponse"/>.</returns>
		public DeleteInviteResponse DeleteInvite(int groupId, int inviteId)
		{
			var request = CreateRequest<DeleteInviteResponse>("groups/{groupId}/invites/{inviteId}", new { groupId, inviteId, storefront = m_storefront }).WithDeleteMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Deletes a list of invites.
		/// </summary>
		/// <param name="inviteIds">The identifiers of the invites to delete.</param>
		/// <returns>The <see cref="DeleteInvitesResponse"/>.</returns>
		public DeleteInvitesResponse DeleteInvites(ICollection<int> inviteIds)
		{
			var inviteIdsCommaDelimited = CreateArrayParameterString(inviteIds);
			var request = CreateRequest<DeleteInvitesResponse>("invites", new { ids = inviteIdsCommaDelimited, storefront = m_storefront }).WithDeleteMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Deletes a list of email invites.
		/// </summary>
		/// <param name="inviteIds">The identifiers of the invites to delete.</param>
		/// <returns>The <see cref="DeleteEmailInvitesResponse"/>.</returns>
		public DeleteEmailInvitesResponse DeleteEmailInvites(ICollection<Guid> inviteIds)
		{
			// Guid is not IConvertible, so the shared helper cannot take it and the join is done
			// inline. Unlike the helper, a null collection here yields an empty string rather than
			// null.
			var inviteIdsCommaDelimited = string.Join(",", EnumerableUtility.EmptyIfNull(inviteIds).Select(x => x.ToString()).ToArray());
			var request = CreateRequest<DeleteEmailInvitesResponse>("emailinvites", new { ids = inviteIdsCommaDelimited, storefront = m_storefront }).WithDeleteMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a paged list of requests for the current user.
		/// </summary>
		/// <param name="query">The optional query to filter by.</param>
		/// <param name="start">The index of the first request to return.</param>
		/// <param name="count">The number of requests to return.</param>
		/// <returns>The <see cref="GetRequestsResponse"/>.</returns>
		public GetRequestsResponse GetRequests(string query = null, int? start = null, int? count = null)
		{
			var request = CreateRequest<GetRequestsResponse>("requests", new { query, start, count });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a paged list of requests under a group.
		/// </summary>
		/// <param name="groupId">The identifier of the group associated with the requests.</param>
		/// <param name="query">The optional query to filter by.</param>
		/// <param name="start">The index of the first request to return.</param>
		/// <param name="count">The number of requests to return.</param>
		/// <returns>The <see cref="GetRequestsForGroupResponse"/>.</returns>
		public GetRequestsForGroupResponse GetRequestsForGroup(
			int groupId,
			string query = null,
			int? start = null,
			int? count = null)
		{
			var request = CreateRequest<GetRequestsForGroupResponse>("groups/{groupId}/requests", new { groupId, query, start, count });
			return request.GetResponse();
		}

		/// <summary>
		/// Creates a request.
		/// </summary>
		/// <param name="groupId">The identifier of the group for which to create the request.</param>
		/// <param name="request">The request to create.</param>
		/// <returns>The <see cref="CreateRequestResponse"/>.</returns>
		public CreateRequestResponse CreateRequest(int groupId, RequestDto request)
		{
			var createRequest = CreateRequest<CreateRequestResponse>("groups/{groupId}/requests", new { groupId, storefront = m_storefront })
				.WithPostMethod()
				.WithJsonContent(request, m_jsonOutputSettings);
			return createRequest.GetResponse();
		}

		/// <summary>
		/// Approves a request.
		/// </summary>
		/// <param name="groupId">The identifier of the group associated with the request.</param>
		/// <param name="requestId">The identifier of the request to approve.</param>
		/// <returns>The <see cref="ApproveRequestResponse"/>.</returns>
		public ApproveRequestResponse ApproveRequest(int groupId, int requestId)
		{
			var request = CreateRequest<ApproveRequestResponse>("groups/{groupId}/requests/{requestId}/approve", new { groupId, requestId, storefront = m_storefront }).WithPostMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Approves a list of requests.
		/// </summary>
		/// <param name="groupId">The identifier of the group associated with the request.</param>
		/// <param name="requestIds">The identifiers of the requests to approve.</param>
		/// <returns>The <see cref="ApproveRequestsResponse"/>.</returns>
		public ApproveRequestsResponse ApproveRequests(int groupId, ICollection<int> requestIds)
		{
			var requestIdsCommaDelimited = CreateArrayParameterString(requestIds);
			// The ids travel as one comma-separated value, so an empty collection sends an empty
			// string.
			var request = CreateRequest<ApproveRequestsResponse>("groups/{groupId}/requests/approve", new { groupId, ids = requestIdsCommaDelimited, storefront = m_storefront }).WithPostMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Deletes a request.
		/// </summary>
		/// <param name="groupId">The identifier of the group associated with the request.</param>
		/// <param name="requestId">The identifier of the request to delete.</param>
		/// <returns>The <see cref="DeleteRequestResponse"/>.</returns>
		public DeleteRequestResponse DeleteRequest(int groupId, int requestId)
		{
			var request = CreateRequest<DeleteRequestResponse>("groups/{groupId}/requests/{requestId}", new { groupId, requestId, storefront = m_storefront }).WithDeleteMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Deletes a list of requests.
		/// </summary>
		/// <param name="requestIds">The identifiers of the requests to delete.</param>
		/// <returns>The <see cref="DeleteRequestsResponse"/>.</returns>
		public DeleteRequestsResponse DeleteRequests(ICollection<int> requestIds)
		{
			var requestIdsCommaDelimited = CreateArrayParameterString(requestIds);
			var request = CreateRequest<DeleteRequestsResponse>("requests", new { ids = requestIdsCommaDelimited, storefront = m_storefront }).WithDeleteMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Updates a user's avatar image.
		/// </summary>
		/// <param name="accountId">The identifier of the user account whose avatar will be updated.</param>
		/// <param name="imageData">The image buffer.</param>
		/// <param name="contentType">The content type of the image.</param>
		/// <returns>The <see cref="UpdateAvatarResponse"/>.</returns>
		public UpdateAvatarResponse UpdateAvatar(int accountId, byte[] imageData, string contentType)
		{
			var request = CreateRequest<UpdateAvatarResponse>("accounts/{accountId}/avatar", new { accountId })
				.WithPutMethod()
				.WithContent(WebServiceContent.Create(contentType, imageData, imageData.Length));
			return request.GetResponse();
		}

		/// <summary>
		/// Deletes a user's avatar image.
		/// </summary>
		/// <param name="accountId">The identifier of the user account whose avatar will be removed.</param>
		/// <returns>The <see cref="DeleteAvatarResponse"/>.</returns>
		public DeleteAvatarResponse DeleteAvatar(int accountId)
		{
			var request = CreateRequest<DeleteAvatarResponse>("accounts/{accountId}/avatar", new { accountId }).WithDeleteMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Validates a token.
		/// </summary>
		/// <param name="tokenValidation">The token validation object.</param>
		/// <returns>The <see cref="ValidateAccountTokenResponse"/>.</returns>
		public ValidateAccountTokenResponse ValidateAccountToken(TokenValidationDto tokenValidation)
		{
			var request = CreateRequest<ValidateAccountTokenResponse>("accounts/token/validate")
				.WithPostMethod()
				.WithJsonContent(tokenValidation, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Validates an email address.
		/// </summary>
		/// <param name="emailValidation">The email validation object.</param>
		/// <returns>The <see cref="ValidateEmailResponse"/>.</returns>
		public ValidateEmailResponse ValidateEmail(EmailValidationDto emailValidation)
		{
			var request = CreateRequest<ValidateEmailResponse>("accounts/email/validate")
				.WithPostMethod()
				.WithJsonContent(emailValidation);
			return request.GetResponse();
		}

		/// <summary>
		/// Validates a group search name.
		/// </summary>
		/// <param name="searchNameValidation">The search name validation object.</param>
		/// <returns>The <see cref="ValidateGroupSearchNameResponse"/>.</returns>
		public ValidateGroupSearchNameResponse ValidateGroupSearchName(SearchNameValidationDto searchNameValidation)
		{
			var request = CreateRequest<ValidateGroupSearchNameResponse>("groups/searchname/validate")
				.WithPostMethod()
				.WithJsonContent(searchNameValidation, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Determines whether the password of a user with a password reset token can be changed.
		/// </summary>
		/// <param name="resetToken">A password reset token.</param>
		/// <returns>The <see cref="CanResetPasswordResponse"/>.</returns>
		public CanResetPasswordResponse CanResetPassword(string resetToken)
		{
			// The reset token fills the same "users/" slot that a user id fills in GetUser.
			var request = CreateRequest<CanResetPasswordResponse>("users/{resetToken}", new { resetToken });
			return request.GetResponse();
		}

		/// <summary>
		/// Sends forgot password email to a user.
		/// </summary>
		/// <param name="email">An email in the request query string.</param>
		/// <returns>The <see cref="ForgotPasswordResponse"/>.</returns>
		public ForgotPasswordResponse ForgotPassword(string email)
		{
			var request = CreateRequest<ForgotPasswordResponse>("users/forgotpassword", new { email, storefront = m_storefront }).WithPostMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Reset a user's password.
		/// </summary>
		/// <param name="resetToken">A password reset token.</param>
		/// <param name="passwordResetDto">A container for the password reset request.</param>
		/// <returns>The <see cref="ResetPasswordResponse"/>.</returns>
		public ResetPasswordResponse ResetPassword(string resetToken, UserPasswordResetDto passwordResetDto)
		{
			var request = CreateRequest<ResetPasswordResponse>("users/{resetToken}/resetpassword", new { resetToken, storefront = m_storefront })
				.WithPostMethod()
				.WithJsonContent(passwordResetDto, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Change a user's password.
		/// </summary>
		/// <param name="userId">A user id.</param>
		/// <param name="passwordResetDto">A container for the password reset request.</param>
		/// <returns>The <see cref="ChangePasswordResponse"/>.</returns>
		public ChangePasswordResponse ChangePassword(int userId, UserPasswordResetDto passwordResetDto)
		{
			var request = CreateRequest<ChangePasswordResponse>("users/{userId}/changepassword", new { userId, storefront = m_storefront })
				.WithPostMethod()
				.WithJsonContent(passwordResetDto, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Determines whether a user is an employee.
		/// User must be the account owner or SSO.
		/// </summary>
		/// <param name="userId">The user's ID.</param>
		/// <returns>The <see cref="IsEmployeeResponse"/>.</returns>
		public IsEmployeeResponse IsEmployee(int userId)
		{
			var request = CreateRequest<IsEmployeeResponse>("users/{userId}/isemployee", new { userId });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets an account.
		/// </summary>
		/// <param name="accountId">The identifier of the account to retrieve.</param>
		/// <returns>The <see cref="GetAccountResponse"/>.</returns>
		public GetAccountResponse GetAccount(int accountId)
		{
			var request = CreateRequest<GetAccountResponse>("accounts/{accountId}", new { accountId });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a paged list of accounts.
		/// </summary>
		/// <param name="ids">The optional identifiers to filter by.</param>
		/// <param name="query">The optional query to filter by.</param>
		/// <param name="offset">The optional index of the first account to return.</param>
		/// <param name="limit">The optional number of accounts to return.</param>
		/// <returns>The <see cref="GetAccountsResponse"/>.</returns>
		public GetAccountsResponse GetAccounts(
			IEnumerable<int> ids = null,
			string query = null,
			int? offset = null,
			int? limit = null)
		{
			var idsParameter = CreateArrayParameterString(ids);
			var request = CreateRequest<GetAccountsResponse>("accounts", new { ids = idsParameter, query, offset, limit });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a paged list of accounts as super.
		/// </summary>
		/// <param name="ids">The optional identifiers to filter by.</param>
		/// <param name="offset">The optional index of the first account to return.</param>
		/// <param name="limit">the optional number of accounts to return.</param>
		/// <returns>The <see cref="GetAccountsAsSuperResponse"/>.</returns>
		public GetAccountsAsSuperResponse GetAccountsAsSuper(
			IEnumerable<int> ids = null,
			int? offset = null,
			int? limit = null)
		{
			var idsParameter = CreateArrayParameterString(ids);
			var request = CreateRequest<GetAccountsAsSuperResponse>("super/accounts", new { ids = idsParameter, offset, limit });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a paged list of memberships under a group as super.
		/// </summary>
		/// <param name="groupId">The identifier of the group associated with the memberships.</param>
		/// <param name="query">The optional query to filter by.</param>
		/// <param name="start">The index of the first membership to return.</param>
		/// <param name="count">The number of memberships to return.</param>
		/// <returns>The <see cref="GetGroupMembershipsAsSuperResponse"/>.</returns>
		public GetGroupMembershipsAsSuperResponse GetGroupMembershipsAsSuper(
			int groupId,
			string query = null,
			int? start = null,
			int? count = null)
		{
			var request = CreateRequest<GetGroupMembershipsAsSuperResponse>("super/groups/{groupId}/memberships", new { groupId, query, start, count });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a specified linked account.
		/// </summary>
		/// <param name="linkedAccountId">The identifier of the specified linked account.</param>
		/// <returns>The <see cref="GetLinkedAccountResponse"/>.</returns>
		public GetLinkedAccountResponse GetLinkedAccount(int linkedAccountId)
		{
			var request = CreateRequest<GetLinkedAccountResponse>("linkedAccounts/{linkedAccountId}", new { linkedAccountId });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a paged list of linked accounts.
		/// </summary>
		/// <returns>The <see cref="GetLinkedAccountsResponse"/>.</returns>
		public GetLinkedAccountsResponse GetLinkedAccounts()
		{
			var request = CreateRequest<GetLinkedAccountsResponse>("linkedAccounts");
			return request.GetResponse();
		}

		/// <summary>
		/// Deletes a specified linked account.
		/// </summary>
		/// <param name="linkedAccountId">The identifier of the specified linked account.</param>
		/// <returns>The <see cref="DeleteLinkedAccountResponse"/>.</returns>
		public DeleteLinkedAccountResponse DeleteLinkedAccount(int linkedAccountId)
		{
			var request = CreateRequest<DeleteLinkedAccountResponse>("linkedAccounts/{linkedAccountId}", new { linkedAccountId }).WithDeleteMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Creates a twitter linked account.
		/// </summary>
		/// <param name="requestToken">The twitter request token.</param>
		/// <param name="verifier">The twitter verifier.</param>
		/// <returns>The <see cref="CreateTwitterLinkedAccountResponse"/>.</returns>
		public CreateTwitterLinkedAccountResponse CreateTwitterLinkedAccount(string requestToken, string verifier)
		{
			// The request token and verifier are sent as parameters; no body is posted.
			var request = CreateRequest<CreateTwitterLinkedAccountResponse>("linkedAccounts/twitter", new { requestToken, verifier }).WithPostMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Creates a group claim request.
		/// </summary>
		/// <param name="groupId">The group id.</param>
		/// <param name="claim">The claim.</param>
		/// <returns>The <see cref="CreateClaimGroupRequestResponse"/>.</returns>
		public CreateClaimGroupRequestResponse CreateClaimGroupRequest(int groupId, GroupOwnershipClaimDto claim)
		{
			var request = CreateRequest<CreateClaimGroupRequestResponse>("groups/{groupId}/claim", new { groupId })
				.WithPostMethod()
				.WithJsonContent(claim, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Get a paged list of claims.
		/// </summary>
		/// <param name="userId">The identifier of the user associated with the claims.</param>
		/// <param name="groupId">The identifier of the group associated with the claims.</param>
		/// <param name="status">The optional status to filter by.</param>
		/// <param name="sortKind">The optional sort kind to sort by.</param>
		/// <param name="offset">The optional index of the first claim to return.</param>
		/// <param name="limit">The optional number of claims to return.</param>
		/// <returns>The <see cref="GetClaimGroupRequestsResponse"/>.</returns>
		public GetClaimGroupRequestsResponse GetClaimGroupRequests(
			int? userId = null,
			int? groupId = null,
			GroupOwnershipClaimStatus? status = null,
			GroupOwnershipClaimSortKind? sortKind = null,
			int? offset = null,
			int? limit = null)
		{
			var request = CreateRequest<GetClaimGroupRequestsResponse>("claims", new { userId, groupId, status, sortKind, offset, limit });
			return request.GetResponse();
		}

		/// <summary>
		/// Accepts a claim.
		/// </summary>
		/// <param name="claimId">The claim identifier.</param>
		/// <returns>The <see cref="AcceptClaimGroupRequestResponse"/>.</returns>
		public AcceptClaimGroupRequestResponse AcceptClaimGroupRequest(int claimId)
		{
			var request = CreateRequest<AcceptClaimGroupRequestResponse>("claims/{claimId}/accept", new { claimId }).WithPostMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Rejects a claim.
		/// </summary>
		/// <param name="claimId">The claim identifier.</param>
		/// <returns>The <see cref="RejectClaimGroupRequestResponse"/>.</returns>
		public RejectClaimGroupRequestResponse RejectClaimGroupRequest(int claimId)
		{
			var request = CreateRequest<RejectClaimGroupRequestResponse>("claims/{claimId}/reject", new { claimId }).WithPostMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Creates an accounts metadata.
		/// </summary>
		/// <param name="accountId">The account identifier.</param>
		/// <param name="metadata">The metadata to create.</param>
		/// <returns>The <see cref="CreateAccountMetadataResponse"/>.</returns>
		public CreateAccountMetadataResponse CreateAccountMetadata(int accountId, MetadataItemDto metadata)
		{
			var request = CreateRequest<CreateAccountMetadataResponse>("accounts/{accountId}/metadata", new { accountId })
				.WithPostMethod()
				.WithJsonContent(metadata, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Updates an accounts metadata.
		/// </summary>
		/// <param name="accountId">The account identifier.</param>
		/// <param name="metadataId">The metadata identifier.</param>
		/// <param name="metadata">The metadata to update.</param>
		/// <returns>The <see cref="UpdateAccountMetadataResponse"/>.</returns>
		public UpdateAccountMetadataResponse UpdateAccountMetadata(int accountId, int metadataId, MetadataItemDto metadata)
		{
			var request = CreateRequest<UpdateAccountMetadataResponse>("accounts/{accountId}/metadata/{metadataId}", new { accountId, metadataId })
				.WithPutMethod()
				.WithJsonContent(metadata, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Gets a list of an accounts metadata.
		/// </summary>
		/// <param name="accountId">The account identifier.</param>
		/// <returns>The <see cref="ListAccountMetadataResponse"/>.</returns>
		public ListAccountMetadataResponse ListAccountMetadata(int? accountId)
		{
			// accountId is nullable here, and the value goes into the {accountId} placeholder as
			// given.
			var request = CreateRequest<ListAccountMetadataResponse>("accounts/{accountId}/metadata", new { accountId });
			return request.GetResponse();
		}

		/// <summary>
		/// Deletes an accounts metadata.
		/// </summary>
		/// <param name="accountId">The account identifier.</param>
		/// <param name="metadataId">The metadata identifier.</param>
		/// <returns>The <see cref="DeleteAccountMetadataResponse"/>.</returns>
		public DeleteAccountMetadataResponse DeleteAccountMetadata(int accountId, int metadataId)
		{
			var request = CreateRequest<DeleteAccountMetadataResponse>("accounts/{accountId}/metadata/{metadataId}", new { accountId, metadataId }).WithDeleteMethod();
			return request.GetResponse();
		}

		/// <summary>
		/// Gets user phone number for the supplied conditions.
		/// </summary>
		/// <param name="lastModifiedDate">Last modified date for phone number.</param>
		/// <param name="offset">The optional index of the first phone number to return.</param>
		/// <param name="limit">The optional number of phone numbers to return.</param>
		/// <returns>The <see cref="GetUserPhoneNumbersAsSuperResponse"/>.</returns>
		public GetUserPhoneNumbersAsSuperResponse GetUserPhoneNumbersAsSuper(DateTime? lastModifiedDate = null, int? offset = null, int? limit = null)
		{
			var request = CreateRequest<GetUserPhoneNumbersAsSuperResponse>("super/userphonenumbers", new { lastModifiedDate, offset, limit });
			return request.GetResponse();
		}

		/// <summary>
		/// Gets all of the user's current pins, aggregated together from all Pin Member associations. 
		/// </summary>
		/// <param name="itemKind">The type of pin you wish to request against.</param>
		/// <param name="offset">The optional index of the first pin to return.</param>
		/// <param name="limit">The optional number of pins to return.</param>
		/// <returns>The <see cref="GetPinsResponse"/>.</returns>
		public GetPinsResponse GetPins(PinKind itemKind, int offset = 0, int? limit = null)
		{
			// offset defaults to 0 here, unlike the other paged calls, where an unset offset or
			// start stays null.
			var request = CreateRequest<GetPinsResponse>("pins", new { itemKind, offset, limit });
			return request.GetResponse();
		}

		/// <summary>
		/// Create a pin for the given item and member association.
		/// </summary>
		/// <param name="pin">The pin object. Note that not all fields are mutable.</param>
		/// <returns>The <see cref="PinResponse"/>.</returns>
		public PinResponse CreateOrUpdatePin(PinDto pin)
		{
			// The same POST both creates and updates, so calling it twice with the same pin is not
			// an error on this side.
			var request = CreateRequest<PinResponse>("pins")
				.WithPostMethod()
				.WithJsonContent(pin, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Deletes a pin for the supplied item and member association.
		/// </summary>
		/// <param name="pin">The pin object.</param>
		/// <returns>The <see cref="PinResponse"/>.</returns>
		public PinResponse DeletePin(PinDto pin)
		{
			// This DELETE carries the pin as a JSON body, because the pin, not an id in the uri,
			// identifies what to remove.
			var request = CreateRequest<PinResponse>("pins")
				.WithDeleteMethod()
				.WithJsonContent(pin, m_jsonOutputSettings);
			return request.GetResponse();
		}

		/// <summary>
		/// Joins values into one comma-separated query value, such as {3, 17, 42} giving "3,17,42".
		/// A null sequence returns null rather than an empty string, while an empty sequence
		/// returns "". Enum values are IConvertible, so groupKinds or relationships come out as
		/// their enum names. Invariant culture keeps the formatting the same on every machine.
		/// </summary>
		private static string CreateArrayParameterString<T>(IEnumerable<T> values) where T : IConvertible
		{
			return values == null ? null : StringUtility.Join(values.Select(v => v.ToString(CultureInfo.InvariantCulture)), ",");
		}

		private AutoWebServiceRequest<TResponse> CreateRequest<TResponse>(string relativeUri)
		{
			// This is string concatenation, not Uri combination. The base uri must therefore end
			// with "/", or "…/api" plus "groups" would become "…/apigroups".
			return DoCreateRequest<TResponse>(new Uri(m_baseUri + relativeUri));
		}

		private AutoWebServiceRequest<TResponse> CreateRequest<TResponse>(string relativeUriPattern, object uriParameters)
		{
			// Each {name} in the pattern is filled from the property of the same name on
			// uriParameters. Renaming a property in an anonymous object therefore changes which
			// placeholder or parameter it feeds. As in the overload above, the base uri is joined
			// by plain concatenation.
			return DoCreateRequest<TResponse>(UriUtility.FromPattern(m_baseUri + relativeUriPattern, uriParameters));
		}

		private AutoWebServiceRequest<TResponse> DoCreateRequest<TResponse>(Uri uri)
		{
			// Fixed settings take precedence, and the constructor guarantees that at most one of
			// the two is set. The creator is called again for every request, so it can supply
			// fresh settings each time. When neither is set, the request gets null settings.
			var settings = m_requestSettings ?? (m_requestSettingsCreator != null ? m_requestSettingsCreator() : null);
			// Every request gets the client's JSON input settings, so all responses are read the
			// same way.
			return new AutoWebServiceRequest<TResponse>(uri) { JsonInputSettings = m_jsonInputSettings }.WithSettings(settings);
		}

		/// <summary>
		/// Represents the result of the GetGroup operation.
		/// </summary>
		public sealed class GetGroupResponse
		{
			/// <summary>
			/// The group.
			/// </summary>
			public GroupDto OK { get; private set; }

			/// <summary>
			/// Indicates the specified group could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetGroupBySearchName operation.
		/// </summary>
		public sealed class GetGroupBySearchNameResponse
		{
			/// <summary>
			/// The group.
			/// </summary>
			public GroupDto OK { get; private set; }

			/// <summary>
			/// Indicates the specified group could not be found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Indicates a bad request.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetGroups operation.
		/// </summary>
		public sealed class GetGroupsResponse
		{
			/// <summary>
			/// The paged list of groups.
			/// </summary>
			public GroupCollectionDto OK { get; private set; }

			/// <summary>
			/// Indicates a bad request.
			/// </summary>
			public bool BadRequest { get; private set; }

			/// <summary>
			/// Indicates the specified user could not be found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Indicates that the service is running in raw mode.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetGroupsAsSuper operation.
		/// </summary>
		public sealed class GetGroupsAsSuperResponse
		{
			/// <summary>
			/// The paged list of groups.
			/// </summary>
			public GroupCollectionDto OK { get; private set; }

			/// <summary>
			/// Indicates a bad request.
			/// </summary>
			public bool BadRequest { get; private set; }

			/// <summary>
			/// Indicates the specified user could not be found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Indicates that the service is running in raw mode.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }
		}

		/// <summary>
		/// Represents the result of the CreateGroup operation.
		/// </summary>
		public sealed class CreateGroupResponse
		{
			/// <summary>
			/// The created group.
			/// </summary>
			public GroupDto Created { get; private set; }

			/// <summary>
			/// Indicates the supplied group representation is invalid.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the UpdateGroup operation.
		/// </summary>
		public sealed class UpdateGroupResponse
		{
			/// <summary>
			/// The updated group.
			/// </summary>
			public GroupDto OK { get; private set; }

			/// <summary>
			/// Indicates the specified group could not be found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Indicates the supplied group representation is invalid.
			/// </summary>
			public bool BadRequest { get; private set; }

			/// <summary>
			/// Indicates that the service is running in raw mode.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }
		}

		/// <summary>
		/// Represents the result of the UpdateGroupAsSuper operation.
		/// </summary>
		public sealed class UpdateGroupAsSuperResponse
		{
			/// <summary>
			/// The updated group.
			/// </summary>
			public GroupDto OK { get; private set; }

			/// <summary>
			/// Indicates the specified group could not be found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Indicates the supplied group representation is invalid.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the DeleteGroup operation.
		/// </summary>
		public sealed class DeleteGroupResponse
		{
			/// <summary>
			/// Indicates the group was deleted.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// Indicates that the service is running in raw mode.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }

			/// <summary>
			/// Indicates the specified group could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetCurrentUser operation.
		/// </summary>
		public sealed class GetCurrentUserResponse
		{
			/// <summary>
			/// The current user.
			/// </summary>
			public UserDto OK { get; private set; }

			/// <summary>
			/// Indicates the current user could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetUser operation.
		/// </summary>
		public sealed class GetUserResponse
		{
			/// <summary>
			/// The user.
			/// </summary>
			public UserDto OK { get; private set; }

			/// <summary>
			/// Indicates the specified user could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetUserAsSuper operation.
		/// </summary>
		public sealed class GetUserAsSuperResponse
		{
			/// <summary>
			/// The user.
			/// </summary>
			public UserDto OK { get; private set; }

			/// <summary>
			/// Indicates that the service is running in raw mode.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }

			/// <summary>
			/// Indicates the specified user could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetUsers operation.
		/// </summary>
		public sealed class GetUsersResponse
		{
			/// <summary>
			/// The paged list of users.
			/// </summary>
			public UserCollectionDto OK { get; private set; }

			/// <summary>
			/// Indicates a bad request.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetUsersAsSuper operation.
		/// </summary>
		public sealed class GetUsersAsSuperResponse
		{
			/// <summary>
			/// The paged list of users.
			/// </summary>
			public UserCollectionDto OK { get; private set; }

			/// <summary>
			/// Indicates that the service is running in raw mode.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }

			/// <summary>
			/// Indicates the supplied request is invalid.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the CreateUser operation.
		/// </summary>
		public sealed class CreateUserResponse
		{
			/// <summary>
			/// The created user.
			/// </summary>
			public UserDto Created { get; private set; }

			/// <summary>
			/// Indicates the supplied user representation is invalid.
			/// </summary>
			public bool BadRequest { get; private set; }

			/// <summary>
			/// Indicates that the service is running in raw mode.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }
		}

		/// <summary>
		/// Represents the result of the UpdateUser operation.
		/// </summary>
		public sealed class UpdateUserResponse
		{
			/// <summary>
			/// The updated user.
			/// </summary>
			public UserDto OK { get; private set; }

			/// <summary>
			/// Indicates the specified user could not be found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Indicates the caller is not authorized to update the user.
			/// </summary>
			public bool Forbidden { get; private set; }

			/// <summary>
			/// Indicates there is a conflict with another record having the same resource identifier.
			/// </summary>
			public bool Conflict { get; private set; }

			/// <summary>
			/// Indicates that the service is running in raw mode.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }
		}

		/// <summary>
		/// Represents the result of the SignIn operation.
		/// </summary>
		public sealed class SignInResponse
		{
			/// <summary>
			/// The signed in user.
			/// </summary>
			public UserDto OK { get; private set; }

			/// <summary>
			/// Indicates the supplied user representation is invalid.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetAccountType operation.
		/// </summary>
		public sealed class GetAccountTypeResponse
		{
			/// <summary>
			/// The account.
			/// </summary>
			public AccountDto OK { get; private set; }
			
			/// <summary>
			/// The thing could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetAccountTypes operation.
		/// </summary>
		public sealed class GetAccountTypesResponse
		{
			/// <summary>
			/// The account kind counts.
			/// </summary>
			public AccountKindCountsDto OK { get; private set; }

			/// <summary>
			/// Indicates a bad request.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetDevicesForCurrentUser operation.
		/// </summary>
		public sealed class GetDevicesForCurrentUserResponse
		{
			/// <summary>
			/// The collection of devices.
			/// </summary>
			public DeviceCollectionDto OK { get; private set; }

			/// <summary>
			/// The thing could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetRegistrationsForCurrentUser operation.
		/// </summary>
		public sealed class GetRegistrationsForCurrentUserResponse
		{
			/// <summary>
			/// The collection of registrations.
			/// </summary>
			public RegistrationCollectionDto OK { get; private set; }

			/// <summary>
			/// The thing could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetGroupMemberships operation.
		/// </summary>
		public sealed class GetGroupMembershipsResponse
		{
			/// <summary>
			/// The paged list of memberships.
			/// </summary>
			public MembershipCollectionDto OK { get; private set; }

			/// <summary>
			/// Indicates the referenced group could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the CreateMembership operation.
		/// </summary>
		public sealed class CreateMembershipResponse
		{
			/// <summary>
			/// The created membership.
			/// </summary>
			public MembershipDto Created { get; private set; }

			/// <summary>
			/// The existing user is already a member.
			/// </summary>
			public MembershipDto OK { get; private set; }

			/// <summary>
			/// Indicates the referenced group could not be found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Indicates the supplied membership representation is invalid.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the UpdateMembership operation.
		/// </summary>
		public sealed class UpdateMembershipResponse
		{
			/// <summary>
			/// The updated membership.
			/// </summary>
			public MembershipDto OK { get; private set; }

			/// <summary>
			/// The membership could not be updated due to a conflict with the current resource state.
			/// </summary>
			public bool Conflict { get; private set; }
		}

		/// <summary>
		/// Represents the result of the DeleteMembership operation.
		/// </summary>
		public sealed class DeleteMembershipResponse
		{
			/// <summary>
			/// Indicates the membership was deleted.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// Indicates that the service is running in raw mode.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }

			/// <summary>
			/// The membership were invalid.
			/// </summary>
			public bool BadRequest { get; private set; }

			/// <summary>
			/// Indicates the specified group could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetInvite operation.
		/// </summary>
		public sealed class GetInviteResponse
		{
			/// <summary>
			/// The invite.
			/// </summary>
			public InviteDto OK { get; private set; }

			/// <summary>
			/// Indicates the specified invite could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetInvitesForCurrentUser operation.
		/// </summary>
		public sealed class GetInvitesForCurrentUserResponse
		{
			/// <summary>
			/// The paged list of invites.
			/// </summary>
			public InviteCollectionDto OK { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetInvitesForGroup operation.
		/// </summary>
		public sealed class GetInvitesForGroupResponse
		{
			/// <summary>
			/// The paged list of invites.
			/// </summary>
			public InviteCollectionDto OK { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetEmailInvitesForGroup operation.
		/// </summary>
		public sealed class GetEmailInvitesForGroupResponse
		{
			/// <summary>
			/// The paged list of invites.
			/// </summary>
			public InviteCollectionDto OK { get; private set; }
		}

		/// <summary>
		/// Represents the result of the CreateInvites operation.
		/// </summary>
		public sealed class CreateInvitesResponse
		{
			/// <summary>
			/// Indicates the created invites are accepted.
			/// </summary>
			public bool Accepted { get; private set; }

			/// <summary>
			/// Indicates the referenced group could not be found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Indicates the supplied invite representation is invalid.
			/// </summary>
			public bool BadRequest { get; private set; }

			/// <summary>
			/// Indicates the resource does not allow invite creation.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }
		}

		/// <summary>
		/// Represents the result of the AcceptInvite operation.
		/// </summary>
		public sealed class AcceptInviteResponse
		{
			/// <summary>
			/// The created membership.
			/// </summary>
			public MembershipDto Created { get; private set; }

			/// <summary>
			/// The user is already a member.
			/// </summary>
			public MembershipDto OK { get; private set; }

			/// <summary>
			/// Indicates the referenced group or invite could not be found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Indicates the supplied invite is invalid.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the AcceptInvites operation.
		/// </summary>
		public sealed class AcceptInvitesResponse
		{
			/// <summary>
			/// The created and any existing memberships.
			/// </summary>
			public MembershipCollectionDto Created { get; private set; }

			/// <summary>
			/// Indicates the referenced group or invite could not be found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Indicates the supplied invite is invalid.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the DeleteInvite operation.
		/// </summary>
		public sealed class DeleteInviteResponse
		{
			/// <summary>
			/// Indicates the invite was deleted.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// The resource does not allow invite deletion.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }

			/// <summary>
			/// Indicates the referenced group or invite could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the DeleteInvites operation.
		/// </summary>
		public sealed class DeleteInvitesResponse
		{
			/// <summary>
			/// Indicates the invites were deleted.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// The resource does not allow invite deletion.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }

			/// <summary>
			/// Indicates one or more of the referenced invites could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the DeleteEmailInvites operation.
		/// </summary>
		public sealed class DeleteEmailInvitesResponse
		{
			/// <summary>
			/// Indicates the invites were deleted.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// The resource does not allow email invite deletion.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }

			/// <summary>
			/// Indicates one or more of the referenced invites could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetRequests operation.
		/// </summary>
		public sealed class GetRequestsResponse
		{
			/// <summary>
			/// The paged list of requests.
			/// </summary>
			public RequestCollectionDto OK { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetRequestsForGroup operation.
		/// </summary>
		public sealed class GetRequestsForGroupResponse
		{
			/// <summary>
			/// The paged list of requests.
			/// </summary>
			public RequestCollectionDto OK { get; private set; }
			
			/// <summary>
			/// Indicates the specified group could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the CreateRequest operation.
		/// </summary>
		public sealed class CreateRequestResponse
		{
			/// <summary>
			/// The created request.
			/// </summary>
			public RequestDto Created { get; private set; }

			/// <summary>
			/// The existing request.
			/// </summary>
			public RequestDto OK { get; private set; }

			/// <summary>
			/// Indicates the referenced group could not be found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Indicates the supplied request representation is invalid.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the ApproveRequest operation.
		/// </summary>
		public sealed class ApproveRequestResponse
		{
			/// <summary>
			/// The created membership.
			/// </summary>
			public MembershipDto Created { get; private set; }

			/// <summary>
			/// Indicates the referenced group or request could not be found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Indicates the supplied request is invalid.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the ApproveRequests operation.
		/// </summary>
		public sealed class ApproveRequestsResponse
		{
			/// <summary>
			/// The created and any existing memberships.
			/// </summary>
			public MembershipCollectionDto Created { get; private set; }

			/// <summary>
			/// Indicates the referenced group or requests could not be found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Indicates the supplied requests are invalid.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the DeleteRequest operation.
		/// </summary>
		public sealed class DeleteRequestResponse
		{
			/// <summary>
			/// Indicates the request was deleted.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// The resource does not allow request deletion.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }

			/// <summary>
			/// Indicates the referenced group or request could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the DeleteRequests operation.
		/// </summary>
		public sealed class DeleteRequestsResponse
		{
			/// <summary>
			/// Indicates the requests were deleted.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// The resource does not allow requests deletion.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }

			/// <summary>
			/// Indicates the referenced group or requests could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the UpdateAvatar operation.
		/// </summary>
		public sealed class UpdateAvatarResponse
		{
			/// <summary>
			/// Indicates the avatar was updated.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// Indicates the referenced user account could not be found.
			/// </summary>
			public bool NotFound { get; set; }

			/// <summary>
			/// Indicates the supplied image is invalid.
			/// </summary>
			public bool BadRequest { get; set; }
		}

		/// <summary>
		/// Represents the result of the DeleteAvatar operation.
		/// </summary>
		public sealed class DeleteAvatarResponse
		{
			/// <summary>
			/// Indicates the avatar was deleted.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// Indicates the referenced user account could not be found.
			/// </summary>
			public bool NotFound { get; set; }

			/// <summary>
			/// The operation could not be successfully completed.
			/// </summary>
			public bool InternalServerError { get; set; }
		}

		/// <summary>
		/// Represents the result of the ValidateAccountToken operation.
		/// </summary>
		public sealed class ValidateAccountTokenResponse
		{
			/// <summary>
			/// The validation result.
			/// </summary>
			public TokenValidationDto OK { get; private set; }

			/// <summary>
			/// Indicates the supplied token validation representation is invalid.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the ValidateEmail operation.
		/// </summary>
		public sealed class ValidateEmailResponse
		{
			/// <summary>
			/// The validation result.
			/// </summary>
			public EmailValidationDto OK { get; private set; }

			/// <summary>
			/// Indicates the supplied email validation representation is invalid.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the ValidateGroupSearchName operation.
		/// </summary>
		public sealed class ValidateGroupSearchNameResponse
		{
			/// <summary>
			/// The validation result.
			/// </summary>
			public SearchNameValidationDto OK { get; private set; }

			/// <summary>
			/// Indicates the supplied search name validation representation is invalid.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the CanResetPassword operation.
		/// </summary>
		public sealed class CanResetPasswordResponse
		{
			/// <summary>
			/// The password can be changed.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// The password cannot be reset. User probably authenticates using SSO.
			/// </summary>
			public bool BadRequest { get; private set; }

			/// <summary>
			/// The password cannot be reset. Token has expired.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// The password cannot be reset. Token may have been already used.
			/// </summary>
			public bool Conflict { get; private set; }
		}

		/// <summary>
		/// Represents the result of the ForgotPassword operation.
		/// </summary>
		public sealed class ForgotPasswordResponse
		{
			/// <summary>
			/// Password sent successfully.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// User probably authenticates using SSO. Password can't be changed for these users.
			/// </summary>
			public bool BadRequest { get; private set; }

			/// <summary>
			/// Unknown email was supplied.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the ResetPassword operation.
		/// </summary>
		public sealed class ResetPasswordResponse
		{
			/// <summary>
			/// Password reset.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// The password cannot be reset. User probably authenticates using SSO.
			/// </summary>
			public bool BadRequest { get; private set; }

			/// <summary>
			/// The password cannot be reset. Token has expired.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// The password cannot be reset. Token may have been already used.
			/// </summary>
			public bool Conflict { get; private set; }
		}

		/// <summary>
		/// Represents the result of the ChangePassword operation.
		/// </summary>
		public sealed class ChangePasswordResponse
		{
			/// <summary>
			/// Indicates the password was changed.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// Invalid request.
			/// </summary>
			public bool BadRequest { get; private set; }

			/// <summary>
			/// Invalid account.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// The user did not specify an old password.
			/// Use Reset Password instead.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }
		}

		/// <summary>
		/// Represents the result of the IsEmployee operation.
		/// </summary>
		public sealed class IsEmployeeResponse
		{
			/// <summary>
			/// True if the user is an employee.
			/// </summary>
			public IsEmployeeDto OK { get; private set; }

			/// <summary>
			/// Missing or invalid user id.
			/// </summary>
			public bool BadRequest { get; private set; }
			
			/// <summary>
			/// Missing or invalid user id.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }
		}
		/// <summary>
		/// Represents the result of the GetAccount operation.
		/// </summary>
		public sealed class GetAccountResponse
		{
			/// <summary>
			/// The account.
			/// </summary>
			public AccountDto OK { get; private set; }

			/// <summary>
			/// Indicates the specified account could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetAccounts operation.
		/// </summary>
		public sealed class GetAccountsResponse
		{
			/// <summary>
			/// The paged list of accounts.
			/// </summary>
			public AccountCollectionDto OK { get; private set; }

			/// <summary>
			/// Indicates a bad request.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetAccountsAsSuper operation.
		/// </summary>
		public sealed class GetAccountsAsSuperResponse
		{
			/// <summary>
			/// The paged list of accounts.
			/// </summary>
			public AccountCollectionDto OK { get; private set; }

			/// <summary>
			/// Indicates a bad request.
			/// </summary>
			public bool BadRequest { get; private set; }

			/// <summary>
			/// Indicates the specified account could not be found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Indicates that the service is running in raw mode.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetGroupMembershipsAsSuper operation.
		/// </summary>
		public sealed class GetGroupMembershipsAsSuperResponse
		{
			/// <summary>
			/// The paged list of memberships.
			/// </summary>
			public MembershipCollectionDto OK { get; private set; }

			/// <summary>
			/// Indicates the referenced group could not be found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetLinkedAccount operation.
		/// </summary>
		public sealed class GetLinkedAccountResponse
		{
			/// <summary>
			/// The specified linked account.
			/// </summary>
			public LinkedAccountDto OK { get; private set; }

			/// <summary>
			/// Indicates the specified linked account could not be found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Indicates that the specified linked account is not owned by the caller.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetLinkedAccounts operation.
		/// </summary>
		public sealed class GetLinkedAccountsResponse
		{
			/// <summary>
			/// The paged list of users linked accounts.
			/// </summary>
			public LinkedAccountCollectionDto OK { get; private set; }

			/// <summary>
			/// Indicates that the linked account is not owned by the caller.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }
		}

		/// <summary>
		/// Represents the result of the DeleteLinkedAccount operation.
		/// </summary>
		public sealed class DeleteLinkedAccountResponse
		{
			/// <summary>
			/// The linked account was deleted.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// The specified linked account was not found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// The specified linked account is not owned by the caller.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }
		}

		/// <summary>
		/// Represents the result of the CreateTwitterLinkedAccount operation.
		/// </summary>
		public sealed class CreateTwitterLinkedAccountResponse
		{
			/// <summary>
			/// The twitter linked account.
			/// </summary>
			public LinkedAccountDto Created { get; private set; }

			/// <summary>
			/// Missing or invalid twitter request token and/or verifier.
			/// </summary>
			public bool BadRequest { get; private set; }

			/// <summary>
			/// The linked account is not owned by the caller.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }
		}

		/// <summary>
		/// Represents the result of the CreateClaimGroupRequest operation.
		/// </summary>
		public sealed class CreateClaimGroupRequestResponse
		{
			/// <summary>
			/// The created claim request.
			/// </summary>
			public GroupOwnershipClaimDto Created { get; private set; }

			/// <summary>
			/// Invalid claim request.
			/// </summary>
			public bool BadRequest { get; private set; }

			/// <summary>
			/// The claim request is not owned by the caller.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }

			/// <summary>
			/// Invalid group identifier.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetClaimGroupRequests operation.
		/// </summary>
		public sealed class GetClaimGroupRequestsResponse
		{
			/// <summary>
			/// The paged list of claim requests.
			/// </summary>
			public GroupOwnershipClaimCollectionDto OK { get; private set; }

			/// <summary>
			/// The claim request is not owned by the caller.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }

			/// <summary>
			/// Invalid group/userId identifier.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the AcceptClaimGroupRequest operation.
		/// </summary>
		public sealed class AcceptClaimGroupRequestResponse
		{
			/// <summary>
			/// Indicates the claim request was accepted.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// Invalid request.
			/// </summary>
			public bool BadRequest { get; private set; }

			/// <summary>
			/// The claim request is not owned by the caller.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }

			/// <summary>
			/// Invalid claimId identifier.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the RejectClaimGroupRequest operation.
		/// </summary>
		public sealed class RejectClaimGroupRequestResponse
		{
			/// <summary>
			/// Indicates the claim request was rejected.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// Invalid request.
			/// </summary>
			public bool BadRequest { get; private set; }

			/// <summary>
			/// The claim request is not owned by the caller.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }

			/// <summary>
			/// Invalid claimId identifier.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the CreateAccountMetadata operation.
		/// </summary>
		public sealed class CreateAccountMetadataResponse
		{
			/// <summary>
			/// The created metadata.
			/// </summary>
			public MetadataItemDto Created { get; private set; }

			/// <summary>
			/// Invalid metadata.
			/// </summary>
			public bool BadRequest { get; private set; }

			/// <summary>
			/// The user is unauthorized to perform this operation.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }
		}

		/// <summary>
		/// Represents the result of the UpdateAccountMetadata operation.
		/// </summary>
		public sealed class UpdateAccountMetadataResponse
		{
			/// <summary>
			/// The updated metadata.
			/// </summary>
			public MetadataItemDto OK { get; private set; }

			/// <summary>
			/// Invalid accountId and/or metadataId.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// The user is unauthorized to perform this operation.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }
		}

		/// <summary>
		/// Represents the result of the ListAccountMetadata operation.
		/// </summary>
		public sealed class ListAccountMetadataResponse
		{
			/// <summary>
			/// The list of account metadata.
			/// </summary>
			public MetadataItemCollectionDto OK { get; private set; }
		}

		/// <summary>
		/// Represents the result of the DeleteAccountMetadata operation.
		/// </summary>
		public sealed class DeleteAccountMetadataResponse
		{
			/// <summary>
			/// Indicates the account metadata was deleted.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// The user is unauthorized to perform this operation.
			/// </summary>
			public bool MethodNotAllowed { get; private set; }

			/// <summary>
			/// Invalid accountId and/or metadataId.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetUserPhoneNumbersAsSuper operation.
		/// </summary>
		public sealed class GetUserPhoneNumbersAsSuperResponse
		{
			/// <summary>
			/// User phone numbers.
			/// </summary>
			public UserPhoneNumberCollectionDto OK { get; private set; }

			/// <summary>
			/// Phone number not found.
			/// </summary>
			public bool NotFound { get; private set; }
		}

		/// <summary>
		/// Represents the result of the GetPins operation.
		/// </summary>
		public sealed class GetPinsResponse
		{
			/// <summary>
			/// Collection of pins.
			/// </summary>
			public PinCollectionDto OK { get; private set; }

			/// <summary>
			/// Pins not found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Indicates a bad request was made.
			/// </summary>
			public bool BadRequest { get; private set; }
		}

		/// <summary>
		/// Represents the result of the CreateOrUpdatePin/DeletePin operation.
		/// </summary>
		public sealed class PinResponse
		{
			/// <summary>
			/// Pin has been created, updated or deleted.
			/// </summary>
			public bool NoContent { get; private set; }

			/// <summary>
			/// Pin/Item/MemberAssociation were not found.
			/// </summary>
			public bool NotFound { get; private set; }

			/// <summary>
			/// Missing or invalid parameters.
			/// </summary>
			public bool BadRequest { get; private set; }
		}
	}
}
