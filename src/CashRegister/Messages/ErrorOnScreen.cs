/*
 * COM-visible cash register message, serialized as the errorOnScreen XML element, that carries an
 * error text in its errorMessage child element.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages
{
    [XmlType("errorOnScreen")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ErrorOnScreen : CashRegisterMessage
    {
        [XmlElement("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
