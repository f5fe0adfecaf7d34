namespace Lorvinix.Documents.ReadingPlans.Contracts
{
	/// <summary>
	/// The style in which a Bible reference is written. Unspecified means the default style of the
	/// reference's version.
	/// </summary>
	public enum ReferenceStyleDto
	{
		/// <summary>
		/// Book names abbreviated, e.g. "Mk 1".
		/// </summary>
		Abbreviated,

		/// <summary>
		/// Book names in full, e.g. "Mark 1".
		/// </summary>
		Full,
	}
}
