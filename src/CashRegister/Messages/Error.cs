/*
 * Carries an error description as the plain text content of an error XML element.
 */
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages
{
    [XmlType("error")]
    public class Error : CashRegisterMessage
    {
        /// <summary>
        /// Описание на грешката.
        /// </summary>
        [XmlText]
        public string Text { get; set; }
    }
}
