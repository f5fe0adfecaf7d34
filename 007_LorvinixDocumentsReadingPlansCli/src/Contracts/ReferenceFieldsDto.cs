using System;

namespace Lorvinix.Documents.ReadingPlans.Contracts
{
	/// <summary>
	/// Whitelist of fields to include in Reference and/or ReferenceUrl. Sent as a lower-case,
	/// comma-separated list of the names, e.g. "raw,text".
	/// </summary>
	[Flags]
	public enum ReferenceFieldsDto
	{
		/// <summary>
		/// The raw reference text.
		/// </summary>
		Raw = 1,

		/// <summary>
		/// The reference formatted for display.
		/// </summary>
		Text = 2,
	}
}
