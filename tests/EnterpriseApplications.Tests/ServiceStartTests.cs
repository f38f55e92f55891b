/*
 * Launches HolidaySyncService.exe through bash from the test output folder and judges it by the
 * log lines it writes. Each test first records how often its line already appears, then WaitForLog
 * polls until that count changes, so lines from earlier runs are ignored. One test runs the
 * service under mono-service and stops it with SIGTERM. The other opens the /test form on a
 * virtual X display and terminates its whole process group.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>
    /// Starts HolidaySyncService.exe as a user would, with the settings of its own App.config.
    /// </summary>
    [Collection(PeopleApiCollection.Name)]
    public class ServiceStartTests
    {
        /// <summary>
        /// Trimming the trailing slash makes Path.GetDirectoryName return the parent of the output
        /// folder rather than the folder itself.
        /// </summary>
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');

        private static int LogCount(string line)
        {
            // Every occurrence in every matching file counts. Regex.Escape makes the dots in the
            // version match literally.
            return Directory.GetFiles(Path.GetDirectoryName(Bin), "*", SearchOption.AllDirectories)
                .Where(file => file.Contains("HolidayManagerService_"))
                .Sum(file => Regex.Matches(File.ReadAllText(file), Regex.Escape(line)).Count);
        }

        private static void WaitForLog(string line, int before)
        {
            // Polls every 200 ms and fails after 150 tries, about 30 seconds, if the count never
            // moves from before.
            for (var tries = 0; LogCount(line) == before; tries++)
            {
                Assert.True(tries < 150, "not logged: " + line);
                Thread.Sleep(200);
            }
        }

        private static Process Start(string command)
        {
            // The command is wrapped in double quotes for bash -c. Because each command starts
            // with exec, bash is replaced by it, so the returned Process Id is that program's pid.
            return Process.Start(new ProcessStartInfo("bash", "-c \"" + command + "\"") { WorkingDirectory = Bin, UseShellExecute = false });
        }

        [Fact]
        public void MonoServiceStartsTheServiceAndATermStopsIt()
        {
            const string started = "HolidayManagerService 1.0.0.0 started.";
            var before = LogCount(started);
            var lockFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lock");

            // --no-daemon keeps the service in the foreground. The test expects mono-service to
            // write this process's pid into the fresh lock file.
            var service = Start($"exec mono-service --no-daemon -l:{lockFile} HolidaySyncService.exe");
            WaitForLog(started, before);
            Assert.Equal(service.Id.ToString(), File.ReadAllText(lockFile).Trim());

            Process.Start("kill", "-TERM " + service.Id).WaitForExit();
            Assert.True(service.WaitForExit(20000));
        }

        [Fact]
        public void TheTestArgumentOpensTheTestFormThatRunsOnePass()
        {
            const string pass = "Retrieving holiday records...";
            var before = LogCount(pass);

            // setsid makes the process a group leader, so the "-- -pid" below sends TERM to
            // xvfb-run and mono together. The -a option picks a free display.
            var form = Start("exec setsid xvfb-run -a mono HolidaySyncService.exe /test");
            WaitForLog(pass, before);
            // The form must still be open after it has logged one pass.
            Assert.False(form.HasExited);

            Process.Start("kill", "-TERM -- -" + form.Id).WaitForExit();
            Assert.True(form.WaitForExit(20000));
        }
    }
}
