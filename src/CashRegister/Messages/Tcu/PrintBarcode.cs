/*
 * Z04 message carrying one Barcode under a barcode element.
 */
using System.Xml.Serialization;
namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("Z04")]
    public class PrintBarcode
    {
        [XmlElement("barcode")]
        public Barcode Barcode { get; set; }
    }
}
