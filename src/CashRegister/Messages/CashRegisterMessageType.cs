namespace Ixledex.CashRegister.Messages
{
    /// <summary>
    /// Kind of the payload a Communication carries; the names are the dataType strings on the
    /// wire.
    /// </summary>
    public enum CashRegisterMessageType
    {
        Success,
        Error,
        Info,
        GetAp,
        AP,
        GetCashRegisterState,
        State,
        GetReceipt,
        Receipt,
        Search,
        Plu,
        PluNotFound,
        TaxPayer,
        TaxPayerNotFound,
        OpenReceipt,
        ReceiptItem,
        CloseReceipt,
        AbortReceipt,
        CashInOut,
        ErrorOnScreen,
        PriceModificationRequest,
        PriceModificationResponse,
        GetReceiptFooter,
        ReceiptFooter,
        GetCard,
        Card,
        ShiftEvent,
        GetCashPretense,
        CashPretense,
        PeriodClosed
    }
}
