/*
 * Describes content metadata as a kind string plus string key-value pairs.
 */
using System;
using System.Collections.Generic;

namespace CommunityServices.Models
{
  public class ContentMetadataDto
  {
    public String Kind { get; set; }
    public IDictionary<String, String> Data { get; set; }
  }
}
