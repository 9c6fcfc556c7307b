// Stand-in for a cash register device (we have none): it speaks the framed protocol on a TCP
// link, answers the PC's requests from its own settings and sends requests of its own. A pty
// (through socat) and the USB stand-in library reach it over loopback TCP.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Ixledex.CashRegister.Interfaces;
using Ixledex.CashRegister.Messages;
using Ixledex.CashRegister.Messages.Tcu;
using Receipt = Ixledex.CashRegister.Messages.Receipt;

namespace StandIn
{
    public class StandInRegister : IDisposable
    {
        private readonly object writeLock = new object();
        private readonly ConcurrentDictionary<int, BlockingCollection<string>> pending = new ConcurrentDictionary<int, BlockingCollection<string>>();
        private Stream link;
        private TcpListener listener;
        private int counter;

        public StandInRegister()
        {
            ApNumber = "A12345678";
            SoftwareVersion = "AE06";
            State = CashRegisterState.Ready;
            HeaderLines = new List<string>();
            Receipts = new Dictionary<string, Receipt>();
            AnswersGetAp = true;
            Requests = new BlockingCollection<string>();
        }

        public string ApNumber { get; set; }

        /// <summary>
        /// The version number is what follows the first two characters.
        /// </summary>
        public string SoftwareVersion { get; set; }

        public CashRegisterState State { get; set; }

        public List<string> HeaderLines { get; private set; }

        /// <summary>
        /// Receipts the register can report, by receipt id.
        /// </summary>
        public Dictionary<string, Receipt> Receipts { get; private set; }

        /// <summary>
        /// When false the register leaves the PC's GetAp unanswered; its own requests still carry
        /// its AP number and version.
        /// </summary>
        public bool AnswersGetAp { get; set; }

        /// <summary>
        /// When set, the register answers the PC's GetAp with an error carrying this text.
        /// </summary>
        public string GetApError { get; set; }

        /// <summary>
        /// The text of each request the PC sent, in order.
        /// </summary>
        public BlockingCollection<string> Requests { get; private set; }

        /// <summary>
        /// Connects to the PC listening on 127.0.0.1:port, retrying until it listens; with
        /// trustedServer the link is TLS and the PC must present that certificate.
        /// </summary>
        public void ConnectTcp(int port, X509Certificate2 trustedServer = null)
        {
            var client = new TcpClient();
            for (var tries = 0; ; tries++)
            {
                try
                {
                    client.Connect(IPAddress.Loopback, port);
                    break;
                }
                catch (SocketException)
                {
                    if (tries == 100)
                        throw;
                    Thread.Sleep(50);
                }
            }
            Stream stream = client.GetStream();
            if (trustedServer != null)
            {
                var secure = new SslStream(stream, false, (s, c, chain, errors) => c != null && c.GetCertHashString() == trustedServer.GetCertHashString());
                secure.AuthenticateAsClient("localhost", null, SslProtocols.Tls12, false);
                stream = secure;
            }
            Attach(stream);
        }

