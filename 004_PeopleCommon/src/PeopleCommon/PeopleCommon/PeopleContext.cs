using System.Configuration;

namespace PeopleCommon
{
    /// <summary>
    /// Connection details for the People HR API
    /// </summary>
    public class PeopleContext
    {
        /// <summary>
        /// API key sent with every call
        /// </summary>
        public string ApiKey { get; }

        /// <summary>
        /// Host (and port) of the People HR API, from the appSettings key EnvironmentAddress
        /// </summary>
        public string EnvironmentAddress { get; set; } = ConfigurationManager.AppSettings["EnvironmentAddress"];

        public PeopleContext(string apiKey)
        {
            ApiKey = apiKey;
        }
    }
}
