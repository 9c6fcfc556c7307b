/*
 * Checks how a Status parsed from register XML exposes its enums, opening date and a version
 * number, and how CustomerStatusInfo and CustomerAddressInfo turn the status header lines into a
 * customer's name, addresses, premise name and tax number. Each status is built from XML through
 * MessageTransformerTests.Same before its values are read. The Lines helper lets each case give
 * its header lines as one pipe-separated string.
 */
using System;
using Ixledex.CashRegister.Messages;
using Ixledex.CashRegister.Messages.Tcu;
using Xunit;

namespace Ixledex.CashRegister.Tests
{
    public class StatusTests
    {
        private static string Lines(string lines)
        {
            // Turns "A||B" into <line>A</line><line></line><line>B</line>, then writes the empty
            // element in self-closing form, giving <line>A</line><line /><line>B</line>.
            return ("<line>" + lines.Replace("|", "</line><line>") + "</line>").Replace("<line></line>", "<line />");
        }

        [Fact]
        public void StatusFromRegisterGivesVersionAndCustomer()
        {
            var status = MessageTransformerTests.Same<Status>("<status><apNumber>A12345678</apNumber><state>ReceiptOpen</state>"
                + "<displayState>Text</displayState><headerLines>" + Lines("Bolt Kft.|1234 Város, Fő utca 5|Bolt 2|5678 Falu, Kis út 1|Adószám: 12345678-1-42")
                + "</headerLines><lastCloseSequenceNumber>7</lastCloseSequenceNumber><printerState>PaperOut</printerState><mode>Offline</mode>"
                + "<registered>true</registered><batteryLevel>80</batteryLevel><softwareVersion>AB12</softwareVersion>"
                + "<openingDate>2024-03-05 14:07:09</openingDate></status>");
            Assert.Equal(CashRegisterState.ReceiptOpen, status.CashRegisterState);
            Assert.Equal(DisplayState.Text, status.DisplayState);
            Assert.Equal(PrinterState.PaperOut, status.PrinterState);
            Assert.Equal(CashRegisterMode.Offline, status.CashRegisterMode);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9), status.OpeningDate);
            Assert.Equal(12, status.Version());

            var customer = CustomerStatusInfo.FromStatus(status);
            Assert.Equal("Bolt Kft.", customer.Name);
            Assert.Equal("12345678-1-42", customer.TaxNumber);
            Assert.Equal("Bolt 2", customer.PremiseName);
            Assert.Equal("Kis út 1", customer.PremiseAddress.Address);
        }

        [Theory]
        [InlineData(null, 2)]
        [InlineData("A", 3)]
        [InlineData("AB1x", 3)]
        public void VersionFromSoftwareVersion(string softwareVersion, int expected)
        {
            // Set against the 12 that "AB12" gives above, no software version gives 2, while a
            // one-character value or one whose tail is not all digits gives 3.
            Assert.Equal(expected, new Status { SoftwareVersion = softwareVersion }.Version());
        }

        [Theory]
        [InlineData("N|1234 Város|Fő utca 5|2. em. 3. ajt|Bolt|5678 Falu|Kis út 1|Adószám: 111",
            "N;1234;Város;Fő utca 5 2. em. 3. ajt;Bolt;5678;Falu;Kis út 1;111")]
        [InlineData("N|1234 Város, Fő utca 5|5678 Falu, Kis út 1|Adószám: 111", "N;1234;Város;Fő utca 5;N;5678;Falu;Kis út 1;111")]
        [InlineData("N|1234 Város, Fő utca 5||5678 Falu, Kis út 1|111", "N;1234;Város;Fő utca 5;N;5678;Falu;Kis út 1;111")]
        public void CustomerFromHeaderLines(string lines, string expected)
        {
            var status = MessageTransformerTests.Same<Status>("<status><headerLines>" + Lines(lines) + "</headerLines>"
                + "<lastCloseSequenceNumber>0</lastCloseSequenceNumber><registered>false</registered><batteryLevel>0</batteryLevel></status>");
            var c = CustomerStatusInfo.FromStatus(status);
            // Joining the nine fields with ';' lets one string check them all. The eight-line case
            // keeps zip and city on one line and the street on the next, with the floor-and-door
            // line appended to the street. With four lines, or with a blank premise line, the
            // premise name falls back to the name. A tax line without a label is kept as is.
            Assert.Equal(expected, string.Join(";", c.Name, c.Address.ZipCode, c.Address.City, c.Address.Address, c.PremiseName,
                c.PremiseAddress.ZipCode, c.PremiseAddress.City, c.PremiseAddress.Address, c.TaxNumber));
        }

        [Theory]
        [InlineData("N")]
        [InlineData("N|1234 Város|Fő utca 5")]
        public void NoCustomerWithoutFourHeaderLines(string lines)
        {
            // Fewer than four header lines, or none at all, give no customer rather than a partly
            // filled one.
            Assert.Null(CustomerStatusInfo.FromStatus(null));
            Assert.Null(CustomerStatusInfo.FromStatus(new Status()));
            Assert.Null(CustomerStatusInfo.FromStatus(MessageTransformerTests.Same<Status>("<status><headerLines>" + Lines(lines) + "</headerLines>"
                + "<lastCloseSequenceNumber>0</lastCloseSequenceNumber><registered>false</registered><batteryLevel>0</batteryLevel></status>")));
        }

        [Theory]
        [InlineData("1234 Nagy Város, Fő utca, 5", "1234;Nagy Város, Fő utca;5")]
        [InlineData("123 Város, Fő utca 5", null)]
        [InlineData("", null)]
        public void AddressSplitsAtLastComma(string address, string expected)
        {
            // The split is at the last comma, so the earlier comma stays in the city. A
            // three-digit leading number or an empty string yields null.
            var a = CustomerAddressInfo.GetAddress(address);
            Assert.Equal(expected, a == null ? null : string.Join(";", a.ZipCode, a.City, a.Address));
        }

        [Theory]
        [InlineData("2. em. 3. ajt", true)]
        [InlineData("FSZ. EM 1 AJT", true)]
        [InlineData("3. ajt 2. em", false)]
        [InlineData(null, false)]
        public void FloorAndDoorLine(string line, bool expected)
        {
            // The floor part must come before the door part, and case is ignored.
            Assert.Equal(expected, CustomerAddressInfo.IsPlusAddressInfo(line));
        }
    }
}
