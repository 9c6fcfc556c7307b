/*
 * Footer made of formatting elements. The bare XmlElement writes the list flat, with each item as
 * a direct child whose element follows its type among the listed ReceiptFormatter subclasses.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Ixledex.CashRegister.Messages.Tcu
{

    public class FooterDescriptor
    {
        [XmlElement]
        [XmlElement(typeof(Align))]
        [XmlElement(typeof(Barcode))]
        [XmlElement(typeof(Bold))]
        [XmlElement(typeof(LineLeftRight))]
        [XmlElement(typeof(DoubleHeight))]
        [XmlElement(typeof(Line))]
        public List<ReceiptFormatter> Formatters { get; set; }
    }
}
