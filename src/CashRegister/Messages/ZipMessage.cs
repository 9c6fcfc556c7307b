/*
 * Carries a message as a base64 string of a zip archive plus its type name: CompressMessage fills
 * both properties on the sending side, and GetDecompressedMessage recovers the text on the
 * receiving side, both through the static Compress and Decompress pair.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Ionic.Zip;

namespace Ixledex.CashRegister.Messages
{
    /// <summary>
    /// Sends the compressed messages to the TCU as base64.
    /// </summary>
    [XmlType("zipMessage")]
    public class ZipMessage : CashRegisterMessage
    {
        [XmlElement("messageType")]
        public string MessageType { get; set; }

        [XmlElement("zip")]
        public string Zip { get; set; }

        public void CompressMessage(string messageType, string message)
        {
            this.MessageType = messageType;
            this.Zip = ZipMessage.Compress(message);
        }

        public string GetDecompressedMessage()
        {
            return ZipMessage.Decompress(this.Zip);
        }

        public static string Compress(string str)
        {
            var memoryStream = new MemoryStream();

            using (var zip = new ZipFile())
            {
                // The text is stored as UTF-8 bytes in one entry; Decompress reads the first entry
                // back as UTF-8, so the two must keep the same encoding.
                zip.AddEntry("message.zip", Encoding.UTF8.GetBytes(str));
                zip.Save(memoryStream);
                memoryStream.Position = 0;

                return System.Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        public static string Decompress(string str)
        {
            using (var memoryStream = new MemoryStream(System.Convert.FromBase64String(str)))
            {
                using (var zip = ZipFile.Read(memoryStream))
                {
                    // An archive with no entries yields null instead of throwing; any entries
                    // after the first are ignored.
                    if (zip.Count < 1)
                    {
                        return null;
                    }

                    using (var returnStream = new MemoryStream())
                    {
                        zip[0].Extract(returnStream);

                        return Encoding.UTF8.GetString(returnStream.ToArray());
                    }
                }
            }
        }
    }
}
