/*
 * Pins an item, by id and kind, with an integer ItemIndex; only the two dates are nullable.
 */
using System;

namespace AccountServices.Models.Pins
{
	public sealed class PinDto
	{
		public DateTime? DateCreated
		{
			get;
			set;
		}

		public DateTime? DateModified
		{
			get;
			set;
		}

		public int ItemId
		{
			get;
			set;
		}

		public int ItemIndex
		{
			get;
			set;
		}

		public PinKind ItemKind
		{
			get;
			set;
		}
	}
}
