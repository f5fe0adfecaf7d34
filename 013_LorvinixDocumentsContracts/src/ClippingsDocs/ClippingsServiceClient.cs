/*
 * Wraps two POST calls to a clippings JSON web service as typed methods on a
 * JsonWebServiceClientBase subclass. Each method builds a request for a relative path with
 * CreateRequest and marks it POST. It then attaches the request object as JSON content and returns
 * what GetResponse yields for the caller's IWorkState, typed as the matching nested response
 * class.
 */
using System;
using Sytato.Utility.Json;
using Sytato.Utility.Json.Web;
using Sytato.Utility.Net;
using Sytato.Utility.Threading;

namespace Lorvinix.Documents.Contracts.ClippingsDocs
{
  #region ClippingsServiceClient

  public sealed class ClippingsServiceClient
    : JsonWebServiceClientBase
  {
    #region Fields/Construction

    public ClippingsServiceClient( Uri baseUri, JsonWebServiceClientSettings settings )
      : base( baseUri, settings )
    {
    }

    #endregion

    #region Request Methods

    public GetClippingsItemsResponse GetClippingsItems( GetClippingsItemsRequest getItemsRequest, IWorkState state )
    {
      return
        CreateRequest<GetClippingsItemsResponse>( "items/get" )
          .WithPostMethod()
          .WithJsonContent( getItemsRequest )
          .GetResponse( state );
    }

    public CreateClippingsItemsResponse CreateClippingsItems( CreateClippingsItemsRequest createClippingsItemsRequest, IWorkState state )
    {
      // Unlike the get call, the create request also turns on WithContentCompression before the
      // JSON body describing the new items is attached.
      return
        CreateRequest<CreateClippingsItemsResponse>( "items" )
          .WithPostMethod()
          .WithContentCompression()
          .WithJsonContent( createClippingsItemsRequest )
          .GetResponse( state );
    }

    #endregion

    #region Result Classes

    public sealed class GetClippingsItemsResponse
    {
      public GetClippingsItemsResult OK { get; set; }
    }

    /// <summary>
    /// Creating items returns no item data; callers only get the NoContent flag back.
    /// </summary>
    public sealed class CreateClippingsItemsResponse
    {
      public bool NoContent { get; set; }
    }

    #endregion
  }

  #endregion
}
