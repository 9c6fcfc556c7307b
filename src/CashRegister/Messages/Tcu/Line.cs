/*
 * Receipt formatter whose Text is the text content of a line element.
 */
using System.Xml.Serialization;
namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("line")]
    public class Line : ReceiptFormatter
    {        
        [XmlText()]
        public string Text { get; set; }
    }
}
