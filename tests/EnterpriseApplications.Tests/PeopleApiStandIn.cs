using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>
    /// Starts the People HR API stand-in through its start script, at the EnvironmentAddress of App.config,
    /// with a data file that the tests write.
    /// </summary>
    public sealed class PeopleApiStandIn : IDisposable
    {
        public const string ApiKey = "test-api-key";

        /// <summary>
        /// Walks up from the test binaries' folder until a folder holding stubs is found.
        /// </summary>
        public static readonly string RepoRoot = FindRepoRoot();

        private readonly Process _server;
        private readonly string _dataFile = Path.Combine(Path.GetTempPath(), "people-api-tests-" + Guid.NewGuid() + ".json");

        public PeopleApiStandIn()
        {
            // The file exists with a valid key before the server starts, so the server's first
            // request already finds data.
            Write(new { ApiKeys = new[] { ApiKey } });
            // The port is the text after the colon, e.g. "localhost:8443" gives 8443.
            var port = int.Parse(ConfigurationManager.AppSettings["EnvironmentAddress"].Split(':')[1]);
            _server = Process.Start(new ProcessStartInfo("bash", $"\"{Path.Combine(RepoRoot, "stubs", "people-api", "start.sh")}\" \"{_dataFile}\" {port}")
            {
                UseShellExecute = false
            });

            // The connection is retried every 200 ms. Once tries reaches 100 (about 20 seconds),
            // the filter no longer catches the error and the constructor throws.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) break;
                }
                catch (SocketException) when (tries < 100)
                {
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// Replaces the stand-in's data: ApiKeys, Queries (rows by query name) and Employees.
        /// </summary>
        public void Write(object data)
        {
            File.WriteAllText(_dataFile, JsonConvert.SerializeObject(data));
        }

        public void Dispose()
        {
            if (!_server.HasExited) _server.Kill();
            File.Delete(_dataFile);
        }

        private static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    /// <summary>
    /// Every class in this collection shares one server, and xUnit runs them one after another,
    /// never in parallel.
    /// </summary>
    [CollectionDefinition(Name)]
    public class PeopleApiCollection : ICollectionFixture<PeopleApiStandIn>
    {
        public const string Name = "People HR API stand-in";
    }
}
