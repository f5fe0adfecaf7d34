// Stand-in for the remote account services (001): groups, users and sign-in, memberships, invites, join requests,
// accounts, avatars, metadata, linked accounts, pins, ownership claims and phone numbers, kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using AccountServices.Models;
using AccountServices.Models.Accounts;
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
using Sytato.Utility.Json;

namespace Services.Accounts
{
	/// <summary>
	/// The account services under /accounts/. Users and groups are accounts and share one id sequence. The current
	/// user is the one who last signed in (users/signin); the devices and registrations are the device services'.
	/// </summary>
	public sealed class AccountService : Service
	{
		/// <summary>
		/// Creates the account services; the devices and registrations of their users are those of the device services
		/// (null for none).
		/// </summary>
		public AccountService(Service deviceService = null)
		{
			m_deviceService = deviceService;
		}

		public override string Prefix => "accounts";

		/// <summary>
		/// The password reset tokens "mailed" by users/forgotpassword, by e-mail address.
		/// </summary>
		public IReadOnlyDictionary<string, string> ResetTokens => m_resetTokens;

		public override ServiceResult Handle(ServiceRequest r)
		{
			return HandleGroups(r) ?? HandleUsers(r) ?? HandleMemberships(r) ?? HandleInvites(r) ?? HandleRequests(r) ?? HandleAccounts(r);
		}

		private ServiceResult HandleGroups(ServiceRequest r)
		{
			if (r.Is("GET", "groups") && r.Query["searchName"] != null)
			{
				GroupDto group = m_groups.Values.FirstOrDefault(x => string.Equals(x.SearchName, r.Query["searchName"], StringComparison.OrdinalIgnoreCase));
				return r.Query["searchName"].Length == 0 ? Status(HttpStatusCode.BadRequest) : group == null ? ServiceResult.NotFound() : ServiceResult.Ok(group);
			}
			if (r.Is("GET", "groups") || r.Is("GET", "super/groups"))
			{
				IEnumerable<GroupDto> groups = m_groups.Values;
				List<int> ids = IdsQuery(r);
				if (ids != null)
					groups = groups.Where(x => ids.Contains(x.GroupId.Value));
				if (r.Query["query"] != null)
					groups = groups.Where(x => Contains(x.Name, r.Query["query"]));
				if (r.Query["groupKinds"] != null)
				{
					List<GroupKind> kinds = ParseList<GroupKind>(r.Query["groupKinds"]);
					groups = groups.Where(x => kinds.Contains(x.Kind));
				}
				int? userId = r.IntQuery("userId");
				if (userId != null)
				{
					if (!m_users.ContainsKey(userId.Value))
						return ServiceResult.NotFound();
					groups = groups.Where(x => m_memberships.Values.Any(m => m.GroupId == x.GroupId && m.User.Id == userId));
				}
				return ServiceResult.Ok(new GroupCollectionDto { Groups = Page(groups, r.IntQuery("start"), r.IntQuery("count")).ToList() });
			}
			if (r.Is("POST", "groups"))
			{
				GroupDto group = r.ReadJson<GroupDto>();
				if (group == null || string.IsNullOrEmpty(group.Name) || IsSearchNameTaken(group.SearchName, null))
					return Status(HttpStatusCode.BadRequest);
				group.GroupId = m_nextAccountId++;
				group.Token = group.Token ?? "g" + group.GroupId;
				group.CreatedByUserId = m_currentUserId;
				group.DateCreated = group.DateModified = DateTime.UtcNow;
				m_groups.Add(group.GroupId.Value, group);
				return ServiceResult.Created(group);
			}
			if (r.Is("GET", "groups/{group}"))
			{
				GroupDto group = FindGroup(r.Args["group"]);
				return group == null ? ServiceResult.NotFound() : ServiceResult.Ok(group);
			}
			if (r.Is("PUT", "groups/{groupId}") || r.Is("PUT", "super/groups/{groupId}"))
			{
				GroupDto group = r.ReadJson<GroupDto>();
				int? groupId = r.IntArg("groupId");
				if (groupId == null || !m_groups.ContainsKey(groupId.Value))
					return ServiceResult.NotFound();
				if (group == null || string.IsNullOrEmpty(group.Name) || IsSearchNameTaken(group.SearchName, groupId))
					return Status(HttpStatusCode.BadRequest);
				GroupDto old = m_groups[groupId.Value];
				group.GroupId = groupId;
				group.Token = group.Token ?? old.Token;
				group.AvatarUrl = old.AvatarUrl;
				group.CreatedByUserId = old.CreatedByUserId;
				group.DateCreated = old.DateCreated;
				group.DateModified = DateTime.UtcNow;
				m_groups[groupId.Value] = group;
				return ServiceResult.Ok(group);
			}
			if (r.Is("DELETE", "groups/{groupId}"))
			{
				int? groupId = r.IntArg("groupId");
				if (groupId == null || !m_groups.Remove(groupId.Value))
					return ServiceResult.NotFound();
				RemoveWhere(m_memberships, x => x.GroupId == groupId);
				return ServiceResult.NoContent();
			}
			if (r.Is("POST", "groups/searchname/validate"))
			{
				SearchNameValidationDto validation = r.ReadJson<SearchNameValidationDto>();
				if (validation == null)
					return Status(HttpStatusCode.BadRequest);
				validation.IsValid = !string.IsNullOrWhiteSpace(validation.SearchName) && !IsSearchNameTaken(validation.SearchName, validation.CurrentAccountId);
				return ServiceResult.Ok(validation);
			}
			if (r.Is("POST", "groups/{groupId}/claim"))
			{
				GroupOwnershipClaimDto claim = r.ReadJson<GroupOwnershipClaimDto>();
				if (!GroupExists(r))
					return ServiceResult.NotFound();
				if (claim == null || claim.RelationshipKind == null)
					return Status(HttpStatusCode.BadRequest);
				claim.ClaimId = m_nextId++;
				claim.GroupId = r.IntArg("groupId");
				claim.UserId = claim.UserId ?? m_currentUserId;
				claim.Status = GroupOwnershipClaimStatus.Pending;
				m_claims.Add(claim.ClaimId.Value, claim);
				return ServiceResult.Created(claim);
			}
			return null;
		}

