/*
 * Pairs an integer destination id with an integer count.
 */
namespace CommunityServices.Models
{
  public class AccountNoteTotalDto
  {
    public int DestinationId { get; set; }
    public int Count { get; set; }
  }
}
