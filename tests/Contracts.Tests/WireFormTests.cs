/*
 * Serializes contract DTOs with Newtonsoft.Json and compares the JSON text that results. Revision
 * and document Guids go out lowercase without dashes, properties go out under short names, and
 * dates keep their offsets. A change set writes a field that was explicitly set to null and leaves
 * out fields that were never set.
 */
using System;
using System.Collections.Generic;
using Lorvinix.DocumentSharing.Contracts;
using Lorvinix.UserEvents.Contracts.Json;
using Newtonsoft.Json;
using Sytato.Utility;
using Xunit;

namespace Contracts.Tests
{
	public class WireFormTests
	{
		[Fact]
		public void UserEventsRoundTripWithLowerNoDashRevisions()
		{
			Guid revision = new Guid("0A1B2C3D-4E5F-6071-8293-A4B5C6D7E8F9");
			UserEventsDto dto = new UserEventsDto
			{
				Events = new ReadOnlyDictionary<string, UserEventValueDto>(new Dictionary<string, UserEventValueDto> { { "notes", new UserEventValueDto { Revision = revision } } }),
			};

			string json = JsonConvert.SerializeObject(dto);
			// Comparing the whole string also pins the property names "events" and "rev" and shows
			// no other properties are written.
			Assert.Equal("{\"events\":{\"notes\":{\"rev\":\"0a1b2c3d4e5f60718293a4b5c6d7e8f9\"}}}", json);

			UserEventsDto read = JsonConvert.DeserializeObject<UserEventsDto>(json);
			Assert.Equal(revision, read.Events["notes"].Revision);
		}

		[Fact]
		public void DocumentRoundTripsGuidAndDateForms()
		{
			DocumentDto dto = new DocumentDto
			{
				DocumentId = new Guid("0A1B2C3D-4E5F-6071-8293-A4B5C6D7E8F9"),
				RevisionNumber = 3,
				ModifiedDate = new DateTimeOffset(2014, 5, 6, 7, 8, 9, TimeSpan.FromHours(-5)),
				Title = "Notes",
			};

			string json = JsonConvert.SerializeObject(dto);
			Assert.Contains("\"id\":\"0a1b2c3d4e5f60718293a4b5c6d7e8f9\"", json);
			// The date is written with its -05:00 offset, not converted to UTC.
			Assert.Contains("\"mod\":\"2014-05-06T07:08:09-05:00\"", json);

			// read as the services' JSON layer reads: date strings left to the converters
			DocumentDto read = JsonConvert.DeserializeObject<DocumentDto>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
			Assert.Equal(dto.DocumentId, read.DocumentId);
			Assert.Equal(dto.ModifiedDate, read.ModifiedDate);
			// DateTimeOffset equality compares only the instant, so the offset needs its own
			// check.
			Assert.Equal(dto.ModifiedDate.Value.Offset, read.ModifiedDate.Value.Offset);
		}

		[Fact]
		public void ChangeSetWritesAnExplicitNullAndLeavesAnUnsetValueOut()
		{
			// Optional with a null value counts as set, so the title goes out as an explicit null.
			DocumentChangeSetDto dto = new DocumentChangeSetDto { Title = new Optional<string>(null) };

			Assert.Equal("{\"title\":null}", JsonConvert.SerializeObject(dto));
			// Title is left unset here, so only groupId appears.
			Assert.Equal("{\"groupId\":\"g1\"}", JsonConvert.SerializeObject(new DocumentChangeSetDto { GroupId = "g1" }));
		}
	}
}
