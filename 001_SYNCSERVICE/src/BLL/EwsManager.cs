/*
 * Wraps Exchange Web Services calls that create, update, delete, search and list calendar items in
 * one target mailbox. Every public operation builds a fresh ExchangeService through GetService,
 * which picks the schema version, attaches either basic web credentials or an app-only OAuth token
 * from MSAL, and sets impersonation of TargetMailbox when required. Operations report success as a
 * bool or a list and put failure details into the shared OperationStatus string, so callers read
 * it after a false or null result. Meeting carries the values copied onto Exchange items, plus the
 * subject substring used to find existing ones.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Threading.Tasks;

namespace PrisaVel.BLL
{
    /// <summary>
    /// One instance holds the connection settings and is reused across calls; nothing here locks
    /// OperationStatus, so concurrent calls on one instance overwrite each other's status text.
    /// </summary>
    public class EwsManager
    {
        private string Admin { get; }
        private string Password { get; }
        /// <summary>
        /// Publicly settable and read at the moment of each call, so one manager can be pointed at
        /// another mailbox between operations without rebuilding the service settings.
        /// </summary>
        public string TargetMailbox { get; set; }
        private string ServiceUrl { get; }
        private string ExchVersion { get; }
        private string AuthMethod { get; }
        private string TenantId { get; }
        private string ClientId { get; }
        private string ClientSecret { get; }
        /// <summary>
        /// When null, GetService builds the service without a time zone and CreateAppointment
        /// leaves the appointment's start and end zones unset.
        /// </summary>
        readonly TimeZoneInfo tzone = null;
        readonly bool impersonate;
        /// <summary>
        /// Most operations reset this to empty before working and append exception text on failure;
        /// GetAppointments and GetAppointmentsForSubject only append, so earlier text stays until
        /// another method resets it.
        /// </summary>
        public string OperationStatus;

        /// <summary>
        /// Built only when AuthMethod is exactly "OAuth" (case-sensitive); otherwise it stays null
        /// and is never used, since every token request sits behind the same check.
        /// </summary>
        readonly IConfidentialClientApplication Cca;

        public EwsManager(string adminEmail, string pswd, string targetMbx, string exchSrvcUrl, string exchVersion, bool shouldImpersonate, TimeZoneInfo tz, string authMethod, string tenantId, string clientId, string clientSecret)
        {
            this.Admin = adminEmail;
            this.Password = pswd;
            this.TargetMailbox = targetMbx;
            this.ServiceUrl = exchSrvcUrl;
            this.ExchVersion = exchVersion;
            this.ClientId = clientId;
            this.TenantId = tenantId;
            this.ClientSecret = clientSecret;
            this.tzone = tz;
            this.impersonate = shouldImpersonate;
            this.AuthMethod = authMethod;
          
        
            // With any other AuthMethod value the manager falls back to basic credentials built
            // from Admin and Password.
            if (AuthMethod == "OAuth")
            {
                Cca = ConfidentialClientApplicationBuilder.Create(ClientId)
                    .WithClientSecret(ClientSecret)
                    .WithTenantId(TenantId)
                    .Build();
            }
        }

        /// <summary>
        /// A new service object is built on every call, so each operation picks up the current
        /// TargetMailbox and, under OAuth, requests a token again.
        /// </summary>
        ExchangeService GetService()
        {
            var version = ExchangeVersion.Exchange2013;
            // Only the exact string "2007" selects Exchange2007_SP1; null, empty or any other
            // value keeps Exchange2013.
            if (this.ExchVersion == "2007")
            {
                version = ExchangeVersion.Exchange2007_SP1;
            }

            ExchangeService exch;
            if (tzone == null)
                exch = new ExchangeService(version);
            else
                exch = new ExchangeService(version, tzone);
            
            // The timeout is in milliseconds: 1800000 ms is 30 minutes per request.
            exch.Timeout = 1800000;
            exch.Credentials = GetExchangeCredentials();
            // An app-only OAuth token carries no user, so OAuth always impersonates the target.
            // With basic credentials, impersonation happens only when the flag is set, Admin is
            // non-empty and differs from TargetMailbox ignoring case; if the admin opens its own
            // mailbox, no impersonation header is sent.
            if (AuthMethod == "OAuth" || (impersonate && !string.IsNullOrEmpty(Admin) && (!string.Equals(Admin, TargetMailbox, StringComparison.CurrentCultureIgnoreCase))))
            {
                exch.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, TargetMailbox);
            }

            exch.Url = new Uri(ServiceUrl);

            // ServicePointManager is static, so this callback replaces certificate validation for
            // every HTTPS connection in the process, not just EWS calls, and is reassigned on each
            // GetService call.
            ServicePointManager.ServerCertificateValidationCallback
               = new RemoteCertificateValidationCallback(ValidateServerCertificate);

            return exch;
        }

        /// <summary>
        /// Accepts the server certificate only when the TLS handshake reported no policy errors at
        /// all; a name mismatch or chain problem rejects it and the EWS call throws.
        /// </summary>
        private bool ValidateServerCertificate(
             object sender,
             X509Certificate certificate,
             X509Chain chain,
             SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;
            return false;
        }

        /// <summary>
        /// Called from GetService before the URL is set, so under OAuth a token request happens on
        /// every operation.
        /// </summary>
        private ExchangeCredentials GetExchangeCredentials()
        {
            if (AuthMethod == "OAuth")
            {
                var getTokenTask = GetAccessTokenAsync();
                // Blocks the caller until MSAL finishes; GetAccessTokenAsync uses
                // ConfigureAwait(false) so its continuation does not need the caller's
                // synchronization context, which this Wait would otherwise hold.
                getTokenTask.Wait();
                return new OAuthCredentials(getTokenTask.Result);
            }
            
            return new WebCredentials(Admin, Password);
        }

        /// <summary>
        /// Uses the client-credentials flow, so the token carries the application's own granted
        /// permissions rather than a signed-in user's.
        /// </summary>
        private async Task<string> GetAccessTokenAsync()
        {
            
            var scopes = new string[] { "https://outlook.office365.com/.default" };
            try
            {
                var result = await Cca.AcquireTokenForClient(scopes).ExecuteAsync().ConfigureAwait(false);
                return result.AccessToken;
            }
            catch (Exception ex)
            {
                // The error message goes into OperationStatus instead of being thrown; the
                // operation then continues with an empty token, and the EWS call's own exception
                // is appended after this message.
                OperationStatus = ex.Message;
            }


            return "";
        }

        #region Appointments
        /// <summary>
        /// Creates the appointment in the target mailbox's calendar and returns true only after the
        /// saved item can be bound again by its new Id.
        /// </summary>
        public bool CreateAppointment(Meeting appointment)
        {
            bool res = false;
            // The reset comes before GetService, so a token-failure message written during
            // GetService survives and the later exception text is appended to it.
            OperationStatus = "";
            try
            {
                var service = GetService();

                // Binding the calendar first fails fast if the mailbox or its calendar cannot be
                // reached, before any item is built.
                CalendarFolder appointments = CalendarFolder.Bind(service, new FolderId(WellKnownFolderName.Calendar, new Mailbox(TargetMailbox)));

                Appointment newApp = new Appointment(service)
                {
                    Subject = appointment.Subject,
                    Body = appointment.Body,
                    Start = appointment.Start,
                    End = appointment.End,
                    Location = appointment.Location,  
                    ReminderDueBy = appointment.Reminder,
                    LegacyFreeBusyStatus = LegacyFreeBusyStatus.OOF
                  
                };

               // Both zones are set from the same value, so start and end are read in one zone;
               // without tzone the service default applies.
               if(tzone != null)
                {
                    newApp.StartTimeZone = tzone;
                    newApp.EndTimeZone = tzone;
                }


                // Save the appointment to the Appointments folder.
                newApp.Save(appointments.Id);

                // Verify that the appointment was created by using the appointment's item ID.
                Item item = Item.Bind(service, newApp.Id, new PropertySet(ItemSchema.Subject));
                // Reflects the subject read back from the server, not the one submitted.
                OperationStatus = "Appointment created: " + item.Subject;
                res = true;
            }
            catch (Exception e)
            {
                // Appended with a leading space so any earlier token error message stays readable
                // before the exception details.
                OperationStatus += " "+ Helper.FormatExceptionDetails(e);
            }

            return res;
        }


        /// <summary>
        /// Finds calendar items whose subject contains SubjectToSearch and overwrites subject,
        /// body, start, end and location of the chosen one.
        /// </summary>
        public bool UpdateAppointment(Meeting appointmentToUpdate)
        {
            bool res = false;
            OperationStatus = "";
            try
            {
                // Call the method to get an existing appointment.
                ExchangeService service = GetService();
                ItemView view = new ItemView(50);
                view.PropertySet = new PropertySet(BasePropertySet.IdOnly,
                                                   ItemSchema.Subject,
                                                   ItemSchema.DateTimeReceived);

                // A substring match, not equality: searching "Leave" also finds "Annual Leave" and
                // "Leave cancelled". Only the first 50 hits are fetched even if TotalCount is
                // larger.
                SearchFilter sf = new SearchFilter.ContainsSubstring(ItemSchema.Subject, appointmentToUpdate.SubjectToSearch);
                FindItemsResults<Item> findResults = service.FindItems(new FolderId(WellKnownFolderName.Calendar, TargetMailbox), sf, view);

                Appointment AppToBeUpdated = null;
              
                if (findResults.TotalCount > 0)
                {
                    PropertySet itemProps = new PropertySet(BasePropertySet.FirstClassProperties);
                    service.LoadPropertiesForItems(findResults.Items, itemProps);
                    // The loop never breaks, so when several appointments match, the last one in
                    // result order is the one updated.
                    foreach (Item myItem in findResults)
                    {
                        if (myItem is Appointment)
                        {
                            AppToBeUpdated = myItem as Appointment;

                            // Because this is an existing appointment, you must bind to it, and then update it.
                            var appointment = Appointment.Bind(service, AppToBeUpdated.Id,
                                        new PropertySet(ItemSchema.Subject,ItemSchema.Body, AppointmentSchema.Start,
                                                        AppointmentSchema.End, AppointmentSchema.Location));


                        }

                    }
                }



                // Reads the subject already loaded into the found item by LoadPropertiesForItems.
                var oldSubject = AppToBeUpdated.Subject;
                AppToBeUpdated.Subject = appointmentToUpdate.Subject;
                AppToBeUpdated.Body = appointmentToUpdate.Body;
                AppToBeUpdated.Start = appointmentToUpdate.Start;
                AppToBeUpdated.End = appointmentToUpdate.End;
                AppToBeUpdated.Location = appointmentToUpdate.Location;

                // Notify attendees of changes only when the appointment is a meeting.
                SendInvitationsOrCancellationsMode updateMode = AppToBeUpdated.IsMeeting ?
                    SendInvitationsOrCancellationsMode.SendOnlyToChanged :
                    SendInvitationsOrCancellationsMode.SendToNone;

                // Update the appointment.
                AppToBeUpdated.Update(ConflictResolutionMode.AlwaysOverwrite, updateMode);

                res = true;

            }catch(Exception e)
            {
                OperationStatus += " " + Helper.FormatExceptionDetails(e);
            }

            return res;
        }

        /// <summary>
        /// Unlike the update path, this stops at the first matching appointment, moves it to
        /// Deleted Items, then reads back one Deleted Items entry for a console message.
        /// </summary>
        public bool DeleteAppointment(Meeting appointmentToUpdate)
        {
            bool res = false;
            OperationStatus = "";
            try
            {
                // Call the method to get an existing appointment.
                ExchangeService service = GetService();
                ItemView view = new ItemView(50);
                view.PropertySet = new PropertySet(BasePropertySet.IdOnly,
                                                   ItemSchema.Subject);
                SearchFilter sf = new SearchFilter.ContainsSubstring(ItemSchema.Subject, appointmentToUpdate.SubjectToSearch);
                FindItemsResults<Item> frs = service.FindItems(new FolderId(WellKnownFolderName.Calendar, TargetMailbox), sf, view);
                Appointment AppToBeDeleted = null;

             

                if (frs.TotalCount > 0)
                {
                    PropertySet itemProps = new PropertySet(BasePropertySet.FirstClassProperties);
                    service.LoadPropertiesForItems(frs.Items, itemProps);
                    foreach (Item myItem in frs)
                    {
                        if (myItem is Appointment)
                        {
                            // Because this is an existing appointment, you must bind to it, and then delete it.
                            AppToBeDeleted = Appointment.Bind(service, myItem.Id, new PropertySet());


                            break;
                        }

                    }
                }
                 
                 
                
                // Delete the appointment. 
                AppToBeDeleted.Delete(DeleteMode.MoveToDeletedItems);

                // Verify that the appointment was moved by using the appointment's item ID to bind to the item in the Deleted Items folder.
                ItemView view2 = new ItemView(1);
                // The check takes whatever single item the view returns first from Deleted Items
                // and prints its subject and folder name; res is set only after this read-back
                // succeeds.
                view2.Traversal = ItemTraversal.Shallow;
                view2.PropertySet = new PropertySet(ItemSchema.Id, ItemSchema.ParentFolderId, ItemSchema.Subject);
                Item iRes = service.FindItems(new FolderId(WellKnownFolderName.DeletedItems, TargetMailbox), view2).First();

                // Retrieve the parent folder of the item, and verify that the item was moved.
                Folder fold = Folder.Bind(service, iRes.ParentFolderId, new PropertySet(FolderSchema.DisplayName));
                Console.WriteLine("The appointment \"" + iRes.Subject + "\" is now in the " + fold.DisplayName + " folder." );
                res = true;
            }
            catch(Exception ex)
            {
                OperationStatus += " " + Helper.FormatExceptionDetails(ex);
            }

            return res;
        }

        public bool DeleteAppointment(string appointementId)
        {
            bool res = false;
            OperationStatus = "";
            try
            {
                // Call the method to get an existing appointment.
                var service = GetService();

                // Binds directly by Exchange item Id, such as the Id strings produced by
                // GetAppointments, with no subject search.
                Appointment AppToBeDeleted = Appointment.Bind(service, appointementId, new PropertySet());

                // Delete the appointment. 
                AppToBeDeleted.Delete(DeleteMode.SoftDelete);
                // SoftDelete differs from the subject-based overload: the item does not pass
                // through Deleted Items.
                res = true;
            }
            catch (Exception ex)
            {
                OperationStatus += " " + Helper.FormatExceptionDetails(ex);
            }

            return res;
        }

        /// <summary>
        /// Returns true when an appointment in the first 50 results matches all three conditions;
        /// false means either no match or an error, which only OperationStatus distinguishes.
        /// </summary>
        public bool SearchAppointment(string subject, DateTime start, DateTime end )
        {
            bool res = false;
            OperationStatus = "";
            try
            {
                ExchangeService service = GetService();
                var filters = new List<SearchFilter>();

                filters.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, subject));
                filters.Add(new SearchFilter.IsEqualTo(AppointmentSchema.Start, start));
                filters.Add(new SearchFilter.IsEqualTo(AppointmentSchema.End, end));
                // The And combination needs a subject containing the text plus Start and End equal
                // to the given instants exactly; a one-minute difference in either makes no match.
                SearchFilter searchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, filters.ToArray());
                ItemView view = new ItemView(50);
                view.PropertySet = new PropertySet(BasePropertySet.IdOnly, ItemSchema.Subject, ItemSchema.DateTimeCreated);
                view.Traversal = ItemTraversal.Shallow;

                // OfType filters out non-appointment items that happen to live in the calendar
                // folder.
                if (service.FindItems(new FolderId(WellKnownFolderName.Calendar, TargetMailbox) , searchFilter, view).OfType<Appointment>().Any())
                 {
                    res = true;
                 }

        
            }
            catch (Exception ex)
            {
                OperationStatus += " " + Helper.FormatExceptionDetails(ex);
            }

            return res;
        }


        /// <summary>
        /// Lists every calendar item as HolidayDetails by paging through the folder; on any failure
        /// it returns null rather than the partially filled list.
        /// </summary>
        public List<Model.HolidayDetails> GetAppointments()
        {
          List<Model.HolidayDetails> res = new List<Model.HolidayDetails>();

                try
                {
                    ExchangeService service = GetService();
                    ItemView view = new ItemView(50);

                    view.PropertySet = new PropertySet(BasePropertySet.FirstClassProperties);
                    view.Traversal = ItemTraversal.Shallow;
                    FindItemsResults<Item> findResults = null;
                    FolderId folderId = new FolderId(WellKnownFolderName.Calendar, TargetMailbox);

                // Paging example: 120 items give pages at offsets 0, 50 and 100; the third page
                // returns 20 items with MoreAvailable false, which ends the loop.
                do
                    {
                        findResults = service.FindItems(folderId, view);

                        if (findResults != null && findResults.Items.Count > 0)
                        {
                            // Loads the first-class properties for the whole page at once.
                            service.LoadPropertiesForItems(findResults, view.PropertySet);

                        foreach (Item aItem in findResults)
                            {
                                if (aItem is Appointment)
                                {
                               
                                    Appointment app = (aItem as Appointment);

                              
                                    var details = new Model.HolidayDetails();

                                    details.Id = aItem.Id.ToString();
                                    details.Subject = app.Subject;
                                    details.StartDate = app.Start;
                                    details.EndDate = app.End;

                                // With no target mailbox set, the entry is attributed to the admin
                                // account.
                                if (!string.IsNullOrEmpty(TargetMailbox))
                                {
                                    details.WorkEmail = TargetMailbox;
                                }
                                else
                                {
                                    details.WorkEmail = Admin;
                                }

                                res.Add(details);

                               

                            }

                        }
                        // The offset only advances when the page had items; an empty page ends the
                        // loop, because MoreAvailable is then false.
                        view.Offset += findResults.Items.Count;
                        }
                    } while (findResults != null && findResults.MoreAvailable == true);
                }
                catch (Exception ex2)
                {
                    OperationStatus += " " + Helper.FormatExceptionDetails(ex2);
                    // Null signals failure, so callers can tell an error apart from an empty
                    // calendar.
                    res = null;
                }

            return res;


        }


        /// <summary>
        /// get all meetings in a date range having the target Subject 
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="targetSubject"></param>
        /// <returns></returns>
        public List<Model.ExchangeAppointment> GetAppointmentsForSubject(DateTime startDate, DateTime endDate, string targetSubject)
        {
            // Uses a CalendarView, which expands recurring series into the individual occurrences
            // that fall between startDate and endDate.
            var allTargetedAppointments = new List<Model.ExchangeAppointment>();

            try
            {
                var service = GetService();

                CalendarFolder calendar = CalendarFolder.Bind(service, new FolderId(WellKnownFolderName.Calendar, TargetMailbox), new PropertySet(BasePropertySet.FirstClassProperties));
                // At most 1000 occurrences are returned for the range; anything beyond that is not
                // read.
                CalendarView cView = new CalendarView(startDate, endDate, 1000);

                // need to return the properties we need upfront. if you try load later it throws an exception
                cView.PropertySet = new PropertySet(ItemSchema.Subject, AppointmentSchema.Start, AppointmentSchema.End);

                var foundAppointments = calendar.FindAppointments(cView);

                // Matches whole subjects after lowering case and trimming both sides: " Holiday "
                // matches "holiday", but "Holiday trip" does not. A null targetSubject throws once
                // a non-empty subject is compared, which the catch turns into a null result.
                allTargetedAppointments.AddRange(foundAppointments.Where(item => item != null && !string.IsNullOrEmpty(item.Subject)
                    && item.Subject.ToLower().Trim() == targetSubject.ToLower().Trim())
                    .Select(item => new Model.ExchangeAppointment
                {
                    Id = item.Id.ToString(),
                    Subject = item.Subject,
                    Start = item.Start,
                    End = item.End,
                    Mailbox = TargetMailbox

                }));

            }
            catch (Exception ex)
            {
                OperationStatus += " " + Helper.FormatExceptionDetails(ex);
                // Null on failure, as in GetAppointments, rather than the partial list.
                allTargetedAppointments = null;
            }

            return allTargetedAppointments;

        }


        #endregion Appointments
    }

    /// <summary>
    /// Input for create and update; the delete path uses only SubjectToSearch.
    /// </summary>
    public class Meeting
    {
        /// <summary>
        /// Substring used to find existing items, kept separate from Subject so an update can
        /// rename the appointment it locates.
        /// </summary>
        public string SubjectToSearch { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// Copied to ReminderDueBy on creation only; the update path does not change the reminder.
        /// </summary>
        public DateTime Reminder { get; set; }
    }
}
