/*
 * Tests message objects in memory. It covers change notification and the Changed flag on Receipt,
 * and how TotalCost stays in step with its string form TotalCostXml. It also covers the combined
 * receipt number, item lookup by index, validation, and the alignment and font size views on
 * FooterSimpleText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixledex.CashRegister.Messages;
using Xunit;

namespace Ixledex.CashRegister.Tests
{
    public class MessageObjectTests
    {
        [Fact]
        public void ReceiptNotifiesOnlyRealChangesAndKeepsTotalsInStep()
        {
            var receipt = new Receipt();
            var names = new List<string>();
            receipt.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            // Setting these properties to the values they already hold raises no PropertyChanged
            // and leaves Changed false.
            receipt.ApNumber = null;
            receipt.Date = DateTime.MinValue;
            receipt.TotalCostXml = null;
            Assert.False(receipt.Changed);

            receipt.ApNumber = "A1";
            // The repeated value raises no second notification, so ApNumber appears once in the
            // expected list.
            receipt.ApNumber = "A1";
            receipt.TotalCost = 12.5m;
            Assert.Equal("12.5", receipt.TotalCostXml);
            // Setting the string form also notifies under TotalCost, not TotalCostXml; the five
            // TotalCost entries come from 12.5, 7.25, the empty string, 3 and null.
            receipt.TotalCostXml = "7.25";
            Assert.Equal(7.25m, receipt.TotalCost);
            // An empty string clears the decimal to null, and a null decimal writes back as an
            // empty string.
            receipt.TotalCostXml = "";
            Assert.Null(receipt.TotalCost);
            receipt.TotalCost = 3m;
            receipt.TotalCost = null;
            Assert.Equal("", receipt.TotalCostXml);
            receipt.Date = new DateTime(2024, 3, 5);
            receipt.Date = new DateTime(2024, 3, 5);
            Assert.True(receipt.Changed);
            Assert.Equal(new[] { "ApNumber", "TotalCost", "TotalCost", "TotalCost", "TotalCost", "TotalCost", "Date" }, names);
        }

#pragma warning disable 618
        /// <summary>
        /// Warning 618 is silenced around this test because a member it uses is marked Obsolete.
        /// From the rows, 12 and 34 give 0012/00034: the first part is padded to four digits and
        /// the second to five. Longer numbers are kept whole, and a missing part gives null.
        /// </summary>
        [Theory]
        [InlineData(12, 34, "0012/00034")]
        [InlineData(123456, 1234567, "123456/1234567")]
        [InlineData(null, 34, null)]
        [InlineData(12, null, null)]
        public void FullReceiptNumberPadsBothParts(int? closedDays, int? number, string expected)
        {
            Assert.Equal(expected, new Receipt { ClosedDaysNumber = closedDays, ReceiptNumber = number }.FullReceiptNumber);
        }
#pragma warning restore 618

        [Fact]
        public void ItemsByIndexAndValidation()
        {
            var receipt = new Receipt();
            // GetItemByIndex returns null instead of throwing when Items is unset or the index is
            // past the end.
            Assert.Null(receipt.GetItemByIndex(0));
            receipt.Items = new List<ReceiptItem> { new ReceiptItem { Name = "a" } };
            Assert.Equal("a", receipt.GetItemByIndex(0).Name);
            Assert.Null(receipt.GetItemByIndex(1));
            string errors;
            // A valid receipt reports true with an empty error string, not null.
            Assert.True(receipt.ValidateObject(out errors));
            Assert.Equal("", errors);
        }

        [Fact]
        public void AlignFlagsAreViewsOfAlign()
        {
            var text = new FooterSimpleText();
            var names = new List<string>();
            text.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            // A new FooterSimpleText starts left-aligned.
            Assert.True(text.LeftAlign);
            text.CenterAlign = true;
            Assert.Equal(TcuAlign.Center, text.Align);
            Assert.False(text.LeftAlign || text.RightAlign);
            // Clearing a flag does not move Align: after CenterAlign and LeftAlign are set false
            // it is still Center.
            text.CenterAlign = false;
            text.LeftAlign = false;
            Assert.Equal(TcuAlign.Center, text.Align);
            text.Align = TcuAlign.Right;
            text.Align = TcuAlign.Right;
            Assert.True(text.RightAlign);
            Assert.False(text.CenterAlign || text.LeftAlign);
            // Align is notified twice, once for CenterAlign = true and once for the first Right;
            // the repeated Right raises nothing.
            Assert.Equal(2, names.Count(n => n == "Align"));

            // FontSize is 12 normally and doubles to 24 while DoubleHeight is set.
            Assert.Equal(12, text.FontSize);
            text.DoubleHeight = true;
            Assert.Equal(24, text.FontSize);
            text.DoubleHeight = false;
            Assert.Equal(12, text.FontSize);
        }
    }
}
