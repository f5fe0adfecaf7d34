/*
 * Carries one message with text, URL, timestamps, sender, destination accounts and metadata.
 * Unlike a comment it lists several destinations, and it adds a nullable read count and read
 * state.
 */
using System;
using System.Collections.Generic;

namespace CommunityServices.Models
{
	public class MessageDto
	{
		#region properties
    public long? Id { get; set; }

    public string Text { get; set; }

    public string Url { get; set; }

    public DateTime? CreatedDate { get; set; }

    public DateTime? ModifiedDate { get; set; }

    public AccountDto Source { get; set; }

    public IEnumerable<AccountDto> Destinations { get; set; }

    public IEnumerable<ContentMetadataDto> Metadata { get; set; }

    public int? ReadCount { get; set; }

    /// <summary>
    /// Nullable, so null means the read state is not given.
    /// </summary>
    public MessageKindDto? MessageKind { get; set; }
		#endregion
	}
}
