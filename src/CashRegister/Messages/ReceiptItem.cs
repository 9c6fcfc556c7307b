/*
 * One receipt line as a change-notifying XML message. Each setter ignores an unchanged value;
 * otherwise it stores the value and raises PropertyChanged, which also sets Changed. The decimal
 * amounts are views over XmlDecimal properties, and the serializer writes those as the quantity,
 * price, totalPrice and priceWithDiscount elements while ignoring the decimal views.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Ixledex.CashRegister.Messages.Types;

namespace Ixledex.CashRegister.Messages
{
	[XmlType("receiptItem")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ReceiptItem : CashRegisterMessage
	{
		private int id;
		private int pluId;
		private string barCode;
		private string vatCode;
		private ReceiptItemType receiptItemType;
		private Currency currency;
		private string name;
        private string receiptId;
        private int connectedItem;
        private string unit;

		[XmlElement("id")]
		public int Id
		{
			get { return id; }
			set
			{
				// An equal value returns early, so no event is raised and Changed is left
				// untouched; every other wrapped setter in this class follows the same rule.
				if (id == value)
					return;
				id = value;
				OnPropertyChanged("Id");
			}
		}

		[XmlElement("connectedItem")]
		public int ConnectedItem
		{
			get { return connectedItem; }
			set
			{
				if (connectedItem == value)
					return;
				connectedItem = value;
				OnPropertyChanged("ConnectedItem");
			}
		}

		[XmlElement("pluId")]
		public int PluId
		{
			get { return pluId; }
			set
			{
				if (pluId == value)
					return;
				pluId = value;
				OnPropertyChanged("PluId");
			}
		}

		[XmlElement("barCode")]
		public string BarCode
		{
			get { return barCode; }
			set
			{
				if (barCode == value)
					return;
				barCode = value;
				OnPropertyChanged("BarCode");
			}
		}

		[XmlElement("name")]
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

		[XmlElement("vatCode")]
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

		[XmlElement("receiptId")]
		public string ReceiptId
		{
			get { return receiptId; }
			set
			{
				if (receiptId == value)
					return;
				receiptId = value;
				OnPropertyChanged("ReceiptId");
			}
		}

		[XmlIgnore]
		public decimal Quantity
		{
			get { return QuantityXml; }
			set
			{
				// The comparison and the store both go through the XmlDecimal property. Assigning
				// QuantityXml directly, as deserialization does, therefore changes Quantity
				// without raising PropertyChanged.
				if ((decimal)QuantityXml == value)
					return;
				QuantityXml = value;
				OnPropertyChanged("Quantity");
			}
		}
        /// <summary>
        /// This is the property the serializer reads and writes; the decimal Quantity converts to
        /// and from it.
        /// </summary>
        [ComVisible(false)]
        [XmlElement("quantity")]
        public XmlDecimal QuantityXml { get; set; }


        [XmlIgnore]
		public decimal Price
		{
			get { return PriceXml; }
			set
			{
				if ((decimal)PriceXml == value)
					return;
				PriceXml = value;
				OnPropertyChanged("Price");
			}
		}

		[XmlElement("price")]
        [ComVisible(false)]
        public XmlDecimal PriceXml { get; set; }

		/// <summary>
		/// TotalPrice is stored as given; nothing here derives it from Price and Quantity.
		/// </summary>
		[XmlIgnore]
		public decimal TotalPrice
		{
            get { return TotalPriceXml; }
			set
			{
				if ((decimal)TotalPriceXml == value)
					return;
				TotalPriceXml = value; 
				OnPropertyChanged("TotalPrice");
			}
		}

		[XmlElement("totalPrice")]
        [ComVisible(false)]
        public XmlDecimal TotalPriceXml { get; set; }

		[XmlElement("currency")]
		public Currency Currency
		{
			get { return currency; }
			set
			{
				if (currency == value)
					return;
				currency = value;
				OnPropertyChanged("Currency");
			}
		}


        /// <summary>
        /// Still serialized, as priceWithDiscount, and backed by XmlDecimal in the same way as the
        /// other amounts.
        /// </summary>
        [XmlIgnore]
        [Obsolete]
        public decimal PriceWithDiscount
        {
            get { return PriceWithDiscountXml; }
            set
            {
                if ((decimal)PriceWithDiscountXml == value)
                    return;
                PriceWithDiscountXml = value;
                OnPropertyChanged("PriceWithDiscount");
            }
        }
        [ComVisible(false)]
        [XmlElement("priceWithDiscount")]
        [Obsolete]
        public XmlDecimal PriceWithDiscountXml { get; set; }


		[XmlElement("receiptItemType")]
		public ReceiptItemType ReceiptItemType
		{
			get { return receiptItemType; }
			set
			{
				if (receiptItemType == value)
					return;
				receiptItemType = value;
				OnPropertyChanged("ReceiptItemType");
			}
		}

		[XmlElement("unit")]
		public string Unit
		{
			get { return unit; }
			set
			{
				if (unit == value)
					return;
				unit = value;
				OnPropertyChanged("Unit");
			}
		}

        public ReceiptItem()
		{
            // The field starts at 0, so this assignment passes the equality check and raises
            // PropertyChanged, leaving every new ReceiptItem with Changed set to true.
            ConnectedItem = -1;
		}
	}
}
