/*
 * Exercises the account service client end to end against a running service host. The constructor
 * starts a fresh host and builds one client for its accounts endpoint, and Dispose stops the host.
 * Because xUnit builds a new instance for each test, every test starts with an empty service. Each
 * response exposes one property per expected status: a test asserts the bool of a failure status
 * or reads the typed body of a success status. Ids from created objects feed the later calls.
 * State builds up within a test, so a SignIn changes what later calls such as GetCurrentUser and
 * GetLinkedAccounts return.
 */
using System;
using System.Linq;
using AccountServices.Client;
using AccountServices.Models.Accounts;
using AccountServices.Models.GroupOwnershipClaims;
using AccountServices.Models.Groups;
using AccountServices.Models.Invites;
using AccountServices.Models.Memberships;
using AccountServices.Models.Metadata;
using AccountServices.Models.Pins;
using AccountServices.Models.Requests;
using AccountServices.Models.Users;
using Services;
using Services.Accounts;
using Sytato.Utility.Net;
using Xunit;

namespace Clients.Tests
{
	public sealed class AccountServicesClientTests : IDisposable
	{
		public AccountServicesClientTests()
		{
			// Started once per test instance, so groups and users never carry over between tests.
			// The host also exposes its service objects, which the password test reads directly.
			m_host = ServiceHost.Start();
			// Default settings carry no sign-in. The tests expect calls that need a current user
			// to fail until SignIn has been called on this client.
			m_client = new AccountServicesClient(m_host.GetServiceUri("accounts"), new AccountServicesClientSettings());
		}

		public void Dispose()
		{
			// Stops the host started in the constructor; xUnit calls Dispose after each test.
			m_host.Stop();
		}

		[Fact]
		public void GroupsAreCreatedReadListedUpdatedAndDeleted()
		{
			// Created gives back the stored group with its assigned GroupId, which every later
			// call in this test needs.
			GroupDto church = m_client.CreateGroup(new GroupDto { Name = "First Church", SearchName = "firstchurch", Kind = GroupKind.Church }).Created;
			GroupDto club = m_client.CreateGroup(new GroupDto { Name = "Chess Club", Token = "chess", Kind = GroupKind.Club }).Created;
			// Search names compare without case, so a second group whose search name differs only
			// in case is refused with BadRequest.
			Assert.True(m_client.CreateGroup(new GroupDto { Name = "Other", SearchName = "FIRSTCHURCH" }).BadRequest);

			Assert.Equal("First Church", m_client.GetGroup(church.GroupId.Value).OK.Name);
			// GetGroup also takes a string; the token given at creation finds the club.
			Assert.Equal(club.GroupId, m_client.GetGroup("chess").OK.GroupId);
			Assert.Equal(church.GroupId, m_client.GetGroupBySearchName("firstchurch").OK.GroupId);
			Assert.True(m_client.GetGroupBySearchName("none").NotFound);
			// GetGroups filters by free text, by a set of kinds or by ids with paging. A kind that
			// no group has (School) adds nothing, and start 0 with count 1 returns just the one
			// id.
			Assert.Equal(new[] { club.GroupId }, m_client.GetGroups(null, query: "club").OK.Groups.Select(x => x.GroupId));
			Assert.Equal(new[] { church.GroupId }, m_client.GetGroups(null, groupKinds: new[] { GroupKind.Church, GroupKind.School }).OK.Groups.Select(x => x.GroupId));
			Assert.Equal(new[] { club.GroupId }, m_client.GetGroups(null, ids: new[] { club.GroupId.Value }, start: 0, count: 1).OK.Groups.Select(x => x.GroupId));

			// A taken search name is invalid unless CurrentAccountId names the account that
			// already owns it, so a group can keep its own name while being edited.
			Assert.False(m_client.ValidateGroupSearchName(new SearchNameValidationDto { SearchName = "firstchurch" }).OK.IsValid);
			Assert.True(m_client.ValidateGroupSearchName(new SearchNameValidationDto { SearchName = "firstchurch", CurrentAccountId = church.GroupId }).OK.IsValid);

			church.Name = "Second Church";
			Assert.Equal("Second Church", m_client.UpdateGroup(church.GroupId.Value, church).OK.Name);
			Assert.Equal("Second Church", m_client.GetGroup(church.GroupId.Value).OK.Name);
			// Updating an id that was never created (999) gives NotFound; it does not create the
			// group.
			Assert.True(m_client.UpdateGroup(999, church).NotFound);

			// The first delete answers NoContent and a repeat of the same delete answers NotFound.
			Assert.True(m_client.DeleteGroup(club.GroupId.Value).NoContent);
			Assert.True(m_client.GetGroup(club.GroupId.Value).NotFound);
			Assert.True(m_client.DeleteGroup(club.GroupId.Value).NotFound);
		}

