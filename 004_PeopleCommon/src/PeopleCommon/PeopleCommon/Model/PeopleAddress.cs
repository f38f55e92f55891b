/*
 * Splits a single address string into fields, taking the last piece as the post code and filling
 * the lines, city, state and country from the front.
 */
using System;

namespace PeopleCommon.Model
{
    public class PeopleAddress
    {
        public string Line1 { get; set; } = string.Empty;
        public string Line2 { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public string PostCode { get; set; } = string.Empty;

        public PeopleAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address)) return;

            // Commas, line breaks and br tags all separate pieces, and pieces are not trimmed: "1
            // High St, Town, AB1 2CD" gives Line1 "1 High St", Line2 " Town" and PostCode " AB1
            // 2CD".
            var items = address.Split(new[] { "\r\n", "\n", "<br>", "<br >", "<br/>", "<br />", "," }, StringSplitOptions.None);
            if (items.Length == 0) return;

            PostCode = items[items.Length - 1];
            if (items.Length == 1) return;

            if (items.Length > 0) Line1 = GetValidAddressLine(items[0]);
            if (items.Length > 2) Line2 = GetValidAddressLine(items[1]);
            if (items.Length > 3) City = GetValidAddressLine(items[2]);
            if (items.Length > 4) State = GetValidAddressLine(items[3]);
            // With six or more pieces, all pieces from the fifth up to the one before the post
            // code are rejoined with commas into Country.
            if (items.Length > 5) Country = GetValidAddressLine(string.Join(",", items, 4, items.Length - 5));
        }

        private static string GetValidAddressLine(string text, int maxLength = 100)
        {
            if (!string.IsNullOrEmpty(text))
            {
                return text.Substring(0, Math.Min(maxLength, text.Length));
            }

            return "";
        }
    }
}
