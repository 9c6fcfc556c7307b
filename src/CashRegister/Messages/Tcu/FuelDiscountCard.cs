/*
 * Z13 discount card that adds a card name, serialized as cardName.
 */
using System.Xml.Serialization;
namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("Z13")]
    public class FuelDiscountCard : DiscountCard
    {
        [XmlElement("cardName")]
        public string Name { get; set; }
    }
}
