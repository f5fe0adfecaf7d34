/*
 * Holds a state's id, the CountryId of its country, an abbreviation and a name.
 */
namespace AccountServices.Models.Geography
{
	public class CountryStateDto
	{
		public int CountryStateId
		{
			get;
			set;
		}

		public int CountryId
		{
			get;
			set;
		}

		public string Abbreviation
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}
	}
}
