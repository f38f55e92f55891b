/*
 * Lenient conversions: each returns 0, false or null instead of throwing when the text is null or
 * does not parse. The number and date ones read invariant-culture text, so "1.5" means the same on
 * every machine.
 */
using System;
using System.Globalization;

namespace PeopleCommon.Utilities
{
    /// <summary>
    /// Conversions from the text that the People HR API and the settings hold
    /// </summary>
    public static class TypeConversions
    {
        public static int ToInt(string text)
        {
            // Out-of-range input also gives 0: "2147483648" is one past int.MaxValue.
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        public static bool ToBool(string text)
        {
            // Only "true" in any letter case, with spaces around it allowed, gives true; "1" or
            // "yes" gives false.
            return bool.TryParse(text, out var value) && value;
        }

        public static double ToDouble(string text)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        public static decimal ToDecimal(string text)
        {
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        public static DateTime? ToDate(string text)
        {
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
                return value;

            return null;
        }
    }
}
