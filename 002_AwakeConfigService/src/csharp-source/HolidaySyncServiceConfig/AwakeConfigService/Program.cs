/*
 * Prints or changes the settings in the config file named by the first argument. Given only that
 * path, it prints each key in Keys as Key=Value. Given Key=Value arguments too, it checks them all
 * against Keys, encrypts the values of EncryptedKeys with PassKey, and passes all fourteen values
 * to UpdateSetting in one call. The exit code is 0 on success, 1 when UpdateSetting reports
 * failure and 2 for bad arguments.
 */
using System;
using System.Collections.Generic;
using PeopleCommon.Security;

namespace ManageHoliday
{
    /// <summary>
    /// Reads and writes the settings of HolidaySyncService in its .exe.config.
    /// Usage: HolidaySyncServiceConfig.exe CONFIG_FILE [Key=Value ...]
    /// </summary>
    internal static class Program
    {
        // The pass key with which HolidaySyncService decrypts Password, PeopleApiKey and ClientSecret
        private const string PassKey = "<PASS_KEY>";

        // The settings that ConfigManager.UpdateSetting writes
        private static readonly string[] Keys =
        {
            ConfigKeys.Server, ConfigKeys.Admin, ConfigKeys.Password, ConfigKeys.ServiceUrl, ConfigKeys.ExchangeVersion,
            ConfigKeys.PeopleApiKey, ConfigKeys.TimeZone, ConfigKeys.Interval, ConfigKeys.DaysInPast, ConfigKeys.DaysAhead,
            ConfigKeys.AuthMethod, ConfigKeys.TenantId, ConfigKeys.ClientId, ConfigKeys.ClientSecret
        };

        private static readonly string[] EncryptedKeys = { ConfigKeys.Password, ConfigKeys.PeopleApiKey, ConfigKeys.ClientSecret };

        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: HolidaySyncServiceConfig.exe CONFIG_FILE [Key=Value ...]");
                return 2;
            }

            var manager = new ConfigManager(args[0]);
            // With the path alone, the current values are listed in Keys order as GetProperty
            // returns them; nothing here decrypts the encrypted ones.
            if (args.Length == 1)
            {
                foreach (var key in Keys)
                    Console.WriteLine(key + "=" + manager.GetProperty(key));
                return 0;
            }

            var values = new Dictionary<string, string>();
            for (var i = 1; i < args.Length; i++)
            {
                // The argument is split at the first '=', so "Password=a=b" gives key Password and
                // value "a=b". An argument without '=', or with a key outside Keys, ends the run
                // with exit 2 before UpdateSetting is called.
                var split = args[i].IndexOf('=');
                var key = split < 0 ? args[i] : args[i].Substring(0, split);
                if (split < 0 || Array.IndexOf(Keys, key) < 0)
                {
                    Console.Error.WriteLine("Not a setting that can be written: " + args[i]);
                    return 2;
                }

                var value = args[i].Substring(split + 1);
                // A key given twice keeps its last value, and an empty secret stays "" because
                // Encrypt returns "" for empty text.
                values[key] = Array.IndexOf(EncryptedKeys, key) < 0 ? value : CryptoEngine.Encrypt(value, PassKey);
            }

            // Keys not given on the command line reach UpdateSetting as null.
            string Value(string key) => values.TryGetValue(key, out var value) ? value : null;

            if (!manager.UpdateSetting(Value(ConfigKeys.Server), Value(ConfigKeys.Admin), Value(ConfigKeys.Password),
                Value(ConfigKeys.ServiceUrl), Value(ConfigKeys.ExchangeVersion), Value(ConfigKeys.PeopleApiKey),
                Value(ConfigKeys.TimeZone), Value(ConfigKeys.Interval), Value(ConfigKeys.DaysInPast), Value(ConfigKeys.DaysAhead),
                Value(ConfigKeys.AuthMethod), Value(ConfigKeys.ClientId), Value(ConfigKeys.TenantId), Value(ConfigKeys.ClientSecret)))
            {
                Console.Error.WriteLine("Failed to update the settings: " + manager.OperationStatus);
                return 1;
            }

            return 0;
        }
    }
}
