/*
 * Groups an address, two phone numbers, an email and a mobile number, each in its own
 * single-string class. ContactDetail creates all five on construction, so only the inner strings
 * start out null.
 */
namespace PeopleCommon.Model
{
    public class ContactDetail
    {
        public AddressModel Address { get; set; } = new AddressModel();
        public WorkPhoneNumberModel WorkPhone { get; set; } = new WorkPhoneNumberModel();
        public PersonalPhoneNumberModel PersonalPhone { get; set; } = new PersonalPhoneNumberModel();
        public PersonalEmailModel PersonalEmail { get; set; } = new PersonalEmailModel();
        public MobileModel Mobile { get; set; } = new MobileModel();
    }

    public class AddressModel
    {

        /// <summary>
        /// Unlike the other parts, the address is one free-text string held in FullAddress rather
        /// than Value.
        /// </summary>
        public string FullAddress { get; set; }
    }

    public class MobileModel
    {
        public string Value { get; set; }
    }

    public class PersonalEmailModel
    {
        public string Value { get; set; }
    }

    public class PersonalPhoneNumberModel
    {
        public string Value { get; set; }
    }

    public class WorkPhoneNumberModel
    {
        public string Value { get; set; }
    }
}