		private ServiceResult HandleUsers(ServiceRequest r)
		{
			if (r.Is("GET", "users/me"))
				return m_currentUserId == null ? ServiceResult.NotFound() : ServiceResult.Ok(Public(m_users[m_currentUserId.Value]));
			if (r.Is("GET", "users") || r.Is("GET", "super/users"))
			{
				IEnumerable<UserDto> users = m_users.Values;
				List<int> ids = IdsQuery(r);
				if (ids != null)
					users = users.Where(x => ids.Contains(x.Id.Value));
				if (r.Query["query"] != null)
					users = users.Where(x => Contains(x.Name?.Value, r.Query["query"]) || Contains(x.Alias?.Value, r.Query["query"]) || Contains(x.Email?.Value, r.Query["query"]));
				if (r.Query["lastModifiedSince"] != null)
				{
					DateTime since = ParseDate(r.Query["lastModifiedSince"]);
					users = users.Where(x => x.DateModified >= since);
				}
				List<UserDto> list = users.ToList();
				return ServiceResult.Ok(new UserCollectionDto { Offset = r.IntQuery("offset"), Limit = r.IntQuery("limit"), Total = list.Count, Users = Page(list, r.IntQuery("offset"), r.IntQuery("limit")).Select(Public).ToList().AsReadOnly() });
			}
			if (r.Is("POST", "users"))
			{
				UserDto user = r.ReadJson<UserDto>();
				if (user == null || string.IsNullOrEmpty(user.Email?.Value) || string.IsNullOrEmpty(user.Password?.Value) || FindUserByEmail(user.Email.Value) != null)
					return Status(HttpStatusCode.BadRequest);
				user.Id = m_nextAccountId++;
				user.AccountType = AccountType.User;
				if (!string.IsNullOrEmpty(r.Headers[ReferralSource.ReferralSourceHeader]))
					user.Source = r.Headers[ReferralSource.ReferralSourceHeader];
				user.DateCreated = user.DateModified = DateTime.UtcNow;
				m_users.Add(user.Id.Value, user);
				return ServiceResult.Created(Public(user));
			}
			if (r.Is("POST", "users/signin"))
			{
				UserDto login = r.ReadJson<UserDto>();
				UserDto user = login == null ? null : FindUserByEmail(login.Email?.Value);
				if (user == null || user.Password?.Value != login.Password?.Value)
					return Status(HttpStatusCode.BadRequest);
				m_currentUserId = user.Id;
				return ServiceResult.Ok(Public(user));
			}
			if (r.Is("POST", "users/forgotpassword"))
			{
				string email = r.Query["email"];
				if (string.IsNullOrEmpty(email))
					return Status(HttpStatusCode.BadRequest);
				if (FindUserByEmail(email) == null)
					return ServiceResult.NotFound();
				m_resetTokens[email] = Guid.NewGuid().ToString("N");
				return ServiceResult.NoContent();
			}
			if (r.Is("GET", "users/{user}") || r.Is("GET", "super/users/{user}"))
			{
				int? userId = r.IntArg("user");
				if (userId != null)
					return m_users.ContainsKey(userId.Value) ? ServiceResult.Ok(Public(m_users[userId.Value])) : ServiceResult.NotFound();
				// a reset token in the user id's place: can the password be reset with it?
				string email = m_resetTokens.Where(x => x.Value == r.Args["user"]).Select(x => x.Key).FirstOrDefault();
				return email == null ? ServiceResult.NotFound() : ServiceResult.NoContent();
			}
			if (r.Is("PUT", "users/{userId}"))
			{
				UserDto user = r.ReadJson<UserDto>();
				int? userId = r.IntArg("userId");
				if (userId == null || !m_users.ContainsKey(userId.Value))
					return ServiceResult.NotFound();
				if (user == null)
					return Status(HttpStatusCode.Forbidden);
				UserDto other = FindUserByEmail(user.Email?.Value);
				if (other != null && other.Id != userId)
					return Status(HttpStatusCode.Conflict);
				UserDto old = m_users[userId.Value];
				user.Id = userId;
				user.AccountType = AccountType.User;
				user.Email = user.Email ?? old.Email;
				user.Password = old.Password;
				user.Source = old.Source;
				user.AvatarUrls = old.AvatarUrls;
				user.DateCreated = old.DateCreated;
				user.DateModified = DateTime.UtcNow;
				m_users[userId.Value] = user;
				return ServiceResult.Ok(Public(user));
			}
			if (r.Is("POST", "users/{resetToken}/resetpassword"))
			{
				UserPasswordResetDto reset = r.ReadJson<UserPasswordResetDto>();
				string email = m_resetTokens.Where(x => x.Value == r.Args["resetToken"]).Select(x => x.Key).FirstOrDefault();
				if (email == null)
					return ServiceResult.NotFound();
				if (reset == null || string.IsNullOrEmpty(reset.NewPassword) || reset.NewPassword != reset.ConfirmNewPassword)
					return Status(HttpStatusCode.BadRequest);
				m_resetTokens.Remove(email);
				FindUserByEmail(email).Password = reset.NewPassword;
				return ServiceResult.NoContent();
			}
			if (r.Is("POST", "users/{userId}/changepassword"))
			{
				UserPasswordResetDto change = r.ReadJson<UserPasswordResetDto>();
				int? userId = r.IntArg("userId");
				if (userId == null || !m_users.ContainsKey(userId.Value))
					return ServiceResult.NotFound();
				UserDto user = m_users[userId.Value];
				if (change == null || change.OldPassword != user.Password?.Value || string.IsNullOrEmpty(change.NewPassword) || change.NewPassword != change.ConfirmNewPassword)
					return Status(HttpStatusCode.BadRequest);
				user.Password = change.NewPassword;
				return ServiceResult.NoContent();
			}
			if (r.Is("GET", "super/userphonenumbers"))
			{
				DateTime? since = r.Query["lastModifiedDate"] == null ? (DateTime?) null : ParseDate(r.Query["lastModifiedDate"]);
				List<UserPhoneNumberDto> numbers = new List<UserPhoneNumberDto>();
				foreach (UserDto user in m_users.Values.Where(x => since == null || x.DateModified >= since))
				{
					if (!string.IsNullOrEmpty(user.DayPhone?.Value))
						numbers.Add(new UserPhoneNumberDto { Id = numbers.Count + 1, UserId = user.Id.Value, CreatedBy = user.Id.Value, Description = "day", PhoneNumber = user.DayPhone.Value, DateCreated = user.DateCreated, DateModified = user.DateModified });
					if (!string.IsNullOrEmpty(user.EveningPhone?.Value))
						numbers.Add(new UserPhoneNumberDto { Id = numbers.Count + 1, UserId = user.Id.Value, CreatedBy = user.Id.Value, Description = "evening", PhoneNumber = user.EveningPhone.Value, DateCreated = user.DateCreated, DateModified = user.DateModified });
				}
				return ServiceResult.Ok(new UserPhoneNumberCollectionDto { Offset = r.IntQuery("offset"), Limit = r.IntQuery("limit"), Total = numbers.Count, UserPhoneNumbers = Page(numbers, r.IntQuery("offset"), r.IntQuery("limit")).ToList().AsReadOnly() });
			}
			return null;
		}

