/*
 * Tests HolidaySyncServiceConfig.exe by running it under mono against a temporary copy of the
 * service's App.config, then reading the copy back through ConfigurationManager. Each test gets
 * its own copy, which Dispose deletes. One test writes key=value pairs and checks plain values,
 * the truncated interval and the secrets, decrypting the secrets with the service's own key. The
 * other test checks that rejected arguments leave the file byte for byte as it was.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using PeopleCommon.Security;
using PrisaVel;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>
    /// Runs HolidaySyncServiceConfig.exe on a copy of the service's App.config.
    /// </summary>
    public class ConfigToolTests : IDisposable
    {
        /// <summary>
        /// A new GUID name per test instance keeps every test on its own untouched copy.
        /// </summary>
        private readonly string _config = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");

        public ConfigToolTests()
        {
            File.Copy(Path.Combine(PeopleApiStandIn.RepoRoot, "001_SYNCSERVICE", "src", "App.config"), _config);
        }

        public void Dispose()
        {
            File.Delete(_config);
        }

        /// <summary>
        /// The config path goes first and the key=value pairs after it. All output is read before
        /// WaitForExit, so a full output pipe cannot stall the child.
        /// </summary>
        private int Run(string arguments, out string output)
        {
            var tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HolidaySyncServiceConfig.exe");
            using (var process = Process.Start(new ProcessStartInfo("mono", $"\"{tool}\" \"{_config}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            }))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// The copy is reopened on every call, so each read sees what the tool last wrote; a key
        /// that is not there gives null.
        /// </summary>
        private string Setting(string key)
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = _config };
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings[key]?.Value;
        }

        [Fact]
        public void SettingsLandUnderTheirKeysWithTheSecretsEncryptedForTheService()
        {
            // The service's private static key is taken by reflection, so decrypting below proves
            // the tool encrypts with the same key the service uses.
            var passKey = (string)typeof(HolidaySyncService).GetField("PassKey", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

            Assert.Equal(0, Run("Admin=admin@example.com Password=pa55 PeopleApiKey=key-1 ClientSecret=cs-1 Interval=7.5 " +
                "DaysInPast=3 DaysAhead=40 TimeZone=Europe/Paris ServiceUrl=file:///var/tmp/other.json ClientId=client TenantId=tenant", out _));

            // Interval=7.5 must come back as 7, not 7.5.
            Assert.Equal(new[] { "admin@example.com", "7", "3", "40", "Europe/Paris", "file:///var/tmp/other.json", "client", "tenant" },
                new[] { "Admin", "Interval", "DaysInPast", "DaysAhead", "TimeZone", "ServiceUrl", "ClientId", "TenantId" }.Select(Setting));
            Assert.Equal(new[] { "pa55", "key-1", "cs-1" },
                new[] { "Password", "PeopleApiKey", "ClientSecret" }.Select(key => CryptoEngine.Decrypt(Setting(key), passKey)));
            Assert.NotEqual("pa55", Setting("Password"));
            // Keys not named in the arguments keep the values of the copied App.config.
            Assert.Equal("9", Setting("HolidayStartHourAM"));
            Assert.Equal("localhost:8443", Setting("EnvironmentAddress"));

            // With no pairs the tool succeeds and prints each setting as key=value on its own
            // line.
            Assert.Equal(0, Run("", out var listing));
            Assert.Contains("Interval=7" + Environment.NewLine, listing);
            Assert.Contains("Admin=admin@example.com", listing);
        }

        [Fact]
        public void AnUnknownKeyWritesNothingAndFails()
        {
            var before = File.ReadAllText(_config);

            // The second run passes a bare key with no "=". Both runs must fail before anything is
            // written.
            Assert.NotEqual(0, Run("Admin=admin@example.com HolidayStartHourAM=7", out _));
            Assert.NotEqual(0, Run("Admin", out _));

            Assert.Equal(before, File.ReadAllText(_config));
        }
    }
}
