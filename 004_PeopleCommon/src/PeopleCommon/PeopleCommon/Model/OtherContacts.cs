/*
 * Describes one further contact through six wrapper objects, each holding a single DisplayValue
 * string, plus a ToString that builds a short label from two of them.
 */
namespace PeopleCommon.Model
{
    public class OtherContact
    {
        public OtherContactName OtherContactName { get; set; }
        public Relationship Relationship { get; set; }
        public OtherContactAddress OtherContactAddress { get; set; }
        public Telephone Telephone { get; set; }
        public Mobile Mobile { get; set; }
        public Comments Comments { get; set; }

        /// <summary>
        /// Joins the name and relationship display values with " - ", so a name of Sam and a
        /// relationship of Brother give "Sam - Brother"; the other four parts are left out.
        /// </summary>
        public override string ToString()
        {
            return $"{OtherContactName.DisplayValue} - {Relationship.DisplayValue}";
        }
    }

    public class OtherContactName
    {
        public string DisplayValue { get; set; }
    }

    public class Relationship
    {
        public string DisplayValue { get; set; }
    }

    public class OtherContactAddress
    {
        public string DisplayValue { get; set; }
    }

    public class Telephone
    {
        public string DisplayValue { get; set; }
    }

    public class Mobile
    {
        public string DisplayValue { get; set; }
    }

    public class Comments
    {
        public string DisplayValue { get; set; }
    }
}
