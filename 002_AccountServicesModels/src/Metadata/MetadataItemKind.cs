/*
 * Flags enum with one bit per metadata kind from 0x1 to 0x2000; values can combine, for example
 * WebLink | Books is 0x5.
 */
using System;

namespace AccountServices.Models.Metadata
{
	[Flags]
	public enum MetadataItemKind
	{
		None = 0,
		WebLink = 0x1,
		BandMembers = 0x2,
		Books = 0x4,
		Church = 0x8,
		CourseNumber = 0x10,
		Denomination = 0x20,
		Discography = 0x40,
		Location = 0x80,
		MusicGenre = 0x100,
		Professor = 0x200,
		School = 0x400,
		Sport = 0x800,
		Email = 0x1000,
		SocialNetwork = 0x2000
	}
}
