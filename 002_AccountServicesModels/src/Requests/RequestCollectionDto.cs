/*
 * Page of requests; Offset, Limit and Total are nullable, and Requests may be any sequence.
 */
using System.Collections.Generic;

namespace AccountServices.Models.Requests
{
	public class RequestCollectionDto
	{
		public int? Offset
		{
			get;
			set;
		}

		public int? Limit
		{
			get;
			set;
		}

		public int? Total
		{
			get;
			set;
		}

		public IEnumerable<RequestDto> Requests
		{
			get;
			set;
		}
	}
}