		private ServiceResult HandleMemberships(ServiceRequest r)
		{
			if (r.Is("GET", "groups/{groupId}/memberships") || r.Is("GET", "super/groups/{groupId}/memberships"))
			{
				if (!GroupExists(r))
					return ServiceResult.NotFound();
				IEnumerable<MembershipDto> memberships = m_memberships.Values.Where(x => x.GroupId == r.IntArg("groupId"));
				if (r.Query["query"] != null)
					memberships = memberships.Where(x => Contains(x.User.Name?.Value, r.Query["query"]) || Contains(x.User.Alias?.Value, r.Query["query"]));
				if (r.Query["relationships"] != null)
				{
					List<string> kinds = ParseList<SearchableRelationship>(r.Query["relationships"]).Select(x => x.ToString()).ToList();
					memberships = memberships.Where(x => kinds.Contains(x.Kind.ToString()));
				}
				switch (r.Query["sortKind"] == null ? MembershipSortKind.None : ParseEnum<MembershipSortKind>(r.Query["sortKind"]))
				{
				case MembershipSortKind.Alias:
					memberships = memberships.OrderBy(x => x.User.Alias?.Value, StringComparer.OrdinalIgnoreCase);
					break;
				case MembershipSortKind.FriendlyName:
					memberships = memberships.OrderBy(x => x.User.Name?.Value ?? x.User.Alias?.Value, StringComparer.OrdinalIgnoreCase);
					break;
				case MembershipSortKind.DateJoined:
					memberships = memberships.OrderBy(x => x.DateJoined);
					break;
				}
				List<MembershipDto> list = memberships.ToList();
				return ServiceResult.Ok(new MembershipCollectionDto { Offset = r.IntQuery("start"), Limit = r.IntQuery("count"), Total = list.Count, Memberships = Page(list, r.IntQuery("start"), r.IntQuery("count")).ToList() });
			}
			if (r.Is("POST", "groups/{groupId}/join"))
			{
				MembershipDto membership = r.ReadJson<MembershipDto>();
				if (!GroupExists(r))
					return ServiceResult.NotFound();
				int? userId = membership?.User?.Id ?? m_currentUserId;
				if (userId == null || !m_users.ContainsKey(userId.Value))
					return Status(HttpStatusCode.BadRequest);
				bool created;
				MembershipDto result = Join(r.IntArg("groupId").Value, userId.Value, membership.Kind ?? MembershipKind.Member, out created);
				return ServiceResult.Json(created ? HttpStatusCode.Created : HttpStatusCode.OK, result);
			}
			if (r.Is("PUT", "groups/{groupId}/memberships/{membershipId}"))
			{
				MembershipDto membership = r.ReadJson<MembershipDto>();
				MembershipDto old;
				if (!m_memberships.TryGetValue(r.IntArg("membershipId") ?? 0, out old) || old.GroupId != r.IntArg("groupId") || membership == null)
					return Status(HttpStatusCode.Conflict);
				old.Kind = membership.Kind ?? old.Kind;
				return ServiceResult.Ok(old);
			}
			if (r.Is("DELETE", "groups/{groupId}/memberships/{membershipId}"))
			{
				MembershipDto old;
				if (!m_memberships.TryGetValue(r.IntArg("membershipId") ?? 0, out old) || old.GroupId != r.IntArg("groupId"))
					return ServiceResult.NotFound();
				m_memberships.Remove(old.MembershipId.Value);
				return ServiceResult.NoContent();
			}
			return null;
		}

