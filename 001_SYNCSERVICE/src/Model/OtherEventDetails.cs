/*
 * Builds an other-event record from a dynamic entry by reading named fields through JsonUtility.
 * It uses LoadedOK to mark the record unusable when the work email or either date is missing, or
 * when any read throws. Start and end times of day come from a nested TotalMilliseconds field
 * through GetValueFromPath, and ToString summarises the email and date range.
 */
using System;
using System.Linq;
using PeopleCommon.Utilities;

namespace PrisaVel.Model
{
    public class OtherEventDetails
    {
        // employee details
        public string EmployeeId;
        public string FirstName;
        public string LastName;
        public string DurationType;
        public DateTime StartDate;
        public DateTime EndDate;
        public decimal TotalDurationInDays;
        public string WorkEmail;

        /// <summary>
        /// Start Time (of day) for an event if it has one
        /// </summary>
        public TimeSpan StartTime { get; }

        /// <summary>
        /// The End Time (of day) for an event if it has one
        /// </summary>
        public TimeSpan EndTime { get; }

        // properties that are for the calendar appointments
        public string Subject { get; set; }
        public string Id { get; set; } = null;

        /// <summary>
        /// Only the dynamic constructor ever sets this to false, so a record from the parameterless
        /// constructor always reports true.
        /// </summary>
        public bool LoadedOK { get; private set; } = true;

        public OtherEventDetails() { }

        public OtherEventDetails(dynamic entry)
        {
            try
            {
                EmployeeId = JsonUtility.GetText(entry, "Employee Id");
                FirstName = JsonUtility.GetText(entry, "First Name");
                LastName = JsonUtility.GetText(entry, "Last Name");
                DurationType = JsonUtility.GetText(entry, "Other Events Duration Type");
                WorkEmail = JsonUtility.GetText(entry, "Work Email");

                // Times are read before the email check, so they are filled in even on entries
                // that are later rejected.
                StartTime = TimeSpan.FromMilliseconds(TypeConversions.ToDouble(GetValueFromPath(entry, "Other Events Start Time", "TotalMilliseconds")));
                EndTime = TimeSpan.FromMilliseconds(TypeConversions.ToDouble(GetValueFromPath(entry, "Other Events End Time", "TotalMilliseconds")));

                // A rejection here returns before any date is read, leaving StartDate, EndDate and
                // TotalDurationInDays at their defaults.
                if (string.IsNullOrEmpty(WorkEmail))
                {
                    LoadedOK = false;
                    return;
                }

                // A null from ToDate rejects the entry, and every field read after this point
                // keeps its default.
                DateTime? startDate = TypeConversions.ToDate(JsonUtility.GetText(entry, "Other Events Start Date"));
                if (startDate != null)
                    StartDate = (DateTime)startDate;
                else
                {
                    LoadedOK = false;
                    return;
                }

                DateTime? endDate = TypeConversions.ToDate(JsonUtility.GetText(entry, "Other Events End Date"));
                if (endDate != null)
                    EndDate = (DateTime)endDate;
                else
                {
                    LoadedOK = false;
                    return;
                }

                // The total duration is reached only once both dates have converted.
                TotalDurationInDays = TypeConversions.ToDecimal(JsonUtility.GetText(entry, "Other Events Total Duration (Days)"));
            }
            catch (Exception )
            {
                // Fields assigned before the exception keep their values.
                LoadedOK = false;
            }
        }

        public override string ToString()
        {
            // Rejected entries still format, and unset dates print as the short date of
            // DateTime.MinValue.
            return "Other Event for " + WorkEmail + ", " + StartDate.ToShortDateString() + " to " + EndDate.ToShortDateString();
        }

        /// <summary>
        /// Get a value from the object model
        /// </summary>
        public string GetValueFromPath(dynamic root, string path1, string path2)
        {
            // path1 selects a nested object and path2 a field inside it; a missing or blank nested
            // object, such as an entry without "Other Events Start Time", yields an empty string.
            dynamic value = JsonUtility.GetDynamic(root, path1);

            if (value != null && !string.IsNullOrEmpty(value.ToString()))
                return JsonUtility.GetText(value, path2);
            else
                return "";
        }
    }
}