		[Fact]
		public void UsersAreCreatedSignedInAndChangeTheirPasswords()
		{
			// The second argument of CreateUser is a source tag stored on the user. The created
			// DTO comes back with that source and without the password.
			UserDto ann = m_client.CreateUser(NewUser("ann@example.org", "Ann", "pw1"), "spring-mailing").Created;
			UserDto bob = m_client.CreateUser(NewUser("bob@example.org", "Bob", "pw2"), null).Created;
			Assert.Equal("spring-mailing", ann.Source.Value);
			Assert.Null(ann.Password);
			// Emails compare without case, so an upper-case variant of an existing address is
			// BadRequest on create.
			Assert.True(m_client.CreateUser(NewUser("ANN@example.org", "Ann 2", "x"), null).BadRequest);

			Assert.Equal("Bob", m_client.GetUser(bob.Id.Value).OK.Name.Value);
			Assert.Equal(new[] { ann.Id }, m_client.GetUsers(query: "ann").OK.Users.Select(x => x.Id));
			// No sign-in has happened yet, so there is no current user.
			Assert.True(m_client.GetCurrentUser().NotFound);

			ann.Name = "Ann Smith";
			Assert.Equal("Ann Smith", m_client.UpdateUser(ann.Id.Value, ann).OK.Name.Value);
			bob.Email = "ann@example.org";
			// Taking another user's email on update is Conflict, whereas the same clash on create
			// was BadRequest.
			Assert.True(m_client.UpdateUser(bob.Id.Value, bob).Conflict);

			// SignIn takes a UserDto with only email and password. A wrong password is BadRequest;
			// the right one returns the user and makes GetCurrentUser answer for it.
			Assert.True(m_client.SignIn(NewUser("ann@example.org", null, "wrong")).BadRequest);
			Assert.Equal(ann.Id, m_client.SignIn(NewUser("ann@example.org", null, "pw1")).OK.Id);
			Assert.Equal("Ann Smith", m_client.GetCurrentUser().OK.Name.Value);

			Assert.True(m_client.ForgotPassword("nobody@example.org").NotFound);
			Assert.True(m_client.ForgotPassword("ann@example.org").NoContent);
			// The client never receives the reset token, so the test reads it from the running
			// AccountService's ResetTokens map, keyed by email.
			string resetToken = ((AccountService) m_host.Services.First(x => x is AccountService)).ResetTokens["ann@example.org"];
			// The token stays usable through a refused reset (mismatched confirmation) and is used
			// up by the successful one, after which CanResetPassword reports NotFound.
			Assert.True(m_client.CanResetPassword(resetToken).NoContent);
			Assert.True(m_client.ResetPassword(resetToken, new UserPasswordResetDto { NewPassword = "a", ConfirmNewPassword = "b" }).BadRequest);
			Assert.True(m_client.ResetPassword(resetToken, new UserPasswordResetDto { NewPassword = "pw3", ConfirmNewPassword = "pw3" }).NoContent);
			Assert.True(m_client.CanResetPassword(resetToken).NotFound);
			// The reset replaced the original password. Changing it with the old password fails,
			// and only the password set by the reset works.
			Assert.True(m_client.ChangePassword(ann.Id.Value, new UserPasswordResetDto { OldPassword = "pw1", NewPassword = "pw4", ConfirmNewPassword = "pw4" }).BadRequest);
			Assert.True(m_client.ChangePassword(ann.Id.Value, new UserPasswordResetDto { OldPassword = "pw3", NewPassword = "pw4", ConfirmNewPassword = "pw4" }).NoContent);
			Assert.NotNull(m_client.SignIn(NewUser("ann@example.org", null, "pw4")).OK);
		}