		private ServiceResult HandleInvites(ServiceRequest r)
		{
			if (r.Is("POST", "groups/{groupId}/invites"))
			{
				InviteCollectionDto invites = r.ReadJson<InviteCollectionDto>();
				if (!GroupExists(r))
					return ServiceResult.NotFound();
				if (invites?.Invites == null || !invites.Invites.Any() || invites.Invites.Any(x => x.User?.Id == null && string.IsNullOrEmpty(x.UserEmail)))
					return Status(HttpStatusCode.BadRequest);
				foreach (InviteDto invite in invites.Invites)
				{
					invite.InviteId = m_nextId++;
					invite.Group = m_groups[r.IntArg("groupId").Value];
					invite.InvitedByUserId = m_currentUserId;
					invite.MembershipKind = invite.MembershipKind ?? invites.Kind ?? MembershipKind.Member;
					invite.Message = invite.Message ?? invites.Message;
					invite.DateInvited = DateTime.UtcNow;
					if (invite.User?.Id != null)
						invite.User = m_users.ContainsKey(invite.User.Id.Value) ? Public(m_users[invite.User.Id.Value]) : invite.User;
					else
						invite.EmailInviteToken = Guid.NewGuid();
					m_invites.Add(invite.InviteId.Value, invite);
				}
				return Status(HttpStatusCode.Accepted);
			}
			if (r.Is("GET", "invites/{inviteToken}"))
			{
				InviteDto invite = m_invites.Values.FirstOrDefault(x => x.EmailInviteToken != null && x.EmailInviteToken == r.GuidArg("inviteToken"));
				return invite == null ? ServiceResult.NotFound() : ServiceResult.Ok(invite);
			}
			if (r.Is("GET", "invites"))
				return InviteList(r, m_invites.Values.Where(x => x.User?.Id != null && x.User.Id == m_currentUserId));
			if (r.Is("GET", "groups/{groupId}/invites"))
				return InviteList(r, m_invites.Values.Where(x => x.Group.GroupId == r.IntArg("groupId") && x.EmailInviteToken == null));
			if (r.Is("GET", "groups/{groupId}/emailinvites"))
				return InviteList(r, m_invites.Values.Where(x => x.Group.GroupId == r.IntArg("groupId") && x.EmailInviteToken != null));
			if (r.Is("POST", "groups/{groupId}/invites/{invite}/accept"))
			{
				InviteDto invite = m_invites.Values.FirstOrDefault(x => x.Group.GroupId == r.IntArg("groupId") && (x.InviteId == r.IntArg("invite") || (x.EmailInviteToken != null && x.EmailInviteToken == r.GuidArg("invite"))));
				if (invite == null)
					return ServiceResult.NotFound();
				int? userId = invite.User?.Id ?? m_currentUserId;
				if (userId == null)
					return Status(HttpStatusCode.BadRequest);
				m_invites.Remove(invite.InviteId.Value);
				bool created;
				MembershipDto membership = Join(invite.Group.GroupId.Value, userId.Value, invite.MembershipKind.Value, out created);
				return ServiceResult.Json(created ? HttpStatusCode.Created : HttpStatusCode.OK, membership);
			}
			if (r.Is("POST", "invites/accept"))
			{
				List<InviteDto> invites = (IdsQuery(r) ?? new List<int>()).Where(m_invites.ContainsKey).Select(x => m_invites[x]).ToList();
				if (invites.Count == 0)
					return ServiceResult.NotFound();
				if (invites.Any(x => (x.User?.Id ?? m_currentUserId) == null))
					return Status(HttpStatusCode.BadRequest);
				List<MembershipDto> memberships = new List<MembershipDto>();
				foreach (InviteDto invite in invites)
				{
					m_invites.Remove(invite.InviteId.Value);
					bool created;
					memberships.Add(Join(invite.Group.GroupId.Value, (invite.User?.Id ?? m_currentUserId).Value, invite.MembershipKind.Value, out created));
				}
				return ServiceResult.Created(new MembershipCollectionDto { Total = memberships.Count, Memberships = memberships });
			}
			if (r.Is("DELETE", "groups/{groupId}/invites/{inviteId}"))
			{
				InviteDto invite;
				if (!m_invites.TryGetValue(r.IntArg("inviteId") ?? 0, out invite) || invite.Group.GroupId != r.IntArg("groupId"))
					return ServiceResult.NotFound();
				m_invites.Remove(invite.InviteId.Value);
				return ServiceResult.NoContent();
			}
			if (r.Is("DELETE", "invites"))
				return RemoveIds(m_invites, IdsQuery(r));
			if (r.Is("DELETE", "emailinvites"))
			{
				List<Guid> tokens = ParseList<Guid>(r.Query["ids"] ?? "");
				return RemoveIds(m_invites, m_invites.Values.Where(x => x.EmailInviteToken != null && tokens.Contains(x.EmailInviteToken.Value)).Select(x => x.InviteId.Value).ToList());
			}
			return null;
		}

