/*
 * A list of Line items serialized under the Z14 XML type name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("Z14")]
    public class CustomerInfo: List<Line>
    {
    }
}
