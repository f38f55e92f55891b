/*
 * Loads holiday and other-event records from the People API and serves those starting in a window
 * around today. FetchData must run first: it builds the context with the API key, then loads
 * holidays and then other events into in-memory lists. Each load logs the result message and stops
 * early when the result is not successful. The two filter methods only read those lists, so before
 * FetchData they return empty lists.
 */
using PeopleCommon;
using PeopleCommon.Utilities;
using PrisaVel.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrisaVel.BLL
{
    public class DataProvider
    {
        /// <summary>
        /// The exact text is passed to LoadQuery to pick each query, so editing it changes which
        /// query is loaded.
        /// </summary>
        private const string HolidayQueryFeed = "Holiday : Outlook Feed (DO NOT REMOVE)";
        private const string OtherEventsQueryFeed = "Other Events : Outlook Feed (DO NOT REMOVE)";

        private string LogFilePath { get; }
        /// <summary>
        /// Set only by FetchData, and the fetch methods read it, so they depend on FetchData having
        /// run first.
        /// </summary>
        private PeopleContext PhrContext { get; set; }
        /// <summary>
        /// Only ever appended to and never cleared, so a second FetchData call adds the same
        /// records again.
        /// </summary>
        private List<HolidayDetails> AllHolidays { get; }
            = new List<HolidayDetails>();
        private List<OtherEventDetails> AllOtherEvents { get; }
            = new List<OtherEventDetails>();

        public DataProvider(string logPath)
        {
            LogFilePath = logPath;
        }

        public void FetchData(string apiKey)
        {
            PhrContext = new PeopleContext(apiKey);

            FetchHolidays();
            FetchOtherEvents();
        }

        private void FetchOtherEvents()
        {
            Logger.LogToFile("Retrieving other event records...", LogFilePath);

            dynamic otherEventsResult =
                People.Api.PeopleApi.LoadQuery(PhrContext, OtherEventsQueryFeed);

            Logger.LogToFile("Other events load message: " +
                otherEventsResult.Message.ToString(), LogFilePath);

            // A failed result returns before the list is touched, leaving any earlier records in
            // place.
            if (!JsonUtility.IsSuccessfulApiResult(otherEventsResult))
            {
                Logger.LogToFile("Invalid other events query:" +
                    otherEventsResult.ToString(), LogFilePath);

                return;
            }

            foreach (var queryItem in otherEventsResult.Result)
            {
                OtherEventDetails otherEventRecord = new OtherEventDetails(queryItem);
                // Items whose constructor sets LoadedOK to false are dropped without being logged.
                if (otherEventRecord.LoadedOK)
                    AllOtherEvents.Add(otherEventRecord);
            }
        }

        private void FetchHolidays()
        {
            Logger.LogToFile("Retrieving holiday records...", LogFilePath);

            dynamic holidaysResult =
                People.Api.PeopleApi.LoadQuery(PhrContext, HolidayQueryFeed);

            Logger.LogToFile("Holidays load message: " +
                    holidaysResult.Message.ToString(), LogFilePath);

            if (!JsonUtility.IsSuccessfulApiResult(holidaysResult))
            {
                Logger.LogToFile("Invalid holidays query:" +
                    holidaysResult.ToString(), LogFilePath);

                return;
            }

            foreach (var queryItem in holidaysResult.Result)
            {
                HolidayDetails holidayRecord = new HolidayDetails(queryItem);
                if (holidayRecord.LoadedOK)
                    AllHolidays.Add(holidayRecord);
            }
        }

        public List<HolidayDetails> FilterHolidaysByPeriod()
        {
            // Both bounds are inclusive and taken at local midnight: a start exactly 14 days
            // before today's midnight passes, but one later than midnight on the day two months
            // ahead is excluded.
            var startHolidayLimit = DateTime.Now.Date.AddDays(-14);
            var endHolidayLimit = DateTime.Now.Date.AddMonths(2);

            return AllHolidays
                .Where(holiday => holiday.StartDate >= startHolidayLimit
                    && holiday.StartDate <= endHolidayLimit).ToList();
        }

        public List<OtherEventDetails> FilterOtherEventsByPeriod()
        {
            // Same window as the holiday filter, so the two must change together to stay aligned.
            var startLimit = DateTime.Now.Date.AddDays(-14);
            var endLimit = DateTime.Now.Date.AddMonths(2);

            return AllOtherEvents
                .Where(otherEvent => otherEvent.StartDate >= startLimit
                    && otherEvent.StartDate <= endLimit).ToList();
        }
    }
}
