/*
 * Wraps a sequence of MetadataItemDto items under Items.
 */
using System.Collections.Generic;

namespace AccountServices.Models.Metadata
{
	public sealed class MetadataItemCollectionDto
	{
		public IEnumerable<MetadataItemDto> Items
		{
			get;
			set;
		}
	}
}
