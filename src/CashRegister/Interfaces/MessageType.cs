namespace Ixledex.CashRegister.Interfaces
{
    /// <summary>
    /// Kind of a framed message: a request waits for a response under the same counter.
    /// </summary>
    public enum MessageType
    {
        Request,
        Response
    }
}
