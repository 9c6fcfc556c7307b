/*
 * Reads and writes a currency element holding a euro exchange rate. It keeps the decimal EuroRate
 * and its text form EuroRateXml in step: each setter acts only on a changed value and then sets
 * the other, so the mutual calls stop once both agree.
 */
using System.Xml.Serialization;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlRoot("currency")]
    public class CurrencyEuroRate
    {
        private decimal euroRate;
        private string euroRateXml;

        [XmlIgnore]
        public decimal EuroRate
        {
            get { return euroRate; }
            set
            {
                if (euroRate != value)
                {
                    euroRate = value;
                    EuroRateXml = euroRate.ToString(new AeeFormatter());
                }
            }
        }

        [XmlElement("euroRate")]
        public string EuroRateXml
        {
            get { return euroRateXml; }
            set
            {
                if (euroRateXml != value)
                {
                    euroRateXml = value;
                    // The element text must be a number AeeFormatter can parse.
                    EuroRate = decimal.Parse(euroRateXml, new AeeFormatter());
                }
            }
        }
    }
}
