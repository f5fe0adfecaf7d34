/*
 * Client for the notes web service built on JsonWebServiceClientBase. Each method builds a POST
 * request at a path relative to the base URI, sends the request object as JSON content, and
 * returns the deserialized response. The optional IWorkState is passed through to GetResponse.
 */
using System;
using Sytato.Utility;
using Sytato.Utility.Json.Web;
using Sytato.Utility.Net;
using Sytato.Utility.Threading;
using Newtonsoft.Json;
using Lorvinix.Documents.Contracts.NotesDocs;

namespace Lorvinix.Documents.Contracts.NotesDocs
{
    public sealed class NotesServiceClient : JsonWebServiceClientBase
    {
        public NotesServiceClient(Uri baseUri, JsonWebServiceClientSettings settings)
            : base(baseUri, settings)
        {
        }


        public GetNotesItemsResponse GetNotesItems(GetNotesItemsRequest getItemsRequest, IWorkState state = null)
        {
            var webServiceRequest = CreateRequest<GetNotesItemsResponse>("items/get").WithPostMethod().WithJsonContent(getItemsRequest);

            return webServiceRequest.GetResponse(state);
        }
        
        
        public CreateNotesItemsResponse CreateNotesItems(CreateNotesItemsRequest createNotesItemsRequest, IWorkState state = null)
        {
            // Only item creation turns on content compression; GetNotesItems sends its body
            // without it.
            var webServiceRequest = CreateRequest<CreateNotesItemsResponse>("items").WithPostMethod().WithContentCompression().WithJsonContent(createNotesItemsRequest);

            return webServiceRequest.GetResponse(state);
        }

        /* --------------------------------------------------------------------------- */
        /* Response Types                                                              */
        /* --------------------------------------------------------------------------- */

        public sealed class GetNotesItemsResponse
        {
            /// <summary>
            /// Response wrappers: a get returns its GetNotesItemsResult under OK, while a create
            /// returns only a bool under OK.
            /// </summary>
            public GetNotesItemsResult OK { get; set; }
        }

        
        public sealed class CreateNotesItemsResponse
        {
            public bool OK { get; set; }
        }
    }
}
