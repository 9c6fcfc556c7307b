using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    /// <summary>
    /// The names are the text of an align element.
    /// </summary>
    public enum AlignMode
    {
        Left,
        Center,
        Right
    }

    [ComVisible(true)]
    public class BlockCause
    {
    }

    public class CustomizedFields
    {
    }

    [XmlType("PJN")]
    [ComVisible(true)]
    public class CashRegisterReport
    {
    }

    public class DiscountCard
    {
    }

    public class PaymentExtensionBase
    {
    }

    public class Item
    {
    }

    public class ItemDetails
    {
    }

    public class NavBlocked
    {
    }

    public class CollectorValue
    {
    }

    public interface IPrinted
    {
        string NonTaxReceiptNumber { get; set; }

        string ContentXmlName { get; }
    }

    [XmlType("barcode")]
    public class Barcode : ReceiptFormatter
    {
    }

    [XmlType("bold")]
    public class Bold : ReceiptFormatter
    {
    }

    [XmlType("lineLeftRight")]
    public class LineLeftRight : ReceiptFormatter
    {
    }

    [XmlType("doubleHeight")]
    public class DoubleHeight : ReceiptFormatter
    {
    }

    /// <summary>
    /// Base of the receipts a register reports; the element name picks the kind.
    /// </summary>
    public abstract class ReceiptBase
    {
    }

    [XmlType("NYN")]
    public class Receipt : ReceiptBase
    {
    }

    [XmlType("ESN")]
    public class SimplifiedInvoice : ReceiptBase
    {
    }

    /// <summary>
    /// Printed header lines, each child's element name picking its formatter.
    /// </summary>
    public class Header
    {
        [XmlElement(typeof(Align))]
        [XmlElement(typeof(Barcode))]
        [XmlElement(typeof(Bold))]
        [XmlElement(typeof(LineLeftRight))]
        [XmlElement(typeof(DoubleHeight))]
        [XmlElement(typeof(Line))]
        public List<ReceiptFormatter> HeaderFormatters { get; set; }
    }
}
