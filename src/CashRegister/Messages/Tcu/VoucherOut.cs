/*
 * Serializes its CustomizedFields as a ZQQ element inside UKN.
 */
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("UKN")]
    public class VoucherOut
    {
		[XmlElement("ZQQ")]
		public CustomizedFields CustomizedFields { get; set; }
    }
}
