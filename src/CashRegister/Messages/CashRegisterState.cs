namespace Ixledex.CashRegister.Messages
{
    /// <summary>
    /// The names of these enums are the strings the register writes in its status.
    /// </summary>
    public enum CashRegisterState
    {
        None,
        Ready,
        ReceiptOpen
    }

    public enum DisplayState
    {
        Time,
        Text
    }

    public enum PrinterState
    {
        Ready,
        PaperOut
    }

    public enum CashRegisterMode
    {
        Online,
        Offline
    }
}
