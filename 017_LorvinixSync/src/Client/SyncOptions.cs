using System;
using System.Diagnostics.Contracts;
using Sytato.Utility;

namespace Lorvinix.Sync.Client
{
	/// <summary>
	/// Flags values, so options combine with bitwise or.
	/// </summary>
	[Flags]
	public enum SyncOptions
	{
		None = 0x00,
		// Will cause nondownload operations to resubmit items in error state and cause download operations to retry downloading
		// items in error state.
		RetryErrors = 0x01
	}
}
