/*
 * A SimpleText that adds no members, so it behaves exactly like SimpleText under its own type
 * name.
 */
namespace Ixledex.CashRegister.Messages
{
    public class HeaderSimpleText : SimpleText
    {

    }
}
