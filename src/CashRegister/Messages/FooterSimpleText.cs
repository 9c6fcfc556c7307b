/*
 * A COM-visible SimpleText with no members of its own, exposed through an automatically generated
 * dual class interface.
 */
using System.Runtime.InteropServices;

namespace Ixledex.CashRegister.Messages
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class FooterSimpleText : SimpleText
    {
        
    }
}
