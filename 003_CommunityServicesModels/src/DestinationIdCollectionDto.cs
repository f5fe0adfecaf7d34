/*
 * Wraps a read-only list of integer destination ids for transfer.
 */
using System;
using System.Collections.ObjectModel;

namespace CommunityServices.Models
{
  public sealed class DestinationIdCollectionDto
  {
    #region properties
    public ReadOnlyCollection<Int32> DestinationIds { get; set; }
    #endregion
  }
}
