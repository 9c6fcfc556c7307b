/*
 * Exercises Messenger over each kind of link. Link.Open builds either a TCP server comm that
 * StandInRegister connects to, optionally over TLS, or a serial comm on a pseudo-terminal that
 * socat relays to the register's TCP listener. Each test opens a link and drives requests in one
 * or both directions. Link.Dispose stops the messenger, disposes the register and ends socat. The
 * cases cover round trips, time-outs, answers nobody waits for, concurrent senders, readers that
 * cannot start, and prompt shutdown of a blocked read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Ixledex.CashRegister.Interfaces;
using Ixledex.CashRegister.Messages;
using Ixledex.CashRegister.Messages.Tcu;
using Ixledex.CashRegisterComm;
using StandIn;
using Xunit;

namespace Ixledex.CashRegister.Tests
{
    /// <summary>
    /// A Messenger on a TCP link (plain or TLS, the stand-in register connects) or on a serial
    /// link (a pty from socat relaying to the stand-in register).
    /// </summary>
    internal sealed class Link : IDisposable
    {
        /// <summary>
        /// Created with the Link so a serial relay can ask it for a listening port before the comm
        /// exists.
        /// </summary>
        public readonly StandInRegister Register = new StandInRegister();
        public IComm Comm;
        public Messenger Messenger;
        private Process socat;
        private string pty;

        public static Link Open(string kind, int timeOut = 5000)
        {
            var link = new Link();
            // Kinds ending in tls load the certificate that goes both to the register and to
            // Messenger.Start; other kinds pass null for a plain link.
            var certificate = kind.EndsWith("tls") ? new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Certificates/link-server.pfx"), "") : null;
            if (kind.StartsWith("serial"))
            {
                Assert.True(File.ReadAllText("/proc/self/maps").Contains("libptyshim.so"),
                    "libptyshim.so is not preloaded: the test project's build compiles it with gcc and its runsettings set LD_PRELOAD");
                // A unique path for each link keeps tests from sharing one pty.
                var pty = link.pty = Path.Combine(Path.GetTempPath(), "ttyPC-" + Guid.NewGuid().ToString("N"));
                // ListenTcp(0, ...) returns the port the register listens on. socat connects there
                // and exposes the other end as a raw, non-echoing pty at the link path.
                var relay = string.Format("pty,raw,echo=0,link={0} tcp:127.0.0.1:{1}", pty, link.Register.ListenTcp(0, certificate));
                link.socat = Process.Start(new ProcessStartInfo("socat", relay) { UseShellExecute = false });
                // socat creates the pty link asynchronously, so the path is polled up to 100 times
                // at 20 ms, about 2 s, before the comm opens it.
                for (var i = 0; i < 100 && !File.Exists(pty); i++)
                    Thread.Sleep(20);
                link.Comm = new SerialPortClientComm(new SerialPortConfig { PortName = pty })
                {
                    // The validation callback accepts a remote certificate only when its hash
                    // equals that of the certificate loaded above.
                    TimeOut = timeOut,
                    RemoteCertificateValidationCallback = (s, c, chain, errors) => c.GetCertHashString() == certificate.GetCertHashString()
                };
                link.Messenger = new Messenger(link.Comm);
            }
            else
            {
                // TCP links take a free port and the register connects to it from a pool task.
                var port = SetupServerTests.FreePort();
                link.Comm = new TcpServerComm { Port = port, TimeOut = timeOut };
                link.Messenger = new Messenger(link.Comm);
                Task.Run(() => link.Register.ConnectTcp(port, certificate));
            }
            // Start runs on a task with a 5 s limit so a link that never opens fails the test
            // instead of hanging it; the reader starts only after the link is open.
            Assert.True(Task.Run(() => link.Messenger.Start(certificate)).Wait(5000), "The link did not open");
            link.Messenger.StartReader();
            return link;
        }

        public bool Stop()
        {
            // Stop(true) is bounded to 2 s; the result tells a test whether it finished in time,
            // and Dispose ignores it.
            return Task.Run(() => Messenger.Stop(true)).Wait(2000);
        }

        public void Dispose()
        {
            Stop();
            Register.Dispose();
            // Only serial links have a socat process and pty path to clean up.
            if (socat == null)
                return;
            // The check skips Kill when socat has already ended on its own.
            if (!socat.HasExited)
                socat.Kill();
            File.Delete(pty);
        }
    }

    /// <summary>
    /// A link whose stream cannot be had, so a reader fails before it is built.
    /// </summary>
    internal sealed class UnavailableComm : IComm
    {
        public event EventHandler OnClosed { add { } remove { } }
        public ICommConfig Config { get { return null; } }
        public IMessenger Messenger { get; set; }
        /// <summary>
        /// Reading Stream throws IOException, so anything that builds a reader on this comm fails
        /// at once.
        /// </summary>
        public Stream Stream { get { throw new IOException("The stream is unavailable"); } }
        public int TimeOut { get { return 1000; } }
        public void Open() { }
        public void Open(FuncX509Certificate2 getCertificate) { }
        public void OpenSecureConnection(X509Certificate2 certificate) { }
        public void Close() { }
        public void ReaderClose() { }
    }

    public class LinkTests
    {
        /// <summary>
        /// The link also outlasts a silence longer than a serial port's read poll (200 ms).
        /// </summary>
        [Theory, InlineData("tcp"), InlineData("tls"), InlineData("serial"), InlineData("serial-tls")]
        public void StatusAndRegisterRequestRoundTrip(string kind)
        {
            using (var link = Link.Open(kind))
            {
                // Non-ASCII header text checks that such characters survive the trip from register
                // to PC.
                link.Register.HeaderLines.Add("Kávé és tea €");
                // The pause idles the link past the serial read poll before the first request.
                Thread.Sleep(300);
                // The handler answers the register's own request by echoing its text with ping
                // replaced by pong, under the incoming Counter so the register pairs it with its
                // request.
                link.Messenger.OnIncomingMessage += (s, e) => link.Messenger.SendResponse(e.Message.Text.Replace("ping", "pong"), e.Message.Counter);
                var status = MessageTransformer.FromXml<Status>(link.Messenger.SendMessage(SimpleMessages.AeeStatus));
                Assert.Equal("A12345678", status.ApNumber);
                Assert.Equal("Kávé és tea €", ((Line)status.HeaderLines.HeaderFormatters[0]).Text);
                // Register.Request sends from the register side, covering the direction in which
                // the PC answers.
                Assert.Equal(SimpleMessages.Pong, link.Register.Request(SimpleMessages.Ping, 2000));
            }
        }

        [Fact]
        public void SilentRegisterTimesOut()
        {
            // A 200 ms TimeOut keeps the wait short once the register stays silent.
            using (var link = Link.Open("tcp", 200))
            {
                // With AnswersGetAp false the register ignores GetAp, so SendMessage must give up
                // with TimeoutException.
                link.Register.AnswersGetAp = false;
                var getAp = MessageTransformer.ToXml(CommunicationMessageFactory.GetAp());
                Assert.Throws<TimeoutException>(() => link.Messenger.SendMessage(getAp));
            }
        }

        /// <summary>
        /// With TimeOut -1 nothing waits, so the register's answer is a response no request waits
        /// for: it is neither raised nor taken for the next request's answer.
        /// </summary>
        [Fact]
        public void FireAndForgetAnswerIsNotRaised()
        {
            using (var link = Link.Open("tcp", -1))
            {
                var raised = 0;
                link.Messenger.OnIncomingMessage += (s, e) => raised++;
                // With TimeOut -1, SendMessage returns an empty string at once instead of an
                // answer.
                Assert.Equal(string.Empty, link.Messenger.SendMessage(SimpleMessages.AeeStatus));
                // The overload with 2000 waits that long for this request only, and must get Pong
                // rather than the leftover status answer.
                Assert.Equal(SimpleMessages.Pong, link.Messenger.SendMessage(SimpleMessages.Ping, 2000));
                Assert.Equal(0, raised);
                // The register's log shows that both requests arrived, in order, though only one
                // answer was awaited.
                Assert.Equal(new[] { SimpleMessages.AeeStatus, SimpleMessages.Ping }, link.Register.Requests.ToArray());
            }
        }

        [Fact]
        public void ConcurrentRequestsEachGetTheirAnswer()
        {
            using (var link = Link.Open("tcp"))
            {
                // Eight long-running tasks each send 200 pings back to back on the one messenger
                // and count the Pong answers; a lost or unmatched answer shows as a count below
                // 200 or a faulted task.
                var senders = Enumerable.Range(0, 8).Select(i => Task.Factory.StartNew(() =>
                    Enumerable.Range(0, 200).Count(j => link.Messenger.SendMessage(SimpleMessages.Ping) == SimpleMessages.Pong),
                    TaskCreationOptions.LongRunning)).ToArray();
                // 20 s bounds all 1600 round trips so a deadlock fails instead of hanging.
                Assert.True(Task.WaitAll(senders, 20000));
                Assert.All(senders, sender => Assert.Equal(200, sender.Result));
            }
        }

        [Fact]
        public void ReaderThatCannotStartReleasesStartReader()
        {
            // No link is opened: StartReader is called straight away on a comm whose Stream
            // throws.
            var messenger = new Messenger(new UnavailableComm());
            // StartReader must return within 2 s even though the reader it launches fails before
            // it is built.
            Assert.True(Task.Run(() => messenger.StartReader()).Wait(2000));
            messenger.Stop(true);
        }

        [Fact]
        public void NoReaderStartsAfterStop()
        {
            using (var link = Link.Open("tcp"))
            {
                Assert.True(link.Stop());
                // After Stop, StartReader returns without creating a reader, leaving ReaderTask
                // null.
                Assert.True(Task.Run(() => link.Messenger.StartReader()).Wait(2000));
                Assert.Null(link.Messenger.ReaderTask);
            }
        }

        [Theory, InlineData("tcp"), InlineData("serial")]
        public void StopEndsABlockedReadPromptly(string kind)
        {
            using (var link = Link.Open(kind))
            {
                // The reader is captured first because Stop may clear ReaderTask, as
                // NoReaderStartsAfterStop shows.
                var reader = link.Messenger.ReaderTask;
                // The pause lets the reader settle into a blocking read with nothing to receive.
                Thread.Sleep(300);
                var watch = Stopwatch.StartNew();
                Assert.True(link.Stop());
                // Stop must end the blocked read within 1 s, well before the 5 s TimeOut that
                // Link.Open sets by default.
                Assert.InRange(watch.ElapsedMilliseconds, 0, 1000);
                Assert.False(reader.IsAlive);
            }
        }

        [Theory, InlineData("tcp"), InlineData("serial")]
        public void FarEndDropRaisesOnClosedOnce(string kind)
        {
            using (var link = Link.Open(kind))
            {
                // Counting releases on a semaphore shows both that OnClosed fired and how many
                // times.
                var closed = new SemaphoreSlim(0);
                link.Comm.OnClosed += (s, e) => closed.Release();
                // Disposing the register drops the link from the far end.
                link.Register.Dispose();
                Assert.True(closed.Wait(3000));
                // A second release within 300 ms would mean OnClosed was raised twice.
                Assert.False(closed.Wait(300));
            }
        }
    }
}
