/*
 * Holds a receipt number, serialized as the text of a receiptId element.
 */
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages
{
    [XmlType("receiptId")]
    public class ReceiptId : CashRegisterMessage
    {
        [XmlText]
        public string ReceiptNumber { get; set; }
    }
}
