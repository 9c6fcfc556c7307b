/*
 * Splits a one-line address into zip code, city and street part with a regular expression. It also
 * tests whether a text matches a second pattern, which CustomerStatusInfo uses to join an extra
 * header line onto an address.
 */
using System.Text.RegularExpressions;

namespace Ixledex.CashRegister.Messages.Tcu
{
    public class CustomerAddressInfo
    {
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Address { get; set; }

        /// <summary>
        /// Needs four digits and a space, and the city runs to the last ", " because its group is
        /// greedy: "1234 Town, A, B" gives City "Town, A" and Address "B". The pattern is
        /// unanchored, so any text before the digits is skipped.
        /// </summary>
        private const string AddressPattern = @"(?<zipCode>\d{4}) (?<city>[\S\s]*), (?<address>[\S\s]*)";
        /// <summary>
        /// Matches "em" or "EM", then any single character other than a newline, then later "ajt"
        /// or "AJT".
        /// </summary>
        private const string FloorPattern = @"[\s\S]*(em|EM).[\s\S]*(ajt|AJT)";

        public static CustomerAddressInfo GetAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
                return null;

            var rgx = new Regex(AddressPattern);
            Match match = rgx.Match(address);
            if (!match.Success)
                return null;

            return new CustomerAddressInfo
                       {
                           ZipCode = match.Groups["zipCode"] != null ? match.Groups["zipCode"].Value : null,
                           City = match.Groups["city"] != null ? match.Groups["city"].Value : null,
                           Address = match.Groups["address"] != null ? match.Groups["address"].Value : null,
                       };
        }

        public static bool IsPlusAddressInfo(string str)
        {
            if(string.IsNullOrEmpty(str))
                return false;
            var rgx = new Regex(FloorPattern);
            return rgx.IsMatch(str);
        }
    }
}
