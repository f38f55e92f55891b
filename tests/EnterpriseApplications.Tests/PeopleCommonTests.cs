/*
 * Tests for the People API helpers and for settings storage. They cover building the JSON command
 * text, reading an API result, splitting one address string into fields, and saving and loading
 * settings in a fresh temporary folder. Sample is the payload type for results, and Settings is
 * the IAppData type that the manager stores. Each test builds its own inputs, so no test depends
 * on another.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using People.Api;
using PeopleCommon.AppData;
using PeopleCommon.Model;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class PeopleCommonTests
    {
        /// <summary>
        /// Payload type for ApiResult; both properties are checked after the result is parsed.
        /// </summary>
        public class Sample
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// Gives a fixed AppName plus the ApiKey that the save-and-load test round-trips.
        /// </summary>
        public class Settings : IAppData
        {
            public string AppName => "EnterpriseApplicationsTests";
            public string ApiKey { get; set; }
        }

        [Fact]
        public void ApiCommandTextEscapesValuesAndKeepsTheLastOfARepeatedKey()
        {
            // "Action" and "action" differ only in case. The expected count of three (APIKey,
            // Action, QueryName) shows they merge into one key, and the later "Set" wins.
            // QueryName holds quotes and a backslash, so parsing the text back proves they were
            // escaped.
            var text = new ApiBuilder("key").With("Action", "Get").With("QueryName", "a \"b\"\\c").With("action", "Set").ApiCommandText;

            var json = JObject.Parse(text);
            // APIKey comes from the builder's constructor argument, not from a With call.
            Assert.Equal("key", (string)json["APIKey"]);
            Assert.Equal("Set", (string)json["Action"]);
            Assert.Equal("a \"b\"\\c", (string)json["QueryName"]);
            Assert.Equal(3, json.Count);
        }

        [Fact]
        public void ApiResultParsesDataOnSuccessOnly()
        {
            var ok = ApiResultMock.ApiResultFrom(new Sample { Name = "x", Count = 3 });
            Assert.True(ok.Successful);
            Assert.Equal("x", ok.Data.Name);
            Assert.Equal(3, ok.Data.Count);

            // The failed result is read straight from JSON whose Result is null. Data must still
            // be a non-null object, because reading its Name below would throw otherwise.
            var failed = new ApiResult<Sample>(JObject.Parse("{isError: true, Status: 10, Message: 'No records', Result: null}"));
            Assert.True(failed.IsError);
            Assert.True(failed.NoRecordFound);
            Assert.Equal("No records", failed.Message);
            Assert.Null(failed.Data.Name);
        }

        [Fact]
        public void PeopleAddressSplitsTheLinesAndAOnePartAddressIsAPostCode()
        {
            // Lines split on CRLF, LF and "<br>", and the comma in the third line splits too. So
            // City is "London" and State keeps its leading space.
            var address = new PeopleAddress("1 High Street\r\nFlat 2<br>London, Greater London\nUnited Kingdom\nSW1A 1AA");
            Assert.Equal(new[] { "1 High Street", "Flat 2", "London", " Greater London", "United Kingdom", "SW1A 1AA" },
                new[] { address.Line1, address.Line2, address.City, address.State, address.Country, address.PostCode });

            // With two parts, the first is Line1 and the last is PostCode; the fields between stay
            // empty.
            var twoParts = new PeopleAddress("1 High Street\nSW1A 1AA");
            Assert.Equal(new[] { "1 High Street", "", "", "SW1A 1AA" }, new[] { twoParts.Line1, twoParts.Line2, twoParts.Country, twoParts.PostCode });
            // With eight comma parts, the fifth to seventh parts are joined back with commas into
            // Country.
            Assert.Equal("Greater London,England,UK", new PeopleAddress("1 High St,Flat 2,Soho,London,Greater London,England,UK,W1D 3QU").Country);

            // A single part fills PostCode and leaves Line1 empty.
            var postCodeOnly = new PeopleAddress("LS1 4AP");
            Assert.Equal("LS1 4AP", postCodeOnly.PostCode);
            Assert.Equal("", postCodeOnly.Line1);
        }

        [Fact]
        public void SettingsManagerSavesAndLoadsAndReportsABrokenFile()
        {
            // A unique folder keeps runs from sharing a settings file; it is removed at the end.
            var folder = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid());
            var manager = new SettingsManager<Settings>(folder);

            // With no file yet, Load returns default settings and HasExistingSettings stays false.
            var fresh = manager.Load();
            Assert.False(manager.HasExistingSettings);
            Assert.Null(fresh.ApiKey);

            Assert.True(manager.Save(new Settings { ApiKey = "abc" }));
            // A second manager on the same folder proves the key was written to disk, not only
            // held in memory.
            var reloaded = new SettingsManager<Settings>(folder);
            Assert.Equal("abc", reloaded.Load().ApiKey);
            Assert.True(reloaded.HasExistingSettings);

            // Truncated XML in the manager's SettingsFile makes LoadWithExceptions return settings
            // with a null ApiKey and put a "Failed to load" message into error.
            File.WriteAllText(Path.Combine(folder, manager.SettingsFile), "<Settings><ApiKey>");
            var error = "";
            Assert.Null(manager.LoadWithExceptions(ref error).ApiKey);
            Assert.Contains("Failed to load", error);
            Directory.Delete(folder, true);
        }
    }
}
