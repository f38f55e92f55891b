using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using PrisaVel;
using PrisaVel.BLL;
using PrisaVel.Model;
using PrisaVel.Utils;
using Xunit;

namespace EnterpriseApplications.Tests
{
    [Collection(PeopleApiCollection.Name)]
    public class HolidaySyncServiceTests
    {
        /// <summary>
        /// Subjects the sync gives its appointments; Synced searches by these.
        /// </summary>
        private const string HolidaySubject = "Holiday-PrisaVel sync";
        private const string OtherEventSubject = "OtherEvents-PrisaVel sync";
        private const string Anna = "anna@example.com";
        private const string Ben = "ben@example.com";

        private static readonly string Admin = ConfigurationManager.AppSettings["Admin"];
        private static readonly Uri StoreUrl = new Uri(ConfigurationManager.AppSettings["ServiceUrl"]);
        private static readonly TimeZoneInfo London = TimeZoneInfo.FindSystemTimeZoneById("Europe/London");
        /// <summary>
        /// Read once when the class is first used; every fed and expected date is an offset from
        /// it.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;

        private readonly PeopleApiStandIn _api;

        public HolidaySyncServiceTests(PeopleApiStandIn api)
        {
            _api = api;
            // xUnit makes a new instance per test, so the deletion happens before every test.
            File.Delete(StoreUrl.LocalPath);
        }

        /// <summary>
        /// A row keyed by the People HR query's column names; durations and dates are text, with
        /// dates in yyyy-MM-dd form.
        /// </summary>
        internal static Dictionary<string, object> Holiday(string email, DateTime start, DateTime end, string days, string partOfDay = "")
        {
            return new Dictionary<string, object>
            {
                ["Work Email"] = email, ["First Name"] = "Anna", ["Last Name"] = "Smith", ["Part of the Day"] = partOfDay,
                ["Holiday Duration Type"] = "A day or more", ["Holiday Duration (Days)"] = days,
                ["Holiday Start Date"] = start.ToString("yyyy-MM-dd"), ["Holiday End Date"] = end.ToString("yyyy-MM-dd"),
                ["Holiday Request Date"] = "2026-01-05", ["Holiday Added On"] = "2026-01-05"
            };
        }

        /// <summary>
        /// Times are objects with TotalMilliseconds, e.g. 10 gives 10 × 3,600,000 = 36,000,000.
        /// </summary>
        internal static Dictionary<string, object> OtherEvent(string email, DateTime start, DateTime end, int startHour, int endHour)
        {
            return new Dictionary<string, object>
            {
                ["Work Email"] = email, ["Other Events Duration Type"] = "Less than a day",
                ["Other Events Start Date"] = start.ToString("yyyy-MM-dd"), ["Other Events End Date"] = end.ToString("yyyy-MM-dd"),
                ["Other Events Start Time"] = new { TotalMilliseconds = startHour * 3600000 },
                ["Other Events End Time"] = new { TotalMilliseconds = endHour * 3600000 },
                ["Other Events Total Duration (Days)"] = "0.5"
            };
        }

        private void Feed(object[] holidays, object[] otherEvents)
        {
            _api.Write(new
            {
                ApiKeys = new[] { PeopleApiStandIn.ApiKey },
                Queries = new Dictionary<string, object[]>
                {
                    ["Holiday : Outlook Feed (DO NOT REMOVE)"] = holidays,
                    ["Other Events : Outlook Feed (DO NOT REMOVE)"] = otherEvents
                }
            });
        }

        private static EwsManager Ews(string mailbox)
        {
            return new ExchangeConfiguration { Admin = Admin, ServiceUrl = StoreUrl.ToString(), TimezoneInfo = London }.InitEwsManager(mailbox);
        }

        /// <summary>
        /// The window runs from 30 days back to 120 days ahead, which covers every date fed here,
        /// including the one three months out.
        /// </summary>
        private static List<ExchangeAppointment> Synced(string mailbox, string subject)
        {
            return Ews(mailbox).GetAppointmentsForSubject(Today.AddDays(-30), Today.AddDays(120), subject).OrderBy(a => a.Start).ToList();
        }

        /// <summary>
        /// Running twice means the counts asserted afterwards also show that a second run over the
        /// same rows adds no duplicates.
        /// </summary>
        private static void TwoPasses()
        {
            new HolidaySyncService().ProcessData(PeopleApiStandIn.ApiKey);
            new HolidaySyncService().ProcessData(PeopleApiStandIn.ApiKey);
        }

