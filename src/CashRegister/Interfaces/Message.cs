/*
 * Holds a typed, counted text message and packs it into a byte frame: STX (0x02), a type letter,
 * then the decimal length, the decimal counter and the UTF-8 text separated by single spaces,
 * closed by ETX (0x03).
 */
using System.IO;
using System.Text;

namespace Ixledex.CashRegister.Interfaces
{
    public class Message
    {
        public MessageType Type { get; set; }
        public string Text { get; set; }

        public int Counter { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString()
        {
            return string.Format("Type: {0} Counter: {1} Text: {2}", Type, Counter, Text);
        }

        public static byte[] GetMessageData(Message message)
        {
            using (var ms = new MemoryStream())
            {
                // Response is sent as 'A', and every other message type as 'B'.
                byte type = message.Type == MessageType.Response ? (byte)'A' : (byte)'B';
                var counter = Encoding.ASCII.GetBytes(message.Counter + "");
                // Encoding.UTF8.GetBytes throws on a null string, so Text must be set before
                // framing.
                var text = Encoding.UTF8.GetBytes(message.Text);
                // The length counts the counter digits, one separating space and the text bytes.
                // For example, a Response with Counter 7 and Text "OK" gives 1 + 1 + 2 = 4 and the
                // frame 02 'A' ' ' '4' ' ' '7' ' ' 'O' 'K' 03.
                var length = Encoding.ASCII.GetBytes((counter.Length + 1 + text.Length) + "");
                ms.WriteByte(0x02);
                ms.WriteByte(type);
                ms.WriteByte(0x20);
                ms.Write(length, 0, length.Length);
                ms.WriteByte(0x20);
                ms.Write(counter, 0, counter.Length);
                ms.WriteByte(0x20);
                ms.Write(text, 0, text.Length);
                ms.WriteByte(0x03);
                return ms.ToArray();
            }
        }

    }
}
