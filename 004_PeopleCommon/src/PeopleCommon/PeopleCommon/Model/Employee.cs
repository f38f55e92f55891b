/*
 * Holds one employee record: identity and name fields, employment dates, reporting line, and
 * nested employment, contact and bank detail objects. Records are built empty, from an id, NIS
 * number and name, or by copying every field from a dynamic source. In that last path, dates go
 * through TypeConversions.ToDate and the NIS number has its spaces removed.
 */
using System;
using System.Collections.Generic;
using PeopleCommon.Utilities;

namespace PeopleCommon.Model
{
    public class Employee
    {
        public string EmployeeId { get; set; }

        /// <summary>
        /// These get-only names and the NIS number can be set only by a constructor.
        /// </summary>
        public string Title { get; }
        public string FirstName { get; }
        public string LastName { get; }
        public string OtherName { get; }
        public string EmailId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string JobRole { get; set; }
        public string Company { get; set; }
        public string Location { get; set; }
        public string Department { get; set; }
        public string ReportsTo { get; set; }
        public string ReportsToEmployeeId { get; set; }
        public string ReportsToEmailAddress { get; set; }
        public string NISNumber { get; }
        public string EmploymentType { get; set; }
        public string Gender { get; set; }
        public DateTime? LeavingDate { get; set; }
        public string EmployeeImage { get; set; }
        /// <summary>
        /// The nested detail objects exist from construction, so the dynamic constructor fills in
        /// their members rather than replacing them.
        /// </summary>
        public EmploymentDetail EmploymentDetail { get; } = new EmploymentDetail();
        public ContactDetail ContactDetail { get; } = new ContactDetail();
        public BankDetail BankDetail { get; } = new BankDetail();


        /// <summary>
        /// Starts empty, but the dynamic constructor may replace it with the deserialized list.
        /// </summary>
        public List<OtherContact> OtherContact { get; } = new List<OtherContact>();


        public Employee() { }


        /// <summary>
        /// Title and OtherName stay null here, and the nested details keep their default contents.
        /// </summary>
        public Employee(string empId, string nis, string firstName, string lastName)
        {
            EmployeeId = empId;
            NISNumber = nis;
            FirstName = firstName;
            LastName = lastName;
        }

        /// <summary>
        /// Each member is resolved at runtime. A member the source lacks raises a binder error, and
        /// a null DisplayValue fails at ToString.
        /// </summary>
        public Employee(dynamic e)
        {
            EmployeeId = e.EmployeeId.DisplayValue.ToString();
            Title = e.Title.DisplayValue.ToString();
            FirstName = e.FirstName.DisplayValue.ToString();
            LastName = e.LastName.DisplayValue.ToString();
            OtherName = e.OtherName.DisplayValue.ToString();
            EmailId = e.EmailId.DisplayValue.ToString();
            StartDate = TypeConversions.ToDate(e.StartDate.DisplayValue.ToString());
            DateOfBirth = TypeConversions.ToDate(e.DateOfBirth.DisplayValue.ToString());
            JobRole = e.JobRole.DisplayValue.ToString();
            Company = e.Company.DisplayValue.ToString();
            Location = e.Location.DisplayValue.ToString();
            Department = e.Department.DisplayValue.ToString();
            ReportsTo = e.ReportsTo.DisplayValue.ToString();
            ReportsToEmployeeId = e.ReportsToEmployeeId.DisplayValue.ToString();
            ReportsToEmailAddress = e.ReportsToEmailAddress.DisplayValue.ToString();
            NISNumber = AmendNiNumber(e.NISNumber.DisplayValue.ToString());
            EmploymentType = e.EmploymentType.DisplayValue.ToString();
            Gender = e.Gender.DisplayValue.ToString();
            // LeavingDate, PayrollID, EmployeeImage and OtherContact are read as the source values
            // themselves, without a DisplayValue step.
            LeavingDate = TypeConversions.ToDate(e.LeavingDate.ToString());
            EmploymentDetail.PayrollId = e.EmploymentDetail.PayrollID.ToString();
            EmployeeImage = e.EmployeeImage.ToString();
            ContactDetail.Address.FullAddress = e.ContactDetail.Address.DisplayValue.ToString();
            ContactDetail.WorkPhone.Value = e.ContactDetail.WorkPhoneNumber.DisplayValue.ToString();
            ContactDetail.PersonalPhone.Value = e.ContactDetail.PersonalPhoneNumber.DisplayValue.ToString();
            ContactDetail.PersonalEmail.Value = e.ContactDetail.PersonalEmail.DisplayValue.ToString();
            ContactDetail.Mobile.Value = e.ContactDetail.Mobile.DisplayValue.ToString();
            BankDetail.Name.Value = e.BankDetail.BankName.DisplayValue.ToString();
            BankDetail.Address.Value = e.BankDetail.BankAddress.DisplayValue.ToString();
            BankDetail.Code.Value = e.BankDetail.BankCode.DisplayValue.ToString();
            BankDetail.AccountNumber.Value = e.BankDetail.AccountNumber.DisplayValue.ToString();
            BankDetail.AccountName.Value = e.BankDetail.AccountName.DisplayValue.ToString();
            // Treats the source value's text as JSON. A JSON null leaves OtherContact null instead
            // of an empty list.
            OtherContact = Newtonsoft.Json.JsonConvert.DeserializeObject<List<OtherContact>>(e.OtherContact.ToString());
        }

        /// <summary>
        /// Concatenation treats a null part as empty, so FirstName "Ann" with a null LastName gives
        /// "Ann ".
        /// </summary>
        public string FullName => FirstName + " " + LastName;
        public override string ToString() { return EmployeeId + " - " + EmailId + " (" + FirstName + " " + LastName + ")"; }

        private static string AmendNiNumber(string niNumber)
        {
            // Removes spaces only, so "12 34 5" becomes "12345". Null or empty input returns "",
            // so NISNumber is never null on this path.
            return !string.IsNullOrEmpty(niNumber) ? niNumber.Replace(" ", "") : "";
        }
    }
}
