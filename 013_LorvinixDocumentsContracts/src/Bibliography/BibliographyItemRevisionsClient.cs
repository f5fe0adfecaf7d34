/*
 * Typed item-revision client for bibliography revision data; it only passes the base URI and JSON
 * client settings on to the generic base.
 */
namespace Lorvinix.Documents.Contracts.Bibliography
{
	using System;
	using Sytato.Utility.Json.Web;
	using Lorvinix.Documents.Contracts.ItemRevisions;

	public class BibliographyItemRevisionsClient : ItemRevisionServiceClient<BibliographyItemRevisionData>
	{
		public BibliographyItemRevisionsClient(Uri baseUri, JsonWebServiceClientSettings clientSettings)
			: base(baseUri, clientSettings)
		{
		}
	}
}
