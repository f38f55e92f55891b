/*
 * Holds only a payroll identifier string, with no default or checks.
 */
namespace PeopleCommon.Model
{
    public class EmploymentDetail
    {
        public string PayrollId { get; set; }
    }
}
