/*
 * COM-visible holder, serialized as Z16, for a single non-tax receipt number string.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("Z16")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class NonTaxReceiptInfo
    {
        [XmlElement("nonTaxReceiptNumber")]
        public string NonTaxReceiptNumber { get; set; }
    }
}
