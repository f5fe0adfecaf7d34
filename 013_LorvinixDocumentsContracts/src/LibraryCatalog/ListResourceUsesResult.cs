/*
 * Carries a read-only collection of resource use records under the JSON key "uses". No null
 * handling is set for it.
 */
#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
using System.Collections.ObjectModel;

namespace Lorvinix.Documents.Contracts.LibraryCatalog
{
    public class ListResourceUsesResult 
    {
        [Newtonsoft.Json.JsonPropertyAttribute("uses")]
        public ReadOnlyCollection<ResourceUseDto> Uses { get; set; }
    }
}
