/*
 * Generic wrapper for a content element whose single child is read as CashRegisterReport under PJN
 * or as TradeReport under NFN. TypicalInnerContent returns that child cast to T, or null when it
 * is not a T.
 */
using System.Xml.Serialization;
namespace Ixledex.CashRegister.Messages.Tcu
{
    [XmlType("content")]
    public class Content<T> where T : class
    {
        [XmlElement("PJN", typeof(CashRegisterReport))]
        [XmlElement("NFN", typeof(TradeReport))]
        public object InnerContent { get; set; }

        [XmlIgnore]
        public T TypicalInnerContent
        {
            get
            {
                return InnerContent as T;
            }
        }
    }
}
