/*
 * Aggregates notes at one resource position: count, start reference, optional offset, own-note
 * flag and most recent date.
 */
using System;

namespace CommunityServices.Models
{
  public class NotePositionDto
  {
    public Int32 Count { get; set; }

    public ReferenceDto StartReference { get; set; }

    public int? ResourceOffset { get; set; }

    public Boolean CurrentAccountHasNote { get; set; }

    public DateTime MostRecentDate { get; set; }
  }
}