		[Fact]
		public void GroupMembershipsInvitesAndJoinRequests()
		{
			int groupId = m_client.CreateGroup(new GroupDto { Name = "Choir" }).Created.GroupId.Value;
			// Each alias sorts opposite to its friendly name, so the two sort kinds give reversed
			// orders.
			UserDto zoe = m_client.CreateUser(NewUser("zoe@example.org", "Zoe", "z", "aardvark"), null).Created;
			UserDto al = m_client.CreateUser(NewUser("al@example.org", "Al", "a", "zebra"), null).Created;
			UserDto cy = m_client.CreateUser(NewUser("cy@example.org", "Cy", "c", "cat"), null).Created;

			MembershipDto zoeMembership = m_client.CreateMembership(groupId, new MembershipDto { User = zoe, Kind = MembershipKind.Member }).Created;
			// Adding a user who is already a member returns OK with the existing membership id
			// instead of Created.
			Assert.Equal(zoeMembership.MembershipId, m_client.CreateMembership(groupId, new MembershipDto { User = zoe }).OK.MembershipId);
			m_client.CreateMembership(groupId, new MembershipDto { User = al });
			// the default sort is by friendly name, the alias sort the other way round here
			Assert.Equal(new[] { "Al", "Zoe" }, m_client.GetGroupMemberships(groupId).OK.Memberships.Select(x => x.User.Name.Value));
			Assert.Equal(new[] { "Zoe", "Al" }, m_client.GetGroupMemberships(groupId, sortKind: MembershipSortKind.Alias).OK.Memberships.Select(x => x.User.Name.Value));
			// The update carries only Kind, and the returned membership shows the new kind.
			Assert.Equal(MembershipKind.Moderator, m_client.UpdateMembership(groupId, zoeMembership.MembershipId.Value, new MembershipDto { Kind = MembershipKind.Moderator }).OK.Kind);

			// One batch with a single kind for all invites: one for an existing user and one for
			// an email with no account. The service answers Accepted and lists the two kinds of
			// invite separately.
			Assert.True(m_client.CreateInvites(groupId, new InviteCollectionDto { Kind = MembershipKind.Follower, Invites = new[] { new InviteDto { User = cy }, new InviteDto { UserEmail = "new@example.org" } } }).Accepted);
			// An unknown group id (404 here) gives NotFound.
			Assert.True(m_client.CreateInvites(404, new InviteCollectionDto { Invites = new[] { new InviteDto { User = cy } } }).NotFound);
			InviteDto emailInvite = m_client.GetEmailInvitesForGroup(groupId).OK.Invites.Single();
			Assert.Equal("new@example.org", m_client.GetInvite(emailInvite.EmailInviteToken.Value).OK.UserEmail);
			InviteDto cyInvite = m_client.GetInvitesForGroup(groupId).OK.Invites.Single();
			// Accepting creates a membership of the invite's kind, Follower, and uses up the
			// invite, so accepting it again is NotFound.
			MembershipDto cyMembership = m_client.AcceptInvite(groupId, cyInvite.InviteId.Value).Created;
			Assert.Equal(MembershipKind.Follower, cyMembership.Kind);
			Assert.True(m_client.AcceptInvite(groupId, cyInvite.InviteId.Value).NotFound);
			// Email invites are deleted by their tokens rather than by group.
			Assert.True(m_client.DeleteEmailInvites(new[] { emailInvite.EmailInviteToken.Value }).NoContent);
			Assert.Empty(m_client.GetEmailInvitesForGroup(groupId).OK.Invites);

			// The invited user's membership is removed first, so the join request below comes from
			// a non-member.
			Assert.True(m_client.DeleteMembership(groupId, cyMembership.MembershipId.Value).NoContent);
			RequestDto request = m_client.CreateRequest(groupId, new RequestDto { User = cy }).Created;
			Assert.Equal(request.RequestId, m_client.GetRequestsForGroup(groupId).OK.Requests.Single().RequestId);
			// Approving returns the new membership and takes the request off the pending list.
			Assert.Equal(cy.Id, m_client.ApproveRequest(groupId, request.RequestId.Value).Created.User.Id);
			Assert.Empty(m_client.GetRequestsForGroup(groupId).OK.Requests);
			// Three members: the two added directly plus the one from the approved request.
			Assert.Equal(3, m_client.GetGroupMemberships(groupId).OK.Total);
		}

