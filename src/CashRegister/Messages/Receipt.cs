/*
 * Holds one receipt as exchanged with the cash register, maps each property to an XML element and
 * exposes the object to COM through a generated dual interface. Most setters store a value only
 * when it differs and then call OnPropertyChanged with the property's name, so bindings see only
 * real changes. The amount and the date each have a typed property for code and a paired property
 * that the serializer reads and writes. Nullable numbers and generic lists are hidden from COM,
 * and COM clients reach the lists through the count properties and the index getters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Ixledex.CashRegister.Interfaces;
using Ixledex.CashRegister.Messages.Tcu;

namespace Ixledex.CashRegister.Messages
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [XmlType("receipt")]
    public class Receipt : CashRegisterMessage
    {
        private string apNumber;
        private int? closedDaysNumber;
        private int? receiptNumber;
        private ReceiptType receiptType;
        private string userId;
        private decimal? totalCost;
        private string totalCostXml;
        private string taxerId;
        private string taxerName;
        private string taxerAddress;
        private string stornoReceiptNumber;
        private string originalReceiptNumber;
        private bool receiptRemoved;

        [XmlElement("apNumber")]
        public string ApNumber
        {
            get { return apNumber; }
            set
            {
                // Returning on an unchanged value keeps OnPropertyChanged from firing when the
                // serializer or a caller writes the same value again.
                if (apNumber == value)
                    return;
                apNumber = value;
                OnPropertyChanged("ApNumber");
            }
        }

        [ComVisible(false)]
        [XmlElement("closedDaysNumber")]
        public int? ClosedDaysNumber
        {
            get { return closedDaysNumber; }
            set
            {
                if (closedDaysNumber == value)
                    return;
                closedDaysNumber = value;
                OnPropertyChanged("ClosedDaysNumber");
            }
        }

        [XmlIgnore]
        [Obsolete("Use ReceiptId")]
        public string FullReceiptNumber
        {
            get
            {
                // Returns null unless both numbers are set. Otherwise it pads the closed-days
                // number to four digits and the receipt number to five, so 12 and 345 give
                // "0012/00345". PadLeft never truncates, so a longer number such as 123456 is kept
                // whole.
                return ClosedDaysNumber == null || ReceiptNumber == null
                    ? null
                    : string.Format("{0}/{1}", ClosedDaysNumber.ToString().PadLeft(4, '0'),
                        ReceiptNumber.ToString().PadLeft(5, '0'));
            }
        }

        /// <summary>
        /// This is a plain auto-property, so setting it raises no change notification.
        /// </summary>
        [XmlElement("receiptId")]
        public string ReceiptId { get; set; }

        [ComVisible(false)]
        [XmlElement("receiptNumber")]
        public int? ReceiptNumber
        {
            get { return receiptNumber; }
            set
            {
                if (receiptNumber == value)
                    return;
                receiptNumber = value;
                OnPropertyChanged("ReceiptNumber");
            }
        }

        [XmlElement("stornoReceiptNumber")]
        public string StornoReceiptNumber
        {
            get { return stornoReceiptNumber; }
            set
            {
                if (stornoReceiptNumber == value)
                    return;
                stornoReceiptNumber = value;
                OnPropertyChanged("StornoReceiptNumber");
            }
        }

        [XmlElement("receiptRemoved")]
        public bool ReceiptRemoved
        {
            get { return receiptRemoved; }
            set
            {
                if (receiptRemoved == value)
                    return;
                receiptRemoved = value;
                OnPropertyChanged("ReceiptRemoved");
            }
        }

        [XmlElement("originalReceiptNumber")]
        public string OriginalReceiptNumber
        {
            get { return originalReceiptNumber; }
            set
            {
                if (originalReceiptNumber == value)
                    return;
                originalReceiptNumber = value;
                OnPropertyChanged("OriginalReceiptNumber");
            }
        }

        [XmlElement("receiptType")]
        public ReceiptType ReceiptType
        {
            get { return receiptType; }
            set
            {
                if (receiptType == value)
                    return;
                receiptType = value;
                OnPropertyChanged("ReceiptType");
            }
        }

        [XmlElement("userId")]
        public string UserId
        {
            get { return userId; }
            set
            {
                if (userId == value)
                    return;
                userId = value;
                OnPropertyChanged("UserId");
            }
        }

        /// <summary>
        /// The serializer ignores this property; the amount travels through TotalCostXml, which
        /// this setter rewrites with the AeeFormatter text, or with an empty string when the amount
        /// is cleared.
        /// </summary>
        [XmlIgnore]
        [ComVisible(false)]
        public decimal? TotalCost
        {
            get { return totalCost; }
            set
            {
                if (totalCost == value)
                    return;
                totalCost = value;
                // Setting TotalCostXml re-enters this setter with the parsed value, and that call
                // returns at once when the parsed value equals the one just stored.
                TotalCostXml = totalCost != null ? totalCost.Value.ToString(new AeeFormatter()) : string.Empty;
                OnPropertyChanged("TotalCost");
            }
        }

        /// <summary>
        /// The serializer uses this property. It raises no notification of its own, and an empty or
        /// null text clears TotalCost.
        /// </summary>
        [XmlElement("totalCost")]
        public string TotalCostXml
        {
            get { return totalCostXml; }
            set
            {
                if (totalCostXml == value)
                    return;
                totalCostXml = value;
                // A non-empty text must be one AeeFormatter can parse. The parsed value goes to
                // TotalCost, which raises the notification and, when the value changed, rewrites
                // this text with the formatter's output.
                TotalCost = !string.IsNullOrEmpty(totalCostXml) ? (decimal?)decimal.Parse(totalCostXml, new AeeFormatter()) : null;
            }
        }

        [XmlElement("taxerId")]
        public string TaxerId
        {
            get { return taxerId; }
            set
            {
                if (taxerId == value)
                    return;
                taxerId = value;
                OnPropertyChanged("TaxerId");
            }
        }

        [XmlElement("taxerName")]
        public string TaxerName
        {
            get { return taxerName; }
            set
            {
                if (taxerName == value)
                    return;
                taxerName = value;
                OnPropertyChanged("TaxerName");
            }
        }

        [XmlElement("taxerAddress")]
        public string TaxerAddress
        {
            get { return taxerAddress; }
            set
            {
                if (taxerAddress == value)
                    return;
                taxerAddress = value;
                OnPropertyChanged("TaxerAddress");
            }
        }

        /// <summary>
        /// Gives a DateTime view of DateXml, which is what the serializer writes. The setter
        /// compares through the same conversion and raises the notification as Date, while DateXml
        /// raises none.
        /// </summary>
        [XmlIgnore]
        public DateTime Date
        {
            get { return DateXml; }
            set
            {
                if ((DateTime)DateXml == value)
                    return;
                DateXml = value;
                OnPropertyChanged("Date");
            }
        }

        [XmlElement("date")]
        [ComVisible(false)]
        public XmlDateTime DateXml { get; set; }

        [ComVisible(false)]
        [XmlArray("receiptItems"), XmlArrayItem("receiptItem")]
        public List<ReceiptItem> Items { get; set; }

        /// <summary>
        /// Gives COM clients the list size; a null list counts as zero.
        /// </summary>
        [ComVisible(true)]
        [XmlIgnore]
        public int ItemsCount
        {
            get { return Items != null ? Items.Count : 0; }
        }

        [XmlArray("payments"), XmlArrayItem("payment")]
        [ComVisible(false)]
        public List<Payment> Payments { get; set; }

        [XmlIgnore]
        [ComVisible(true)]
        public int PaymentsCount
        {
            get { return Payments != null ? Payments.Count : 0; }
        }

        /// <summary>
        /// Returns null when the list is missing or the index is at or past its end.
        /// </summary>
        [ComVisible(true)]
        public ReceiptItem GetItemByIndex(int index)
        {
            if (Items == null || index >= Items.Count) return null;
            return Items[index];
        }

        [ComVisible(true)]
        public Payment GetPaymentByIndex(int index)
        {
            if (Payments == null || index >= Payments.Count) return null;
            return Payments[index];
        }
    }
}
