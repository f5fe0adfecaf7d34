/*
 * Names the kinds of change a sync item can undergo.
 */
using System.Diagnostics.Contracts;
using Sytato.Utility;

namespace Lorvinix.Sync.Client.Database
{
	public enum SyncItemChangeKind
	{
		Add,
		Update,
		Delete,
		Undelete
	}
}