		private ServiceResult HandleRequests(ServiceRequest r)
		{
			if (r.Is("GET", "requests"))
				return RequestList(r, m_requests.Values.Where(x => x.User.Id == m_currentUserId));
			if (r.Is("GET", "groups/{groupId}/requests"))
				return GroupExists(r) ? RequestList(r, m_requests.Values.Where(x => x.Group.GroupId == r.IntArg("groupId"))) : ServiceResult.NotFound();
			if (r.Is("POST", "groups/{groupId}/requests"))
			{
				RequestDto request = r.ReadJson<RequestDto>();
				if (!GroupExists(r))
					return ServiceResult.NotFound();
				int? userId = request?.User?.Id ?? m_currentUserId;
				if (userId == null || !m_users.ContainsKey(userId.Value))
					return Status(HttpStatusCode.BadRequest);
				RequestDto existing = m_requests.Values.FirstOrDefault(x => x.Group.GroupId == r.IntArg("groupId") && x.User.Id == userId);
				if (existing != null)
					return ServiceResult.Ok(existing);
				request.RequestId = m_nextId++;
				request.User = Public(m_users[userId.Value]);
				request.Group = m_groups[r.IntArg("groupId").Value];
				request.MembershipKind = request.MembershipKind ?? MembershipKind.Member;
				request.DateRequested = DateTime.UtcNow;
				m_requests.Add(request.RequestId.Value, request);
				return ServiceResult.Created(request);
			}
			if (r.Is("POST", "groups/{groupId}/requests/approve"))
			{
				if (!GroupExists(r))
					return ServiceResult.NotFound();
				List<int> ids = IdsQuery(r);
				if (ids == null || ids.Count == 0)
					return Status(HttpStatusCode.BadRequest);
				List<RequestDto> requests = ids.Where(m_requests.ContainsKey).Select(x => m_requests[x]).Where(x => x.Group.GroupId == r.IntArg("groupId")).ToList();
				if (requests.Count == 0)
					return ServiceResult.NotFound();
				List<MembershipDto> memberships = requests.Select(Approve).ToList();
				return ServiceResult.Created(new MembershipCollectionDto { Total = memberships.Count, Memberships = memberships });
			}
			if (r.Is("POST", "groups/{groupId}/requests/{requestId}/approve"))
			{
				RequestDto request;
				if (!m_requests.TryGetValue(r.IntArg("requestId") ?? 0, out request) || request.Group.GroupId != r.IntArg("groupId"))
					return ServiceResult.NotFound();
				return ServiceResult.Created(Approve(request));
			}
			if (r.Is("DELETE", "groups/{groupId}/requests/{requestId}"))
			{
				RequestDto request;
				if (!m_requests.TryGetValue(r.IntArg("requestId") ?? 0, out request) || request.Group.GroupId != r.IntArg("groupId"))
					return ServiceResult.NotFound();
				m_requests.Remove(request.RequestId.Value);
				return ServiceResult.NoContent();
			}
			if (r.Is("DELETE", "requests"))
				return RemoveIds(m_requests, IdsQuery(r));
			return null;
		}

