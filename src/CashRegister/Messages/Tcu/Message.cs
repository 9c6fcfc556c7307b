/*
 * Generic envelope serialized as a message element, with a sequenceNumber string and a content
 * element wrapping a payload of reference type T.
 */
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("message")]
    public class Message<T> where T : class
    {
        [XmlElement("sequenceNumber")]
        public string SequenceNumber { get; set; }

        [XmlElement("content")]
        public Content<T> Content { get; set; }
    }
}
