/*
 * Carries a message whose only content is the text of an info element.
 */
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages
{
    [XmlType("info")]
    public class Info : CashRegisterMessage
    {
        [XmlText]
        public string Text { get; set; }
    }
}
