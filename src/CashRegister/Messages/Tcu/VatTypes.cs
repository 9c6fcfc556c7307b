/*
 * Lists VAT types as repeated vatType elements directly inside vatTypes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("vatTypes")]
    public class VatTypes
    {
        [XmlElement("vatType")]
        public List<VatType> List { get; set; }
    }
}
