using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages
{
    /// <summary>
    /// The register's AP number and software version, written as "apNumber/softwareVersion".
    /// </summary>
    [XmlType("apNumber")]
    public class APNumber : CashRegisterMessage
    {
        [XmlText]
        public string Text { get; set; }

        [XmlIgnore]
        public string Ap
        {
            get { return Text.Split('/')[0]; }
        }

        /// <summary>
        /// The software version without its first two characters, as a number.
        /// </summary>
        [XmlIgnore]
        public int Version
        {
            get { return int.Parse(Text.Split('/')[1].Substring(2)); }
        }
    }

    [XmlType("state")]
    public class State : CashRegisterMessage
    {
        [XmlText]
        public CashRegisterState Status { get; set; }
    }

    [XmlType("cashIn")]
    public class CashIn : CashRegisterMessage
    {
        [XmlText]
        public bool IsCashIn { get; set; }
    }

    [XmlType("priceModification")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class PriceModification : CashRegisterMessage
    {
        [XmlElement("value")]
        public decimal Value { get; set; }
    }

    [XmlType("taxPayer")]
    [ComVisible(true)]
    public class TaxPayer : CashRegisterMessage
    {
    }

    [XmlType("cashPretense")]
    [ComVisible(true)]
    public class CashPretense : CashRegisterMessage
    {
    }

    [XmlType("cashInOut")]
    [ComVisible(true)]
    public class CashInOut : CashRegisterMessage
    {
    }

    [XmlType("priceModificationRequest")]
    [ComVisible(true)]
    public class PriceModificationRequest : CashRegisterMessage
    {
    }

    [XmlType("shiftEvent")]
    [ComVisible(true)]
    public class ShiftEvent : CashRegisterMessage
    {
    }

    [XmlType("payment")]
    [ComVisible(true)]
    public class Payment : CashRegisterMessage
    {
    }
}
