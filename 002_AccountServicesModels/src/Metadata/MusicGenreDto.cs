/*
 * Metadata payload holding a single music genre string.
 */
namespace AccountServices.Models.Metadata
{
	public sealed class MusicGenreDto
	{
		public string Genre
		{
			get;
			set;
		}
	}
}
