/*
 * Builds customer details from a status's header lines. The first line is the name and the last is
 * the tax number. The lines between hold the customer address, the premise name and the premise
 * address. An address whose first line has no comma is joined with the next line using ", ".
 */
using System;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegister.Messages.Tcu
{
    public class CustomerStatusInfo
    {
        public string Name { get; set; }
        public CustomerAddressInfo Address { get; set; }
        public string PremiseName { get; set; }
        public CustomerAddressInfo PremiseAddress { get; set; }
        public string TaxNumber { get; set; }

        public static CustomerStatusInfo FromStatus(Status status)
        {
            // At least four header lines are needed, otherwise the result is null.
            if (status == null || status.HeaderLines == null || status.HeaderLines.HeaderFormatters == null ||
                status.HeaderLines.HeaderFormatters.Count <= 3)
                return null;
            int count = status.HeaderLines.HeaderFormatters.Count;
            ReceiptFormatter lastItem = null;
            // Leaves lastItem on the final header line, which is where the tax number is read
            // from.
            foreach (var item in status.HeaderLines.HeaderFormatters)
            {
                lastItem = item;
            }
            var customerStatusInfo = new CustomerStatusInfo
                                         {
                                             Name = status.HeaderLines.HeaderFormatters[0].As<Line>().Text,
                                             TaxNumber = lastItem.As<Line>().Text.Replace("Adószám: ", string.Empty)
                                         };
            int index = 2;

            string address = status.HeaderLines.HeaderFormatters[1].As<Line>().Text;
            if (address.IndexOf(",", StringComparison.Ordinal) < 0)
            {
                address = string.Format("{0}, {1}", address, status.HeaderLines.HeaderFormatters[2].As<Line>().Text);
                index = 3;
            }

            // A following line that matches the floor pattern is appended to the address with a
            // space and skipped.
            if (CustomerAddressInfo.IsPlusAddressInfo(status.HeaderLines.HeaderFormatters[index].As<Line>().Text))
            {
                address = string.Format("{0} {1}", address, status.HeaderLines.HeaderFormatters[index].As<Line>().Text);
                index = index + 1;
            }
            customerStatusInfo.Address = CustomerAddressInfo.GetAddress(address.Trim());

            customerStatusInfo.PremiseName = status.HeaderLines.HeaderFormatters[index].As<Line>().Text;
            if (string.IsNullOrEmpty(customerStatusInfo.PremiseName))
                customerStatusInfo.PremiseName = customerStatusInfo.Name;

            if (count == 4)
            {
                customerStatusInfo.PremiseName = customerStatusInfo.Name;
                index--;
            }

            string premiseAddress = status.HeaderLines.HeaderFormatters[index + 1].As<Line>().Text;
            if (premiseAddress.IndexOf(",", StringComparison.Ordinal) < 0)
            {
                premiseAddress = string.Format("{0}, {1}", premiseAddress,
                    status.HeaderLines.HeaderFormatters[index + 2].As<Line>().Text);
            }
            customerStatusInfo.PremiseAddress = CustomerAddressInfo.GetAddress(premiseAddress.Trim());

            return customerStatusInfo;
        }
    }
}
