/*
 * User failure codes with implicit numbers from InvalidPasswordLength at 0; reordering the members
 * changes every later value.
 */
namespace AccountServices.Models.Users
{
	public enum UserErrorCode
	{
		InvalidPasswordLength,
		DuplicateEmail,
		InvalidEmail,
		InvalidEmailLength,
		InvalidUserId,
		InvalidUserName,
		InvalidSolicitationStatus,
		InvalidLogin,
		InvalidResetToken,
		InvalidPasswordChange,
		PasswordEqualsEmail,
		MissingData,
		InvalidBirthDate,
		InvalidProfileToken
	}
}
