/*
 * Collects static helpers for the service: the assembly version, a one-line exception summary, an
 * hourly log file path whose folder and file are created on demand, and error entries in the
 * Windows Application event log. Failures while preparing the log file are themselves reported to
 * that event log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace PrisaVel
{
    class Helper
    {
        public static string Version
        {
            // Reads the version from the metadata of the assembly that contains this class and
            // formats it as dot-separated numbers.
            get { return typeof(Helper).Assembly.GetName().Version.ToString(); }
        }

        public static string OperationStatus = "";

        //FormatExceptionDetails
        public static string FormatExceptionDetails(Exception e)
        {
            string sRes = "";
            try
            {
                // Only the outer message and the first inner message are kept, so deeper inner
                // exceptions and stack traces are dropped, and a null argument yields an empty
                // string.
                sRes = "Exception occured: " + e.Message;
                if (e.InnerException != null)
                    sRes += ". IE: " + e.InnerException.Message;
            }
            catch (Exception ex) { }
            return sRes;
        }
      


        public static string GetLogFileName()
        {
            //check destination file, create once per hour
            string sLogFile = string.Empty;
            string sLogName = string.Empty;
            string sLogsFolder = string.Empty;
            // The name carries day, month, two-digit year and hour, so a new file starts each
            // hour; for example, at 14:05 the name ends in .14.log.
            string sLogDate = string.Format("{0:dd.MM.yy.HH}", DateTime.Now);
            try
            {
                sLogName = "HolidayManagerService_" + sLogDate + ".log";
                sLogsFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Logs";
                sLogFile = sLogsFolder + "\\" + sLogName;
                if (!Directory.Exists(sLogsFolder))
                    Directory.CreateDirectory(sLogsFolder);
                if (!File.Exists(sLogFile))
                    File.CreateText(sLogFile).Close();
            }
            catch (Exception ex)
            {
                Helper.LogToEventViewer("Exception in GetLogFileName. " + ex.Message);
            }

            return sLogFile;
        }

        public static void LogToEventViewer(string sText)
        {
            using (EventLog eventLog = new EventLog())
            {
                try
                {
                    if (!EventLog.SourceExists("HolidayManagerService"))
                        EventLog.CreateEventSource("HolidayManagerService", "Application");
                    eventLog.Source = "HolidayManagerService";
                    eventLog.EnableRaisingEvents = true;
                    eventLog.WriteEntry(sText, EventLogEntryType.Error);
                }
                catch (Exception ex)
                {
                }
            }
        }
    }
}
