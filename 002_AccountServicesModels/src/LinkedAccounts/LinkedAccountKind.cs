/*
 * Flags enum with None at 0 and one service bit at 1.
 */
using System;

namespace AccountServices.Models.LinkedAccounts
{
	[Flags]
	public enum LinkedAccountKind
	{
		None = 0,
		Twitter = 1
	}
}
