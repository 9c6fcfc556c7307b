/*
 * Creates Communication envelopes for the PC side. Plain requests and status kinds carry only a
 * DataType. Message serializes a payload to XML with MessageTransformer and, when asked,
 * compresses it with ZipMessage and sets IsZipped so the reading side decompresses it. Error wraps
 * its text in an Error object and goes through the same path.
 */
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegister.Messages
{
    /// <summary>
    /// Builds the Communication messages the PC sends to the register.
    /// </summary>
    public static class CommunicationMessageFactory
    {
        public static Communication GetAp()
        {
            return new Communication { DataType = CashRegisterMessageType.GetAp };
        }

        public static Communication GetCashRegisterState()
        {
            return new Communication { DataType = CashRegisterMessageType.GetCashRegisterState };
        }

        public static Communication Success()
        {
            return new Communication { DataType = CashRegisterMessageType.Success };
        }

        public static Communication PluNotFound()
        {
            return new Communication { DataType = CashRegisterMessageType.PluNotFound };
        }

        public static Communication TaxPayerNotFound()
        {
            return new Communication { DataType = CashRegisterMessageType.TaxPayerNotFound };
        }

        public static Communication Error(string message)
        {
            return Message(CashRegisterMessageType.Error, new Error { Text = message });
        }

        /// <summary>
        /// Carries data as its XML, compressed when zip is set.
        /// </summary>
        public static Communication Message(CashRegisterMessageType dataType, object data, bool zip = false)
        {
            // Object payloads become XML first and then take the string overload, so both paths
            // compress in the same way.
            return Message(dataType, MessageTransformer.ToXml(data), zip);
        }

        /// <summary>
        /// Carries XML that is already written.
        /// </summary>
        public static Communication Message(CashRegisterMessageType dataType, string xmlData, bool zip = false)
        {
            // IsZipped must match Data: the reading side relies on it, and a zipped flag on plain
            // XML makes TryGetDataMessage return false.
            return new Communication
            {
                DataType = dataType,
                Data = zip ? ZipMessage.Compress(xmlData) : xmlData,
                IsZipped = zip
            };
        }
    }
}
