/*
 * Holds one receipt, written as an NYN element for a Receipt or an ESN element for a
 * SimplifiedInvoice.
 */
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    public class ReceiptWrapper
    {
        [XmlElement("NYN", typeof(Receipt))]
        [XmlElement("ESN", typeof(SimplifiedInvoice))]
        public ReceiptBase Content { get; set; }
    }
}
