/*
 * Completion states for a reading list entry, numbered zero to two.
 */
namespace Lorvinix.Documents.Contracts.ReadingListStatuses
{
	using Sytato.Utility;

	public enum ReadingListCompletionStatus
	{
		Unread = 0,
		Reading = 1,
		Read = 2
	}
}
