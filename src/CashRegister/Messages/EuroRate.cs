/*
 * Cash register message serialized as euroRate whose XML text is the rate; the decimal Rate and
 * the string RateXml are two views over one XmlDecimal wrapper.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Ixledex.CashRegister.Messages.Types;

namespace Ixledex.CashRegister.Messages
{
    [XmlType("euroRate")]
    public class EuroRate : CashRegisterMessage
    {
        private XmlDecimal rateXml = new XmlDecimal();

        /// <summary>
        /// Hidden from XML. Reads and writes go through implicit conversions of the wrapper, and a
        /// change notification is raised only when the new value differs.
        /// </summary>
        [XmlIgnore]
        public decimal Rate
        {
            get
            {
                return this.rateXml;
            }

            set
            {
                if (this.rateXml == value)
                {
                    return;
                }

                this.rateXml = value;
                this.OnPropertyChanged("Rate");
            }
        }

        [XmlText]
        [ComVisible(false)]
        public string RateXml
        {
            get
            {
                return this.rateXml.Value;
            }

            set
            {
                this.rateXml = new XmlDecimal()
                {
                    Value = value
                };
            }
        }
    }
}
