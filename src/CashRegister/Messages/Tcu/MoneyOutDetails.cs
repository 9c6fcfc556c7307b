using System.Xml.Serialization;

namespace Ixledex.CashRegister.Messages.Tcu
{
    /// <summary>
    /// Описание: Допълнителни данни, прикачени към определен тип плащане в Z-отчет
    /// Прикрепя се 0 или 1 път към всеки бон от тип „Z06 - Вноска/Теглене от/в каса” в 4-я тип Z-отчет
    /// Примерни стойности:
    /// Прикрепя се при фискален бон/ сторно фискален бон / служебно изтегляне / служебно внасяне
    /// He се допуска прикрепянето към фискален бон Z06 с описание на плащането NFC
    /// Име: MoneyOutDetails
    /// 
    /// Версия: 1.0
    /// </summary>
    [XmlType("Z06")]
    public class MoneyOutDetails : PaymentExtensionBase
    { }

}
