/*
 * Converts a legacy XML reading plan into two sync records: a plan record holding settings and the
 * session schedule, and a status record whose ReadSessions string lists which sessions were read.
 * LoadFromXml reads plan-settings first, then readings, and fills both out parameters as it goes.
 * A required part that is absent raises FormatException through the two factory helpers at the
 * end. LoadFrequencyDays and SaveFrequencyDays map between the days text and a nullable enum,
 * treating None as no value in both directions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Sytato.Utility;
using Sytato.Utility.Json;

namespace Lorvinix.Documents.Contracts.ReadingPlans
{
	public sealed class ReadingPlansMigrationUtility
	{
		public static readonly string MissingResourceId = "MissingResourceId";

		/// <summary>
		/// Null text returns null without parsing, and other text is matched ignoring case.
		/// </summary>
		public static ReadingPlanFrequencyDays? LoadFrequencyDays(string value)
		{
			if (value == null)
				return null;
			var days = EnumUtility.Parse<ReadingPlanFrequencyDays>(value, CaseSensitivity.IgnoreCase);
			return days == ReadingPlanFrequencyDays.None ? null : (ReadingPlanFrequencyDays?)days;
		}

		public static string SaveFrequencyDays(ReadingPlanFrequencyDays? days)
		{
			if (days == null || days == ReadingPlanFrequencyDays.None)
				return null;
			return days.Value.ToString();
		}

		public static void LoadFromXml(string xml, out ReadingPlanSyncItem readingPlanSyncItem, out ReadingPlanStatusSyncItem readingPlanStatusSyncItem)
		{
			var plan = XElement.Parse(xml);
			// Frequency and Timeframe are created up front so that later steps can set their
			// fields directly. Range and Schedule stay null unless the XML supplies them.
			readingPlanSyncItem = new ReadingPlanSyncItem { Settings = new ReadingPlanSettings { Frequency = new ReadingPlanFrequency(), Timeframe = new ReadingPlanTimeframe() } };
			readingPlanStatusSyncItem = new ReadingPlanStatusSyncItem();

			var settings = plan.Element("plan-settings");
			if (settings == null)
				throw CreateMissingElementException("plan-settings");

			// Each IfNotNull chain yields null when either the element or its attribute is absent,
			// so one null-or-empty check covers both cases. bool.Parse then throws FormatException
			// for any text other than true or false.
			var hasUserEditedTitle = settings.Element("user-edited-title").IfNotNull(x => x.Attribute("value").IfNotNull(y => y.Value));
			if (hasUserEditedTitle.IsNullOrEmpty())
				throw CreateMissingElementException("user-edited-title");
			readingPlanSyncItem.HasUserEditedTitle = bool.Parse(hasUserEditedTitle);

			// The resource id is optional and stays null when the element or the attribute is
			// missing.
			readingPlanSyncItem.Settings.ResourceId = settings.Element("resource").IfNotNull(x => x.Attribute("id").IfNotNull(y => y.Value));

			var frequency = settings.Element("frequency");
			if (frequency == null)
				throw CreateMissingElementException("frequency");
			var mode = frequency.IfNotNull(x => x.Attribute("mode").IfNotNull(y => y.Value));
			if (mode.IsNullOrEmpty())
				throw CreateMissingAttributeException("mode", "frequency");
			readingPlanSyncItem.Settings.Frequency.Mode = EnumUtility.Parse<ReadingPlanFrequencyMode>(mode);
			// The days attribute is optional, and a missing attribute or a None value leaves Days
			// null.
			readingPlanSyncItem.Settings.Frequency.Days = LoadFrequencyDays(frequency.IfNotNull(x => x.Attribute("days").IfNotNull(y => y.Value)));

			var startDate = settings.Element("start-date").IfNotNull(x => x.Attribute("value").IfNotNull(y => y.Value));
			if (startDate.IsNullOrEmpty())
				throw CreateMissingElementException("start-date");
			readingPlanSyncItem.Settings.StartDate = DateTime.Parse(startDate);

			var timeframe = settings.Element("timeframe");
			if (timeframe == null)
				throw CreateMissingElementException("timeframe");
			var timeframeMode = timeframe.IfNotNull(x => x.Attribute("mode").IfNotNull(y => y.Value));
			if (timeframeMode.IsNullOrEmpty())
				throw CreateMissingAttributeException("mode", "timeframe");
			readingPlanSyncItem.Settings.Timeframe.Mode = EnumUtility.Parse<ReadingPlanTimeframeMode>(timeframeMode);
			var date = timeframe.IfNotNull(x => x.Attribute("date").IfNotNull(y => y.Value));
			// The timeframe date is optional and stays null when the attribute is missing.
			readingPlanSyncItem.Settings.Timeframe.Date = date.IfNotNull(x => (DateTime?)DateTime.Parse(x));

			var range = settings.Element("range");
			if (range == null)
				throw CreateMissingElementException("range");
			var useEntireResource = range.Attribute("use-entire-resource").IfNotNull(x => x.Value);
			if (useEntireResource.IsNullOrEmpty())
				throw CreateMissingElementException("use-entire-resource");
			// When the entire resource is used, Range stays null. Otherwise each child of range is
			// one group of reference values: two children holding three value-bearing elements
			// each give two lists of three strings.
			if (!bool.Parse(useEntireResource))
			{
				readingPlanSyncItem.Settings.Range = new ReadingPlanRange();
				var references = new List<ReadOnlyCollection<string>>();
				foreach (var refGroup in range.Elements())
				{
					var refRange = new List<string>();
					foreach (var refSelectorElement in refGroup.Elements())
					{
						var refSelectorValue = refSelectorElement.Attribute("value").IfNotNull(x => x.Value);
						if (refSelectorValue.IsNullOrEmpty())
							throw CreateMissingAttributeException("value", "reference");
						refRange.Add(refSelectorValue);
					}
					references.Add(refRange.AsReadOnly());
				}
				readingPlanSyncItem.Settings.Range.References = references.AsReadOnly();
				var isUserDefined = range.IfNotNull(x => x.Attribute("is-user-defined").IfNotNull(y => y.Value));
				if (isUserDefined.IsNullOrEmpty())
					throw CreateMissingAttributeException("is-user-defined", "range");
				readingPlanSyncItem.Settings.Range.IsUserDefined = bool.Parse(isUserDefined);
				readingPlanSyncItem.Settings.Range.Title = range.IfNotNull(x => x.Attribute("title").IfNotNull(y => y.Value));
				// The prebuilt-custom element is a sibling of range under plan-settings, and it is
				// read only for a partial range.
				readingPlanSyncItem.Settings.Range.PrebuiltCustomName = settings.Element("prebuilt-custom").IfNotNull(x => x.Attribute("value").IfNotNull(y => y.Value));
			}

			// Number comes from the first non-empty attribute among weeks, sessions and verses, in
			// that order, and keeps its default when none is present. The
			// settings.Element("timeframe") lookups below return the same element that was checked
			// above.
			var weeks = timeframe.IfNotNull(x => x.Attribute("weeks").IfNotNull(y => y.Value));
			if (!weeks.IsNullOrEmpty())
				readingPlanSyncItem.Settings.Timeframe.Number = int.Parse(weeks);
			else
			{
				var sessions = settings.Element("timeframe").IfNotNull(x => x.Attribute("sessions").IfNotNull(y => y.Value));
				if (!sessions.IsNullOrEmpty())
					readingPlanSyncItem.Settings.Timeframe.Number = int.Parse(sessions);
				else
				{
					var verses = settings.Element("timeframe").IfNotNull(x => x.Attribute("verses").IfNotNull(y => y.Value));
					if (!verses.IsNullOrEmpty())
						readingPlanSyncItem.Settings.Timeframe.Number = int.Parse(verses);
				}
			}

			var readings = plan.Element("readings");
			if (readings == null)
				throw CreateMissingElementException("readings");
			var sessionReadings = new List<ReadingPlanSession>();
			// Sessions are ordered by the text of their date attribute, which for yyyy-MM-dd
			// values is also chronological order. The position i in this sorted list is the
			// session index written into ReadSessions.
			var sortedReadings = readings.Elements("reading").OrderBy(x => x.Attribute("date").Value).ToList();
			// Holds the index of the last read session seen. The value -2 means none yet and is
			// chosen so that -2 + 1 never equals a loop index. addDash marks an open run of
			// consecutive read sessions whose end is not yet written.
			var readSessionsFirstIndex = -2;
			var addDash = false;
			for (var i = 0; i < sortedReadings.Count; i++)
			{
				var reading = sortedReadings[i];
				var isRead = reading.Attribute("is-read").IfNotNull(x => x.Value);
				if (isRead.IsNullOrEmpty())
					throw CreateMissingAttributeException("is-read", "session");

				// Read indexes are written as comma-separated runs. For read flags T,T,T,F,F,T:
				// i=0 writes "0", i=1 and i=2 extend the run, i=3 closes it as "0-2", and i=5 adds
				// ",5", giving "0-2,5". If no session is read, ReadSessions is never appended to.
				if (bool.Parse(isRead))
				{
					if (i != readSessionsFirstIndex + 1 && !addDash)
					{
						// start of new range
						if (readSessionsFirstIndex != -2)
							readingPlanStatusSyncItem.ReadSessions += ",";
						readingPlanStatusSyncItem.ReadSessions += i;
					}
					else if (i == readSessionsFirstIndex + 1 && i == sortedReadings.Count - 1)
					{
						readingPlanStatusSyncItem.ReadSessions += "-" + i;
					}
					else if (i == readSessionsFirstIndex + 1)
					{
						// continuation of range
						addDash = true;
					}

					readSessionsFirstIndex = i;
				}
				else if (readSessionsFirstIndex == i - 1)
				{
					if (addDash)
					{
						readingPlanStatusSyncItem.ReadSessions += "-" + readSessionsFirstIndex;
						addDash = false;
					}
				}

				var sessionReading = new ReadingPlanSession();
				var readingsForSession = new List<ReadOnlyCollection<ReadingPlanSessionReading>>();
				// Each child of a reading is one group, and each grandchild becomes one
				// ReadingPlanSessionReading whose field is chosen by the element name. An element
				// with an unrecognised name still adds a reading with no field set.
				foreach (var readingsForVerseMatch in reading.Elements())
				{
					var chapters = new List<ReadingPlanSessionReading>();
					foreach (var chapterReading in readingsForVerseMatch.Elements())
					{
						var chapterReadingValue = chapterReading.Attribute("value").IfNotNull(x => x.Value);
						if (chapterReadingValue.IsNullOrEmpty())
							throw CreateMissingAttributeException("value", "reference");
						var planReading = new ReadingPlanSessionReading();
						if (chapterReading.Name == "reference")
							planReading.Reference = chapterReadingValue;
						else if (chapterReading.Name == "contents-entry")
							planReading.ContentsEntry = chapterReadingValue;
						else if (chapterReading.Name == "contents-entry-range")
						{
							// For a range element, the value text holds both ends as parameters,
							// which are split into the start field and the end field.
							var chapterReadingValues = new ParametersDictionary(chapterReadingValue);
							planReading.ContentsEntry = chapterReadingValues.GetValueOrDefault("entryStart");
							planReading.ContentsEntryEnd = chapterReadingValues.GetValueOrDefault("entryEnd");
						}
						else if (chapterReading.Name == "display-article")
							planReading.DisplayArticle = chapterReadingValue;
						else if (chapterReading.Name == "display-article-range")
						{
							var chapterReadingValues = new ParametersDictionary(chapterReadingValue);
							planReading.DisplayArticle = chapterReadingValues.GetValueOrDefault("articleStart");
							planReading.DisplayArticleEnd = chapterReadingValues.GetValueOrDefault("articleEnd");
						}
						chapters.Add(planReading);
					}
					readingsForSession.Add(chapters.AsReadOnly());
				}
				sessionReading.Readings = readingsForSession.AsReadOnly();
				var readingDate = reading.Attribute("date").IfNotNull(x => x.Value);
				if (readingDate.IsNullOrEmpty())
					throw CreateMissingAttributeException("date", "session");
				// The date must match yyyy-MM-dd exactly under the invariant culture, or
				// ParseExact throws FormatException.
				sessionReading.Date = DateTime.ParseExact(readingDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
				sessionReadings.Add(sessionReading);
			}

			// Schedule stays null when the readings element has no reading children.
			if (sessionReadings.Count > 0)
				readingPlanSyncItem.Schedule = new ReadingPlanSchedule { Sessions = sessionReadings.AsReadOnly() };
		}

		private static FormatException CreateMissingElementException(string element)
		{
			return new FormatException("Missing element \"" + element + "\" in XML reading plan source.");
		}

		private static FormatException CreateMissingAttributeException(string attribute, string element)
		{
			return new FormatException("Missing attribute \"" + attribute + "\" in element \"" + element + "\" in XML reading plan source.");
		}
	}
}
