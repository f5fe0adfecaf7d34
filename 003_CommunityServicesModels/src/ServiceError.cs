/*
 * Reports a failure as a message plus an exception type name.
 */
namespace CommunityServices.Models
{
  public class ServiceError
  {
    public string Message { get; set; }

    public string ExceptionType { get; set; }
  }
}