		private ServiceResult HandleAccounts(ServiceRequest r)
		{
			if (r.Is("GET", "accounts/types"))
			{
				List<int> ids = IdsQuery(r);
				List<AccountDto> accounts = Accounts().Where(x => ids == null || ids.Contains(AccountId(x))).ToList();
				return ServiceResult.Ok(new AccountKindCountsDto { UserCount = accounts.Count(x => x.AccountType == AccountType.User), GroupCount = accounts.Count(x => x.AccountType == AccountType.Group) });
			}
			if (r.Is("GET", "accounts") || r.Is("GET", "super/accounts"))
			{
				IEnumerable<AccountDto> accounts = Accounts();
				List<int> ids = IdsQuery(r);
				if (ids != null)
					accounts = accounts.Where(x => ids.Contains(AccountId(x)));
				if (r.Query["query"] != null)
					accounts = accounts.Where(x => Contains(x.Group?.Name ?? x.User.Name?.Value ?? x.User.Alias?.Value, r.Query["query"]));
				List<AccountDto> list = accounts.ToList();
				return ServiceResult.Ok(new AccountCollectionDto { Offset = r.IntQuery("offset"), Limit = r.IntQuery("limit"), Total = list.Count, Accounts = Page(list, r.IntQuery("offset"), r.IntQuery("limit")).ToList().AsReadOnly() });
			}
			if (r.Is("GET", "accounts/{account}"))
			{
				string key = r.Args["account"];
				AccountDto account = Accounts().FirstOrDefault(x => AccountId(x).ToString() == key || (x.Group != null ? x.Group.Token == key : x.User.ProfileToken?.Value == key));
				return account == null ? ServiceResult.NotFound() : ServiceResult.Ok(account);
			}
			if (r.Is("POST", "accounts/token/validate"))
			{
				TokenValidationDto validation = r.ReadJson<TokenValidationDto>();
				if (validation == null)
					return Status(HttpStatusCode.BadRequest);
				Func<string, bool> isTaken = token => Accounts().Any(x => AccountId(x) != validation.CurrentAccountId && string.Equals(x.Group != null ? x.Group.Token : x.User.ProfileToken?.Value, token, StringComparison.OrdinalIgnoreCase));
				validation.IsValid = !string.IsNullOrWhiteSpace(validation.Token) && !isTaken(validation.Token);
				validation.Suggestions = validation.IsValid || string.IsNullOrWhiteSpace(validation.Token) ? new string[0] : Enumerable.Range(1, 9).Select(x => validation.Token + x).Where(x => !isTaken(x)).Take(3).ToList();
				return ServiceResult.Ok(validation);
			}
			if (r.Is("POST", "accounts/email/validate"))
			{
				EmailValidationDto validation = r.ReadJson<EmailValidationDto>();
				if (validation == null)
					return Status(HttpStatusCode.BadRequest);
				string email = validation.EmailAddress ?? "";
				validation.IsValid = email.IndexOf('@') > 0 && email.IndexOf('@') < email.Length - 1 && FindUserByEmail(email) == null;
				return ServiceResult.Ok(validation);
			}
			if (r.Is("PUT", "accounts/{accountId}/avatar"))
			{
				AccountDto account = FindAccount(r.IntArg("accountId"));
				if (account == null)
					return ServiceResult.NotFound();
				if (r.Body.Length == 0 || r.ContentType == null || !r.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
					return Status(HttpStatusCode.BadRequest);
				m_avatars[AccountId(account)] = Tuple.Create(r.ContentType, r.Body);
				SetAvatarUrl(account, "/" + Prefix + "/accounts/" + AccountId(account) + "/avatar");
				return ServiceResult.NoContent();
			}
			if (r.Is("GET", "accounts/{accountId}/avatar"))
			{
				Tuple<string, byte[]> avatar;
				return m_avatars.TryGetValue(r.IntArg("accountId") ?? 0, out avatar) ? ServiceResult.Bytes(HttpStatusCode.OK, avatar.Item1, avatar.Item2) : ServiceResult.NotFound();
			}
			if (r.Is("DELETE", "accounts/{accountId}/avatar"))
			{
				AccountDto account = FindAccount(r.IntArg("accountId"));
				if (account == null || !m_avatars.Remove(AccountId(account)))
					return ServiceResult.NotFound();
				SetAvatarUrl(account, null);
				return ServiceResult.NoContent();
			}
			if (r.Is("GET", "accounts/{accountId}/metadata"))
			{
				if (r.IntArg("accountId") == null)
					return Status(HttpStatusCode.BadRequest);
				return ServiceResult.Ok(new MetadataItemCollectionDto { Items = m_metadata.Values.Where(x => x.AccountId == r.IntArg("accountId")).ToList() });
			}
			if (r.Is("POST", "accounts/{accountId}/metadata"))
			{
				MetadataItemDto item = r.ReadJson<MetadataItemDto>();
				if (FindAccount(r.IntArg("accountId")) == null || item == null || item.Kind == MetadataItemKind.None)
					return Status(HttpStatusCode.BadRequest);
				item.MetadataItemId = m_nextId++;
				item.AccountId = r.IntArg("accountId").Value;
				item.CreatedByUserId = m_currentUserId;
				item.CreatedDate = item.ModifiedDate = DateTime.UtcNow;
				m_metadata.Add(item.MetadataItemId.Value, item);
				return ServiceResult.Created(item);
			}
			if (r.Is("PUT", "accounts/{accountId}/metadata/{metadataId}"))
			{
				MetadataItemDto item = r.ReadJson<MetadataItemDto>();
				MetadataItemDto old;
				if (!m_metadata.TryGetValue(r.IntArg("metadataId") ?? 0, out old) || old.AccountId != r.IntArg("accountId") || item == null)
					return ServiceResult.NotFound();
				item.MetadataItemId = old.MetadataItemId;
				item.AccountId = old.AccountId;
				item.CreatedByUserId = old.CreatedByUserId;
				item.CreatedDate = old.CreatedDate;
				item.ModifiedDate = DateTime.UtcNow;
				m_metadata[old.MetadataItemId.Value] = item;
				return ServiceResult.Ok(item);
			}
			if (r.Is("DELETE", "accounts/{accountId}/metadata/{metadataId}"))
			{
				MetadataItemDto old;
				if (!m_metadata.TryGetValue(r.IntArg("metadataId") ?? 0, out old) || old.AccountId != r.IntArg("accountId"))
					return ServiceResult.NotFound();
				m_metadata.Remove(old.MetadataItemId.Value);
				return ServiceResult.NoContent();
			}
			if (r.Is("GET", "linkedAccounts"))
			{
				if (m_currentUserId == null)
					return Status(HttpStatusCode.MethodNotAllowed);
				return ServiceResult.Ok(new LinkedAccountCollectionDto { LinkedAccounts = m_linkedAccounts.Where(x => x.Value == m_currentUserId).Select(x => x.Key).ToList().AsReadOnly() });
			}
			if (r.Is("POST", "linkedAccounts/twitter"))
			{
				if (m_currentUserId == null)
					return Status(HttpStatusCode.MethodNotAllowed);
				if (string.IsNullOrEmpty(r.Query["requestToken"]) || string.IsNullOrEmpty(r.Query["verifier"]))
					return Status(HttpStatusCode.BadRequest);
				// The request token and verifier are only checked for being present and are
				// otherwise ignored: this stub links a new Twitter account to the current user at
				// once. Under OAuth 1.0a, a service must first exchange the request token and
				// verifier with Twitter for an access token before it knows which Twitter account
				// to link.
				LinkedAccountDto linkedAccount = new LinkedAccountDto { Id = m_nextId++, Kind = LinkedAccountKind.Twitter };
				m_linkedAccounts.Add(linkedAccount, m_currentUserId.Value);
				return ServiceResult.Created(linkedAccount);
			}
			if (r.Is("GET", "linkedAccounts/{linkedAccountId}") || r.Is("DELETE", "linkedAccounts/{linkedAccountId}"))
			{
				if (m_currentUserId == null)
					return Status(HttpStatusCode.MethodNotAllowed);
				LinkedAccountDto linkedAccount = m_linkedAccounts.Where(x => x.Key.Id == r.IntArg("linkedAccountId") && x.Value == m_currentUserId).Select(x => x.Key).FirstOrDefault();
				if (linkedAccount == null)
					return ServiceResult.NotFound();
				if (r.Method == "GET")
					return ServiceResult.Ok(linkedAccount);
				m_linkedAccounts.Remove(linkedAccount);
				return ServiceResult.NoContent();
			}
			if (r.Is("GET", "claims"))
			{
				IEnumerable<GroupOwnershipClaimDto> claims = m_claims.Values;
				if (r.IntQuery("userId") != null)
					claims = claims.Where(x => x.UserId == r.IntQuery("userId"));
				if (r.IntQuery("groupId") != null)
					claims = claims.Where(x => x.GroupId == r.IntQuery("groupId"));
				if (r.Query["status"] != null)
					claims = claims.Where(x => x.Status == ParseEnum<GroupOwnershipClaimStatus>(r.Query["status"]));
				switch (r.Query["sortKind"] == null ? GroupOwnershipClaimSortKind.Ascending : ParseEnum<GroupOwnershipClaimSortKind>(r.Query["sortKind"]))
				{
				case GroupOwnershipClaimSortKind.Ascending:
					claims = claims.OrderBy(x => x.ClaimId);
					break;
				case GroupOwnershipClaimSortKind.Descending:
					claims = claims.OrderByDescending(x => x.ClaimId);
					break;
				case GroupOwnershipClaimSortKind.Group:
					claims = claims.OrderBy(x => x.GroupId).ThenBy(x => x.ClaimId);
					break;
				case GroupOwnershipClaimSortKind.User:
					claims = claims.OrderBy(x => x.UserId).ThenBy(x => x.ClaimId);
					break;
				}
				return ServiceResult.Ok(new GroupOwnershipClaimCollectionDto { Claims = Page(claims, r.IntQuery("offset"), r.IntQuery("limit")).ToList().AsReadOnly() });
			}
			if (r.Is("POST", "claims/{claimId}/accept") || r.Is("POST", "claims/{claimId}/reject"))
			{
				GroupOwnershipClaimDto claim;
				if (!m_claims.TryGetValue(r.IntArg("claimId") ?? 0, out claim))
					return ServiceResult.NotFound();
				if (claim.Status != GroupOwnershipClaimStatus.Pending)
					return Status(HttpStatusCode.BadRequest);
				claim.Status = r.Path.EndsWith("accept", StringComparison.OrdinalIgnoreCase) ? GroupOwnershipClaimStatus.Accepted : GroupOwnershipClaimStatus.Rejected;
				if (claim.Status == GroupOwnershipClaimStatus.Accepted && claim.UserId != null && m_users.ContainsKey(claim.UserId.Value))
				{
					bool created;
					Join(claim.GroupId.Value, claim.UserId.Value, MembershipKind.Admin, out created).Kind = MembershipKind.Admin;
				}
				return ServiceResult.NoContent();
			}
			if (r.Is("GET", "pins"))
			{
				if (r.Query["itemKind"] == null)
					return Status(HttpStatusCode.BadRequest);
				PinKind kind = ParseEnum<PinKind>(r.Query["itemKind"]);
				int offset = r.IntQuery("offset") ?? 0;
				List<PinDto> pins = Page(m_pins.Where(x => x.Item1 == (m_currentUserId ?? 0) && x.Item2.ItemKind == kind).Select(x => x.Item2).OrderBy(x => x.ItemIndex), offset, r.IntQuery("limit")).ToList();
				return ServiceResult.Ok(new PinCollectionDto { Offset = offset, Limit = r.IntQuery("limit") ?? pins.Count, Pins = pins.AsReadOnly() });
			}
			if (r.Is("POST", "pins") || r.Is("DELETE", "pins"))
			{
				PinDto pin = r.ReadJson<PinDto>();
				if (pin == null)
					return Status(HttpStatusCode.BadRequest);
				if (pin.ItemKind != PinKind.Group || !m_groups.ContainsKey(pin.ItemId))
					return ServiceResult.NotFound();
				Tuple<int, PinDto> existing = m_pins.FirstOrDefault(x => x.Item1 == (m_currentUserId ?? 0) && x.Item2.ItemKind == pin.ItemKind && x.Item2.ItemId == pin.ItemId);
				if (r.Method == "DELETE")
				{
					if (existing == null)
						return ServiceResult.NotFound();
					m_pins.Remove(existing);
					return ServiceResult.NoContent();
				}
				pin.DateCreated = existing?.Item2.DateCreated ?? DateTime.UtcNow;
				pin.DateModified = DateTime.UtcNow;
				if (existing != null)
					m_pins.Remove(existing);
				m_pins.Add(Tuple.Create(m_currentUserId ?? 0, pin));
				return ServiceResult.NoContent();
			}
			if (r.Is("GET", "devices") || r.Is("GET", "registrations"))
			{
				return m_deviceService == null ? ServiceResult.NotFound() : m_deviceService.Handle(r);
			}
			return null;
		}

		private ServiceResult InviteList(ServiceRequest r, IEnumerable<InviteDto> invites)
		{
			if (r.Query["query"] != null)
				invites = invites.Where(x => Contains(x.Group.Name, r.Query["query"]) || Contains(x.UserEmail, r.Query["query"]) || Contains(x.User?.Name?.Value, r.Query["query"]));
			List<InviteDto> list = invites.ToList();
			return ServiceResult.Ok(new InviteCollectionDto { Offset = r.IntQuery("start"), Limit = r.IntQuery("count"), Total = list.Count, Invites = Page(list, r.IntQuery("start"), r.IntQuery("count")).ToList() });
		}

		private ServiceResult RequestList(ServiceRequest r, IEnumerable<RequestDto> requests)
		{
			if (r.Query["query"] != null)
				requests = requests.Where(x => Contains(x.Group.Name, r.Query["query"]) || Contains(x.User.Name?.Value, r.Query["query"]));
			List<RequestDto> list = requests.ToList();
			return ServiceResult.Ok(new RequestCollectionDto { Offset = r.IntQuery("start"), Limit = r.IntQuery("count"), Total = list.Count, Requests = Page(list, r.IntQuery("start"), r.IntQuery("count")).ToList() });
		}

		private MembershipDto Approve(RequestDto request)
		{
			m_requests.Remove(request.RequestId.Value);
			bool created;
			return Join(request.Group.GroupId.Value, request.User.Id.Value, request.MembershipKind ?? MembershipKind.Member, out created);
		}

		private MembershipDto Join(int groupId, int userId, MembershipKind kind, out bool created)
		{
			MembershipDto membership = m_memberships.Values.FirstOrDefault(x => x.GroupId == groupId && x.User.Id == userId);
			created = membership == null;
			if (created)
			{
				membership = new MembershipDto { MembershipId = m_nextId++, GroupId = groupId, User = Public(m_users[userId]), Kind = kind, DateJoined = DateTime.UtcNow };
				m_memberships.Add(membership.MembershipId.Value, membership);
			}
			return membership;
		}

		private static ServiceResult RemoveIds<T>(Dictionary<int, T> items, List<int> ids)
		{
			List<int> found = (ids ?? new List<int>()).Where(items.ContainsKey).ToList();
			if (found.Count == 0)
				return ServiceResult.NotFound();
			foreach (int id in found)
				items.Remove(id);
			return ServiceResult.NoContent();
		}

		private static void RemoveWhere<T>(Dictionary<int, T> items, Func<T, bool> predicate)
		{
			foreach (int id in items.Where(x => predicate(x.Value)).Select(x => x.Key).ToList())
				items.Remove(id);
		}

		private IEnumerable<AccountDto> Accounts()
		{
			return m_users.Values.Select(x => new AccountDto { AccountType = AccountType.User, User = Public(x) })
				.Concat(m_groups.Values.Select(x => new AccountDto { AccountType = AccountType.Group, Group = x }))
				.OrderBy(AccountId);
		}

		private static int AccountId(AccountDto account)
		{
			return account.Group != null ? account.Group.GroupId.Value : account.User.Id.Value;
		}

		private AccountDto FindAccount(int? accountId)
		{
			return Accounts().FirstOrDefault(x => AccountId(x) == accountId);
		}

		private void SetAvatarUrl(AccountDto account, string url)
		{
			if (account.Group != null)
				m_groups[account.Group.GroupId.Value].AvatarUrl = url;
			else
				m_users[account.User.Id.Value].AvatarUrls = new AccountAvatarsDto { AvatarUrl = url, AvatarUrlLarge = url };
		}

		private GroupDto FindGroup(string idOrToken)
		{
			int id;
			GroupDto group;
			if (int.TryParse(idOrToken, out id) && m_groups.TryGetValue(id, out group))
				return group;
			return m_groups.Values.FirstOrDefault(x => string.Equals(x.Token, idOrToken, StringComparison.OrdinalIgnoreCase));
		}

		private bool GroupExists(ServiceRequest r)
		{
			return r.IntArg("groupId") != null && m_groups.ContainsKey(r.IntArg("groupId").Value);
		}

		private bool IsSearchNameTaken(string searchName, int? exceptAccountId)
		{
			return !string.IsNullOrEmpty(searchName) && m_groups.Values.Any(x => x.GroupId != exceptAccountId && string.Equals(x.SearchName, searchName, StringComparison.OrdinalIgnoreCase));
		}

		private UserDto FindUserByEmail(string email)
		{
			return email == null ? null : m_users.Values.FirstOrDefault(x => string.Equals(x.Email?.Value, email, StringComparison.OrdinalIgnoreCase));
		}

		private static UserDto Public(UserDto user)
		{
			UserDto copy = JsonUtility.FromJson<UserDto>(JsonUtility.ToJson(user));
			copy.Password = null;
			return copy;
		}

		private static List<int> IdsQuery(ServiceRequest r)
		{
			return r.Query["ids"] == null ? null : ParseList<int>(r.Query["ids"]);
		}

		private static List<T> ParseList<T>(string value)
		{
			return value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => typeof(T).IsEnum ? (T) Enum.Parse(typeof(T), x.Trim(), true)
				: typeof(T) == typeof(Guid) ? (T) (object) Guid.Parse(x) : (T) Convert.ChangeType(x.Trim(), typeof(T), System.Globalization.CultureInfo.InvariantCulture)).ToList();
		}

