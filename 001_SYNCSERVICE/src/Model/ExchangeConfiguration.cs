/*
 * Holds connection, credential and search-window settings for Exchange, together with the
 * whole-hour boundaries used to place half-day leave.
 */
using PrisaVel.BLL;
using System;

namespace PrisaVel.Model
{
    public class ExchangeConfiguration
    {
        public string Server { get; set; }
        public string Admin { get; set; }
        public string Password { get; set; }
        public string ServiceUrl { get; set; }
        public string ExchangeVersion { get; set; }
        public string ApiKey { get; set; }
        public string TimeZone { get; set; }
        public TimeZoneInfo TimezoneInfo { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public int DaysInPastToSearch { get; set; } = 14;
        public int DaysAheadToSearch { get; set; } = 30;
        // For Day
        public int HolidayStartHourAM { get; set; } = 09;
        /// <summary>
        /// AdjustStartEndForConfiguration adds these hours to the leave date, so by default an AM
        /// half-day runs from 09:00 to 13:00 and a PM half-day from 13:00 to 17:00.
        /// </summary>
        public int HolidayEndHourAM { get; set; } = 13;
        public int HolidayStartHourPM { get; set; } = 13;
        public int HolidayEndHourPM { get; set; } = 17;
        public string AuthMethod { get; set; }
        public string TenantId { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }
}
