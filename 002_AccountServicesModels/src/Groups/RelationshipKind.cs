/*
 * Bit flags that combine; for example Invited | Requested equals 6.
 */
using System;

namespace AccountServices.Models.Groups
{
	[Flags]
	public enum RelationshipKind
	{
		None = 0,
		Participant = 1,
		Invited = 0x2,
		Requested = 0x4,
		Banned = 0x8
	}
}
