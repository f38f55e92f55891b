using System.Globalization;
using Newtonsoft.Json.Linq;

namespace PeopleCommon.Utilities
{
    /// <summary>
    /// Reads values from the People HR API answers
    /// </summary>
    public static class JsonUtility
    {
        /// <summary>
        /// The named property's value as text, "" when it is missing or null
        /// </summary>
        public static string GetText(dynamic data, string name)
        {
            JToken value = GetDynamic(data, name);
            if (value == null) return "";

            return value is JValue plain
                ? System.Convert.ToString(plain.Value, CultureInfo.InvariantCulture)
                : value.ToString();
        }

        /// <summary>
        /// The named property's value, null when it is missing or null
        /// </summary>
        public static dynamic GetDynamic(dynamic data, string name)
        {
            JToken value = (data as JObject)?[name];

            return value == null || value.Type == JTokenType.Null ? null : value;
        }

        /// <summary>
        /// True when the API answer has no error and a zero status
        /// </summary>
        public static bool IsSuccessfulApiResult(dynamic result)
        {
            return result != null
                && !TypeConversions.ToBool(GetText(result, "isError"))
                && GetText(result, "Status") == "0";
        }
    }
}
