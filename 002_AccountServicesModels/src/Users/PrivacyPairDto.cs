/*
 * Couples a value of any type with an optional UserPrivacy level.
 */
namespace AccountServices.Models.Users
{
	 public sealed class PrivacyPairDto<T>
	 {
	 	public PrivacyPairDto()
	 	{
	 	}

	 	public PrivacyPairDto(T value)
	 	{
	 		Value = value;
	 	}

	 	public PrivacyPairDto(T value, UserPrivacy? privacy)
	 	{
	 		Value = value;
	 		Privacy = privacy;
	 	}

		/// <summary>
		/// Lets a bare T be assigned where a pair is expected, giving that Value with Privacy null.
		/// </summary>
		public static implicit operator PrivacyPairDto<T>(T value)
		{
			return new PrivacyPairDto<T>(value);
		}

		public T Value 
		{
			set;
			get;
		}

		public UserPrivacy? Privacy 
		{
			set;
			get;
		}
	 }
}
