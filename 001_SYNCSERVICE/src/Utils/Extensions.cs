using Microsoft.Exchange.WebServices.Data;
using PrisaVel.BLL;
using PrisaVel.Model;
using System;
using System.Linq;

namespace PrisaVel.Utils
{
    public static class Extensions
    {
        /// <summary>
        /// Changes the holiday in place. Only the first matching branch applies, so a PartOfDay
        /// value takes priority over the start and end parts.
        /// </summary>
        public static void AdjustStartEndForConfiguration(this HolidayDetails holiday, ExchangeConfiguration configuration)
        {
            string partOfDay = holiday.PartOfDay;
            string startPartOfDay = holiday.StartDatePartOfDay;
            string endPartOfDay = holiday.EndDatePartOfDay;
            string durationType = holiday.DurationType;
            // A duration of 1 or less never takes the multi-day branch.
            decimal durationDays = Convert.ToDecimal(holiday.DurationDays);

            // When a leave is less than a day and a 'partOfDay' is provided, use that to determine start/end.
            if (!string.IsNullOrEmpty(partOfDay))
            {
                // Matching ignores case and spaces. Any other value leaves both dates unchanged
                // and skips the remaining branches.
                switch (partOfDay.ToLower().Trim())
                {
                    case "am":
                        // .Date drops any existing time. A leave on 28/07/2020 marked "am" becomes
                        // 09:00 to 13:00 with the defaults.
                        holiday.StartDate = holiday.StartDate.Date.Add(TimeSpan.FromHours(configuration.HolidayStartHourAM));
                        holiday.EndDate = holiday.EndDate.Date.Add(TimeSpan.FromHours(configuration.HolidayEndHourAM));
                        break;

                    case "pm":
                        holiday.StartDate = holiday.StartDate.Date.Add(TimeSpan.FromHours(configuration.HolidayStartHourPM));
                        holiday.EndDate = holiday.EndDate.Date.Add(TimeSpan.FromHours(configuration.HolidayEndHourPM));
                        break;
                }
            }
            // When a leave is for a day or more, anomalies always appear at the end of the date. Meaning that if the start date is 28/07/2020, it will actually get saved as 27/07/2020 23:00:00 PST.
            // When a leave spans for more than 24 hours (1 day), then the calendar event is shown 1 day earlier. Meaning that the leave is shown on 28/07/19 rather than 29/07/19.
            else if ((durationType == "A day or more") && (durationDays > 1) && (!string.IsNullOrEmpty(startPartOfDay) || !string.IsNullOrEmpty(endPartOfDay)))
            {
                // Start date hours based on StartDatePartOfDay.
                if (!string.IsNullOrEmpty(startPartOfDay))
                {
                    // Unlike the AM/PM branch, the hours are added to the existing time. The "AM"
                    // check is case-sensitive, and any other value uses the PM start hour.
                    holiday.StartDate = holiday.StartDate.Add(TimeSpan.FromHours(startPartOfDay == "AM" ? configuration.HolidayStartHourAM : configuration.HolidayStartHourPM));
                    // If EndDate isn't provided, then add 1 day to the EndDate, then remove 1 minute. That will provide a full day holiday.
                    if (string.IsNullOrEmpty(endPartOfDay))
                        holiday.EndDate = holiday.EndDate.AddDays(1).AddMinutes(-1);
                }
                // End date hours based on EndDatePartOfDay.
                if (!string.IsNullOrEmpty(endPartOfDay))
                    holiday.EndDate = holiday.EndDate.Add(TimeSpan.FromHours(endPartOfDay == "AM" ? configuration.HolidayEndHourAM : configuration.HolidayEndHourPM));
            }
            // When the start/end date are on the same day and no part of day is specified, the calendar event is only used for block the entire day and is not utilised by the leave synchronisation itself.
            // This means that the hours can be set however we want, so adding 1 day to the startdate, then removing 1 minute from it (which puts it at 23:59:00 PST), works to block the entire day while removing the timezone issue.
            else if (holiday.StartDate == holiday.EndDate)
            {
                // Only applies when the times are equal as well as the days. Example: 28/07/2020
                // 00:00 ends at 28/07/2020 23:59.
                holiday.EndDate = holiday.StartDate.AddDays(1).AddMinutes(-1);
            }
            else
            {
                // Reached by multi-day leaves without parts of day, and by leaves of 1 day or less
                // whose dates differ.
                holiday.EndDate = holiday.EndDate.AddDays(1).AddMinutes(-1);
            }
        }

        /// <summary>
        /// Each call builds a new EwsManager for the given mailbox from the shared configuration.
        /// </summary>
        public static EwsManager InitEwsManager(this ExchangeConfiguration configuration, string email)
        {
            return new EwsManager(configuration.Admin, configuration.Password, email,
                configuration.ServiceUrl, configuration.ExchangeVersion, false, configuration.TimezoneInfo,
                configuration.AuthMethod, configuration.TenantId, configuration.ClientId, configuration.ClientSecret);
        }
    }
}
