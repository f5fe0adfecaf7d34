/*
 * Flags enum of linked accounts; None is 0 and Twitter is 1.
 */
using System;

namespace CommunityServices.Models
{
  [Flags]
  public enum LinkedAccountKind
  {
    None,
    Twitter
  }
}
