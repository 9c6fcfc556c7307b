/*
 * Describes one payment method in a cash register message. Its amount and exchange rate are each
 * held both as a nullable decimal and as text for the XML serializer. Setting either form updates
 * the other through AeeFormatter, and the change checks stop the mutual calls once both agree. The
 * sum and rate elements are written only when their decimal has a value. ItemPrintingBase pairs an
 * optional item with its item details.
 */
using System.Xml.Serialization;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegister.Messages.Tcu
{
    public class PaymentMethod
    {
        private decimal? sum;
        private string sumXml;
        /// <summary>
        /// Árfolyam, csak olyan fizetőeszközre, melynek pénzneme eltérő a rögzítő kassza helyi pénznemétől.
        /// </summary>
        private decimal? rate;
        private string rateXml;

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlIgnore]
        public decimal? Sum
        {
            get { return sum; }
            set
            {
                if (sum == value)
                    return;
                sum = value;
                // Clearing Sum leaves SumXml with its previous text. The element is still left
                // out, because ShouldSerializeSumXml looks at Sum.
                if (sum == null)
                    return;
                SumXml = sum.Value.ToString(new AeeFormatter());
            }
        }

        [XmlElement("sum")]
        public string SumXml
        {
            get { return sumXml; }
            set
            {
                if (sumXml == value)
                    return;
                sumXml = value;
                // An empty or null text leaves Sum as it was instead of clearing it.
                if (string.IsNullOrEmpty(sumXml))
                    return;
                Sum = decimal.Parse(sumXml, new AeeFormatter());
            }
        }

        [XmlElement("currency")]
        public string Currency { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlIgnore]
        public decimal? Rate
        {
            get { return rate; }
            set
            {
                if (rate == value)
                    return;
                rate = value;
                if (rate == null)
                    return;
                RateXml = rate.Value.ToString(new AeeFormatter());
            }
        }

        [XmlElement("rate")]
        public string RateXml
        {
            get { return rateXml; }
            set
            {
                if (rateXml == value)
                    return;
                rateXml = value;
                if (string.IsNullOrEmpty(rateXml))
                    return;
                Rate = decimal.Parse(rateXml, new AeeFormatter());
            }
        }

        // Ide azért kell, hogy ne szerializálja xml-ként, ha nincs érték
        public bool ShouldSerializeRateXml()
        {
            // XmlSerializer finds ShouldSerialize methods by naming convention. Checking Rate
            // rather than RateXml makes the element follow the decimal even when old text remains.
            return Rate != null;
        }

        public bool ShouldSerializeSumXml()
        {
            return Sum != null;
        }
    }

    public class ItemPrintingBase
    {
        ///<summary>
        ///printer: optional element
        /// Ilyen kiírja, ha szerepel, amúgy nem
        ///</summary>
        [XmlElement("item")]
        public Item Item { get; set; }
        [XmlElement("itemDetails")]
        public ItemDetails ItemDetails { get; set; }
    }
}
