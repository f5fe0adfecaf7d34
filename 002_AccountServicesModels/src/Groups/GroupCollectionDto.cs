/*
 * Page of groups; Start, Count and Total are public fields, not properties, unlike Groups.
 */
using System.Collections.Generic;

namespace AccountServices.Models.Groups
{
	public class GroupCollectionDto
	{
		public int? Start;

		public int? Count;

		public int? Total;

		public IEnumerable<GroupDto> Groups
		{
			get;
			set;
		}
	}
}
