/*
 * Receipt response holding one receipt: an NYN element is read as Receipt and an ESN element as
 * SimplifiedInvoice.
 */
using System.Xml.Serialization;
namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("receipt")]
    public class OneReceiptResponse
    {
        [XmlElement("NYN", typeof(Receipt))]
        [XmlElement("ESN", typeof(SimplifiedInvoice))]
        public ReceiptBase Receipt { get; set; }
    }
}
