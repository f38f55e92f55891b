/*
 * Runs as a Windows service that periodically pulls holiday and other-event records through
 * DataProvider and mirrors them as appointments in Exchange mailboxes via an EWS manager. OnStart
 * loads settings into the shared ExchangeConfiguration and arms a one-shot timer. Each tick calls
 * ProcessData, which reloads settings, fetches records, and runs SyncHolidays and then
 * SyncOtherEvents; the timer is re-armed afterwards. Each sync pass creates missing appointments
 * under a fixed subject, then deletes appointments with that subject in the search window that no
 * longer have a matching record. Errors are logged to the file log or the Windows event log
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using PrisaVel.BLL;
using PrisaVel.Model;
using PrisaVel.Utils;
using PeopleCommon.Utilities;
using PeopleCommon.Security;

namespace PrisaVel
{
    public class HolidaySyncService : ServiceBase
    {
        #region Properties
        /// <summary>
        /// One instance lives for the whole service. LoadConfigurations refills it on every run,
        /// and both sync passes and InitEwsManager read from it. Because it persists, a setting
        /// later removed from the config keeps its previously loaded value.
        /// </summary>
        private readonly ExchangeConfiguration configuration = new ExchangeConfiguration();

        /// <summary>
        /// Minutes between runs. It stays 5 when Interval is missing or not positive.
        /// </summary>
        private int serviceInterval = 5;
        /// <summary>
        /// Volatile, so a value written on one timer thread-pool thread is seen by a later tick on
        /// another thread.
        /// </summary>
        private volatile bool _isProcessing;

        /// <summary>
        /// These subjects serve both to search and create appointments and to choose which
        /// appointments may be deleted. Appointments created under an earlier subject are never
        /// matched or cleaned up after a change.
        /// </summary>
        private const string HolidaySubject = "Holiday-PrisaVel sync";
        private const string OtherEventSubject = "OtherEvents-PrisaVel sync";

        /// <summary>
        /// Milliseconds in a minute; the timer interval is this times serviceInterval.
        /// </summary>
        private const int OneMinute = 60000;

        /// <summary>
        /// Empty until LoadConfigurations asks Helper for the dated log file name.
        /// </summary>
        private string logFilePath = "";

        private const string EventLogType = "Application";

        public const string ServiceNameShort = "HolidayManagerService";

        /// <summary>
        /// Key passed to CryptoEngine.Decrypt for the API key, password and client secret. Those
        /// settings must have been encrypted with the same key to be recovered.
        /// </summary>
        private const string PassKey = "<PASS_KEY>";

        private EventLog eventLog;

        private System.Timers.Timer scheduleTimer;

        private System.ComponentModel.IContainer components;

        #endregion

        #region Constructors - Destructor
        /// <summary>
        /// Only builds the event log and timer; nothing is loaded or scheduled until OnStart.
        /// </summary>
        public HolidaySyncService()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Service Initialization

        // Finalize and Dispose method are prepared for any resource cleanup 
        // that is required. Components used should be disposed appropriately.
        ~HolidaySyncService()
        {
            try
            {
                if (eventLog != null)
                {
                    this.eventLog.Close();
                    this.eventLog.Dispose();
                }

                if (scheduleTimer != null)
                {
                    scheduleTimer.Close();
                    scheduleTimer.Dispose();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Releases only the components container. The event log and the timer are not added to it;
        /// the finalizer closes them instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        // In here we are utilizing windows event log for logging
        // purposes.
        private void InitializeComponent()
        {
            try
            {
                this.components = new System.ComponentModel.Container();

                //Initialize the event log object for writing exceptions
                this.eventLog = new EventLog();
                ((System.ComponentModel.ISupportInitialize)(this.eventLog)).BeginInit();

                this.eventLog.Source = ServiceNameShort;

                //Set EventLog 
                this.eventLog.Log = EventLogType;
                this.ServiceName = ServiceNameShort;
                this.CanShutdown = true;

                ((System.ComponentModel.ISupportInitialize)(this.eventLog)).EndInit();

                //Initialize schedule timer
                this.scheduleTimer = new System.Timers.Timer();
            }
            catch (Exception ex)
            {
                LogEventError(eventLog, "Error occured in InitializeComponent. " + ex.Message);
            }
        }
        #endregion

        #region OnStart/OnStop Actions
        // This method serves handles OS start event.
        protected override void OnStart(string[] args)
        {
            // Returns as soon as the timer is armed. The first sync runs a minute later on a timer
            // thread, so service start never waits for Exchange.
            this.SetupMainTimer();
        }

        /// <summary>
        /// Load service configurations into configuration class instance.
        /// </summary>
        public bool LoadConfigurations()
        {
            // Becomes true only when every step below finishes without an exception. Callers skip
            // the run on false.
            var isLoaded = false;

            try
            {
                //Get the complete path to the client logger, with date appended.
                this.logFilePath = Helper.GetLogFileName();
                // Helper returns an empty path on failure. The reason goes to the event log, and
                // loading carries on.
                if (string.Empty == this.logFilePath)
                {
                    LogEventError(eventLog, "Could not intialize log file. " + Helper.OperationStatus);
                }

                //Get the process interval.
                this.serviceInterval = TypeConversions.ToInt(ConfigManager.GetProperty("Interval"));
                // Covers a missing, unparsable or non-positive Interval. For example, "0" or "-3"
                // both become a 5-minute interval.
                if (this.serviceInterval <= 0)
                {
                    this.serviceInterval = 5;
                }

                this.configuration.Admin = ConfigManager.GetProperty("Admin");

                // The API key and password are stored encrypted and decrypted here with PassKey. A
                // value that fails to decrypt throws into the outer catch, and the whole load
                // fails.
                this.configuration.ApiKey = CryptoEngine.Decrypt(ConfigManager.GetProperty("PeopleApiKey"), PassKey);
                this.configuration.Password = CryptoEngine.Decrypt(ConfigManager.GetProperty("Password"), PassKey);

                this.configuration.Server = ConfigManager.GetProperty("Server");

                this.configuration.ExchangeVersion = ConfigManager.GetProperty("ExchangeVersion");
                // Defaults to "2010" when ExchangeVersion is not set.
                if (string.IsNullOrEmpty(this.configuration.ExchangeVersion))
                {
                    this.configuration.ExchangeVersion = "2010";
                }

                if (!string.IsNullOrEmpty(this.configuration.Server))
                {
                    this.configuration.ServiceUrl = "https://" + this.configuration.Server + "/EWS/Exchange.asmx";
                }
                else
                {
                    this.configuration.ServiceUrl = ConfigManager.GetProperty("ServiceUrl");
                }

                this.configuration.TimeZone = ConfigManager.GetProperty("TimeZone");
                // An unknown time zone id throws, which is caught and replaced by GMT Standard
                // Time. The same zone is used when TimeZone is empty.
                if (!string.IsNullOrEmpty(this.configuration.TimeZone))
                {
                    try
                    {
                        this.configuration.TimezoneInfo =
                            TimeZoneInfo.FindSystemTimeZoneById(this.configuration.TimeZone);
                    }
                    catch (Exception)
                    {
                        this.configuration.TimezoneInfo = TimeZoneInfo.FindSystemTimeZoneById("GMT Standard Time");
                    }
                }
                else
                {
                    this.configuration.TimezoneInfo = TimeZoneInfo.FindSystemTimeZoneById("GMT Standard Time");
                }

                // Auth method configuration
                this.configuration.AuthMethod = ConfigManager.GetProperty("AuthMethod");
                this.configuration.TenantId = ConfigManager.GetProperty("TenantId");
                this.configuration.ClientId = ConfigManager.GetProperty("ClientId");
                // Only ClientSecret is decrypted; TenantId and ClientId are used as stored.
                this.configuration.ClientSecret = CryptoEngine.Decrypt(ConfigManager.GetProperty("ClientSecret"), PassKey);

                // Get holiday search period from configuration
                string daysInPast = ConfigManager.GetProperty("DaysInPast");
                string daysAhead = ConfigManager.GetProperty("DaysAhead");
                // tmpInt is declared in this condition and reused by the later parses. A missing
                // or unparsable value leaves the current search period unchanged.
                if (!string.IsNullOrEmpty(daysInPast) && int.TryParse(daysInPast, out int tmpInt))
                {
                    this.configuration.DaysInPastToSearch = tmpInt;
                }

                if (!string.IsNullOrEmpty(daysAhead) && int.TryParse(daysAhead, out tmpInt))
                {
                    this.configuration.DaysAheadToSearch = tmpInt;
                }

                // Holiday hours
                string morningStarts = ConfigManager.GetProperty("HolidayStartHourAM");
                string morningEnds   = ConfigManager.GetProperty("HolidayEndHourAM");
                string afternoonStarts = ConfigManager.GetProperty("HolidayStartHourPM");
                string afternoonEnds   = ConfigManager.GetProperty("HolidayEndHourPM");
                if (!string.IsNullOrEmpty(morningStarts) && int.TryParse(morningStarts, out tmpInt))
                    this.configuration.HolidayStartHourAM = tmpInt;
                if (!string.IsNullOrEmpty(morningEnds) && int.TryParse(morningEnds, out tmpInt))
                    this.configuration.HolidayEndHourAM = tmpInt;
                if (!string.IsNullOrEmpty(afternoonStarts) && int.TryParse(afternoonStarts, out tmpInt))
                    this.configuration.HolidayStartHourPM = tmpInt;
                if (!string.IsNullOrEmpty(afternoonEnds) && int.TryParse(afternoonEnds, out tmpInt))
                    this.configuration.HolidayEndHourPM = tmpInt;

                // fallback to defaults if something’s off
                if (this.configuration.HolidayStartHourAM < 0 || this.configuration.HolidayEndHourAM > 23 || this.configuration.HolidayStartHourAM > this.configuration.HolidayEndHourAM)
                {
                    this.configuration.HolidayStartHourAM = 9;
                    this.configuration.HolidayEndHourAM = 13;
                }
                // The same check for the PM pair. An end of 24 exceeds 23, so the pair resets to
                // 13-17.
                if (this.configuration.HolidayStartHourPM < 0 || this.configuration.HolidayEndHourPM > 23 || this.configuration.HolidayStartHourPM > this.configuration.HolidayEndHourPM)
                {
                    this.configuration.HolidayStartHourPM = 13;
                    this.configuration.HolidayEndHourPM = 17;
                }

                isLoaded = true;
            }
            catch (Exception ex)
            {
                LogEventError(eventLog, "Exception occured while reading configuration. " + ex.Message);
                Logger.LogToFile("Exception occured while reading configuration. " + ex.Message, logFilePath);
            }

            return isLoaded;
        }

        /// <summary>
        /// Main timer in the service. Sets up the first scheduled sync.
        /// </summary>
        private void SetupMainTimer()
        {
            try
            {

                // On a load failure the timer is never started, so the service stays running but
                // performs no sync until it is restarted.
                if (!LoadConfigurations())
                {
                    return;
                }

                LogEvent(eventLog, ServiceNameShort + " " + Helper.Version + " started.");
                Logger.LogToFile(ServiceNameShort + " " + Helper.Version + " started.", logFilePath);

                // One-shot timer, so ticks cannot overlap. The next run is scheduled in
                // ProcessSchedule's finally, so the interval counts from the end of the previous
                // run.
                scheduleTimer.AutoReset = false;
                scheduleTimer.Interval = OneMinute;

                // Hook up the event handler for the Elapsed event
                this.scheduleTimer.Elapsed += new ElapsedEventHandler(ProcessSchedule);

                // The first tick fires one minute after start. Later ticks use serviceInterval.
                this.scheduleTimer.Enabled = true;
                this.scheduleTimer.Start();

            }
            catch (Exception ex)
            {
                LogEventError(eventLog, "Exception occured in Initialize(). " + ex.Message);
                Logger.LogToFile("Exception occured in Initialize(). " + ex.Message, logFilePath);
            }
        }

        /// <summary>
        /// Fires on the timer evernt.  Do the process according to the configuration.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProcessSchedule(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Stops the one-shot timer while the run is in progress.
                scheduleTimer.Enabled = false;
                scheduleTimer.Stop();

                // skip this tick if previous run is still going
                if (_isProcessing)
                {
                    Logger.LogToFile("Skipping schedule — previous sync is still running.", logFilePath);
                    return;
                }

                _isProcessing = true;

                Logger.LogToFile("Processing Schedule (timer disabled)...", logFilePath);
                // Uses the API key from the last successful load.
                ProcessData(this.configuration.ApiKey);
            }
            catch (Exception ex)
            {
                LogEventError(this.eventLog, "Exception occurred in ProcessSchedule(): " + ex);
                Logger.LogToFile("Exception occured in ProcessSchedule(). " + ex, logFilePath);
            }
            finally
            {
                // Runs after success, an exception or the early return, so the timer is always
                // re-armed. With serviceInterval 5 the next interval is 60000 * 5 = 300000 ms.
                _isProcessing = false;

                Logger.LogToFile("Processing schedule completed, will restart in " + serviceInterval + " minutes (timer enabled)", logFilePath);
                Logger.LogToFile("***********************************************", logFilePath);

                //restart timer
                this.scheduleTimer.Interval = OneMinute * this.serviceInterval;
                this.scheduleTimer.Enabled = true;
                this.scheduleTimer.Start();
            }
        }

        /// <summary>
        /// Handle the service stop event.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                // Stops only future ticks; a sync already running is not interrupted.
                this.scheduleTimer.Stop();
            }
            catch (Exception ex)
            {
                LogEventError(eventLog, ex.Message);
            }
        }
        #endregion

        #region ProcessData
        /// <summary>
        /// Sync holidays and other events from PrisaVel to the Exchange mailboxes.
        /// </summary>
        public void ProcessData(string apiKey)
        {
            // Runs one complete pass. It is called from the timer and directly by TestForm.
            LogEvent(eventLog, ServiceNameShort + " processing schedule.");

            Logger.LogToFile($"CurrentCulture is {System.Globalization.CultureInfo.CurrentCulture.Name}, Date format is {DateTime.Now}", logFilePath);

            Logger.LogToFile(ServiceNameShort + " processing schedule (holidays + other events)", logFilePath);
            Logger.LogToFile(ServiceNameShort + " " + Helper.Version + " started.", logFilePath);

            // Reloading on every run lets config edits take effect without restarting the service.
            if (!LoadConfigurations())
            {
                return;
            }

            // Holidays are synced before other events. Each pass has its own try/catch, so a
            // failure in one does not stop the other.
            var provider = new DataProvider(logFilePath);
            provider.FetchData(apiKey);

            SyncHolidays(provider);

            SyncOtherEvents(provider);
        }

        /// <summary>
        /// Mirrors the provider's other events into Exchange under OtherEventSubject, using the
        /// same create-then-delete pattern as SyncHolidays.
        /// </summary>
        private void SyncOtherEvents(DataProvider provider)
        {
            try
            {
                var events = provider.FilterOtherEventsByPeriod();
                Logger.LogSuccessToFile(" *** Filtered and processing " + events.Count.ToString() + " other event records...", logFilePath);

                // With no events in the period, the method returns before the delete step, so
                // existing Exchange appointments are left in place.
                if (events.Count <= 0) return;

                int newOtherEventCounter = 0;

                // Mailboxes are stored lowercased, so addresses differing only in case are cleaned
                // once.
                var processedMailboxes = new List<string>();

                // 1) Prepare/enrich records (treat Other Events same as holidays)
                foreach (var ev in events)
                {
                    // Merges the time of day into each date, changing the record objects in place.
                    // The delete step later compares these merged values.
                    ev.StartDate = ev.StartDate.Add(ev.StartTime);
                    ev.EndDate = ev.EndDate.Add(ev.EndTime);

                    // If end time is 00:00, extend to end of that day
                    if ((int)ev.EndTime.TotalMinutes == 0)
                    {
                        ev.EndDate = ev.EndDate.AddDays(1).AddMinutes(-1);
                    }
                }

                // 2) Create EWS manager
                var ewsManager = Extensions.InitEwsManager(configuration, "");

                // 3) Create any missing events in Exchange
                foreach (var item in events)
                {
                    try
                    {
                        // Counted before the empty-email skip, so the record number logged on
                        // creation is the record's position in the list.
                        ++newOtherEventCounter;

                        if (string.IsNullOrEmpty(item.WorkEmail)) continue;

                        if (!processedMailboxes.Contains(item.WorkEmail.ToLower()))
                        {
                            processedMailboxes.Add(item.WorkEmail.ToLower());
                        }

                        Logger.LogToFile("Processing: " + item, logFilePath);
                        ewsManager.TargetMailbox = item.WorkEmail;

                        // The code reads false with a non-empty OperationStatus as a failed search
                        // and skips creation. False with an empty status means the appointment was
                        // not found.
                        if (!ewsManager.SearchAppointment(OtherEventSubject, item.StartDate, item.EndDate))
                        {
                            if (!string.IsNullOrEmpty(ewsManager.OperationStatus))
                            {
                                Logger.LogToFile("Error occured while checking existence of other event: " + ewsManager.OperationStatus, logFilePath);
                                continue;
                            }

                            var meeting = new Meeting
                            {
                                Subject = OtherEventSubject,
                                Start = item.StartDate,
                                End = item.EndDate
                            };

                            if (ewsManager.CreateAppointment(meeting))
                            {
                                Logger.LogSuccessToFile("Other event record# " + newOtherEventCounter.ToString() + " created successfully.", logFilePath);
                            }
                            else
                            {
                                Logger.LogToFile("Error: " + ewsManager.OperationStatus, logFilePath);
                            }
                        }
                        else if (string.IsNullOrEmpty(ewsManager.OperationStatus))
                        {
                            Logger.LogToFile("Other Event record already exists.", logFilePath);
                        }
                        else
                        {
                            Logger.LogToFile("Error: " + ewsManager.OperationStatus, logFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogToFile("Failed to process other event record: " + item + "\n. Error message: " + ex.Message, logFilePath);
                    }
                }

                // 4) Remove Exchange events no longer in PrisaVel for the same subject & mailboxes
                if (processedMailboxes.Count <= 0) return;

                Logger.LogToFile("Going to delete exchange-only other events: ", logFilePath);

                // Window example: with DaysInPastToSearch 7 and DaysAheadToSearch 30, it runs from
                // 00:00:00 seven days ago to 23:59:59 thirty days ahead, in local time.
                var dateStart = DateTime.Now.AddDays(-configuration.DaysInPastToSearch);
                var dateEnd = DateTime.Now.AddDays(configuration.DaysAheadToSearch);

                dateStart = new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, 0, 0, 0);
                dateEnd = new DateTime(dateEnd.Year, dateEnd.Month, dateEnd.Day, 23, 59, 59);


                foreach (var mailbox in processedMailboxes)
                {
                    Logger.LogToFile($"Matching Exchange other events for {mailbox}, in interval Start time [{dateStart}] and End time [{dateEnd}].", logFilePath);

                    ewsManager.TargetMailbox = mailbox;

                    var exchangeOtherEvents = ewsManager.GetAppointmentsForSubject(dateStart, dateEnd, OtherEventSubject);
                    if (exchangeOtherEvents == null)
                    {
                        Logger.LogToFile("Error: " + ewsManager.OperationStatus, logFilePath);
                    }
                    else
                    {
                        Logger.LogSuccessToFile("Retrieved " + exchangeOtherEvents.Count.ToString() + " Other Event record(s) from ExchangeServer", logFilePath);

                        foreach (var exchangeOtherEvent in exchangeOtherEvents)
                        {
                            try
                            {
                                Logger.LogToFile("Finding a match for: " + exchangeOtherEvent, logFilePath);

                                // A match needs exactly equal start and end and the same mailbox,
                                // ignoring case. An appointment whose times differ even slightly
                                // from every record is treated as having no record and is deleted.
                                var meventrecord = events.FirstOrDefault(h => h.StartDate == exchangeOtherEvent.Start &&
                                                                              h.EndDate == exchangeOtherEvent.End &&
                                                                              h.WorkEmail.ToLower() == mailbox.ToLower());

                                if (meventrecord == null)
                                {
                                    Logger.LogToFile("Deleting Appointment: " + exchangeOtherEvent, logFilePath);
                                    if (ewsManager.DeleteAppointment(exchangeOtherEvent.Id))
                                    {
                                        Logger.LogSuccessToFile("Other Event record deleted successfully.", logFilePath);
                                    }
                                    else
                                    {
                                        Logger.LogToFile("Error: " + ewsManager.OperationStatus, logFilePath);
                                    }
                                }
                                else
                                {
                                    Logger.LogToFile("Skipping as Other Event exists in PrisaVel.", logFilePath);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogToFile("Failed to process delete check for other event: " + exchangeOtherEvent + "\n. Message: " + ex.Message, logFilePath);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogToFile("Sync other events error: " + ex.Message, logFilePath);
            }
            finally
            {
                Logger.LogToFile("*** Other Events sync completed", logFilePath);
            }
        }




        /// <summary>
        /// Mirrors the provider's holidays into Exchange under HolidaySubject. First it creates an
        /// appointment for each record not yet present, then it deletes appointments with that
        /// subject in the search window that have no matching record.
        /// </summary>
        private void SyncHolidays(DataProvider provider)
        {
            try
            {
                var holidays = provider.FilterHolidaysByPeriod();
                Logger.LogSuccessToFile(" **** Processing " + holidays.Count.ToString() + " PHR holiday records...", logFilePath);

                // With no holidays in the period, the method returns before the delete step, so
                // existing Exchange holiday appointments are kept.
                if (holidays.Count <= 0) return;

                int holidayCounter = 0;
                var exchangeMailboxesProcessed = new List<string>();

                // 1) Prepare each holiday to match Exchange behavior
                holidays.ForEach(h => Extensions.AdjustStartEndForConfiguration(h, this.configuration));

                // EWS manager
                var ewsManager = Extensions.InitEwsManager(this.configuration, "");

                foreach (var holiday in holidays)
                {
                    try
                    {
                        // Counted before the empty-email skip, so the logged record number is the
                        // list position.
                        ++holidayCounter;

                        if (string.IsNullOrEmpty(holiday.WorkEmail))
                            continue;

                        // Deduplicated on the address as given, so case matters here, unlike in
                        // SyncOtherEvents.
                        if (!exchangeMailboxesProcessed.Contains(holiday.WorkEmail))
                            exchangeMailboxesProcessed.Add(holiday.WorkEmail);

                        Logger.LogToFile("Processing: " + holiday, logFilePath);

                        ewsManager.TargetMailbox = holiday.WorkEmail;

                        // The code reads false with a non-empty OperationStatus as a failed search
                        // and skips creation. False with an empty status means no matching
                        // appointment exists yet.
                        if (!ewsManager.SearchAppointment(HolidaySubject, holiday.StartDate, holiday.EndDate))
                        {
                            // Search failed or target not available
                            if (!string.IsNullOrEmpty(ewsManager.OperationStatus))
                            {
                                Logger.LogToFile("Error occured while checking existence of holiday: " + ewsManager.OperationStatus, logFilePath);
                                continue;
                            }

                            var meeting = new Meeting
                            {
                                Subject = HolidaySubject,
                                Start = holiday.StartDate,
                                End = holiday.EndDate
                            };

                            // The appointment takes exactly the adjusted start and end, so the
                            // delete step below can match it back to its record.
                            if (ewsManager.CreateAppointment(meeting))
                            {
                                Logger.LogSuccessToFile("Holiday record# " + holidayCounter.ToString() + " created successfully.", logFilePath);
                            }
                            else
                            {
                                Logger.LogToFile("Error: " + ewsManager.OperationStatus, logFilePath);
                            }
                        }
                        else
                        {
                            // Already exists
                            if (string.IsNullOrEmpty(ewsManager.OperationStatus))
                            {
                                Logger.LogToFile("Holiday record already exists.", logFilePath);
                            }
                            else
                            {
                                Logger.LogToFile("Error: " + ewsManager.OperationStatus, logFilePath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogToFile("Failed to process holiday record: " + holiday + ".\n Error message: " + ex.Message, logFilePath);
                    }
                }

                // 2) Delete Exchange-only holidays that are no longer in PrisaVel
                if (exchangeMailboxesProcessed.Count <= 0) return;

                Logger.LogToFile("Going to delete exchange-only holidays: ", logFilePath);

                // The same window as the other-events pass: midnight DaysInPastToSearch days ago
                // through 23:59:59 DaysAheadToSearch days ahead.
                var dateStart = DateTime.Now.AddDays(-configuration.DaysInPastToSearch).Date;
                var dateEnd = DateTime.Now.AddDays(configuration.DaysAheadToSearch).Date.Add(new TimeSpan(23, 59, 59));

                foreach (var targetMailbox in exchangeMailboxesProcessed)
                {
                    Logger.LogToFile("Matching Exchange holidays: " + targetMailbox + " in period [" + dateStart.ToString() + "] - [" + dateEnd.ToString() + "].", logFilePath);

                    ewsManager.TargetMailbox = targetMailbox;

                    // Pull all appointments with our subject in the window for this mailbox
                    var exchangeOnlyHolidays = ewsManager.GetAppointmentsForSubject(dateStart, dateEnd, HolidaySubject);
                    // Null means retrieval failed, so this mailbox is skipped without deleting
                    // anything.
                    if (exchangeOnlyHolidays == null)
                    {
                        Logger.LogToFile("Failed to get Exchange records: " + ewsManager.OperationStatus, logFilePath);
                        continue;
                    }

                    Logger.LogSuccessToFile("~~~ Retrieved " + exchangeOnlyHolidays.Count.ToString() + " holiday record(s) from ExchangeServer", logFilePath);
                    exchangeOnlyHolidays.ForEach(h => Logger.LogToFile($"~ {h}", logFilePath));
                    Logger.LogToFile("~~~", logFilePath);

                    foreach (var exchangeHoliday in exchangeOnlyHolidays)
                    {
                        try
                        {
                            Logger.LogToFile("Finding a match for existing Exchange holiday: " + exchangeHoliday, logFilePath);

                            // Compares exact start and end values with the adjusted holiday
                            // records and the mailbox ignoring case. Any appointment without such
                            // a record is removed.
                            var mholidayrecord = holidays.FirstOrDefault(h => h.StartDate == exchangeHoliday.Start &&
                                                                              h.EndDate == exchangeHoliday.End &&
                                                                              h.WorkEmail.ToLower() == targetMailbox.ToLower());

                            if (mholidayrecord == null)
                            {
                                Logger.LogToFile("Deleting Appointment: " + exchangeHoliday, logFilePath);
                                if (ewsManager.DeleteAppointment(exchangeHoliday.Id))
                                {
                                    Logger.LogSuccessToFile("Holiday record deleted successfully.", logFilePath);
                                }
                                else
                                {
                                    Logger.LogToFile("Error: " + ewsManager.OperationStatus, logFilePath);
                                }
                            }
                            else
                            {
                                Logger.LogToFile("Skipping as holiday exists in PrisaVel.", logFilePath);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogToFile("Failed to process delete check for holiday: " + exchangeHoliday + "\n. Message: " + ex.Message, logFilePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-record handlers, such as fetching the filtered
                // list, and ends the holiday pass without throwing.
                Logger.LogToFile("Holidays sync error: " + ex.Message, logFilePath);
            }
            finally
            {
                Logger.LogToFile("*** Holidays sync complete", logFilePath);
            }
        }

        #endregion

        #region Logging

        /// <summary>
        /// Writes through the static EventLog.WriteEntry with this instance's Source. Every
        /// exception is swallowed, so a logging failure never stops the caller.
        /// </summary>
        private void LogEvent(EventLog eventLog, string szMessage)
        {
            try
            {
                EventLog.WriteEntry(eventLog.Source, szMessage, EventLogEntryType.Information);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The same as LogEvent, but written with the Error entry type.
        /// </summary>
        private void LogEventError(EventLog eventLog, string szMessage)
        {
            try
            {
                EventLog.WriteEntry(eventLog.Source, szMessage, EventLogEntryType.Error);
            }
            catch (Exception)
            {
            }
        }
        #endregion

    }
}
