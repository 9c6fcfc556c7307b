/*
 * Serializes as an abortReceipt element whose text content is the receipt id.
 */
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages
{
    [XmlType("abortReceipt")]
    public class AbortReceipt : CashRegisterMessage
    {
        [XmlText]
        public string ReceiptId { get; set; }
    }
}
