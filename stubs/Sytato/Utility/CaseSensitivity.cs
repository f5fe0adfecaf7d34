// Stand-in for the maker's utility library: whether text comparisons heed case.
namespace Sytato.Utility
{
	/// <summary>
	/// Whether a comparison or parse heeds case.
	/// </summary>
	public enum CaseSensitivity
	{
		/// <summary>
		/// Upper and lower case differ.
		/// </summary>
		CaseSensitive,

		/// <summary>
		/// Upper and lower case are the same.
		/// </summary>
		IgnoreCase,

		/// <summary>
		/// The same as <see cref="CaseSensitive"/> (the name the guide sections use).
		/// </summary>
		Sensitive = CaseSensitive,

		/// <summary>
		/// The same as <see cref="IgnoreCase"/> (the name the guide sections use).
		/// </summary>
		Insensitive = IgnoreCase,
	}
}
