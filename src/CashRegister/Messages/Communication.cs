/*
 * Envelope that carries another message as XML in its data element, optionally compressed, and
 * tags it with the carried message's type. GetData undoes the compression when IsZipped is set.
 * The typed getters deserialize that result, and ToResponse turns info and error payloads into a
 * Response.
 */
using System.Xml.Serialization;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegister.Messages
{
    /// <summary>
    /// Средство за комуникация между UC и СУ
    /// </summary>
    [XmlType("communication")]
    public class Communication : CashRegisterMessage
    {
        /// <summary>
        /// Object Type to Expedite
        /// </summary>
        [XmlElement("dataType")]
        public CashRegisterMessageType DataType { get; set; }

        /// <summary>
        /// Номер на AP
        /// </summary>
        [XmlElement("ap")]
        public string ApNumber { get; set; }

        /// <summary>
        /// Версия на софтуера на AP
        /// </summary>
        [XmlElement("softwareVersion")]
        public string SoftwareVersion { get; set; }

         [XmlElement("data")]
         public string Data { get; set; }

        /// <summary>
        /// When true, Data holds compressed text, and the readers below expand it through GetData
        /// before parsing.
        /// </summary>
        [XmlElement("zipped")]
         public bool IsZipped { get; set; }

        public T GetDataMessage<T>()
        {
            return MessageTransformer.FromXml<T>(GetData());
        }

        /// <summary>
        /// Any exception from decompression or deserialization is swallowed, and message is then
        /// default(T), for example null for a class.
        /// </summary>
        public bool TryGetDataMessage<T>(out T message)
        {
            try
            {
                message = MessageTransformer.FromXml<T>(GetData());
                return true;
            }
            catch
            {
                message = default(T);
                return false;
            }
        }

        public string GetData()
        {
            var data = Data;
            if (IsZipped)
                data = ZipMessage.Decompress(data);
            return data;
        }

        public Response ToResponse()
        {
            switch (DataType)
            {
                // Info and Error payloads are deserialized only for their text, so a malformed
                // payload throws here, unlike TryGetDataMessage.
                case CashRegisterMessageType.Info:
                    return new Response { ResponseType = ResponseType.Info, Message = MessageTransformer.FromXml<Messages.Info>(GetData()).Text };
                case CashRegisterMessageType.Error:
                    return new Response { ResponseType = ResponseType.Error, Message = MessageTransformer.FromXml<Messages.Error>(GetData()).Text };
                // Every other data type counts as success without reading Data.
                default:
                    return new Response { ResponseType = ResponseType.Success };
            }
        }
    }
}
