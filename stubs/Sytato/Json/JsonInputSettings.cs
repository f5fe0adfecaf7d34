// Stand-in for the maker's JSON library: how JSON is read.
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Sytato.Utility.Json
{
	/// <summary>
	/// Settings for reading JSON.
	/// </summary>
	public class JsonInputSettings
	{
		/// <summary>
		/// Converters used in addition to the attributes of the types read; may be null.
		/// </summary>
		public ReadOnlyCollection<JsonConverter> Converters { get; set; }

		/// <summary>
		/// True if JSON members that the type lacks are skipped; by default they are an error.
		/// </summary>
		public bool IgnoresExtraProperties { get; set; }
	}
}
