/*
 * Empty abstract base for the formatting elements collected in FooterDescriptor.Formatters.
 */
namespace Ixledex.CashRegister.Messages.Tcu
{
    public abstract class ReceiptFormatter
    {
    }
}
