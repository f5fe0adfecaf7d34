using System.Collections;
using System.Collections.Generic;
using Lorvinix.Sync;

namespace Lorvinix.Sync.Client.Utility
{
	///<summary>
	///Represents a source of <see cref="SyncRevisionToken"/> instances
	///</summary>
	public sealed class SyncRevisionTokenSource
	{
		/// <summary>
		/// Keyed by item id; holds at most one live token per item, replaced whenever a caller asks
		/// for a different revision.
		/// </summary>
		private readonly Dictionary<string, SyncRevisionToken> m_tokens;
		private readonly object m_lock;

		///<summary>
		///Creates a new instance
		///</summary>
		public SyncRevisionTokenSource()
		{
			m_tokens = new Dictionary<string, SyncRevisionToken>();
			m_lock = new object();
		}

		///<summary>
		///Gets a token for the specified item / revision
		///</summary>
		///<param name="itemId">the item id to get a token for</param>
		///<param name="revisionNumber">the revision number to get a token for</param>
		///<returns>a <see cref="SyncRevisionToken"/> to use for updating the specified item id and
		///revision number</returns>
		public SyncRevisionToken GetToken(string itemId, long? revisionNumber)
		{
			lock (m_lock)
			{
				SyncRevisionToken token;
				// The cached token is reused only when its revision matches, so callers asking for
				// the same item and revision share one instance that UpdateTokens can later
				// advance.
				if (!m_tokens.TryGetValue(itemId, out token) || token.RevisionNumber != revisionNumber)
					m_tokens[itemId] = token = new SyncRevisionToken(itemId, revisionNumber);
				return token;
			}
		}

		///<summary>
		///Updates tokens from a synchronization result
		///</summary>
		///<param name="itemIdAndRevisionNumbers">the changes made to the server</param>
		///<remarks>This method inspects the server result to update revision tokens accordingly.
		///The tokens allow for strigent concurrent revision checking without requiring the
		///client to fetch the latest item revisions.</remarks>
		public void UpdateTokens(IEnumerable<SyncItemIdAndRevisionNumber> itemIdAndRevisionNumbers)
		{
			lock (m_lock)
			{
				foreach (SyncItemIdAndRevisionNumber result in itemIdAndRevisionNumbers)
				{
					SyncRevisionToken token;
					// Only items already holding a token are updated; results for other ids are
					// ignored and do not create tokens.
					if (m_tokens.TryGetValue(result.ItemId, out token))
						token.SetRevisionNumber(result.RevisionNumber);
				}
			}
		}

		///<summary>
		///Updates tokens from the list of changed item ids
		///</summary>
		///<param name="itemIds">the changed items in the database</param>
		///<remarks>
		///If local changes to the database were committed without using Lorvinix synchronization
		///APIs, then the item revisions might have changed, without the database knowing the
		///latest revisions for the committed items.
		///
		///If this occurs, the tokens associated with the specified item IDs are cleared, thereby
		///requiring the client to invalidate (or synchronize with) the server to get the latest
		///item revisions before being able to successfully submit any changes that include items
		///<paramref name="itemIds"/>.</remarks>
		public void ResetTokens(IEnumerable<string> itemIds)
		{
			lock (m_lock)
			{
				foreach (string itemId in itemIds)
					m_tokens.Remove(itemId);
			}
		}
	}
}
