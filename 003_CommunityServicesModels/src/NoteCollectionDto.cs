/*
 * A page of notes with the inherited count, start and total.
 */
using System.Collections.Generic;

namespace CommunityServices.Models
{
  public class NoteCollectionDto : PagedCollectionBaseDto
  {
    public IEnumerable<NoteDto> Notes { get; set; }
  }
}
