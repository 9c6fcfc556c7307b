/*
 * Each receipt child element becomes one list entry, with no wrapping list element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("receipts")]
    public class ReceiptsResponse
    {
        [XmlElement("receipt")]
        public List<OneReceiptResponse> Receipts { get; set; }
    }
}
