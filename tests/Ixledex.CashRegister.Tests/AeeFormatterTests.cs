/*
 * Checks that the Xml wrapper types and MessageTransformer write and read numbers and dates in one
 * fixed invariant form, whatever the thread culture. The test switches the current thread to a
 * culture with a decimal comma and another date layout and runs every conversion. It restores the
 * saved culture in finally so later tests on the same thread are unaffected.
 */
using System;
using System.Globalization;
using System.Threading;
using Ixledex.CashRegister.Interfaces;
using Ixledex.CashRegister.Messages;
using Ixledex.CashRegister.Messages.Tcu;
using Ixledex.CashRegister.Messages.Types;
using Xunit;
using Receipt = Ixledex.CashRegister.Messages.Receipt;

namespace Ixledex.CashRegister.Tests
{
    public class AeeFormatterTests
    {
        [Fact]
        public void NumbersAndDatesIgnoreThreadCulture()
        {
            // hu-HU writes a decimal comma and dates as "2024. 03. 05.".
            var saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("hu-HU");
            try
            {
                var when = new DateTime(2024, 3, 5, 14, 7, 9);
                Assert.Equal("1234.5", new XmlDecimal(1234.5m).Value);
                Assert.Equal(-0.25m, new XmlDecimal { Value = "-0.25" }.ToDecimal());
                Assert.Equal("0.125", new XmlNullableDecimal(0.125m).Value);
                Assert.Equal(7.5m, new XmlNullableDecimal { Value = "7.5" }.ToDecimal());
                // The nullable wrappers map null to the empty string and an empty string back to
                // null.
                Assert.Equal("", new XmlNullableDecimal(null).Value);
                Assert.Null(new XmlNullableDecimal { Value = "" }.ToDecimal());
                Assert.Equal("2024-03-05", new XmlDate(when).Value);
                Assert.Equal(when.Date, new XmlDate { Value = "2024-03-05" }.ToDateTime());
                Assert.Equal("2024-03-05 14:07:09", new XmlNullableDateTime(when).Value);
                Assert.Equal(when, new XmlNullableDateTime { Value = "2024-03-05 14:07:09" }.ToDateTime());
                Assert.Equal("", new XmlNullableDateTime(null).Value);
                Assert.Null(new XmlNullableDateTime { Value = "" }.ToDateTime());

                var receipt = MessageTransformer.FromXml<Receipt>("<receipt><totalCost>1234.56</totalCost><date>2024-03-05 14:07:09</date></receipt>");
                Assert.Equal(when, receipt.Date);
                Assert.Equal(1234.56m, receipt.TotalCost);
                Assert.Contains("<date>2024-03-05 14:07:09</date>", MessageTransformer.ToXml(receipt));
                // A receipt with no date element reads with Date at DateTime.MinValue instead of
                // failing.
                Assert.Equal(DateTime.MinValue, MessageTransformer.FromXml<Receipt>("<receipt />").Date);
                // OpeningDateXml is the string form behind OpeningDate, so setting it parses the
                // same date and time layout.
                Assert.Equal(when, new Status { OpeningDateXml = "2024-03-05 14:07:09" }.OpeningDate);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }
    }
}
