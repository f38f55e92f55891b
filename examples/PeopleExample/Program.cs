/*
 * Lists People HR employees on the console. The API key and host come either from exactly two
 * arguments, which are then saved, or from the settings SettingsManager kept on an earlier run.
 * With them it builds a PeopleContext, loads every employee through PeopleApi and exits with 1
 * when JsonUtility finds the answer unsuccessful. Each row of the answer's Result becomes an
 * Employee, whose address text goes to PeopleAddress and is printed in six parts.
 */
using System;
using People.Api;
using PeopleCommon;
using PeopleCommon.AppData;
using PeopleCommon.Model;
using PeopleCommon.Utilities;

namespace PeopleExample
{
    /// <summary>
    /// Settings of this example, kept by SettingsManager
    /// </summary>
    public class ExampleSettings : IAppData
    {
        public string AppName => "PeopleExample";
        public string ApiKey { get; set; }
        public string EnvironmentAddress { get; set; }
    }

    /// <summary>
    /// Lists the employees of the People HR API.
    /// Usage: PeopleExample.exe [API_KEY HOST:PORT]; with no arguments the saved settings are used.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var manager = new SettingsManager<ExampleSettings>();
            var settings = manager.Load();
            // Exactly two arguments replace and save both settings; one or three arguments fall
            // through to the saved settings as if none were given.
            if (args.Length == 2)
            {
                settings.ApiKey = args[0];
                settings.EnvironmentAddress = args[1];
                manager.Save(settings);
            }
            else if (!manager.HasExistingSettings)
            {
                Console.WriteLine("Usage: PeopleExample.exe API_KEY HOST:PORT (saved for the next runs)");
                return 1;
            }

            // The initializer overrides the address that PeopleContext reads from appSettings, so
            // the saved address wins.
            var context = new PeopleContext(settings.ApiKey) { EnvironmentAddress = settings.EnvironmentAddress };
            // GetAwaiter().GetResult() blocks Main until the load finishes and rethrows a failure
            // as itself, not wrapped in an AggregateException.
            dynamic result = PeopleApi.LoadEmployeesAsync(context).GetAwaiter().GetResult();
            if (!JsonUtility.IsSuccessfulApiResult(result))
            {
                Console.WriteLine("People HR API error: " + result.Message);
                return 1;
            }

            foreach (var record in result.Result)
            {
                var employee = new Employee(record);
                var address = new PeopleAddress(employee.ContactDetail.Address.FullAddress);
                Console.WriteLine(employee);
                Console.WriteLine($"  {address.Line1} | {address.Line2} | {address.City} | {address.State} | {address.Country} | {address.PostCode}");
            }

            return 0;
        }
    }
}
