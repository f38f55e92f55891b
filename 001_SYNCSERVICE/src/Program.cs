/*
 * Entry point that runs the holiday sync as a Windows service, or, with the /test argument, opens
 * a test form that runs one sync in the foreground. The service path holds a named mutex while the
 * service runs, so a second copy exits at once.
 */
namespace PrisaVel
{
    using System.ServiceProcess;

    using System.Threading;

    using System.Diagnostics;

    internal static class Program
    {
        // Guards against multiple instances of the service running simultaneously
        private static Mutex _singleInstanceMutex;
        /// <summary>
        /// The Global\ prefix makes the name visible across all sessions.
        /// </summary>
        private const string MutexName = @"Global\PrisaVel_HolidaySyncService";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "/test")
                LaunchTestForm();
            else
                LaunchService();
        }

        private static void LaunchService()
        {
            // Requests initial ownership. isNewInstance is false when the mutex already existed;
            // this process then does not own it, so it returns before the try and never releases
            // it.
            _singleInstanceMutex = new Mutex(true, MutexName, out bool isNewInstance);
            if (!isNewInstance)
            {
                _singleInstanceMutex.Dispose();
                EventLog.WriteEntry("Application",
                    "HolidaySyncService is already running. Exiting duplicate instance.",
                    EventLogEntryType.Warning);
                return;
            }

            try
            {
                var servicesToRun = new ServiceBase[]
                    {
                    new HolidaySyncService()
                    };

                // Blocks until the service stops. The finally block then releases the mutex on
                // this same thread, which Mutex requires.
                ServiceBase.Run(servicesToRun);
            }
            finally
            {
                _singleInstanceMutex.ReleaseMutex();
                _singleInstanceMutex.Dispose();
            }
        }


        private static void LaunchTestForm()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            System.Windows.Forms.Application.Run(new TestForm());
        }
    }
}
