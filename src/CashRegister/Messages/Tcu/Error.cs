using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    /// <summary>
    /// Serialized as the error element, holding the offending text and the error message.
    /// </summary>
    [XmlType("error")]
    public class Error
    {
        /// <summary>
        /// Описание текста причиняващ грешката
        /// </summary>
        [XmlElement("cause")]
        public string Cause { get; set; }

        /// <summary>
        /// Текст на грешката
        /// </summary>
        [XmlElement("message")]
        public string Message { get; set; }
    }
}
