/*
 * Enumerations used by message classes; XmlSerializer writes enum member names, as in align Center
 * or type Customer, so a renamed member changes the XML.
 */
namespace Ixledex.CashRegister.Messages
{
    public enum ReceiptType
    {
        Receipt,
        Storno
    }

    public enum ReceiptItemType
    {
        Sale,
        Discount
    }

    public enum Currency
    {
        HUF,
        EUR
    }

    public enum SearchType
    {
        Plu,
        TaxPayer,
        TaxPayerBarCode
    }

    public enum SearchField
    {
        BarCode,
        PluId,
        Name
    }

    public enum TcuAlign
    {
        Left,
        Center,
        Right
    }
}
