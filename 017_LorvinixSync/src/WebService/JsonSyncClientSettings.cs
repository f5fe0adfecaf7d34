/*
 * Adds JSON output settings and a flag for compressing request content to the inherited JSON web
 * service client settings.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.Contracts;
using Sytato.Utility;
using Sytato.Utility.Json.Web;
using Lorvinix.Sync.WebService;

namespace Lorvinix.Sync.WebService {
	internal class JsonSyncClientSettings : JsonWebServiceClientSettings {
		public Sytato.Utility.Json.JsonOutputSettings JsonOutputSettings { get; set; }
		public bool CompressesRequestContent { get; set; }
	}
}
