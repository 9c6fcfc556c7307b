/*
 * Serializes as a receiptCopy element whose text content is Text; setting Text raises no change
 * notification.
 */
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages
{
    [XmlType("receiptCopy")]
    public class ReceiptCopy : CashRegisterMessage
    {
        [XmlText]
        public string Text { get; set; }
    }
}
