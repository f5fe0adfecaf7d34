/*
 * Holds a country's numeric id, its Alpha2 code string and its name.
 */
namespace AccountServices.Models.Geography
{
	public class CountryDto
	{
		public int CountryId
		{
			get;
			set;
		}

		public string Alpha2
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
