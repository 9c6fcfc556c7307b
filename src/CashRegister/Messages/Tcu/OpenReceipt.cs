/*
 * Request body serialized as an openReceipt element with type, VDA and ZQQ child elements.
 */
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("openReceipt")]
    public class OpenReceipt
    {
        [XmlElement("type")]
        public ReceiptType ReceiptType { get; set; }

        [XmlElement("VDA")]
        public string Customer { get; set; }

        [XmlElement("ZQQ")]
        public CustomizedFields CustomizedFields { get; set; }
    }
}
