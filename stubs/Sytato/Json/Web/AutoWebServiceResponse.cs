// Stand-in for the maker's web library: base of response types that AutoWebServiceRequest fills.
namespace Sytato.Utility.Json.Web
{
	/// <summary>
	/// Base of a response type with one property per HTTP status that it handles (see <see cref="AutoWebServiceRequest{TResponse}"/>).
	/// </summary>
	public abstract class AutoWebServiceResponse
	{
	}
}
