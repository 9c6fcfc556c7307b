/*
 * Serializes a bill number as the text content of a receipt element.
 */
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("receipt")]
    public class ReceiptByBillNumber
    {
        [XmlText]
        public string BillNumber { get; set; }
    }
}
