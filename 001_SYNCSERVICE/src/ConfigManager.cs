/*
 * Reads and writes the application's appSettings section. UpdateSetting inserts or updates a fixed
 * set of keys in the executable's config file, then refreshes the cached section. GetProperty
 * reads one key back. ConfigKeys lists the key names as constants, but both methods here and the
 * service's loader spell the same names as string literals. Write failures are reported through
 * the return value and the static OperationStatus message, not by throwing.
 */
using System;
using System.Configuration;

namespace PrisaVel
{
    /// <summary>
    /// A static-only helper with no instance state. OperationStatus is its one shared field, and
    /// any failing UpdateSetting call overwrites it.
    /// </summary>
    class ConfigManager
    {
        /// <summary>
        /// Last operation error encountered.
        /// </summary>
        public static string OperationStatus = "";
        /// <summary>
        /// Updates the application configuration appSettings section
        /// </summary>
        /// <param name="server"></param>
        /// <param name="admin"></param>
        /// <param name="pswd"></param>
        /// <param name="serviceUrl"></param>
        /// <returns></returns>
        public static bool UpdateSetting(string server, string admin, string pswd, string serviceUrl, string version, string apiKey, string tz, string sDate, string eDate, string authMethod, string tenantId, string clientId, string clientSecret)
        {
            // Stays false unless every step through Save and RefreshSection completes, so a true
            // return means the file was written.
            bool rValue = false;

            try
            {
                // Opens the config file of the running executable, not a per-user file, so the
                // changes land in that file and saving needs write access to it.
                System.Configuration.Configuration Configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                // Every argument follows the same rule: a null or empty value leaves the existing
                // entry untouched, an absent key is added, and an existing key is overwritten.
                // This method can therefore set a setting but never clear one; passing "" for tz
                // keeps the stored TimeZone.
                if (!string.IsNullOrEmpty(tz))
                {
                    if (Configuration.AppSettings.Settings["TimeZone"] == null)
                    {
                        Configuration.AppSettings.Settings.Add("TimeZone", tz);
                    }
                    else
                    {
                        Configuration.AppSettings.Settings["TimeZone"].Value = tz;
                    }
                }

                if (!string.IsNullOrEmpty(server))
                {
                    if (Configuration.AppSettings.Settings["Server"] == null)
                    {
                        Configuration.AppSettings.Settings.Add("Server", server);
                    }
                    else
                    {
                        Configuration.AppSettings.Settings["Server"].Value = server;
                    }
                }

                if (!string.IsNullOrEmpty(admin))
                {
                    if (Configuration.AppSettings.Settings["Admin"] == null)
                    {
                        Configuration.AppSettings.Settings.Add("Admin", admin);
                    }
                    else
                    {
                        Configuration.AppSettings.Settings["Admin"].Value = admin;
                    }
                }

                // The password is stored exactly as passed. LoadConfigurations runs Password,
                // PeopleApiKey and ClientSecret through CryptoEngine.Decrypt, so those three
                // values must be stored in the form Decrypt accepts for the service to read them.
                if (!string.IsNullOrEmpty(pswd))
                {
                    if (Configuration.AppSettings.Settings["Password"] == null)
                    {
                        Configuration.AppSettings.Settings.Add("Password", pswd);
                    }
                    else
                    {
                        Configuration.AppSettings.Settings["Password"].Value = pswd;
                    }
                }

                if (!string.IsNullOrEmpty(serviceUrl))
                {
                    if (Configuration.AppSettings.Settings["ServiceUrl"] == null)
                    {
                        Configuration.AppSettings.Settings.Add("ServiceUrl", serviceUrl);
                    }
                    else
                    {
                        Configuration.AppSettings.Settings["ServiceUrl"].Value = serviceUrl;
                    }
                }

                if (!string.IsNullOrEmpty(version))
                {
                    if (Configuration.AppSettings.Settings["ExchangeVersion"] == null)
                    {
                        Configuration.AppSettings.Settings.Add("ExchangeVersion", version);
                    }
                    else
                    {
                        Configuration.AppSettings.Settings["ExchangeVersion"].Value = version;
                    }
                }

                if (!string.IsNullOrEmpty(apiKey))
                {
                    if (Configuration.AppSettings.Settings["PeopleApiKey"] == null)
                    {
                        Configuration.AppSettings.Settings.Add("PeopleApiKey", apiKey);
                    }
                    else
                    {
                        Configuration.AppSettings.Settings["PeopleApiKey"].Value = apiKey;
                    }
                }

                // StartDate and EndDate are stored as raw strings with no parsing or validation,
                // so an unparsable date is saved unchanged.
                if (!string.IsNullOrEmpty(sDate))
                {
                    if (Configuration.AppSettings.Settings["StartDate"] == null)
                    {
                        Configuration.AppSettings.Settings.Add("StartDate", sDate);
                    }
                    else
                    {
                        Configuration.AppSettings.Settings["StartDate"].Value = sDate;
                    }
                }

                if (!string.IsNullOrEmpty(eDate))
                {
                    if (Configuration.AppSettings.Settings["EndDate"] == null)
                    {
                        Configuration.AppSettings.Settings.Add("EndDate", eDate);
                    }
                    else
                    {
                        Configuration.AppSettings.Settings["EndDate"].Value = eDate;
                    }
                }

                if (!string.IsNullOrEmpty(authMethod))
                {
                    if (Configuration.AppSettings.Settings["AuthMethod"] == null)
                    {
                        Configuration.AppSettings.Settings.Add("AuthMethod", authMethod);
                    }
                    else
                    {
                        Configuration.AppSettings.Settings["AuthMethod"].Value = authMethod;
                    }
                }

                if (!string.IsNullOrEmpty(tenantId))
                {
                    if (Configuration.AppSettings.Settings["TenantId"] == null)
                    {
                        Configuration.AppSettings.Settings.Add("TenantId", tenantId);
                    }
                    else
                    {
                        Configuration.AppSettings.Settings["TenantId"].Value = tenantId;
                    }
                }

                if (!string.IsNullOrEmpty(clientId))
                {
                    if (Configuration.AppSettings.Settings["ClientId"] == null)
                    {
                        Configuration.AppSettings.Settings.Add("ClientId", clientId);
                    }
                    else
                    {
                        Configuration.AppSettings.Settings["ClientId"].Value = clientId;
                    }
                }

                if (!string.IsNullOrEmpty(clientSecret))
                {
                    if (Configuration.AppSettings.Settings["ClientSecret"] == null)
                    {
                        Configuration.AppSettings.Settings.Add("ClientSecret", clientSecret);
                    }
                    else
                    {
                        Configuration.AppSettings.Settings["ClientSecret"].Value = clientSecret;
                    }
                }

                // Modified mode writes only the entries that were added or changed above.
                Configuration.Save(ConfigurationSaveMode.Modified);

                // Without this refresh, the cached AppSettings would keep returning the old values
                // to GetProperty in this process.
                ConfigurationManager.RefreshSection("appSettings");

                rValue = true;
            }
            catch (Exception ex)
            {
                // If the exception occurs before Save, none of the in-memory changes reach the
                // file, and the caller gets false plus this message.
                OperationStatus = ex.Message;
            }

            return rValue;
        }

