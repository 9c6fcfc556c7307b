/*
 * COM-visible cash register message describing a collector with a code, a name, a VAT code, two
 * flags and two decimal amounts. Data annotations carry the validation rules and display names.
 * Every setter returns early when the value is unchanged and otherwise calls OnPropertyChanged
 * with the property's name. MaxValue and Price are decimal views over XmlDecimal properties, and
 * those XmlDecimal properties are what the serializer writes, under the elements MaxValue and
 * price.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Ixledex.CashRegister.Messages.Types;
using System.ComponentModel.DataAnnotations;

namespace Ixledex.CashRegister.Messages
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Collector : CashRegisterMessage
    {
        int code;

        /// <summary>
        /// Validation accepts 1 through 99 inclusive. The setter does not enforce the range, so an
        /// out-of-range value is stored and only flagged by validation.
        /// </summary>
        [Range(1, 99, ErrorMessage="A kódnak 1 és 99 közé kell esnie")]
        [DisplayName("Kód")]
        [Required(ErrorMessage = "Kód megadása kötelező")]
        public int Code
        {
            get { return code; }

            set
            {
                if (code == value)
                    return;

                code = value;
                OnPropertyChanged("Code");
            }
        }

        private string name;

        /// <summary>
        /// The 16-character limit applies only under validation; the setter still stores a longer
        /// name.
        /// </summary>
        [StringLength(16, ErrorMessage = "A gyűjtő nevének maximális hossza 16 karakter lehet!")]
        [DisplayName("Gyűjtő neve")]
        [Required(ErrorMessage="Név megadása kötelező")]
        public string Name
        {
            get { return name; }
            set
            {
                if (name == value)
                    return;

                name = value;
                OnPropertyChanged("Name");
            }
        }

        private string vatCode;

        [DisplayName("Áfa azonosító")]
        [Required(ErrorMessage = "Áfa megadása kötelező")]
        public string VatCode
        {
            get { return vatCode; }
            set
            {
                if (vatCode == value)
                    return;

                vatCode = value;
                OnPropertyChanged("VatCode");
            }
        }

        private bool isOneItem;

        [DisplayName("Egytételes")]
        [Required]
        public bool IsOneItem
        {
            get { return isOneItem; }
            set
            {
                if (isOneItem == value)
                    return;

                isOneItem = value;
                OnPropertyChanged("IsOneItem");
            }
        }

        private bool isProgrammed;

        [DisplayName("Beprogramozott")]
        public bool IsProgrammed
        {
            get
            {
                return isProgrammed;
            }
            set
            {
                if (isProgrammed == value)
                    return;

                isProgrammed = value;
                OnPropertyChanged("IsProgrammed");
            }
        }

        /// <summary>
        /// The serializer ignores this property. Reads and writes go through MaxValueXml with
        /// conversions between decimal and XmlDecimal, so the two never hold different values.
        /// </summary>
        [XmlIgnore]
        public decimal MaxValue
        {
            get
            {
                return MaxValueXml;
            }
            set
            {
                if ((decimal)MaxValueXml == value)
                    return;
                
                MaxValueXml = value;
                OnPropertyChanged("MaxValue");
            }
        }

        /// <summary>
        /// Assigning this property directly, as the deserializer does, raises no change
        /// notification for MaxValue.
        /// </summary>
        [ComVisible(false)]
        [XmlElement("MaxValue")]
        public XmlDecimal MaxValueXml { get; set; }

        [XmlIgnore]
        public decimal Price
        {
            get
            {
                return PriceXml;
            }
            set
            {
                if ((decimal)PriceXml == value)
                    return;

                PriceXml = value;
                OnPropertyChanged("Price");
            }
        }

        /// <summary>
        /// Same pattern as MaxValueXml, serialized as price; direct assignment raises no
        /// notification for Price.
        /// </summary>
        [ComVisible(false)]
        [XmlElement("price")]
        public XmlDecimal PriceXml { get; set; }

        private bool priceFinal;

        /// <summary>
        /// Serialized under the lowercase name priceFinal, while the other plain properties use
        /// their own names.
        /// </summary>
        [XmlElement("priceFinal")]
        public bool PriceFinal
        {
            get
            {
                return priceFinal;
            }
            set
            {
                if (priceFinal == value)
                    return;

                priceFinal = value;
                OnPropertyChanged("PriceFinal");
            }
        }
    }
}
