/*
 * Models the plu answer to a search, serialized under the element names given in the attributes. A
 * nested connected Plu and a price list, wrapped in prices and price elements, travel inside it.
 * The class is COM-visible, so PricesItemCount gives COM callers the price count while the generic
 * list is hidden from COM.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Ixledex.CashRegister.Messages.Types;

namespace Ixledex.CashRegister.Messages
{
    public enum PluType
    {
        Product,
        Customer
    }

    /// <summary>
    /// Answer to a PLU search. A connected PLU is sold together with this one.
    /// </summary>
    [XmlType("plu")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Plu : CashRegisterMessage
    {
        [XmlElement("type")]
        public PluType Type { get; set; }

        [XmlElement("vatCode")]
        public string VatCode { get; set; }

        /// <summary>
        /// With DefaultValue 1, XmlSerializer leaves out a quantity equal to 1 when writing.
        /// </summary>
        [XmlElement("quantity")]
        [DefaultValue(typeof(decimal), "1")]
        public decimal Quantity { get; set; }

        [XmlElement("isOneItem")]
        public bool IsOneItem { get; set; }

        [XmlElement("connected")]
        public Plu Connected { get; set; }

        [ComVisible(false)]
        [XmlArray("prices"), XmlArrayItem("price")]
        public List<XmlDecimal> Prices { get; set; }

        [XmlIgnore]
        public int PricesItemCount
        {
            get { return Prices != null ? Prices.Count : 0; }
        }
    }
}