        /// <summary>
        /// Reads through the cached ConfigurationManager.AppSettings, so it sees UpdateSetting's
        /// changes only after RefreshSection. A missing key and an empty value both return ""
        /// rather than null, so callers can test with string.IsNullOrEmpty and parse without null
        /// checks.
        /// </summary>
        public static string GetProperty(string key)
        {
            string propertyValue = "";

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings[key]))
            {
                propertyValue = ConfigurationManager.AppSettings[key];
            }

            return propertyValue;
        }
    }

    /// <summary>
    /// Configuration keys
    /// </summary>
    public class ConfigKeys
    {
        /// <summary>
        /// Exchange Server key
        /// </summary>
        public const string Server = "Server";
        /// <summary>
        /// Exchange Admin key
        /// </summary>
        public const string Admin = "Admin";
        /// <summary>
        /// Admin password key
        /// </summary>
        public const string Password = "Password";
        /// <summary>
        /// Exchange service url key
        /// </summary>
        public const string ServiceUrl = "ServiceUrl";
        /// <summary>
        /// Exchange version
        /// </summary>
        public const string ExchangeVersion = "ExchangeVersion";

        /// <summary>
        /// PrisaVel API key
        /// </summary>
        public const string PeopleApiKey = "PeopleApiKey";

        /// <summary>
        /// Neither ConfigManager nor HolidaySyncService references these constants; both spell the
        /// same keys as literals, so renaming a constant does not change the key those methods use.
        /// </summary>
        public const string TimeZone = "TimeZone";

        /// <summary>
        /// Interval is in minutes. The service multiplies it by 60000 and falls back to 5 when it
        /// is missing or not positive.
        /// </summary>
        public const string Interval = "Interval";

        public const string StartDate = "StartDate";
        public const string EndDate = "EndDate";
        public const string DaysInPast  = "DaysInPast";   // “Go back” days.  e.g. Include holidays going back specified number of days
        public const string DaysAhead   = "DaysAhead";    // “Go forward” days.  e.g. Include holidays up to specified number of days in the future.  Useful if creating holidays before they occur.

        /// <summary>
        /// Hours in the range 0-23, read by the service. Each AM or PM pair is reset to its default
        /// (9-13 or 13-17) when its start is negative, its end exceeds 23, or its start is after
        /// its end.
        /// </summary>
        public const string HolidayStartHourAM    = "HolidayStartHourAM";
        public const string HolidayEndHourAM      = "HolidayEndHourAM";
        public const string HolidayStartHourPM    = "HolidayStartHourPM";
        public const string HolidayEndHourPM      = "HolidayEndHourPM";

        /// <summary>
        /// TenantId and ClientId are read as plain text, while ClientSecret is decrypted with the
        /// service's key before use.
        /// </summary>
        public const string AuthMethod = "AuthMethod";
        public const string TenantId = "TenantId";
        public const string ClientId = "ClientId";
        public const string ClientSecret = "ClientSecret";
    }
}
