// Stand-in for the maker's JSON library: how JSON is written.
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Sytato.Utility.Json
{
	/// <summary>
	/// Settings for writing JSON.
	/// </summary>
	public class JsonOutputSettings
	{
		/// <summary>
		/// Converters used in addition to the attributes of the types written; may be null.
		/// </summary>
		public ReadOnlyCollection<JsonConverter> Converters { get; set; }

		/// <summary>
		/// True if the JSON is indented.
		/// </summary>
		public bool IsIndented { get; set; }
	}
}
