using System;
using System.Runtime.InteropServices;
using System.Xml;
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

    /// <summary>
    /// Mono's XmlSerializer takes only a string as XmlText of a derived class, so the text goes
    /// through StatusXml.
    /// </summary>
    [XmlType("state")]
    public class State : CashRegisterMessage
    {
        [XmlIgnore]
        public CashRegisterState Status { get; set; }

        [XmlText]
        public string StatusXml
        {
            get { return Status.ToString(); }
            set { Status = (CashRegisterState)Enum.Parse(typeof(CashRegisterState), value); }
        }
    }

    /// <summary>
    /// The text goes through IsCashInXml for the same reason as State's.
    /// </summary>
    [XmlType("cashIn")]
    public class CashIn : CashRegisterMessage
    {
        [XmlIgnore]
        public bool IsCashIn { get; set; }

        [XmlText]
        public string IsCashInXml
        {
            get { return XmlConvert.ToString(IsCashIn); }
            set { IsCashIn = XmlConvert.ToBoolean(value); }
        }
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
