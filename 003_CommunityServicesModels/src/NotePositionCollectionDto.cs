/*
 * Wraps a sequence of note positions for transfer.
 */
using System.Collections.Generic;

namespace CommunityServices.Models
{
	public class NotePositionCollectionDto
	{
    public IEnumerable<NotePositionDto> Positions { get; set; }
	}
}
