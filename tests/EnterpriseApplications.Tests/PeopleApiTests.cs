using System.Linq;
using System.Threading.Tasks;
using People.Api;
using PeopleCommon;
using PeopleCommon.Model;
using PeopleCommon.Utilities;
using Xunit;

namespace EnterpriseApplications.Tests
{
    [Collection(PeopleApiCollection.Name)]
    public class PeopleApiTests
    {
        /// <summary>
        /// The same query name HolidaySyncServiceTests feeds, so data written here replaces theirs
        /// on the shared server.
        /// </summary>
        private const string Query = "Holiday : Outlook Feed (DO NOT REMOVE)";

        private readonly PeopleApiStandIn _api;

        public PeopleApiTests(PeopleApiStandIn api)
        {
            _api = api;
            // The whole data is rewritten per test, so rows left by other classes in the
            // collection never leak in.
            api.Write(new
            {
                ApiKeys = new[] { PeopleApiStandIn.ApiKey },
                Queries = new System.Collections.Generic.Dictionary<string, object>
                {
                    [Query] = new[] { new { EmployeeId = "E1", Name = "first" }, new { EmployeeId = "E2", Name = "second" } }
                },
                Employees = new[] { Employee("E1", "Anna", "QQ 12 34 56 C"), Employee("E2", "Ben", "") }
            });
        }

        /// <summary>
        /// Builds a record shaped like a People HR employee: most fields are objects holding a
        /// DisplayValue. LeavingDate, EmployeeImage and PayrollID are plain values, and
        /// OtherContact is a list.
        /// </summary>
        internal static object Employee(string id, string firstName, string niNumber)
        {
            object D(string value) => new { DisplayValue = value };
            return new
            {
                EmployeeId = D(id), Title = D("Ms"), FirstName = D(firstName), LastName = D("Smith"), OtherName = D(""),
                EmailId = D(firstName.ToLower() + "@example.com"), StartDate = D("2019-04-01"), DateOfBirth = D(""),
                JobRole = D("Clerk"), Company = D("Example Ltd"), Location = D("Leeds"), Department = D("Finance"),
                ReportsTo = D(""), ReportsToEmployeeId = D(""), ReportsToEmailAddress = D(""), NISNumber = D(niNumber),
                EmploymentType = D("Full Time"), Gender = D(""), LeavingDate = "", EmployeeImage = "",
                EmploymentDetail = new { PayrollID = "P-" + id },
                ContactDetail = new
                {
                    Address = D("1 High Street\nLeeds\nLS1 4AP"), WorkPhoneNumber = D("0113 496 0000"),
                    PersonalPhoneNumber = D(""), PersonalEmail = D("home@example.org"), Mobile = D("07700 900000")
                },
                BankDetail = new
                {
                    BankName = D("Example Bank"), BankAddress = D("Bank Street"), BankCode = D("12-34-56"),
                    AccountNumber = D("12345678"), AccountName = D(firstName + " Smith")
                },
                OtherContact = new[]
                {
                    new
                    {
                        OtherContactName = D("Carl Smith"), Relationship = D("Spouse"), OtherContactAddress = D(""),
                        Telephone = D(""), Mobile = D("07700 900001"), Comments = D("")
                    }
                }
            };
        }

        [Fact]
        public void LoadQueryReturnsTheSavedQueryRowsAndAWrongKeyIsNoSuccess()
        {
            // LoadQuery is the blocking call; RunQueryAsync below is its awaitable form.
            dynamic result = PeopleApi.LoadQuery(new PeopleContext(PeopleApiStandIn.ApiKey), Query);

            Assert.True(JsonUtility.IsSuccessfulApiResult(result));
            Assert.Equal(new[] { "first", "second" }, ((System.Collections.Generic.IEnumerable<dynamic>)result.Result).Select(r => (string)r.Name));

            // A wrong key still gives an answer, not an exception, and IsSuccessfulApiResult
            // reports it as a failure.
            dynamic refused = PeopleApi.LoadQuery(new PeopleContext("wrong-key"), Query);
            Assert.False(JsonUtility.IsSuccessfulApiResult(refused));
        }

        [Fact]
        public async Task EmployeeRecordsLoadFromTheApi()
        {
            var context = new PeopleContext(PeopleApiStandIn.ApiKey);

            dynamic all = await PeopleApi.LoadEmployeesAsync(context);
            // All is a dynamic JSON answer, so Result is cast to an enumerable before each record
            // becomes an Employee.
            var employees = ((System.Collections.Generic.IEnumerable<dynamic>)all.Result).Select(e => new Employee(e)).ToList();
            Assert.Equal(new[] { "E1", "E2" }, employees.Select(e => e.EmployeeId));

            dynamic one = await PeopleApi.LoadEmployeeDetailsAsync(context, "E1");
            var anna = new Employee(one.Result);
            Assert.Equal("Anna Smith", anna.FullName);
            Assert.Equal("anna@example.com", anna.EmailId);
            // "QQ 12 34 56 C" comes back as "QQ123456C", so the spaces are removed.
            Assert.Equal("QQ123456C", anna.NISNumber);
            Assert.Equal("P-E1", anna.EmploymentDetail.PayrollId);
            // "2019-04-01" parses to a date, while the empty DateOfBirth gives null.
            Assert.Equal(new System.DateTime(2019, 4, 1), anna.StartDate);
            Assert.Null(anna.DateOfBirth);
            // Bank and contact fields are objects whose Value holds the DisplayValue text.
            Assert.Equal("12345678", anna.BankDetail.AccountNumber.Value);
            Assert.Equal("Anna Smith", anna.BankDetail.AccountName.Value);
            Assert.Equal("07700 900000", anna.ContactDetail.Mobile.Value);
            Assert.Equal("1 High Street\nLeeds\nLS1 4AP", anna.ContactDetail.Address.FullAddress);
            // An other contact prints as name and relationship joined by " - ".
            Assert.Equal("Carl Smith - Spouse", Assert.Single(anna.OtherContact).ToString());
            // Ben's empty NI number stays an empty string.
            Assert.Equal("", employees[1].NISNumber);
        }

        [Fact]
        public async Task RunQueryAsyncReturnsTheQueryRows()
        {
            dynamic result = await PeopleApi.RunQueryAsync(new PeopleContext(PeopleApiStandIn.ApiKey), Query);

            // Result is a dynamic array: Count is cast to int, and index 1 is the second row.
            Assert.Equal(2, (int)result.Result.Count);
            Assert.Equal("E2", (string)result.Result[1].EmployeeId);
        }
    }
}
