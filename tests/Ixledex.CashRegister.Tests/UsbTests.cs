/*
 * Drives a StandInRegister through UsbClientComm and the USB listener, and inspects what reaches
 * each side. Connect points the USB link at the register's TCP port and at an optional call log
 * through environment variables. Each test later removes or overwrites those variables, so the
 * process environment is state shared between tests. The tests check three things: that a large
 * status exchange is cut into packets of at most 512 bytes; how OnlineProxyHandler reports a
 * register that never answers GetAp; and that ComUsbListener reports only device nodes whose
 * descriptor carries the configured vendor and product ids.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using Ixledex.CashRegister.Interfaces;
using Ixledex.CashRegister.Messages;
using Ixledex.CashRegister.Messages.Tcu;
using Ixledex.CashRegister.Online;
using Ixledex.CashRegisterComm;
using Ixledex.CashRegisterComm.Listeners;
using StandIn;
using Xunit;
using Receipt = Ixledex.CashRegister.Messages.Receipt;

namespace Ixledex.CashRegister.Tests
{
    /// <summary>
    /// The USB link through the native stand-in (stubs/AeeCommUsbLib) relaying to the
    /// stand-in register, and the USB listener over a device folder of the test's own. The only
    /// class that sets AEECOMMUSB_* and USB_DEVICE_FOLDER, so its tests never run in parallel.
    /// </summary>
    public class UsbTests
    {
        /// <summary>
        /// Milliseconds each blocking TryTake waits, so a missing request or event fails the test
        /// instead of hanging it.
        /// </summary>
        private const int Wait = 3000;

        private static UsbClientComm Connect(StandInRegister register, string serial, string log)
        {
            // ListenTcp(0) lets the system pick a free port, and the port it returns is handed to
            // the link. Both variables are set before UsbClientComm is created. A null log removes
            // AEECOMMUSB_LOG.
            Environment.SetEnvironmentVariable("AEECOMMUSB_PORT", register.ListenTcp(0).ToString());
            Environment.SetEnvironmentVariable("AEECOMMUSB_LOG", log);
            return new UsbClientComm(new UsbConfig { SerialNumber = serial });
        }

        [Fact]
        public void StatusRoundTripGoesInPacketsOfAtMost512Bytes()
        {
            var log = Path.GetTempFileName();
            using (var register = new StandInRegister())
            {
                // Two 400-character header lines make the reply larger than one 512-byte packet,
                // so the reader has to join several reads.
                register.HeaderLines.Add(new string('H', 400));
                register.HeaderLines.Add(new string('I', 400));
                var comm = Connect(register, "USB-status", log);
                var messenger = new Messenger(comm);
                // A 1200-byte frame: STX B 1191 1 <text> ETX.
                var request = "<status/><!--" + new string('p', 1173) + "-->";
                try
                {
                    messenger.Start();
                    messenger.StartReader();
                    var status = MessageTransformer.FromXml<Status>(messenger.SendMessage(request));

                    Assert.Equal(register.ApNumber, status.ApNumber);
                    // Each header formatter is cast to Line to read its text. The register's lines
                    // must come back unchanged and in order.
                    Assert.Equal(register.HeaderLines, status.HeaderLines.HeaderFormatters.Select(line => ((Line)line).Text));
                    Assert.True(comm.CanRead());
                    string received;
                    // The register recorded the request exactly as sent, so the written packets
                    // were rejoined into the original text.
                    Assert.True(register.Requests.TryTake(out received, Wait));
                    Assert.Equal(request, received);
                }
                finally
                {
                    // Stop(true) runs even when an assertion fails. AEECOMMUSB_LOG is removed so
                    // the log path does not carry into a later link.
                    messenger.Stop(true);
                    Environment.SetEnvironmentVariable("AEECOMMUSB_LOG", null);
                }
            }

            // The log is read only after the using block, once the messenger is stopped and the
            // register disposed. Each line holds a call name and a byte count.
            var calls = File.ReadAllLines(log).Select(line => line.Split(' ')).ToList();
            File.Delete(log);
            // The 1200-byte frame goes out as 512 + 512 + 176 = 1200.
            Assert.Equal(new[] { 512, 512, 176 }, calls.Where(c => c[0] == "write").Select(c => int.Parse(c[1])));
            // The reply (over 900 bytes) came in several reads, none asking for more than a packet.
            var reads = calls.Where(c => c[0] == "read").ToList();
            Assert.True(reads.Count > 1);
            Assert.All(reads, c => Assert.Equal("512", c[1]));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async System.Threading.Tasks.Task SilentRegisterOnUsbWithoutCertificateIsReportedAsMissingLicence(bool registerSentSomething)
        {
            // AnswersGetAp = false keeps the register silent after the GetAp request, which is the
            // condition under test.
            using (var register = new StandInRegister { AnswersGetAp = false })
            {
                var comm = Connect(register, "USB-licence", null);
                // A TimeOut of 1000 bounds how long AddCashRegister waits for the GetAp answer.
                comm.TimeOut = 1000;
                var proxy = new TestProxy();
                // The register side runs on its own task. It must receive GetAp first. In the
                // second case it then sends an unknown request of its own and expects no reply
                // within 200. Assertion failures inside the task surface only when it is awaited
                // at the end.
                var talk = System.Threading.Tasks.Task.Run(() =>
                {
                    string getAp;
                    Assert.True(register.Requests.TryTake(out getAp, Wait));
                    Assert.Equal(CashRegisterMessageType.GetAp, MessageTransformer.FromXml<Communication>(getAp).DataType);
                    if (registerSentSomething)
                        Assert.Throws<TimeoutException>(() => register.Request("<unknown/>", 200));
                });

                // The two cases differ only in whether bytes came from the register, and that
                // alone decides between TimeoutException and InvalidCredentialException.
                if (registerSentSomething)
                {
                    // The link read the register's bytes, so this is a timeout, not a licence fault.
                    Assert.Throws<TimeoutException>(() => OnlineProxyHandler.Instance.AddCashRegister(proxy, comm, null, null));
                }
                else
                {
                    var error = Assert.Throws<InvalidCredentialException>(() => OnlineProxyHandler.Instance.AddCashRegister(proxy, comm, null, null));
                    Assert.Equal("License certificate missing!", error.Message);
                    // No ping arrived, so the caller's proxy is not stopped.
                    Assert.Empty(proxy.Calls);
                }
                // The register's side has bounded waits of its own.
                await talk;
            }
        }

        [Fact]
        public void ListenerReportsOnlyRegistersOfTheConfiguredIds()
        {
            // A unique temporary folder serves as the device folder, with bus 001 inside it. It is
            // deleted in finally even when an assertion fails.
            var folder = Path.Combine(Path.GetTempPath(), "usb-" + Guid.NewGuid().ToString("N"));
            var bus = Directory.CreateDirectory(Path.Combine(folder, "001")).FullName;
            try
            {
                // USB_DEVICE_FOLDER is set before the listener is created, so the listener watches
                // this folder.
                Environment.SetEnvironmentVariable("USB_DEVICE_FOLDER", folder);
                var listener = new ComUsbListener();
                var callBack = new TestCallBack();
                listener.SetupUsbListener(callBack);

                // No USB bus on this machine: libusb lists nothing.
                Assert.Equal(0, listener.ItemsCount);
                // Index 0 of the empty list gives null rather than an exception.
                Assert.Null(listener.GetItemByIndex(0));

                var config = new UsbConfig();
                var other = Path.Combine(bus, "004");
                var register = Path.Combine(bus, "005");
                // Node 004 has the configured product id but another vendor id, so it must raise
                // no event. Node 005 carries both configured ids.
                File.WriteAllBytes(other, Descriptor(0x1234, config.UsbProductId));
                File.WriteAllBytes(register, Descriptor(config.UsbVendorId, config.UsbProductId));
                ConnectionEventArgs arrived;
                // The arrival is taken before the files are deleted, so the removal that follows
                // comes as a separate event.
                Assert.True(callBack.Events.TryTake(out arrived, Wait));
                File.Delete(other);
                File.Delete(register);
                ConnectionEventArgs removed;
                Assert.True(callBack.Events.TryTake(out removed, Wait));

                Assert.Equal(ConnectionEventType.DeviceArrival, arrived.EventType);
                Assert.Equal(ConnectionEventType.DeviceRemove, removed.EventType);
                Assert.Equal(CommType.USB, removed.CashRegister.CommType);
                // Exactly one arrival and one removal came, so node 004 was never reported.
                Assert.Empty(callBack.Events);
            }
            finally
            {
                Environment.SetEnvironmentVariable("USB_DEVICE_FOLDER", null);
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The 18-byte USB device descriptor a device node starts with.
        /// </summary>
        private static byte[] Descriptor(int vendorId, int productId)
        {
            // The vendor and product ids are written low byte first at indexes 8 to 11. The other
            // bytes are fixed.
            return new byte[] { 18, 1, 0, 2, 0, 0, 0, 64, (byte)vendorId, (byte)(vendorId >> 8), (byte)productId, (byte)(productId >> 8), 0, 1, 1, 2, 3, 1 };
        }

        private sealed class TestCallBack : IListenerCallBack
        {
            /// <summary>
            /// A blocking collection lets the test wait up to Wait for each event.
            /// </summary>
            public readonly BlockingCollection<ConnectionEventArgs> Events = new BlockingCollection<ConnectionEventArgs>();

            public void OnConnectionChanged(ConnectionEventArgs e)
            {
                Events.Add(e);
            }
        }

        /// <summary>
        /// The caller's proxy: records each call; a call that needs an answer fails the test.
        /// </summary>
        private sealed class TestProxy : IOnlineProxy
        {
            public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();

            /// <summary>
            /// Records the call before throwing, so Calls shows that a call needing an answer was
            /// made even if the exception is caught elsewhere.
            /// </summary>
            private T Unexpected<T>(string call)
            {
                Calls.Enqueue(call);
                throw new InvalidOperationException("Unexpected call " + call);
            }

            public void Stop() => Calls.Enqueue(nameof(Stop));
            public void ThrowException(Exception e) => Calls.Enqueue(nameof(ThrowException) + ": " + e.Message);
            public bool Ping(string apNumber) => Unexpected<bool>(nameof(Ping));
            public Plu GetPlu(string apNumber, Search search) => Unexpected<Plu>(nameof(GetPlu));
            public TaxPayer GetTaxPayer(string apNumber, Search search) => Unexpected<TaxPayer>(nameof(GetTaxPayer));
            public void OpenReceipt(string apNumber, Receipt receipt) => Calls.Enqueue(nameof(OpenReceipt));
            public void AddReceiptItem(string apNumber, ReceiptItem item) => Calls.Enqueue(nameof(AddReceiptItem));
            public void CloseReceipt(string apNumber, Receipt receipt) => Calls.Enqueue(nameof(CloseReceipt));
            public void AbortReceipt(string apNumber, string receiptNumber) => Calls.Enqueue(nameof(AbortReceipt));
            public void CashInOut(string apNumber, CashInOut cashInOut) => Calls.Enqueue(nameof(CashInOut));
            public void ErrorOnScreen(string apNumber, ErrorOnScreen error) => Calls.Enqueue(nameof(ErrorOnScreen));
            public PriceModificationResponse GetPriceModification(string apNumber, PriceModificationRequest request) => Unexpected<PriceModificationResponse>(nameof(GetPriceModification));
            public string GetReceiptFooter(string apNumber) => Unexpected<string>(nameof(GetReceiptFooter));
            public void ShiftEvent(string apNumber, ShiftEvent shiftEvent) => Calls.Enqueue(nameof(ShiftEvent));
            public CashPretense GetCashPretense(string apNumber, bool isCashIn) => Unexpected<CashPretense>(nameof(GetCashPretense));

            public string GetCardInfo(string apNumber, string barCode, out bool hasInvalidValue)
            {
                // The out value is assigned first because the compiler cannot see that Unexpected
                // always throws.
                hasInvalidValue = true;
                return Unexpected<string>(nameof(GetCardInfo));
            }
        }
    }
}