        [Fact]
        public void HolidaysBecomeOneOofAppointmentEachAndExchangeOnlyOnesAreDeleted()
        {
            // The feed holds a morning half-day, a three-day holiday, a row with no email, and
            // Ben's holiday three months ahead.
            Feed(new object[]
            {
                Holiday(Anna, Today.AddDays(5), Today.AddDays(5), "0.5", "AM"),
                Holiday(Anna, Today.AddDays(10), Today.AddDays(12), "3"),
                Holiday("", Today.AddDays(6), Today.AddDays(6), "1"),
                Holiday(Ben, Today.AddMonths(3), Today.AddMonths(3), "1")
            }, new object[0]);
            var anna = Ews(Anna);
            // This holiday-subject appointment has no matching row, while Dentist has an unrelated
            // subject.
            anna.CreateAppointment(new Meeting { Subject = HolidaySubject, Start = Today.AddDays(3), End = Today.AddDays(4) });
            anna.CreateAppointment(new Meeting { Subject = "Dentist", Start = Today.AddDays(3), End = Today.AddDays(4) });

            TwoPasses();

            var holidays = Synced(Anna, HolidaySubject);
            // The AM half-day runs from 08:00 to 12:00. The days 10 to 12 holiday runs from
            // midnight of day 10 to 23:59 of day 12, which is Today+13 minus one minute. The
            // seeded day-3 holiday is gone.
            Assert.Equal(new[] { Today.AddDays(5).AddHours(8), Today.AddDays(5).AddHours(12), Today.AddDays(10), Today.AddDays(13).AddMinutes(-1) },
                holidays.SelectMany(h => new[] { h.Start, h.End }));
            // Three appointments remain: the two synced holidays and Dentist, which the sync
            // leaves alone.
            Assert.Equal(3, anna.GetAppointments().Count);
            // Ben's holiday, three months ahead, gives him no appointment at all.
            Assert.Empty(Ews(Ben).GetAppointments());

            var service = new ExchangeService(ExchangeVersion.Exchange2013, London) { Url = StoreUrl, Credentials = new WebCredentials(Admin, "") };
            // Each synced holiday is bound by id on the raw service to read its free/busy status,
            // which must be OOF.
            Assert.All(holidays, h => Assert.Equal(LegacyFreeBusyStatus.OOF, Appointment.Bind(service, h.Id, new PropertySet()).LegacyFreeBusyStatus));
        }

        [Fact]
        public void OtherEventsSyncWithTheirTimesAndAMidnightEndRunsToTheEndOfThatDay()
        {
            // An end hour of 0 on day 7 is the case the test name describes; the row with no email
            // is also fed.
            Feed(new object[0], new object[]
            {
                OtherEvent(Anna, Today.AddDays(4), Today.AddDays(4), 10, 12),
                OtherEvent(Anna, Today.AddDays(6), Today.AddDays(7), 9, 0),
                OtherEvent("", Today.AddDays(4), Today.AddDays(4), 10, 12)
            });
            Ews(Anna).CreateAppointment(new Meeting { Subject = OtherEventSubject, Start = Today.AddDays(2), End = Today.AddDays(3) });

            TwoPasses();

            // The event ending at hour 0 on day 7 ends at 23:59 that day, which is Today+8 minus
            // one minute.
            Assert.Equal(new[] { Today.AddDays(4).AddHours(10), Today.AddDays(4).AddHours(12), Today.AddDays(6).AddHours(9), Today.AddDays(8).AddMinutes(-1) },
                Synced(Anna, OtherEventSubject).SelectMany(e => new[] { e.Start, e.End }));
            // Two appointments remain: the two synced events. The seeded day-2 appointment with
            // the sync subject has been removed.
            Assert.Equal(2, Ews(Anna).GetAppointments().Count);
        }

        [Fact]
        public void EwsManagerListsUpdatesAndDeletesTheAppointmentsOfAMailbox()
        {
            var admin = Ews(Admin);
            var start = Today.AddDays(2).AddHours(9);
            Assert.True(admin.CreateAppointment(new Meeting { Subject = "Team review", Start = start, End = start.AddHours(1) }));
            Assert.True(admin.CreateAppointment(new Meeting { Subject = "Lunch", Start = start.AddHours(3), End = start.AddHours(4) }));
            // Anna's appointments sit in her own mailbox; the admin's later listings do not
            // include them.
            Assert.True(Ews(Anna).CreateAppointment(new Meeting { Subject = "Elsewhere", Start = start, End = start.AddHours(1) }));
            Assert.True(Ews(Anna).CreateAppointment(new Meeting { Subject = "Gym", Start = start, End = start.AddHours(1) }));
            // "gym" finds "Gym", so the search subject is matched without regard to case.
            Assert.True(Ews(Anna).UpdateAppointment(new Meeting { SubjectToSearch = "gym", Subject = "Gym", Start = start.AddHours(5), End = start.AddHours(6) }));
            Assert.True(Ews(Anna).DeleteAppointment(new Meeting { SubjectToSearch = "gym" }));
            // Only Elsewhere is left in Anna's mailbox after Gym is moved and then deleted.
            Assert.Equal("Elsewhere", Assert.Single(Ews(Anna).GetAppointments()).Subject);

            // "REVIEW" finds "Team review", so the search matches part of the subject, ignoring
            // case.
            Assert.True(admin.UpdateAppointment(new Meeting { SubjectToSearch = "REVIEW", Subject = "Team review (moved)", Start = start.AddDays(1), End = start.AddDays(1).AddHours(2) }));
            var moved = admin.GetAppointments().Single(a => a.Subject == "Team review (moved)");
            Assert.Equal(new[] { start.AddDays(1), start.AddDays(1).AddHours(2) }, new[] { moved.StartDate, moved.EndDate });

            Assert.True(admin.DeleteAppointment(new Meeting { SubjectToSearch = "lunch" }));
            Assert.Equal("Team review (moved)", Assert.Single(admin.GetAppointments()).Subject);
            // The second delete finds no "lunch" and returns false rather than throwing.
            Assert.False(admin.DeleteAppointment(new Meeting { SubjectToSearch = "lunch" }));
        }
    }
}
