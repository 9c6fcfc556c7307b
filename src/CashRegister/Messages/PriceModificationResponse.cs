using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages
{
    [XmlType("priceModificationResponse")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class PriceModificationResponse : CashRegisterMessage
    {
        /// <summary>
        /// Главна отклонка, която е приета.
        /// В случай, че главната отклонка не е приета този елемент буди null.
        /// </summary>
        [XmlElement("subtotalPriceModification")]
        public PriceModification SubTotalModification { get; set; }

        /// <summary>
        /// Отклонка по артикул, която е приета.
        /// В случай, че нито една отклонка по артикул не е приета този елемент ще бъде null.
        /// </summary>
        [XmlArray("items")]
        [XmlArrayItem("item")]
        [ComVisible(false)]
        public List<PriceModification> Items { get; set; }

        /// <summary>
        /// Items is hidden from COM, so COM clients add entries through this method. The list is
        /// created on first use, so Items stays null until an item is added.
        /// </summary>
        [ComVisible(true)]
        public void AddItem(PriceModification item)
        {
            if (Items == null)
            {
                Items = new List<PriceModification>();
            }

            Items.Add(item);
        }
    }
}
