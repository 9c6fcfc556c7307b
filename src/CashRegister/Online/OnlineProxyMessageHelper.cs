/*
 * Builds the Communication replies for online proxy lookups by handing each payload to
 * CommunicationMessageFactory with its matching CashRegisterMessageType; missing results become
 * the factory's not-found or error messages.
 */
using Ixledex.CashRegister.Messages;

namespace Ixledex.CashRegister.Online
{
    public static class OnlineProxyMessageHelper
    {
        public static Communication GetPluMessage(Plu plu)
        {
            // A null PLU turns into a PLU-not-found reply instead of a message with an empty
            // payload.
            return plu == null ? CommunicationMessageFactory.PluNotFound() : CommunicationMessageFactory.Message(CashRegisterMessageType.Plu, plu, false);
        }

        public static Communication GetTaxPayerMessage(TaxPayer taxPayer)
        {
            if (taxPayer == null)
            {
                return CommunicationMessageFactory.TaxPayerNotFound();
            }

            return CommunicationMessageFactory.Message(CashRegisterMessageType.TaxPayer, taxPayer, false);
        }

        public static Communication GetPriceModificationMessage(PriceModificationResponse response)
        {
            // A subtotal modification whose value is zero is cleared to null before the message is
            // built, which changes the response object passed in; a null modification stays null.
            if (response.SubTotalModification != null && response.SubTotalModification.Value == 0)
            {
                response.SubTotalModification = null;
            }

            return CommunicationMessageFactory.Message(CashRegisterMessageType.PriceModificationResponse, response, false);
        }

        public static Communication GetReceiptFooterMessage(string footer)
        {
            var footerInfo = new Info { Text = footer };
            return CommunicationMessageFactory.Message(CashRegisterMessageType.ReceiptFooter, footerInfo, false);
        }

        public static Communication GetCardInfoMessage(string info, bool isError)
        {
            // With isError set, the text goes out as an error message; otherwise it is wrapped in
            // an Info payload of the card message type.
            if (isError)
            {
                return CommunicationMessageFactory.Error(info);
            }

            var infoMessage = new Info { Text = info };
            return CommunicationMessageFactory.Message(CashRegisterMessageType.Card, infoMessage, false);
        }

        public static Communication GetCashPretenseMessage(CashPretense response)
        {
            return CommunicationMessageFactory.Message(CashRegisterMessageType.CashPretense, response, false);
        }
    }
}
