using Ixledex.CashRegister.Interfaces;
using Ixledex.CashRegister.Messages;
using Xunit;

namespace Ixledex.CashRegister.Tests
{
    public class MessageTransformerTests
    {
        [Fact]
        public void ReceiptItemRoundTrip()
        {
            var item = new ReceiptItem { Name = "Kenyér", Quantity = 1.5m, Price = 200m, Currency = Currency.EUR };
            var xml = MessageTransformer.ToXml(item);
            Assert.StartsWith("<receiptItem>", xml);
            var back = MessageTransformer.FromXml<ReceiptItem>(xml);
            Assert.Equal("Kenyér", back.Name);
            Assert.Equal(1.5m, back.Quantity);
            Assert.Equal(Currency.EUR, back.Currency);
        }
    }
}
