/*
 * Serialized as Z01: a footer descriptor plus an optional alwaysShowQuantity flag.
 */
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("Z01")]
    public class FooterFormatter
    {
        [XmlElement("footer")]
        public FooterDescriptor FooterDescriptor { get; set; }

        [XmlElement("alwaysShowQuantity")]
        public bool? AlwaysShowQuantity { get; set; }

        /// <summary>
        /// XmlSerializer calls this by naming convention; returning false while the flag is null
        /// leaves the element out entirely.
        /// </summary>
        public bool ShouldSerializeAlwaysShowQuantity()
        {
            return this.AlwaysShowQuantity != null;
        }
    }
}
