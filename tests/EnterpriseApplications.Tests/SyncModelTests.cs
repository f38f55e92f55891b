/*
 * Tests how HolidayDetails and OtherEventDetails read rows built by the HolidaySyncServiceTests
 * helpers and converted to JObject. The checks cover start and end times produced by
 * AdjustStartEndForConfiguration from part-of-day fields and configured hours, and which missing
 * fields clear LoadedOK. A fixed Day lets the expected times be written as literal strings.
 */
using System;
using Newtonsoft.Json.Linq;
using PrisaVel.Model;
using PrisaVel.Utils;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class SyncModelTests
    {
        private static readonly DateTime Day = new DateTime(2026, 3, 2);

        /// <summary>
        /// With hours 8, 12 and 18, a half day "AM" runs 08:00 to 12:00. "pm " with a trailing
        /// space still gives 13:00 to 18:00. Across days, a PM start begins at 13:00 and an AM end
        /// finishes at 12:00, while a blank part gives 00:00 or 23:59.
        /// </summary>
        [Theory]
        [InlineData("AM", "", "", "0.5", 0, "2026-03-02 08:00", "2026-03-02 12:00")]
        [InlineData("pm ", "", "", "0.5", 0, "2026-03-02 13:00", "2026-03-02 18:00")]
        [InlineData("", "PM", "AM", "2.5", 2, "2026-03-02 13:00", "2026-03-04 12:00")]
        [InlineData("", "AM", "", "2.5", 2, "2026-03-02 08:00", "2026-03-04 23:59")]
        [InlineData("", "", "", "1", 0, "2026-03-02 00:00", "2026-03-02 23:59")]
        [InlineData("", "", "", "3", 2, "2026-03-02 00:00", "2026-03-04 23:59")]
        public void HolidayTimesFollowThePartOfDayAndTheConfiguredHours(string partOfDay, string startPart, string endPart, string days, int extraDays, string start, string end)
        {
            // The row spans Day to Day plus extraDays, with days as text and partOfDay as the
            // single-day part.
            var row = HolidaySyncServiceTests.Holiday("anna@example.com", Day, Day.AddDays(extraDays), days, partOfDay);
            row["Start Date Part of the Day"] = startPart;
            row["End Date Part of the Day"] = endPart;
            var holiday = new HolidayDetails(JObject.FromObject(row));

            holiday.AdjustStartEndForConfiguration(new ExchangeConfiguration { HolidayStartHourAM = 8, HolidayEndHourAM = 12, HolidayEndHourPM = 18 });

            Assert.Equal(DateTime.Parse(start), holiday.StartDate);
            Assert.Equal(DateTime.Parse(end), holiday.EndDate);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("Holiday Start Date")]
        [InlineData("Holiday End Date")]
        public void AHolidayWithoutAStartOrEndDateIsNotLoaded(string missing)
        {
            // The email has capitals and a trailing space; the assertions expect it lower-cased
            // and trimmed even when the row does not load.
            var row = HolidaySyncServiceTests.Holiday("Anna@Example.com ", Day, Day, "1");
            row["Holiday Last Action Date"] = "2026-01-20";
            // The date is blanked rather than removed, and that alone clears LoadedOK and leaves
            // LastActionDate null.
            if (missing != null) row[missing] = "";

            var holiday = new HolidayDetails(JObject.FromObject(row));

            Assert.Equal(missing == null, holiday.LoadedOK);
            Assert.Equal("anna@example.com", holiday.WorkEmail);
            Assert.Equal(missing == null ? new DateTime(2026, 1, 20) : (DateTime?)null, holiday.LastActionDate);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("Work Email")]
        [InlineData("Other Events Start Date")]
        [InlineData("Other Events End Date")]
        public void AnOtherEventWithoutWorkEmailOrDatesIsNotLoaded(string missing)
        {
            // The event runs from hour 10 to hour 12 on Day.
            var row = HolidaySyncServiceTests.OtherEvent("anna@example.com", Day, Day, 10, 12);
            // Here the key is removed entirely, unlike the blanked holiday dates above.
            if (missing != null) row.Remove(missing);

            var otherEvent = new OtherEventDetails(JObject.FromObject(row));

            Assert.Equal(missing == null, otherEvent.LoadedOK);
            // StartTime is still read when the row is not loaded.
            Assert.Equal(TimeSpan.FromHours(10), otherEvent.StartTime);
        }
    }
}
