/*
 * Plain settable holder for a context, a start and end DateTime and two flags; nothing checks the
 * date range.
 */
using System;

namespace PeopleCommon.Model
{
    public class PayrollRequest
    {
        public PeopleContext PeopleContext { get; set; }
        public bool DeltaOnly { get; set; }
        public DateTime PayrollStart { get; set; }
        public DateTime PayrollEnd { get; set; }
        public bool ReportMode { get; set; }
    }
}
