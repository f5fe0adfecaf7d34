/*
 * Read-only page of pins; Offset and Limit are non-nullable ints, and there is no Total.
 */
using System.Collections.ObjectModel;

namespace AccountServices.Models.Pins
{
	public sealed class PinCollectionDto
	{
		public ReadOnlyCollection<PinDto> Pins
		{
			get;
			set;
		}

		public int Offset
		{
			get;
			set;
		}

		public int Limit
		{
			get;
			set;
		}
	}
}