		[Fact]
		public void AccountsTheirAvatarsMetadataLinkedAccountsPinsClaimsAndPhoneNumbers()
		{
			GroupDto group = m_client.CreateGroup(new GroupDto { Name = "Band", Token = "band" }).Created;
			UserDto user = NewUser("eve@example.org", "Eve", "e");
			// Set before creation so that the super-user phone list at the end has exactly this
			// entry.
			user.DayPhone = "555-0100";
			user = m_client.CreateUser(user, null).Created;

			// The account type lookup resolves a group token.
			Assert.Equal(AccountType.Group, m_client.GetAccountType("band").OK.AccountType);
			Assert.Equal("Eve", m_client.GetAccount(user.Id.Value).OK.User.Name.Value);
			AccountKindCountsDto counts = m_client.GetAccountTypes(null).OK;
			// This test's host holds one user and one group, so both counts are 1.
			Assert.Equal(new[] { 1, 1 }, new[] { counts.UserCount, counts.GroupCount });
			Assert.Equal(new[] { group.GroupId }, m_client.GetAccounts(query: "band").OK.Accounts.Select(x => x.Group.GroupId));

			// After an upload the group's AvatarUrl ends with that id's avatar path. Deleting the
			// avatar twice gives NoContent, then NotFound.
			Assert.True(m_client.UpdateAvatar(group.GroupId.Value, new byte[] { 1, 2, 3 }, "image/png").NoContent);
			Assert.EndsWith("/accounts/" + group.GroupId + "/avatar", m_client.GetGroup(group.GroupId.Value).OK.AvatarUrl);
			Assert.True(m_client.DeleteAvatar(group.GroupId.Value).NoContent);
			Assert.True(m_client.DeleteAvatar(group.GroupId.Value).NotFound);

			// A metadata item pairs a kind with a matching payload, here Church. The update sends
			// the whole item back under its id.
			MetadataItemDto item = m_client.CreateAccountMetadata(group.GroupId.Value, new MetadataItemDto { Kind = MetadataItemKind.Church, Church = new ChurchDto { Name = "St. Paul" } }).Created;
			item.Church.Name = "St. Peter";
			Assert.Equal("St. Peter", m_client.UpdateAccountMetadata(group.GroupId.Value, item.MetadataItemId.Value, item).OK.Church.Name);
			Assert.Equal("St. Peter", m_client.ListAccountMetadata(group.GroupId.Value).OK.Items.Single().Church.Name);
			Assert.True(m_client.DeleteAccountMetadata(group.GroupId.Value, item.MetadataItemId.Value).NoContent);
			Assert.Empty(m_client.ListAccountMetadata(group.GroupId.Value).OK.Items);

			// Linked accounts need a signed-in user, and before SignIn the call is
			// MethodNotAllowed.
			Assert.True(m_client.GetLinkedAccounts().MethodNotAllowed);
			m_client.SignIn(NewUser("eve@example.org", null, "e"));
			int linkedId = m_client.CreateTwitterLinkedAccount("token", "verifier").Created.Id;
			Assert.Equal(linkedId, m_client.GetLinkedAccounts().OK.LinkedAccounts.Single().Id);
			Assert.True(m_client.DeleteLinkedAccount(linkedId).NoContent);
			Assert.True(m_client.GetLinkedAccount(linkedId).NotFound);

			// One call creates or updates a pin keyed by kind and item id. Pinning a group that
			// does not exist is NotFound.
			Assert.True(m_client.CreateOrUpdatePin(new PinDto { ItemKind = PinKind.Group, ItemId = group.GroupId.Value }).NoContent);
			Assert.True(m_client.CreateOrUpdatePin(new PinDto { ItemKind = PinKind.Group, ItemId = 999 }).NotFound);
			Assert.Equal(group.GroupId, m_client.GetPins(PinKind.Group).OK.Pins.Single().ItemId);
			Assert.True(m_client.DeletePin(new PinDto { ItemKind = PinKind.Group, ItemId = group.GroupId.Value }).NoContent);
			Assert.Empty(m_client.GetPins(PinKind.Group).OK.Pins);

			// The claim is made while the created user is signed in, which is why it later shows
			// up under that user's id.
			GroupOwnershipClaimDto claim = m_client.CreateClaimGroupRequest(group.GroupId.Value, new GroupOwnershipClaimDto { RelationshipKind = GroupOwnershipClaimRelationshipKind.OfficialRepresentative, ContactInfo = "eve" }).Created;
			Assert.Equal(claim.ClaimId, m_client.GetClaimGroupRequests(groupId: group.GroupId, status: GroupOwnershipClaimStatus.Pending).OK.Claims.Single().ClaimId);
			Assert.True(m_client.AcceptClaimGroupRequest((int) claim.ClaimId.Value).NoContent);
			// Once a claim has been accepted it can no longer be rejected.
			Assert.True(m_client.RejectClaimGroupRequest((int) claim.ClaimId.Value).BadRequest);
			Assert.Equal(GroupOwnershipClaimStatus.Accepted, m_client.GetClaimGroupRequests(userId: user.Id).OK.Claims.Single().Status);

			Assert.Equal("555-0100", m_client.GetUserPhoneNumbersAsSuper().OK.UserPhoneNumbers.Single().PhoneNumber);
		}

