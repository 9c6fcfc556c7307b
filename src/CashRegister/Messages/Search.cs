using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Ixledex.CashRegister.Messages.Types;

namespace Ixledex.CashRegister.Messages
{
    /// <summary>
    /// Търсене на артикули в базата данни по баркод в зависимост от наличните в нея артикули. 
    /// Полученият резултат е съобщение с дължина до 2048 байта и съдържа информация за открити артикули
    /// съответстващи на зададения баркод
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [XmlType("search")]
    [ComVisible(true)]
    public class Search:CashRegisterMessage
    {
        /// <summary>
        /// Указва, какъв резултат да бъде върнат
        /// </summary>
        [XmlElement("searchType")]
        public SearchType SearchType { get; set; }

        /// <summary>
        /// Указва,в кое поле да се търси
        /// </summary>
        [XmlElement("searchField")]
        public SearchField SearchField { get; set; }

        /// <summary>
        /// Указва от кое поле да започне търсенето
        /// </summary>
        [XmlElement("searchValue")]
        public string SearchValue { get; set; }

        /// <summary>
        /// Only MultiplierXml is serialized. Multiplier is a decimal view that converts on every
        /// get and set.
        /// </summary>
        [XmlIgnore]public decimal Multiplier
        {
            get { return MultiplierXml; }
            set { MultiplierXml = value; }
        }

        /// <summary>
        /// Hidden from COM callers of this AutoDual class, who use Multiplier instead.
        /// </summary>
        [XmlElement("multiplier")]
        [ComVisible(false)]public XmlDecimal MultiplierXml { get; set; }
    }
}
