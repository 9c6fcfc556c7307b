using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegisterComm
{
    /// <summary>
    /// Reads the frames that Message.GetMessageData writes: STX, 'A' for a response or 'B' for a
    /// request, space, length, space, counter, space, UTF-8 text, ETX. The length counts the
    /// counter digits, the space and the text's bytes.
    /// </summary>
    public class MessageReader
    {
        private const byte Stx = 0x02;
        private const byte Etx = 0x03;
        private const byte Space = 0x20;

        private readonly Messenger messenger;
        private readonly Stream stream;
        private readonly CancellationToken token;
        private readonly List<byte> received = new List<byte>();
        private readonly byte[] chunk = new byte[4096];

        public MessageReader(Messenger messenger, Stream stream, CancellationToken token)
        {
            this.messenger = messenger;
            this.stream = stream;
            this.token = token;
        }

        /// <summary>
        /// Returns the next message, or null when the stream gives no more data or the reader is
        /// cancelled. Bytes left after a frame stay for the next call.
        /// </summary>
        public Message ReadMessage()
        {
            while (!token.IsCancellationRequested)
            {
                var message = TakeFrame();
                if (message != null)
                    return message;

                var count = stream.Read(chunk, 0, chunk.Length);
                if (count <= 0)
                    return null;
                for (int i = 0; i < count; i++)
                    received.Add(chunk[i]);
            }
            return null;
        }

        private Message TakeFrame()
        {
            while (true)
            {
                var start = received.IndexOf(Stx);
                if (start != 0)
                {
                    var skipped = start < 0 ? received.Count : start;
                    if (skipped > 0)
                        Log(string.Format("Skipped {0} bytes outside a frame", skipped));
                    received.RemoveRange(0, skipped);
                    if (start < 0)
                        return null;
                }

                // STX, type, space, then the length up to the next space.
                var lengthEnd = received.Count > 3 ? received.IndexOf(Space, 3) : -1;
                if (lengthEnd < 0)
                    return null;
                int length;
                var lengthText = Encoding.ASCII.GetString(received.GetRange(3, lengthEnd - 3).ToArray());
                var etx = lengthEnd + 1 + (int.TryParse(lengthText, out length) ? length : 0);
                if (length > 0 && received.Count <= etx)
                    return null;

                var body = length > 0 && received[etx] == Etx ? received.GetRange(lengthEnd + 1, length).ToArray() : null;
                var counterEnd = body == null ? -1 : System.Array.IndexOf(body, Space);
                int counter;
                if (counterEnd < 0 || !int.TryParse(Encoding.ASCII.GetString(body, 0, counterEnd), out counter))
                {
                    // Not a frame: look for the next STX.
                    Log("Skipped a malformed frame");
                    received.RemoveAt(0);
                    continue;
                }

                var type = received[1] == (byte)'A' ? MessageType.Response : MessageType.Request;
                received.RemoveRange(0, etx + 1);
                return new Message
                {
                    Type = type,
                    Counter = counter,
                    Text = Encoding.UTF8.GetString(body, counterEnd + 1, body.Length - counterEnd - 1)
                };
            }
        }

        private void Log(string text)
        {
            if (messenger.Logger != null)
                messenger.Logger.Log(text);
        }
    }
}
