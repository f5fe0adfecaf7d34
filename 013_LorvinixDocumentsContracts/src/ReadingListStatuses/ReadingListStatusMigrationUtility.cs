namespace Lorvinix.Documents.Contracts.ReadingListStatuses
{
	using System;
	using System.Text.RegularExpressions;
	using Sytato.Utility;

	/// <summary>
	/// Class used to migrated between reading list statuses and reading list progress
	/// </summary>
	public sealed class ReadingListStatusMigrationUtility
	{
		/// <summary>
		/// Together these lengths mean a sync id must be at least 34 characters long.
		/// </summary>
		const int c_prefixLength = 26;	// The prefix is exactly 26 characters.
		const int c_suffixLength = 8;	// The suffix is also exactly 8 characters long.

		/// <summary>
		/// The title and author groups are greedy, so a '!' inside the title or author makes the
		/// split ambiguous. The status must be exactly one digit from 0 to 2.
		/// </summary>
		static readonly Regex s_reStatusValue = new Regex(@"^(?<title>.*)!(?<author>.*)!http://catalog\.example/(?<link>.*)!(?<status>[012])$");

		/// <summary>
		/// Convert the data from an Reading List Status sync item to 4 different pieces of data: Author, Title, the relative
		/// link path of the item contained within the reading list card, and the reading list card's status. The data string
		/// is formatted in the following manner. (Title)!(Author)!(Link Path)!(Status code)
		/// </summary>
		/// <param name="data">
		/// Reading List Status data from the sync item. The format should always be
		/// (Item Title)!(Item Author)!(Link Path)!(Status code) with each parenthesized
		/// section replaced by their corresponding values.
		/// </param>
		/// <param name="title">
		/// An out parameter. Will be set by the method. The title of the item described
		/// by the Reading List Status
		/// </param>
		/// <param name="author">
		/// An out parameter. Will be set by the method. The author of the item described
		/// by the Reading List Status
		/// </param>
		/// <param name="path">
		/// An out parameter. Will be set by the method. The relative link path of the item
		/// described by the Reading List Status
		/// </param>
		/// <param name="status">
		/// An out parameter. Will be set by the method. The status of the reading list (Unread,
		/// Reading, Read)
		/// </param>
		public static void ParseReadingListStatusData(string data, out string title, out string author, out string path, out ReadingListCompletionStatus status)
		{
			// Throws FormatException on any mismatch, so callers do not get partly set out values.
			Match m = s_reStatusValue.Match(data);
			if (m.Success)
			{
				title = m.Groups["title"].Value;
				author = m.Groups["author"].Value;
				path = m.Groups["link"].Value;
				// Safe to cast because the regex allows only 0, 1 or 2, and each maps to a defined
				// ReadingListCompletionStatus.
				status = (ReadingListCompletionStatus)Int32.Parse(m.Groups["status"].Value);
			}
			else
			{
				throw new FormatException(
					"Reading List Status data \"" + data + "\" is in the incorrect format. Expected format: (title)!(author)!(link path)!(status code)");
			}
		}

		/// <summary>
		/// Converts an item sync id from Reading List Status to be consumable by the Progress/Clipping 
		/// service clients
		/// </summary>
		/// <param name="syncId">
		/// The sync ID of the reading list status value
		/// </param>
		/// <param name="title">
		/// An out parameter. Will be set by the method. The relative path of some resource,
		/// not including the file name.
		/// </param>
		/// <param name="hexCode">
		/// An out parameter. Will be set by the method. The hex code of some resource
		/// </param>
		public static void GetReadingListItemInfoFromItemSyncId(string syncId, out string title, out string hexCode)
		{
			// The id is split as a fixed 26-character prefix, a URL-encoded title, and an
			// 8-character hex code. For example, a 50-character id gives a 16-character encoded
			// title and an 8-character code. An id shorter than 34 characters throws
			// ArgumentOutOfRangeException.
			string temp = syncId.Substring(c_prefixLength);
			title = UrlEncoding.Decode(temp.Substring(0, syncId.Length - (c_prefixLength + c_suffixLength)));
			hexCode = temp.Substring(temp.Length - c_suffixLength);
		}
	}
}