		[Fact]
		public void ClientRejectsBothRequestSettingsAndTheirCreator()
		{
			// Both a fixed RequestSettings and a RequestSettingsCreator are set, a pair the
			// constructor refuses with ArgumentException.
			AccountServicesClientSettings settings = new AccountServicesClientSettings { RequestSettings = new WebServiceRequestSettings(), RequestSettingsCreator = () => new WebServiceRequestSettings() };

			Assert.Throws<ArgumentException>(() => new AccountServicesClient(m_host.GetServiceUri("accounts"), settings));
		}

		/// <summary>
		/// A status that the response type has no property for comes out of the call as a thrown
		/// WebServiceException rather than as a flag.
		/// </summary>
		[Fact]
		public void StatusWithoutResponsePropertyIsAWebServiceException()
		{
			// a null account id stays a literal placeholder, which the service refuses with 400, a status that the
			// metadata list response does not handle
			Assert.Throws<WebServiceException>(() => m_client.ListAccountMetadata(null));
		}

		/// <summary>
		/// The alias is optional. SignIn calls pass a null name, since only the email and password
		/// are used there.
		/// </summary>
		private static UserDto NewUser(string email, string name, string password, string alias = null)
		{
			return new UserDto { Email = email, Name = name, Password = password, Alias = alias };
		}

		readonly ServiceHost m_host;
		readonly AccountServicesClient m_client;
	}
}
