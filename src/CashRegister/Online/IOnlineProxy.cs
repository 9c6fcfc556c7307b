using System;
using System.Runtime.InteropServices;
using Ixledex.CashRegister.Messages;

namespace Ixledex.CashRegister.Online
{
    /// <summary>
    /// Implemented by the caller: answers the requests of a register in online mode.
    /// </summary>
    [ComVisible(true)]
    public interface IOnlineProxy
    {
        void Stop();

        /// <summary>
        /// Receives the errors of the register's handling; it may return instead of throwing.
        /// </summary>
        void ThrowException(Exception e);

        bool Ping(string apNumber);

        Plu GetPlu(string apNumber, Search search);

        TaxPayer GetTaxPayer(string apNumber, Search search);

        void OpenReceipt(string apNumber, Receipt receipt);

        void AddReceiptItem(string apNumber, ReceiptItem item);

        void CloseReceipt(string apNumber, Receipt receipt);

        void AbortReceipt(string apNumber, string receiptNumber);

        void CashInOut(string apNumber, CashInOut cashInOut);

        void ErrorOnScreen(string apNumber, ErrorOnScreen error);

        PriceModificationResponse GetPriceModification(string apNumber, PriceModificationRequest request);

        string GetReceiptFooter(string apNumber);

        string GetCardInfo(string apNumber, string barCode, out bool hasInvalidValue);

        void ShiftEvent(string apNumber, ShiftEvent shiftEvent);

        CashPretense GetCashPretense(string apNumber, bool isCashIn);
    }

    /// <summary>
    /// Lets the caller ask a connected register for a receipt and its status.
    /// </summary>
    [ComVisible(true)]
    public interface IOnlineProxyCallback
    {
        Receipt GetReceipt(string receiptId);

        Messages.Tcu.Status GetStatus();
    }

    public enum OnlineExceptionType
    {
        ConnectionFailed,
        CashRegisterError,
        NotImplementedError,
        InvalidPlu
    }

    public class OnlineException : Exception
    {
        public OnlineExceptionType Type { get; private set; }

        public string ApNumber { get; private set; }

        public OnlineException(OnlineExceptionType type, string message)
            : this(type, null, message)
        {
        }

        public OnlineException(OnlineExceptionType type, string apNumber, string message)
            : base(message)
        {
            Type = type;
            ApNumber = apNumber;
        }
    }
}
