/*
 * Wraps a printed message whose content is of type T, together with its non-tax receipt number,
 * and reports the XML type name declared on T.
 */
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("printed")]
    public class Printed<T> : IPrinted where T : class
    {
        [XmlElement("nonTaxReceiptNumber")]
        public string NonTaxReceiptNumber { get; set; }

        [XmlElement("message")]
        public Message<T> Message { get; set; }

        /// <summary>
        /// Looks only at attributes declared directly on T, not inherited ones, and returns the
        /// first XmlType name found. It returns an empty string when T has no XmlType attribute.
        /// </summary>
        public string ContentXmlName
        {
            get
            {
                XmlTypeAttribute attribute = null;
                foreach (var o in typeof(T).GetCustomAttributes(typeof(XmlTypeAttribute), false))
                {
                    if (o is XmlTypeAttribute)
                    {
                        attribute = (XmlTypeAttribute) o;
                        break;
                    }
                }
                if (attribute != null) return attribute.TypeName;
                return string.Empty;
            }
        }
    }
}
