/*
 * Delete-item message serialized as deleteItem, adding nothing to ItemPrintingBase.
 */
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("deleteItem")]
    public class DeleteItem : ItemPrintingBase
    {
    }
}
