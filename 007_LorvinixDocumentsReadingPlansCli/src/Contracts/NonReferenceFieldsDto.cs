using System;

namespace Lorvinix.Documents.ReadingPlans.Contracts
{
	/// <summary>
	/// Whitelist of fields to include in a ContentsEntry or DisplayArticle. Unspecified means None.
	/// </summary>
	[Flags]
	public enum NonReferenceFieldsDto
	{
		/// <summary>
		/// No fields.
		/// </summary>
		None = 0,

		/// <summary>
		/// The title.
		/// </summary>
		Title = 1,

		/// <summary>
		/// The link.
		/// </summary>
		Url = 2,
	}
}
