/*
 * Carries one reply to a message as plain data; each member may be absent, since the ids and date
 * are nullable and the rest are references.
 */
using System;
using System.Collections.Generic;

namespace CommunityServices.Models
{
	/// <summary>
	/// A reply to a message.
	/// </summary>
	public class MessageReplyDto
	{
		#region properties
		public long? Id { get; set; }
		public long? MessageId { get; set; }
		public string Text { get; set; }
		public DateTime? CreatedDate { get; set; }
		public AccountDto Source { get; set; }
		public IEnumerable<ContentMetadataDto> Metadata { get; set; }
		#endregion
	}
}
