using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ixledex.CashRegister.Interfaces;
using Ixledex.CashRegisterComm;
using Xunit;

namespace Ixledex.CashRegister.Tests
{
    public class MessageReaderTests
    {
        /// <summary>
        /// Gives at most readSize bytes per read, as a slow link does.
        /// </summary>
        private sealed class Trickle : MemoryStream
        {
            private readonly int readSize;

            public Trickle(byte[] data, int readSize) : base(data)
            {
                this.readSize = readSize;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return base.Read(buffer, offset, Math.Min(count, readSize));
            }
        }

        private static byte[] Frame(MessageType type, int counter, string text)
        {
            return Message.GetMessageData(new Message { Type = type, Counter = counter, Text = text });
        }

        private static MessageReader Reader(byte[] data, int readSize)
        {
            return new MessageReader(new Messenger(new TcpServerComm()), new Trickle(data, readSize), CancellationToken.None);
        }

        /// <summary>
        /// Two frames in one read, and frames cut anywhere, even inside a multi-byte character.
        /// </summary>
        [Theory, InlineData(4096), InlineData(3)]
        public void ReadsFramesWhateverTheReadSize(int readSize)
        {
            var reader = Reader(Frame(MessageType.Request, 7, "Kenyér 1,5 kg € ").Concat(Frame(MessageType.Response, 12, "<ok/>")).ToArray(), readSize);
            var first = reader.ReadMessage();
            var second = reader.ReadMessage();
            Assert.Equal(new object[] { MessageType.Request, 7, "Kenyér 1,5 kg € " }, new object[] { first.Type, first.Counter, first.Text });
            Assert.Equal(new object[] { MessageType.Response, 12, "<ok/>" }, new object[] { second.Type, second.Counter, second.Text });
            Assert.Null(reader.ReadMessage());
        }

        /// <summary>
        /// Noise, a length that does not end at ETX, a counter that is no number and a missing
        /// length are skipped up to the next frame; a frame cut off by the end of data gives none.
        /// </summary>
        [Theory]
        [InlineData("noise")]
        [InlineData("\u0002B 9 1 abc\u0003")]
        [InlineData("\u0002B 5 x abc\u0003")]
        [InlineData("\u0002B  1 abc\u0003")]
        public void SkipsWhatIsNotAFrame(string junk)
        {
            var ping = Frame(MessageType.Request, 3, "<ping/>");
            var reader = Reader(Encoding.UTF8.GetBytes(junk).Concat(ping).Concat(ping.Take(8)).ToArray(), 4096);
            var message = reader.ReadMessage();
            Assert.Equal(new object[] { 3, "<ping/>" }, new object[] { message.Counter, message.Text });
            Assert.Null(reader.ReadMessage());
        }
    }
}
