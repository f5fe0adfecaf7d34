/*
 * Request body sending one preference value as JSON under "val".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lorvinix.Preferences.WebService
{
	public class SetPreferenceRequest
	{
		[JsonProperty( "val" )]
		public JToken Value { get; set; }
	}
}
