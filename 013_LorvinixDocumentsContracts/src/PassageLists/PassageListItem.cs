/*
 * A passage list entry that holds either a reference or a head, with validity and equivalence
 * checks.
 */
namespace Lorvinix.Documents.Contracts.PassageLists
{
	using Sytato.Utility;
	using Sytato.Utility.Json.Converters;
	using Newtonsoft.Json;

	/// <summary>
	/// Represents a passage list item
	/// </summary>
	public class PassageListItem: IHasEquivalence<PassageListItem>
	{
		[JsonProperty( PropertyName = "ref", NullValueHandling = NullValueHandling.Ignore )]
		public string Reference { get; set; }

		[JsonProperty( PropertyName = "head", NullValueHandling = NullValueHandling.Ignore )]
		public string Head { get; set; }

		public bool IsValid()
		{
			// The XOR makes an item valid only when exactly one of Reference and Head is set, so
			// both null or both set return false.
			return ( this.Reference == null ) ^ ( this.Head == null );
		}

		public bool IsEquivalentTo( PassageListItem other )
		{
			return ( this.Reference == other.Reference && this.Head == other.Head );
		}
	}
}
