/*
 * Converts a version 6 XML prayer list into a PrayerListSyncItem plus PrayerStatusSyncItems, and
 * converts tag lists to and from one '|'-separated string with each tag encoded. LoadFromXml reads
 * every child of the root as a prayer: its attributes, its tags and a frequency/limiter schedule.
 * It then derives each prayer's GUID by writing the prayer's fields line by line into a memory
 * stream and passing the bytes to GuidUtility.Create under a fixed namespace. A prayer whose GUID
 * was already seen is dropped. Status items are made only for kept prayers that carry last-prayed.
 * Missing pieces raise FormatException from the helper methods, and bad numbers, flags or dates
 * fail in the parse calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Sytato.Utility;
using Sytato.Utility.IfNotNull;

namespace Lorvinix.Documents.Contracts.PrayerLists
{
    public static class PrayerListsUtility
    {
        /// <summary>
        /// The only accepted value of the root's xml-version attribute; any other number throws.
        /// </summary>
        private const Int32 c_nXmlVersion = 6;
        /// <summary>
        /// The exact, day-level format for every date read from the XML and for the schedule dates
        /// written into the GUID input.
        /// </summary>
        private const String c_strXmlDateFormat = "yyyy-MM-dd";
        /// <summary>
        /// Namespace given to GuidUtility.Create for every prayer GUID.
        /// </summary>
        private static readonly Guid s_prayerListNamespace = new Guid("ff566cad-a554-4d84-b8c8-0b1c199a3d5a");

        #region Public Methods

        /// <summary>
        /// Null is treated as empty. Splitting "" yields one empty piece, so null or empty input
        /// gives a one-entry list rather than an empty one.
        /// </summary>
        public static ReadOnlyCollection<String> TagStringToList(String tagString)
        {
            var urlEncodingSettings = UrlEncodingSettings.HttpUtilitySettings;
            return ((tagString ?? "")
                .Split('|'))
                .Select(x => UrlEncoding.Decode(x, urlEncodingSettings))
                .ToReadOnlyCollection();
        }

        /// <summary>
        /// A null list becomes an empty sequence and yields "". TagStringToList reads "" back as
        /// one entry, so an empty list does not round-trip to zero tags.
        /// </summary>
        public static String TagListToString(IList<String> tagList)
        {
            var urlEncodingSettings = UrlEncodingSettings.HttpUtilitySettings;
            return StringUtility.Join((tagList ?? new String[0])
                .Select(x => UrlEncoding.Encode(x, urlEncodingSettings)), "|");
        }

        public static void LoadFromXml(String xml, Guid prayerListId, String userId, out PrayerListSyncItem prayerListSyncItem, out List<PrayerStatusSyncItem> prayerStatusSyncItems)
        {
            // Paired with IfNotNull to read an attribute's text. The checks that follow treat a
            // null or empty result as a missing attribute.
            var NullStringFunc = new Func<XAttribute, String>(x => x.Value);

            // Malformed XML throws here, before any of the schema checks run.
            var prayerListXml = XElement.Parse(xml);

            prayerStatusSyncItems = new List<PrayerStatusSyncItem>();
            var prayerDictionary = new Dictionary<Guid, Prayer>();

            // Only a root element named prayer-list is accepted.
            if (prayerListXml.Name != "prayer-list" || prayerListXml == null)
            {
                throw CreateMissingElementException("prayer-list");
            }

            // xml-version must be present and numeric. Text such as "six" makes Int32.Parse throw
            // FormatException.
            var strXmlVersion = prayerListXml.Attribute("xml-version").IfNotNull(NullStringFunc);
            if (StringUtility.IsNullOrEmpty(strXmlVersion))
            {
                throw CreateMissingAttributeException("xml-version", "prayer-list");
            }

            if (Int32.Parse(strXmlVersion) != c_nXmlVersion)
            {
                throw new FormatException("Cannot parse XML prayer list: Incorrect XML schema version");
            }

            // Every child element of the root is read as a prayer, whatever its name.
            foreach (var prayerXml in prayerListXml.Elements())
            {
                // title, notes and answer are optional and are left unset when absent.
                var prayerItem = new Prayer {
                    Title = prayerXml.Attribute("title").IfNotNull(NullStringFunc),
                    Notes = prayerXml.Attribute("notes").IfNotNull(NullStringFunc),
                    Answer = prayerXml.Attribute("answer").IfNotNull(NullStringFunc)
                };
                
                // repeat is required and must parse as a Boolean, such as "true" or "False". It
                // sets IsEnabled, which later decides whether schedule fields enter the GUID
                // input.
                var strRepeats = prayerXml.Attribute("repeat").IfNotNull(NullStringFunc);
                if (StringUtility.IsNullOrEmpty(strRepeats))
                {
                    throw CreateMissingAttributeException("repeat", "prayer");
                }
                var prayerSchedule = new PrayerSchedule {
                    IsEnabled = (Boolean.Parse(strRepeats))
                };
                var prayerTags = new List<String>();

                // Children other than tag and frequency are ignored. A second frequency element
                // overwrites values set by the first.
                foreach (var element in prayerXml.Elements())
                {
                    if (element.Name == "tag")
                    {
                        prayerTags.Add(element.Value);
                    }
                    else if (element.Name == "frequency")
                    {
                        // All four of these attributes are optional. When present, the dates must
                        // match yyyy-MM-dd exactly and the flags must parse as Boolean.
                        prayerSchedule.StartDate = element.Attribute("start-date").IfNotNull<XAttribute, DateTime?>(x => XmlStringToDate(x.Value));
                        prayerSchedule.UseStartDate = element.Attribute("start-date-selected").IfNotNull(x => Boolean.Parse(x.Value));
                        prayerSchedule.EndDate = element.Attribute("end-date").IfNotNull<XAttribute, DateTime?>(x => XmlStringToDate(x.Value));
                        prayerSchedule.UseEndDate = element.Attribute("end-date-selected").IfNotNull(x => Boolean.Parse(x.Value));

                        // Inside frequency, a limiter child is required even when repeat is false.
                        var limiterXml = element.Element("limiter");
                        if (limiterXml == null)
                        {
                            throw CreateMissingElementException("limiter");
                        }
                        // Each limiter child sets Recurrence, so with several the last one wins,
                        // while fields set by earlier ones stay. Unknown child names are skipped.
                        foreach (var limiter in limiterXml.Elements())
                        {
                            switch (limiter.Name.ToString())
                            {
                                case "day":
                                    //Daily
                                    prayerSchedule.Recurrence = PrayerScheduleRecurrence.Daily;
                                    break;

                                case "week":
                                    //Weekly
                                    prayerSchedule.Recurrence = PrayerScheduleRecurrence.Weekly;
                                    var weeklyDays = new List<String>();
                                    // A missing day attribute counts as false. Selected days are
                                    // joined in Sunday-to-Saturday order, so monday and friday set
                                    // to true give "monday,friday".
                                    if (Boolean.Parse(limiter.Attribute("sunday").IfNotNull(NullStringFunc) ?? "false")) {weeklyDays.Add("sunday");}
                                    if (Boolean.Parse(limiter.Attribute("monday").IfNotNull(NullStringFunc) ?? "false")) { weeklyDays.Add("monday"); }
                                    if (Boolean.Parse(limiter.Attribute("tuesday").IfNotNull(NullStringFunc) ?? "false")) { weeklyDays.Add("tuesday"); }
                                    if (Boolean.Parse(limiter.Attribute("wednesday").IfNotNull(NullStringFunc) ?? "false")) { weeklyDays.Add("wednesday"); }
                                    if (Boolean.Parse(limiter.Attribute("thursday").IfNotNull(NullStringFunc) ?? "false")) { weeklyDays.Add("thursday"); }
                                    if (Boolean.Parse(limiter.Attribute("friday").IfNotNull(NullStringFunc) ?? "false")) { weeklyDays.Add("friday"); }
                                    if (Boolean.Parse(limiter.Attribute("saturday").IfNotNull(NullStringFunc) ?? "false")) { weeklyDays.Add("saturday"); }
                                    prayerSchedule.WeeklyDays = String.Join(",", weeklyDays.ToArray());
                                    break;

                                case "month":
                                    // option chooses between the day-number and nth-weekday
                                    // monthly styles.
                                    var strOption = limiter.Attribute("option").IfNotNull(NullStringFunc);
                                    switch (strOption)
                                    {
                                        case "DayNumber":
                                            //Monthly -- by day number
                                            prayerSchedule.Recurrence = PrayerScheduleRecurrence.Monthly;
                                            var strMonthlyDay = limiter.Attribute("day-of-month").IfNotNull(NullStringFunc);
                                            if (StringUtility.IsNullOrEmpty(strMonthlyDay))
                                            {
                                                throw CreateMissingAttributeException("day-of-month", "month");
                                            }
                                            prayerSchedule.MonthlyDay = Int32.Parse(strMonthlyDay);
                                            break;

                                        case "OrdinalWeekday":
                                            //Monthly -- by nth weekday
                                            prayerSchedule.Recurrence = PrayerScheduleRecurrence.MonthlyByWeek;
                                            var strMonthlyByWeekNumber = limiter.Attribute("ordinal-day-in-month").IfNotNull(NullStringFunc);
                                            if (StringUtility.IsNullOrEmpty(strMonthlyByWeekNumber))
                                            {
                                                throw CreateMissingAttributeException("ordinal-day-of-month", "month");
                                            }
                                            // The text must be an integer; "2" is stored as 2.
                                            prayerSchedule.MonthlyByWeekNumber = Int32.Parse(strMonthlyByWeekNumber);

                                            var strMonthlyByWeekDay = limiter.Attribute("day-of-week-in-month").IfNotNull(NullStringFunc);
                                            if (StringUtility.IsNullOrEmpty(strMonthlyByWeekDay))
                                            {
                                                throw CreateMissingAttributeException("day-of-week-in-month", "month");
                                            }
                                            // Unrecognised weekday text does not throw:
                                            // GetValueOrDefault turns a failed parse into
                                            // default(DayOfWeek), which is Sunday.
                                            prayerSchedule.MonthlyByWeekDay = EnumUtility.TryParse<DayOfWeek>(strMonthlyByWeekDay).GetValueOrDefault();
                                            break;

                                        default:
                                            // Thrown both when option is absent and when it holds
                                            // any value other than the two handled above.
                                            throw CreateMissingAttributeException("option", limiter.Name.ToString());
                                    }
                                    break;

                                case "year":
                                   //Yearly
                                    prayerSchedule.Recurrence = PrayerScheduleRecurrence.Yearly;
                                    // The yearly date is required and must match yyyy-MM-dd.
                                    var strYearlyDate = limiter.Attribute("specific-date").IfNotNull(NullStringFunc);
                                    if (StringUtility.IsNullOrEmpty(strYearlyDate))
                                    {
                                        throw CreateMissingAttributeException("specific-date", "year");
                                    }
                                    prayerSchedule.YearlyDate = XmlStringToDate(strYearlyDate);
                                    break;
                            }
                        }
                    }
                }

                // Tags, Schedule and UserId must be set before GenerateGuidFromPrayer runs,
                // because all three feed the GUID input.
                prayerItem.Tags = prayerTags.AsReadOnly();
                prayerItem.Schedule = prayerSchedule;
                prayerItem.UserId = userId;
                // Prayers in one list whose hashed fields are all identical get the same GUID.
                // Only the first is kept, and only its last-prayed value becomes a status item.
                var itemGuid = GenerateGuidFromPrayer(prayerItem, prayerListId);
                if (!prayerDictionary.ContainsKey(itemGuid))
                {
                    prayerDictionary.Add(itemGuid, prayerItem);
                    var lastPrayed = prayerXml.Attribute("last-prayed");
                    if (lastPrayed != null)
                    {
                        // The status Id comes from the prayer's own GUID, which ties each status
                        // to its prayer.
                        prayerStatusSyncItems.Add(new PrayerStatusSyncItem
                        {
                            Id = PrayerStatusSyncItem.ConvertGuidToId(itemGuid),
                            LastPrayed = XmlStringToDate(lastPrayed.Value),
                        });
                    }
                }
            }

            // The list holds only the deduplicated prayers, keyed by their derived GUIDs.
            prayerListSyncItem = new PrayerListSyncItem
            {
                Prayers = prayerDictionary.AsReadOnly()
            };
        }

        #endregion

        #region Private Methods

        //-----------------------------------------------------------------------
        // CreateMissingElementException (static)
        //-----------------------------------------------------------------------
        private static FormatException CreateMissingElementException(String element)
        {
            // Used for required elements: the root, and limiter inside frequency.
            return new FormatException("Missing element \"" + element + "\" in XML prayer list source.");
        }

        //-----------------------------------------------------------------------
        // CreateMissingAttributeException (static)
        //-----------------------------------------------------------------------
        private static FormatException CreateMissingAttributeException(String attribute, String element)
        {
            // The element name is given as text by each caller and is not read from the XML node.
            return new FormatException("Missing attribute \"" + attribute + "\" in element \"" + element + "\" in XML prayer list source.");
        }

        //-----------------------------------------------------------------------
        // XmlStringToDate (static)
        //-----------------------------------------------------------------------
        private static DateTime XmlStringToDate(String strDate)
        {
            // Uses the invariant culture with the exact day format. Any other shape, including a
            // time part, throws FormatException. The result has DateTimeKind.Unspecified.
            return DateTime.ParseExact(strDate, c_strXmlDateFormat, CultureInfo.InvariantCulture);
        }

        //-------------------------------------------------------------------
        // GenerateGuid (static)
        //-------------------------------------------------------------------
        private static Guid GenerateGuidFromPrayer(Prayer prayerItem, Guid prayerListId)
        {
            // The line order below defines the GUID. Reordering, adding or dropping a line changes
            // the GUID of every prayer. LoadFromXml never sets ModifiedDate, so for those prayers
            // that line holds whatever value a new Prayer has.
            using (var stream = new MemoryStream())
            {
                using (var writer = new StreamWriter(stream))
                {
                    // A fixed "\n" keeps the bytes independent of the platform's default line
                    // ending.
                    writer.NewLine = "\n";
                    writer.WriteLine(prayerListId.ToLowerNoDashString());
                    writer.WriteLine(DateTimeOffsetUtility.ToIso8601(prayerItem.ModifiedDate));
                    writer.WriteLine(prayerItem.UserId);
                    writer.WriteLine(prayerItem.Title ?? "");
                    writer.WriteLine(prayerItem.Notes ?? "");
                    writer.WriteLine(prayerItem.Answer ?? "");
                    // Each tag gets its own line, so tag order affects the GUID.
                    prayerItem.Tags.IfNotNull(
                        x => x.ForEach(y => writer.WriteLine(y)));

                    // Schedule fields are written only when the schedule is enabled. Disabled
                    // prayers that differ only in schedule produce identical bytes.
                    if (prayerItem.Schedule.IsEnabled)
                    {
                        writer.WriteLine(prayerItem.Schedule.StartDate.IfNotNull(x => x.ToString("yyyy-MM-dd")) ?? "");
                        // Booleans are written as "True" or "False", and Recurrence is written by
                        // its enum name.
                        writer.WriteLine(prayerItem.Schedule.UseStartDate);
                        writer.WriteLine(prayerItem.Schedule.EndDate.IfNotNull(x => x.ToString("yyyy-MM-dd")) ?? "");
                        writer.WriteLine(prayerItem.Schedule.UseEndDate);
                        writer.WriteLine(prayerItem.Schedule.Recurrence);
                        // Null values are written as 0 or the default, so a missing value and an
                        // explicit zero give the same bytes.
                        writer.WriteLine(prayerItem.Schedule.Interval ?? 0);
                        prayerItem.Schedule.WeeklyDays.IfNotNull(
                            x => x.ToCharArray().ForEach(y => writer.WriteLine(y)));
                        writer.WriteLine(prayerItem.Schedule.MonthlyDay ?? 0);
                        writer.WriteLine(prayerItem.Schedule.MonthlyByWeekNumber ?? 0);
                        // A missing weekday is written as default(DayOfWeek), Sunday, which
                        // matches a stored Sunday.
                        writer.WriteLine(prayerItem.Schedule.MonthlyByWeekDay ?? default(DayOfWeek));
                        writer.WriteLine(prayerItem.Schedule.YearlyDate.IfNotNull(x => x.ToString("yyyy-MM-dd")) ?? "");
                    }

                    // Flush pushes the writer's buffered text into the MemoryStream. Without it,
                    // ToArray would return incomplete bytes.
                    writer.Flush();
                    return GuidUtility.Create(s_prayerListNamespace, stream.ToArray());
                }
            }
        }
        #endregion
    }
}
