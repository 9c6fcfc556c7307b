using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Ixledex.CashRegister.Messages.Types;

namespace Ixledex.CashRegister.Messages.Tcu
{
    /// <summary>
    /// Пореден номер на начина на плащане във фискалния елемент.
    /// </summary>
    [ComVisible(true)]
    [XmlType("paymentCategoryBase")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class CashRegisterItem
    {
        /// <summary>
        /// Валута на плащанията.
        /// </summary>
        [XmlElement("currency")]
        public string Currency { get; set; }

        /// <summary>
        /// Сума платена в начина на плащане.
        /// </summary>
        [XmlIgnore]
        public decimal Sum 
        {
            // COM clients and code use Sum, and XmlSerializer sees only SumXml, which holds the
            // value. A null SumXml reads as zero, and every set replaces SumXml with a new
            // instance.
            get
            {
                return SumXml;
            }
            set
            {
                SumXml = value;
            }
        }

        /// <summary>
        /// Сума платена в начина на плащане.
        /// </summary>
        [XmlElement("paymentCategorySum")]
        [ComVisible(false)]
        public XmlDecimal SumXml { get; set; }

        /// <summary>
        /// Сума платена в начина на плащане в текуща валута.
        /// </summary>
        [XmlIgnore]
        public decimal SumInCurrentCurrency 
        {
            // This is the same pattern as Sum: SumInCurrentCurrencyXml holds the value, a null
            // reads as zero, and each set creates a new instance.
            get
            {
                return SumInCurrentCurrencyXml;
            }
            set
            {
                SumInCurrentCurrencyXml = value;
            }
        }

        /// <summary>
        /// Сума платена в начина на плащане в текуща валута.
        /// </summary>
        [XmlElement("paymentCategorySumInCurrentCurrency")]
        [ComVisible(false)]
        public XmlDecimal SumInCurrentCurrencyXml { get; set; }
        
        /// <summary>
        /// Ако е вярно разпечатката ще е само за обучителни цели.
        /// </summary>
        [XmlElement("isLearningMode")]
        public bool LearningMode { get; set; }
        
        /// <summary>
        /// Валутен курс на плащанията, за разплащания във валута, различна от BGN и EUR.
        /// </summary>
        [XmlIgnore]
        public decimal? Rate 
        {
            // RateXml is the only storage, and Rate converts to and from it.
            get
            {
                return RateXml;
            }
            set
            {
                RateXml = value;
            }
        }

        /// <summary>
        /// Валутен курс на плащанията, за разплащания във валута, различна от BGN и EUR.
        /// </summary>
        [XmlElement("rate")]
        [ComVisible(false)]
        public XmlNullableDecimal RateXml { get; set; }

        /// <summary>
        /// Наименование на пореден номер на начина на плащане във фискалния елемент.
        /// </summary>
        [XmlElement("name")]
        public string Name { get; set; }

        [ComVisible(false)]
        public bool ShouldSerializeRate()
        {
            return Rate.HasValue;
        }
    }
}
