/*
 * Builds a holiday record from a dynamic feed object. It reads named text fields, normalises the
 * work email and parses the start, end, request, added-on and last-action dates. LoadedOK is
 * cleared when a required date fails to parse or any step throws. The constructor never rethrows,
 * so that flag is the only sign of a failed load. ToString gives a one-line summary of email, name
 * and date range.
 */
namespace PrisaVel.Model {
    using Microsoft.CSharp.RuntimeBinder;
    using PeopleCommon.Utilities;
    using System;
    using System.Runtime.CompilerServices;
    using System.Text;

    public class HolidayDetails {
        /// <summary>
        /// Starts true in the feed constructor and is only ever cleared. Fields assigned before a
        /// failure keep their values, so a record with false here may still be partly filled.
        /// </summary>
        public bool LoadedOK { get; }

        public string EmployeeId { get; }
        public string FirstName { get; }
        public string LastName { get; }
        public string WorkEmail { get; set; }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string HolidayType { get; }
        public string DurationType { get; }
        public string PartOfDay { get; }
        public string StartDatePartOfDay { get; }
        public string EndDatePartOfDay { get; }
        public string DurationDays { get; }
        public string DurationHours { get; }
        public string Comments { get; }
        public string Status { get; }
        public string RequestApprover { get; }
        public string ApprovedBy { get; }
        public DateTime RequestDate { get; }
        public DateTime? LastActionDate { get; }
        public DateTime AddedOn { get; }
        public string AddedBy { get; }

        public string Subject { get; set; }
        public string Id { get; set; }
        public HolidayDetails(dynamic feedData) {
            LoadedOK = true;

            try {
                EmployeeId = JsonUtility.GetText(feedData, "Employee Id");
                FirstName = JsonUtility.GetText(feedData, "First Name");
                LastName = JsonUtility.GetText(feedData, "Last Name");
                HolidayType = JsonUtility.GetText(feedData, "Holiday Type");
                DurationType = JsonUtility.GetText(feedData, "Holiday Duration Type");
                PartOfDay = JsonUtility.GetText(feedData, "Part of the Day");
                StartDatePartOfDay = JsonUtility.GetText(feedData, "Start Date Part of the Day");
                EndDatePartOfDay = JsonUtility.GetText(feedData, "End Date Part of the Day");
                DurationDays = JsonUtility.GetText(feedData, "Holiday Duration (Days)");
                DurationHours = JsonUtility.GetText(feedData, "Holiday Duration (Hrs)");
                Comments = JsonUtility.GetText(feedData, "Comments");
                Status = JsonUtility.GetText(feedData, "Status");
                RequestApprover = JsonUtility.GetText(feedData, "Holiday Request Approver");
                ApprovedBy = JsonUtility.GetText(feedData, "Holiday Approved By");
                AddedBy = JsonUtility.GetText(feedData, "Holiday Added By");
                WorkEmail = JsonUtility.GetText(feedData, "Work Email").Trim().ToLower();

                // Start and end keep only the date part, so a value at 14:30 becomes midnight of
                // the same day. Request and added-on dates below keep their time.
                DateTime? tempDate = TypeConversions.ToDate(JsonUtility.GetText(feedData, "Holiday Start Date"));
                // A missing required date returns at once, so every later date stays at DateTime's
                // default value.
                if (tempDate == null) {
                    LoadedOK = false;
                    return;
                }
                else
                    StartDate = ((DateTime)tempDate).Date;

                tempDate = TypeConversions.ToDate(JsonUtility.GetText(feedData, "Holiday End Date"));
                if (tempDate == null) {
                    LoadedOK = false;
                    return;
                }
                else
                    EndDate = ((DateTime)tempDate).Date;

                tempDate = TypeConversions.ToDate(JsonUtility.GetText(feedData, "Holiday Request Date"));
                if (tempDate == null) {
                    LoadedOK = false;
                    return;
                }
                else
                    RequestDate = (DateTime)tempDate;

                tempDate = TypeConversions.ToDate(JsonUtility.GetText(feedData, "Holiday Added On"));
                if (tempDate == null) {
                    LoadedOK = false;
                    return;
                }
                else
                    AddedOn = (DateTime)tempDate;

                // Optional: an unparseable value is stored as null and does not fail the load.
                LastActionDate = TypeConversions.ToDate(JsonUtility.GetText(feedData, "Holiday Last Action Date"));
            }
            catch (Exception) {
                // Any exception, from the dynamic lookups or from parsing, ends the load here
                // without being rethrown.
                LoadedOK = false;
            }
        }

        /// <summary>
        /// Leaves LoadedOK at false, its default, since only the feed constructor sets it to true.
        /// </summary>
        public HolidayDetails() {

        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder();

            sb.Append(this.WorkEmail);
            sb.Append("  ");
            sb.Append(this.FirstName + ", " + this.LastName);
            sb.Append("\t");
            // DateTime.ToString formats with the current culture, so this text can vary between
            // machines.
            sb.Append(this.StartDate.ToString() + " - " + this.EndDate.ToString());
            sb.Append("\t");

            return sb.ToString();
        }
    }
    
}
