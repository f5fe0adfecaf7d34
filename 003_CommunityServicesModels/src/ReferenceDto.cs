/*
 * Holds a reference as two strings, Raw and Text.
 */
using System;

namespace CommunityServices.Models
{
  public class ReferenceDto
  {
    public String Raw { get; set; }
    public String Text { get; set; }
  }
}