		private static T ParseEnum<T>(string value)
		{
			try
			{
				return (T) Enum.Parse(typeof(T), value, true);
			}
			catch (ArgumentException)
			{
				throw new BadRequestException("Not a " + typeof(T).Name + ": " + value);
			}
		}

		private static DateTime ParseDate(string value)
		{
			return DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
		}

		private static IEnumerable<T> Page<T>(IEnumerable<T> items, int? start, int? count)
		{
			items = items.Skip(start ?? 0);
			return count == null ? items : items.Take(count.Value);
		}

		private static bool Contains(string text, string query)
		{
			return text != null && text.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		private static ServiceResult Status(HttpStatusCode status)
		{
			return ServiceResult.Empty(status);
		}

		readonly Dictionary<int, GroupDto> m_groups = new Dictionary<int, GroupDto>();
		readonly Dictionary<int, UserDto> m_users = new Dictionary<int, UserDto>();
		readonly Dictionary<int, MembershipDto> m_memberships = new Dictionary<int, MembershipDto>();
		readonly Dictionary<int, InviteDto> m_invites = new Dictionary<int, InviteDto>();
		readonly Dictionary<int, RequestDto> m_requests = new Dictionary<int, RequestDto>();
		readonly Dictionary<long, GroupOwnershipClaimDto> m_claims = new Dictionary<long, GroupOwnershipClaimDto>();
		readonly Dictionary<int, MetadataItemDto> m_metadata = new Dictionary<int, MetadataItemDto>();
		readonly Dictionary<int, Tuple<string, byte[]>> m_avatars = new Dictionary<int, Tuple<string, byte[]>>();
		readonly Dictionary<LinkedAccountDto, int> m_linkedAccounts = new Dictionary<LinkedAccountDto, int>();
		readonly List<Tuple<int, PinDto>> m_pins = new List<Tuple<int, PinDto>>();
		readonly Dictionary<string, string> m_resetTokens = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		int m_nextAccountId = 1;
		int m_nextId = 1;
		int? m_currentUserId;
		readonly Service m_deviceService;
	}
}
