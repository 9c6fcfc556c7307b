/*
 * VAT type with an id and a rate kept in two linked forms: a decimal for code and a string for
 * XML. Both forms are formatted and parsed through AeeFormatter.
 */
using System.Xml.Serialization;
using Ixledex.CashRegister.Interfaces;


namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("vatType")]
    public class VatType
    {
        private string id;
        private decimal valueField;
        private string valueXml;

        [XmlElement(ElementName = "id")]
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
        [XmlIgnore]
        public  decimal ValueField
        {
            get
            {
                return valueField;
            }
            set
            {
                // The equality checks end the mutual calls between the two setters: ValueField
                // sets ValueXml, which parses back into ValueField, which stops once the value
                // repeats.
                if (valueField == value)
                    return;
                valueField = value;
                ValueXml = value.ToString(new AeeFormatter());
            }
        }
         [XmlElement("value")]
        public string ValueXml
        {
            get { return valueXml; }
            set
            {
                if (valueXml == value)
                    return;
                // The string is stored before parsing, so an unparsable value throws after
                // valueXml has already changed.
                valueXml = value;
                ValueField = decimal.Parse(valueXml, new AeeFormatter());
            }
        }
    }
}