        /// <summary>
        /// Listens on 127.0.0.1:port (0 picks one) for a relay, such as socat on a pty or the USB
        /// stand-in library, and talks on the latest connection; with certificate each connection is
        /// TLS and the register authenticates as server with it. Returns the port.
        /// </summary>
        public int ListenTcp(int port, X509Certificate2 certificate = null)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var server = listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = server.AcceptTcpClient();
                        try
                        {
                            Attach(certificate == null ? client.GetStream() : Secure(client.GetStream(), certificate));
                        }
                        catch (Exception)
                        {
                            // A failed handshake ends only this connection.
                            client.Close();
                        }
                    }
                }
                catch (SocketException)
                {
                    // Stopped.
                }
                catch (ObjectDisposedException)
                {
                    // Stopped.
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Sends a request of the register's own and returns the PC's answer.
        /// </summary>
        public string Request(string text, int timeoutMilliseconds = 5000)
        {
            var id = Interlocked.Increment(ref counter);
            var answer = pending.GetOrAdd(id, key => new BlockingCollection<string>());
            Write('B', id, text);
            string response;
            if (!answer.TryTake(out response, timeoutMilliseconds))
                throw new TimeoutException(text);
            pending.TryRemove(id, out answer);
            return response;
        }

        /// <summary>
        /// Sends a communication of the register's own, carrying its AP number and version. A string
        /// payload is carried as it is (written XML, or a bar code).
        /// </summary>
        public Communication Request(CashRegisterMessageType type, object payload, int timeoutMilliseconds = 5000)
        {
            var text = payload as string;
            var request = payload == null ? new Communication { DataType = type }
                : text != null ? CommunicationMessageFactory.Message(type, text) : CommunicationMessageFactory.Message(type, payload);
            request.ApNumber = ApNumber;
            request.SoftwareVersion = SoftwareVersion;
            return MessageTransformer.FromXml<Communication>(Request(MessageTransformer.ToXml(request), timeoutMilliseconds));
        }

        public Status BuildStatus()
        {
            return new Status
            {
                ApNumber = ApNumber,
                CashRegisterState = State,
                SoftwareVersion = SoftwareVersion,
                CashRegisterMode = CashRegisterMode.Online,
                Registered = true,
                HeaderLines = new Header { HeaderFormatters = HeaderLines.Select(text => (ReceiptFormatter)new Line { Text = text }).ToList() }
            };
        }

        public void Dispose()
        {
            if (listener != null)
                listener.Stop();
            var current = link;
            if (current != null)
                current.Dispose();
        }

        private static Stream Secure(Stream stream, X509Certificate2 certificate)
        {
            var secure = new SslStream(stream, false);
            secure.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
            return secure;
        }

        private void Attach(Stream stream)
        {
            var previous = link;
            link = stream;
            if (previous != null)
                previous.Dispose();
            new Thread(() => ReadFrames(stream)) { IsBackground = true }.Start();
        }

        private void ReadFrames(Stream stream)
        {
            try
            {
                while (true)
                {
                    int first;
                    while ((first = stream.ReadByte()) != 0x02)
                    {
                        if (first < 0)
                            return;
                    }
                    var type = (char)stream.ReadByte();
                    stream.ReadByte();
                    var length = int.Parse(ReadUntilSpace(stream));
                    var counterText = ReadUntilSpace(stream);
                    var text = new byte[length - counterText.Length - 1];
                    for (var read = 0; read < text.Length;)
                    {
                        var count = stream.Read(text, read, text.Length - read);
                        if (count <= 0)
                            return;
                        read += count;
                    }
                    if (stream.ReadByte() != 0x03)
                        continue;
                    Received(type, int.Parse(counterText), Encoding.UTF8.GetString(text));
                }
            }
            catch (IOException)
            {
                // The link ended.
            }
            catch (ObjectDisposedException)
            {
                // The register was stopped.
            }
        }

        private static string ReadUntilSpace(Stream stream)
        {
            var text = new StringBuilder();
            int value;
            while ((value = stream.ReadByte()) != ' ')
            {
                if (value < 0)
                    throw new IOException("The link ended inside a frame");
                text.Append((char)value);
            }
            return text.ToString();
        }

        private void Received(char type, int id, string text)
        {
            if (type == 'A')
            {
                BlockingCollection<string> answer;
                if (pending.TryGetValue(id, out answer))
                    answer.Add(text);
                return;
            }
            Requests.Add(text);
            var response = Answer(text);
            if (response != null)
                Write('A', id, response);
        }

        private string Answer(string text)
        {
            switch (MessageTransformer.GetRootElementName(text))
            {
                case "status":
                    return MessageTransformer.ToXml(BuildStatus());
                case "ping":
                    return SimpleMessages.Pong;
                case "communication":
                    return Answer(MessageTransformer.FromXml<Communication>(text));
                default:
                    return MessageTransformer.ToXml(new Ixledex.CashRegister.Messages.Error { Text = "Unknown request" });
            }
        }

        private string Answer(Communication request)
        {
            Communication response;
            switch (request.DataType)
            {
                case CashRegisterMessageType.GetAp:
                    if (!AnswersGetAp)
                        return null;
                    if (GetApError != null)
                    {
                        response = CommunicationMessageFactory.Error(GetApError);
                        break;
                    }
                    response = CommunicationMessageFactory.Message(CashRegisterMessageType.AP, new APNumber { Text = ApNumber + "/" + SoftwareVersion });
                    break;
                case CashRegisterMessageType.GetCashRegisterState:
                    response = CommunicationMessageFactory.Message(CashRegisterMessageType.State, new State { Status = State });
                    break;
                case CashRegisterMessageType.GetReceipt:
                    Receipt receipt;
                    var id = request.GetDataMessage<ReceiptId>().ReceiptNumber;
                    response = Receipts.TryGetValue(id, out receipt)
                        ? CommunicationMessageFactory.Message(CashRegisterMessageType.Receipt, receipt)
                        : CommunicationMessageFactory.Error("No receipt " + id);
                    break;
                default:
                    response = CommunicationMessageFactory.Error("Unknown request " + request.DataType);
                    break;
            }
            return MessageTransformer.ToXml(response);
        }

        private void Write(char type, int id, string text)
        {
            var body = Encoding.UTF8.GetBytes(id + " " + text);
            var head = Encoding.ASCII.GetBytes("\u0002" + type + " " + body.Length + " ");
            var frame = head.Concat(body).Concat(new byte[] { 0x03 }).ToArray();
            lock (writeLock)
                link.Write(frame, 0, frame.Length);
        }
    }
}
