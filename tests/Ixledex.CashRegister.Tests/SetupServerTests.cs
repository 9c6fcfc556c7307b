using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixledex.CashRegister.Interfaces;
using Ixledex.CashRegisterComm;
using Xunit;

namespace Ixledex.CashRegister.Tests
{
    /// <summary>
    /// Certificates/ (embedded here) was made once with openssl 3, RSA 2048, 7300 days:
    /// ca.cer "CN=Ixledex Test CA" (req -x509, CA:TRUE); client.pfx issued by it (req + x509 -req
    /// -CA); foreign.pfx issued the same way by another CA of the same name, whose key was thrown
    /// away; server.pfx self-signed. The .pfx files: pkcs12 -export -legacy -passout pass: (Mono
    /// reads only the legacy format). None stands for the maker's CashRegisterSetupIssuer.cer.
    /// </summary>
    public class SetupServerTests
    {
        private static X509Certificate2 Cert(string file)
        {
            using (var resource = typeof(SetupServerTests).Assembly.GetManifestResourceStream("Ixledex.CashRegister.Tests.Certificates." + file))
            using (var bytes = new MemoryStream())
            {
                resource.CopyTo(bytes);
                return new X509Certificate2(bytes.ToArray(), "");
            }
        }

        /// <summary>
        /// A loopback port nothing listens on now; the link tests share it.
        /// </summary>
        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static SslStream Connect(int port, X509Certificate2 clientCert)
        {
            var tcp = new TcpClient();
            tcp.Connect(IPAddress.Loopback, port);
            tcp.ReceiveTimeout = tcp.SendTimeout = 5000;
            var ssl = new SslStream(tcp.GetStream(), false, (s, c, ch, e) => true, (s, h, l, r, i) => clientCert);
            try
            {
                ssl.AuthenticateAsClient("127.0.0.1", new X509CertificateCollection { clientCert }, SslProtocols.Tls12, false);
            }
            catch
            {
                tcp.Close();
                throw;
            }
            return ssl;
        }

        private static void AssertRefused(int port, X509Certificate2 clientCert)
        {
            var e = Record.Exception(() => Connect(port, clientCert).Dispose());
            Assert.True(e is IOException || e is AuthenticationException, "handshake should fail: " + e);
        }

        [Fact]
        public void SetupServerRefusesEveryClientWithoutTheMakersIssuer()
        {
            var port = FreePort();
            CashRegisterSetuperServer.Instance.StartListener(() => Cert("server.pfx"), port);
            try
            {
                AssertRefused(port, Cert("client.pfx"));
            }
            finally
            {
                CashRegisterSetuperServer.Instance.StopListener();
            }

            // The stop is queued, so the port comes free shortly after.
            var sw = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    var again = new TcpListener(IPAddress.Any, port);
                    again.Start();
                    again.Stop();
                    break;
                }
                catch (SocketException)
                {
                    Assert.True(sw.ElapsedMilliseconds < 3000, "port not freed");
                    Thread.Sleep(20);
                }
            }
        }

        [Fact]
        public async Task ListenerModeServesAClientIssuedByTheGivenIssuer()
        {
            var port = FreePort();
            var ca = Cert("ca.cer");
            var comm = new TcpServerComm
            {
                Port = port,
                TimeOut = 300,
                RemoteCertificateValidationCallback = (s, c, ch, e) => c != null && CertificateHelper.ValidateByIssuer(ca, new X509Certificate2(c))
            };
            var messenger = new Messenger(comm);
            var requests = new BlockingCollection<Message>();
            messenger.OnIncomingMessage += (s, e) => requests.Add(e.Message);
            messenger.Start(() => Cert("server.pfx"));
            var silent = new TcpClient();
            try
            {
                // Neither a client silent in the handshake (past TimeOut) nor a refused one stops
                // the listener.
                silent.Connect(IPAddress.Loopback, port);
                AssertRefused(port, Cert("foreign.pfx"));
                comm.TimeOut = 10000;
                using (var ssl = Connect(port, Cert("client.pfx")))
                {
                    var request = Message.GetMessageData(new Message { Type = MessageType.Request, Counter = 7, Text = "Beállítás" });
                    ssl.Write(request, 0, request.Length);
                    Message got;
                    Assert.True(requests.TryTake(out got, 5000), "no request raised");
                    Assert.Equal("Beállítás", got.Text);

                    messenger.SendResponse("kész", got.Counter);
                    // Length counts UTF-8 bytes: "7" + space + "kész" (5 bytes) = 7.
                    Assert.Equal("A 7 7 kész", ReadFrame(ssl));

                    var stop = Task.Run(() => messenger.Stop(true));
                    Assert.True(await Task.WhenAny(stop, Task.Delay(3000)) == stop, "Stop hung");
                    var sw = Stopwatch.StartNew();
                    int read;
                    try
                    {
                        read = ssl.Read(new byte[1], 0, 1);
                    }
                    catch (IOException)
                    {
                        read = 0;
                    }
                    Assert.Equal(0, read);
                    Assert.True(sw.ElapsedMilliseconds < 3000, "link left open");
                }
            }
            finally
            {
                silent.Close();
                messenger.Stop(true);
            }
        }

        /// <summary>
        /// The frame between STX and ETX, as text.
        /// </summary>
        private static string ReadFrame(Stream stream)
        {
            var frame = new MemoryStream();
            for (int i = 0; i < 1000; i++)
            {
                var b = stream.ReadByte();
                Assert.NotEqual(-1, b);
                if (b == 0x03)
                    break;
                if (b != 0x02)
                    frame.WriteByte((byte)b);
            }
            return Encoding.UTF8.GetString(frame.ToArray());
        }

        [Theory]
        [InlineData("client.pfx", true)]
        // Mono chains it to the test CA by name alone; Build reports the bad signature.
        [InlineData("foreign.pfx", false)]
        // Self-signed: a chain of one, even when it is the issuer itself.
        [InlineData("ca.cer", false)]
        public void ValidateByIssuerAcceptsOnlyCertificatesTheIssuerSigned(string file, bool expected)
        {
            Assert.Equal(expected, CertificateHelper.ValidateByIssuer(Cert("ca.cer"), Cert(file)));
        }

        [Fact]
        public void IssuerCertificateIsNotShipped()
        {
            Assert.Null(ResourceHandler.ExtractResource("CashRegisterSetupIssuer.cer"));
        }
    }
}
