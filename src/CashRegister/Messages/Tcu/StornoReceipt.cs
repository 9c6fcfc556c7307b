using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    /// <summary>
    /// Storno on fiscal receipt
    /// It should be attached 0 or 1 time to item of Z-type 3 of DDS Psi Z06 
    /// </summary>
    [XmlType("Z09")]
    public class StornoReceipt : ReceiptWrapper
    {}
    
}
