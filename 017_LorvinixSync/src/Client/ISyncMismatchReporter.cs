/*
 * Reports mismatches between client and server item descriptions within disposable, per-item
 * reporting scopes.
 */
using System;
using System.Diagnostics.Contracts;

namespace Lorvinix.Sync.Client
{
	public interface ISyncMismatchReporter
	{
		IDisposable BeginScopedReporting(string itemDescription);
		void OnMismatch(string clientItemDescription, string serverItemDescription);
	}
}
