using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    /// <summary>
    /// Description: End of fiscal receipt
    /// It should be attached to the end of fiscal receipt, allowed values “FWFYYY\0D” , high case and low case, where YYY is code of AP, from 1 to 7
    /// </summary>
    [XmlType("closeReceipt")]
    public class CloseReceipt
    {
        private string customerCard;

        [XmlElement("ZQQ")]
        public CustomizedFields CustomizedFields { get; set; }

        [XmlElement("HCN")]
        public string CustomerCard { get {
            return customerCard;
        }
        set { 
            // A value longer than 50 characters is dropped and the previous card is kept. Null
            // clears the card.
            if (value == customerCard || value?.Length > 50)
				return;
            customerCard = value; }
         }
    }
    
}
