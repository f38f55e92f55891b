/*
 * Writes timestamped lines to a log file chosen by the caller, and Error or Information entries to
 * the Windows event log under the AppName source. The two text writers retry a locked or failing
 * file a bounded number of times, while the blank-line writer and the event log writers try only
 * once. None of the methods lets an exception reach the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace PrisaVel
{
    public class Logger
    {

        private static string sEVLogType = "Application";
        /// <summary>
        /// Public and mutable, so changing it sends all later event log entries to another source,
        /// which is registered in the Application log on first use.
        /// </summary>
        public static string AppName = "HolidayManagerService";
        public static string OperationStatus = "";

        public static void LogToFile(string sText, string sFilePath)
        {
            int iNumOfAttempts = 0;
            try
            {
                while (true)
                {
                    try
                    {
                        using (StreamWriter sw = File.AppendText(sFilePath))
                        {
                            sw.WriteLine("[" + DateTime.Now.ToString() + "]  " + sText);
                            sw.Flush();
                        }
                        break;
                    }
                    catch
                    {
                        // Attempts are counted from zero, and only a failure seen after the count
                        // passes 10 stops the loop, so a line gets 12 tries with 11 pauses of 20
                        // ms (about 220 ms) before it is dropped without any event log entry.
                        if (iNumOfAttempts > 10)
                            break;
                        Thread.Sleep(20); iNumOfAttempts++;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogToEventViewer("Exception in LogToFile. " + ex.Message);
            }
        }

        public static void LogSuccessToFile(string sText, string sFilePath)
        {
            int iNumOfAttempts = 0;
            try
            {
                while (true)
                {
                    try
                    {
                        using (StreamWriter sw = File.AppendText(sFilePath))
                        {
                            // Uses the same retry rule as LogToFile; only the [Success] tag after
                            // the timestamp differs.
                            sw.WriteLine("[" + DateTime.Now.ToString() + "]  [Success] " + sText);
                            sw.Flush();
                        }
                        break;
                    }
                    catch
                    {
                        if (iNumOfAttempts > 10)
                            break;
                        Thread.Sleep(20); iNumOfAttempts++;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogToEventViewer("Exception in LogToFile. " + ex.Message);
            }
        }

        public static void LogEmptyLineToFile(string sFilePath)
        {
            try
            {
                using (StreamWriter sw = File.AppendText(sFilePath))
                {
                    // WriteLine adds its own line break after Environment.NewLine, so two empty
                    // lines follow the previous entry.
                    sw.WriteLine(Environment.NewLine);
                    sw.Flush();
                }
            }
            catch (Exception ex) { }
        }

        public static void LogToEventViewer(string sText)
        {
            using (EventLog eventLog = new EventLog())
            {
                try
                {
                    // Registering a missing source needs the rights to create it; if that or the
                    // write fails, the entry is silently not written.
                    if (!EventLog.SourceExists(AppName))
                        EventLog.CreateEventSource(AppName, sEVLogType);
                    eventLog.Source = AppName;
                    eventLog.EnableRaisingEvents = true;
                    eventLog.WriteEntry(sText, EventLogEntryType.Error);
                }
                catch (Exception ex)
                {
                }
            }
        }

        public static void LogInfoToEventViewer(string sText)
        {
            using (EventLog eventLog = new EventLog())
            {
                try
                {
                    if (!EventLog.SourceExists(AppName))
                        EventLog.CreateEventSource(AppName, sEVLogType);
                    eventLog.Source = AppName;
                    eventLog.EnableRaisingEvents = true;
                    eventLog.WriteEntry(sText, EventLogEntryType.Information);
                }
                catch (Exception ex)
                {
                }
            }
        }
    }
}
