/*
 * Groups five bank account fields, each wrapped in its own class holding a single string Value.
 * BankDetail creates every wrapper on construction, so a new instance has non-null parts whose
 * Values are still null.
 */
namespace PeopleCommon.Model
{
    public class BankDetail
    {
        public BankName Name { get; set; } = new BankName();
        public BankAddress Address { get; set; } = new BankAddress();
        public BankCode Code { get; set; } = new BankCode();
        public AccountNumber AccountNumber { get; set; } = new AccountNumber();
        public AccountName AccountName { get; set; } = new AccountName();
    }
    
    public class BankName
    {
        public string Value { get; set; }
    }

    public class BankAddress
    {
        public string Value { get; set; }
    }

    public class BankCode
    {
        public string Value { get; set; }
    }

    public class AccountNumber
    {
        public string Value { get; set; }
    }

    public class AccountName
    {
        public string Value { get; set; }
    }
}
