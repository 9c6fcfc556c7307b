/*
 * Tests online mode, in which OnlineProxyHandler connects a register over a TcpServerComm,
 * forwards the register's requests to a caller's IOnlineProxy and sends back the proxy's answers.
 * In each Link, StandInRegister connects from one long-running task while AddCashRegister, on
 * another, learns the AP number and version and returns the callback. Proxy queues every call and
 * every reported exception, so tests can wait for calls made after the register got its answer.
 * OnlineProxyHandler.Instance is shared, so each Link stops its own register by Comm.Config on
 * Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Ixledex.CashRegister.Interfaces;
using Ixledex.CashRegister.Messages;
using Ixledex.CashRegister.Messages.Tcu;
using Ixledex.CashRegister.Online;
using Ixledex.CashRegisterComm;
using StandIn;
using Xunit;
using Receipt = Ixledex.CashRegister.Messages.Receipt;
using T = Ixledex.CashRegister.Messages.CashRegisterMessageType;

namespace Ixledex.CashRegister.Tests
{
    public class OnlineModeTests
    {
        private const string Ap = "A12345678";

        /// <summary>
        /// The caller's proxy: records each call as "apNumber Method detail" and answers from its fields.
        /// </summary>
        private class Proxy : IOnlineProxy
        {
            /// <summary>
            /// NextCall takes from this queue with a time-out, so calls made on other threads can
            /// be awaited in order.
            /// </summary>
            public readonly BlockingCollection<string> Calls = new BlockingCollection<string>();
            public readonly BlockingCollection<Exception> Errors = new BlockingCollection<Exception>();
            /// <summary>
            /// Set when the handler calls Stop after a register's link drops; the first test checks
            /// it stays unset when the register is stopped through the handler.
            /// </summary>
            public readonly ManualResetEventSlim Stopped = new ManualResetEventSlim();
            /// <summary>
            /// Tests change these answer fields before a request arrives; setting Plu or TaxPayer
            /// to null makes that search not found.
            /// </summary>
            public Plu Plu = new Plu { VatCode = "B00" };
            public TaxPayer TaxPayer = new TaxPayer();
            public decimal SubTotal = 5;
            public bool CardInvalid;

            private void Record(string apNumber, string what) { Calls.Add(apNumber + " " + what); }
            public void Stop() { Stopped.Set(); }
            /// <summary>
            /// Exceptions the handler reports through ThrowException, such as breaches of the PLU
            /// rules, are kept here for assertions.
            /// </summary>
            public void ThrowException(Exception e) { Errors.Add(e); }
            public bool Ping(string apNumber) { Record(apNumber, "Ping"); return true; }
            public Plu GetPlu(string apNumber, Search search) { Record(apNumber, "GetPlu " + search.SearchValue); return Plu; }
            public TaxPayer GetTaxPayer(string apNumber, Search search) { Record(apNumber, "GetTaxPayer " + search.SearchType); return TaxPayer; }
            public void OpenReceipt(string apNumber, Receipt receipt) { Record(apNumber, "OpenReceipt " + receipt.ReceiptId); }
            public void AddReceiptItem(string apNumber, ReceiptItem item) { Record(apNumber, "AddReceiptItem " + item.Name); }
            public void CloseReceipt(string apNumber, Receipt receipt) { Record(apNumber, "CloseReceipt " + receipt.ReceiptId); }
            public void AbortReceipt(string apNumber, string receiptNumber) { Record(apNumber, "AbortReceipt " + receiptNumber); }
            public void CashInOut(string apNumber, CashInOut cashInOut) { Record(apNumber, "CashInOut"); }
            public void ErrorOnScreen(string apNumber, ErrorOnScreen error) { Record(apNumber, "ErrorOnScreen " + error.ErrorMessage); }
            public void ShiftEvent(string apNumber, ShiftEvent shiftEvent) { Record(apNumber, "ShiftEvent"); }
            public string GetReceiptFooter(string apNumber) { Record(apNumber, "GetReceiptFooter"); return "Thank you"; }
            public CashPretense GetCashPretense(string apNumber, bool isCashIn) { Record(apNumber, "GetCashPretense " + isCashIn); return new CashPretense(); }

            public PriceModificationResponse GetPriceModification(string apNumber, PriceModificationRequest request)
            {
                Record(apNumber, "GetPriceModification");
                // SubTotal becomes the subtotal modification; a value of 0 makes the handler leave
                // it out of the answer.
                return new PriceModificationResponse { SubTotalModification = new PriceModification { Value = SubTotal } };
            }

            public string GetCardInfo(string apNumber, string barCode, out bool hasInvalidValue)
            {
                Record(apNumber, "GetCardInfo " + barCode);
                // CardInvalid makes the handler send the card text as an Error instead of a Card
                // answer.
                hasInvalidValue = CardInvalid;
                return "card " + barCode;
            }
        }

        /// <summary>
        /// The stand-in register and a proxy on a TcpServerComm of a free port; Dispose ends both.
        /// </summary>
        private sealed class Link : IDisposable
        {
            public readonly StandInRegister Register = new StandInRegister();
            public readonly Proxy Proxy = new Proxy();
            public readonly TcpServerComm Comm;
            /// <summary>
            /// Set by Connect to what AddCashRegister returned; tests cast it to
            /// OnlineCashRegister.
            /// </summary>
            public IOnlineProxyCallback Callback;

            public Link(int timeOut = 3000)
            {
                // Each Link gets its own free port, and this comm's Config is the key the handler
                // uses for the register.
                Comm = new TcpServerComm { Port = SetupServerTests.FreePort(), TimeOut = timeOut };
            }

            /// <summary>
            /// The register connects from its own thread; AddCashRegister blocks until it is known.
            /// </summary>
            public Link Connect()
            {
                // Both tasks are long-running so the connecting register and the blocking
                // AddCashRegister each get a dedicated thread.
                Task.Factory.StartNew(() => Register.ConnectTcp(Comm.Port), TaskCreationOptions.LongRunning);
                // The two nulls are passed as they stand; Finish rethrows whatever AddCashRegister
                // throws, which the failure tests catch from Connect.
                Callback = Finish(Task.Factory.StartNew(() => OnlineProxyHandler.Instance.AddCashRegister(Proxy, Comm, null, null), TaskCreationOptions.LongRunning));
                return this;
            }

            /// <summary>
            /// Waits at most 5 s for the task and gives its result or rethrows its exception.
            /// </summary>
            public static TResult Finish<TResult>(Task<TResult> task)
            {
                // Waiting on the task's handle turns a time-out into an assertion failure.
                // GetAwaiter().GetResult() then rethrows the original exception unwrapped, so
                // Assert.Throws sees OnlineException or FormatException directly.
                Assert.True(((IAsyncResult)task).AsyncWaitHandle.WaitOne(5000), "Timed out");
                return task.GetAwaiter().GetResult();
            }

            public Communication Ask(T type, object payload)
            {
                // Sends from the register side and waits up to 3 s for the handler's answer.
                return Register.Request(type, payload, 3000);
            }

            public string NextCall()
            {
                string call;
                // 3 s allows for proxy calls made on the thread pool after the answer was already
                // sent.
                Assert.True(Proxy.Calls.TryTake(out call, 3000), "No call reached the proxy");
                return call;
            }

            public void Dispose()
            {
                // The register is stopped through the handler before its link is torn down. The
                // first test shows this calls no Proxy.Stop, and also that a second stop of an
                // already stopped register is accepted.
                OnlineProxyHandler.Instance.StopCashRegister(Comm.Config);
                Register.Dispose();
            }
        }

        [Fact]
        public void RegisterConnectedThroughTheHandlerTalksWithTheCallersProxy()
        {
            using (var link = new Link())
            {
                // State and a stored receipt are set before connecting, so the handler's later
                // queries read them.
                link.Register.State = CashRegisterState.ReceiptOpen;
                link.Register.Receipts["R7"] = new Receipt { ReceiptId = "R7" };
                // The version number comes from the register's software version; AE04 gives 4 in a
                // later test.
                var register = (OnlineCashRegister)link.Connect().Callback;
                Assert.Equal(Ap, register.ApNumber);
                Assert.Equal(6, register.Version);

                // The register's PLU search reaches the proxy under the AP number learned at
                // connect time, and the proxy's Plu is the answer.
                var answer = link.Ask(T.Search, new Search { SearchType = SearchType.Plu, SearchValue = "599" });
                Assert.Equal(Ap + " GetPlu 599", link.NextCall());
                Assert.Equal("B00", answer.GetDataMessage<Plu>().VatCode);

                Assert.Equal(Ap, link.Callback.GetStatus().ApNumber);
                Assert.Equal("R7", link.Callback.GetReceipt("R7").ReceiptId);
                // Asking for an unknown receipt surfaces the register's refusal as an
                // OnlineException of type CashRegisterError.
                Assert.Equal(OnlineExceptionType.CashRegisterError, Assert.Throws<OnlineException>(() => link.Callback.GetReceipt("R8")).Type);
                Assert.Equal(CashRegisterState.ReceiptOpen, OnlineProxyHandler.Instance.GetCashregisterState(link.Comm.Config));

                // After StopCashRegister the handler no longer knows the comm's Config and throws
                // for it, and the proxy is not told to stop.
                OnlineProxyHandler.Instance.StopCashRegister(link.Comm.Config);
                Assert.Throws<OnlineException>(() => OnlineProxyHandler.Instance.GetCashregisterState(link.Comm.Config));
                Assert.False(link.Proxy.Stopped.IsSet);
            }
        }

        /// <summary>
        /// Each row gives the request type and payload the register sends, the proxy call expected
        /// (null for none), the answer type, and text expected in the answer data (null to skip).
        /// PeriodClosed reaches no proxy method, and the GetCard payload is a plain string.
        /// </summary>
        public static readonly TheoryData<T, object, string, T, string> RequestTypes = new TheoryData<T, object, string, T, string>
        {
            { T.Search, new Search { SearchType = SearchType.TaxPayer }, "GetTaxPayer TaxPayer", T.TaxPayer, "taxPayer" },
            { T.Search, new Search { SearchType = SearchType.TaxPayerBarCode }, "GetTaxPayer TaxPayerBarCode", T.TaxPayer, "taxPayer" },
            { T.OpenReceipt, new Receipt { ReceiptId = "R1" }, "OpenReceipt R1", T.Success, null },
            { T.ReceiptItem, new ReceiptItem { ReceiptId = "R1", Name = "Bread" }, "AddReceiptItem Bread", T.Success, null },
            { T.CloseReceipt, new Receipt { ReceiptId = "R1" }, "CloseReceipt R1", T.Success, null },
            { T.AbortReceipt, new AbortReceipt { ReceiptId = "R1" }, "AbortReceipt R1", T.Success, null },
            { T.CashInOut, new CashInOut(), "CashInOut", T.Success, null },
            { T.ErrorOnScreen, new ErrorOnScreen { ErrorMessage = "Paper out" }, "ErrorOnScreen Paper out", T.Success, null },
            { T.PriceModificationRequest, new PriceModificationRequest(), "GetPriceModification", T.PriceModificationResponse, "<value>5</value>" },
            { T.GetReceiptFooter, null, "GetReceiptFooter", T.ReceiptFooter, "Thank you" },
            { T.GetCard, "5999", "GetCardInfo 5999", T.Card, "card 5999" },
            { T.ShiftEvent, new ShiftEvent(), "ShiftEvent", T.Success, null },
            { T.GetCashPretense, new CashIn { IsCashIn = true }, "GetCashPretense True", T.CashPretense, "cashPretense" },
            { T.PeriodClosed, null, null, T.Success, null },
        };

        /// <summary>
        /// Requests answered with OK reach the proxy only afterwards, on the thread pool.
        /// </summary>
        [Theory]
        [MemberData(nameof(RequestTypes))]
        public void EachRequestReachesTheProxyAndItsAnswerTheRegister(T type, object payload, string call, T answerType, string answerText)
        {
            using (var link = new Link())
            {
                var answer = link.Connect().Ask(type, payload);
                Assert.Equal(answerType, answer.DataType);
                // The expected text is only searched for in the answer data, not matched whole.
                if (answerText != null)
                    Assert.Contains(answerText, answer.GetData());
                string next;
                // With no expected call, 200 ms passing with nothing queued shows the proxy was
                // not called.
                if (call == null)
                    Assert.False(link.Proxy.Calls.TryTake(out next, 200));
                else
                    Assert.Equal(Ap + " " + call, link.NextCall());
            }
        }

        /// <summary>
        /// Rows pair a software version and the proxy's Plu with either the VAT code the register
        /// gets or the error reported to the proxy. Under AE04 a Product PLU with a connected PLU,
        /// a quantity or prices is rejected, while the Customer row passes, and AE05 accepts all
        /// three. AE06 accepts them but rejects IsOneItem beside a connected PLU, and a connected
        /// PLU that has its own. vatCode A is answered as A00 under AE06.
        /// </summary>
        [Theory]
        [InlineData("AE04", "<plu><type>Customer</type><vatCode>C</vatCode><quantity>2</quantity><connected><connected /></connected></plu>", "C", null)]
        [InlineData("AE06", "<plu><vatCode>A</vatCode></plu>", "A00", null)]
        [InlineData("AE04", "<plu><vatCode>A00</vatCode><connected /></plu>", null, "ConnectedPlu isn't implemented in this cashregister A12345678")]
        [InlineData("AE04", "<plu><quantity>2</quantity></plu>", null, "Quantity isn't implemented in this cashregister A12345678")]
        [InlineData("AE04", "<plu><prices><price>1</price></prices></plu>", null, "Prises aren't implemented in this cashregister A12345678")]
        [InlineData("AE05", "<plu><vatCode>B00</vatCode><quantity>2</quantity><connected /><prices><price>1</price></prices></plu>", "B00", null)]
        [InlineData("AE06", "<plu><isOneItem>true</isOneItem><connected /></plu>", null, "IsOneItem")]
        [InlineData("AE06", "<plu><connected><isOneItem>true</isOneItem></connected></plu>", null, "IsOneItem")]
        [InlineData("AE06", "<plu><connected><connected /></connected></plu>", null, "Connected plu has connected plu")]
        public void PluRulesAsTheRegisterSeesThem(string softwareVersion, string pluXml, string vatCode, string error)
        {
            using (var link = new Link())
            {
                link.Register.SoftwareVersion = softwareVersion;
                link.Connect().Proxy.Plu = MessageTransformer.FromXml<Plu>(pluXml);
                var answer = link.Ask(T.Search, new Search { SearchType = SearchType.Plu });
                Exception reported;
                if (error == null)
                {
                    Assert.Equal(vatCode, answer.GetDataMessage<Plu>().VatCode);
                    // 50 ms with no error shows a valid PLU is not reported.
                    Assert.False(link.Proxy.Errors.TryTake(out reported, 50));
                    return;
                }
                // On a breach the register gets PluNotFound, and the reason goes to the proxy's
                // ThrowException.
                Assert.Equal(T.PluNotFound, answer.DataType);
                Assert.True(link.Proxy.Errors.TryTake(out reported, 3000));
                Assert.Equal(error, reported.Message);
            }
        }

        [Theory]
        [InlineData(SearchType.Plu, T.PluNotFound)]
        [InlineData(SearchType.TaxPayer, T.TaxPayerNotFound)]
        public void NothingFoundIsAnsweredAsNotFound(SearchType searchType, T answerType)
        {
            using (var link = new Link())
            {
                // Null answers from the proxy make the handler reply with the not-found type of
                // that search.
                link.Proxy.Plu = null;
                link.Proxy.TaxPayer = null;
                Assert.Equal(answerType, link.Connect().Ask(T.Search, new Search { SearchType = searchType }).DataType);
            }
        }

        [Fact]
        public void ZeroSubtotalModificationIsLeftOut()
        {
            using (var link = new Link())
            {
                link.Proxy.SubTotal = 0;
                var answer = link.Connect().Ask(T.PriceModificationRequest, new PriceModificationRequest());
                // A zero SubTotal leaves SubTotalModification out of the answer, so it reads back
                // as null.
                Assert.Null(answer.GetDataMessage<PriceModificationResponse>().SubTotalModification);
            }
        }

        [Fact]
        public void InvalidCardInfoGoesOutAsAnError()
        {
            using (var link = new Link())
            {
                link.Proxy.CardInvalid = true;
                var answer = link.Connect().Ask(T.GetCard, "5999");
                // With hasInvalidValue set, the card text goes out inside an Error message instead
                // of a Card answer.
                Assert.Equal(T.Error, answer.DataType);
                Assert.Equal("card 5999", answer.GetDataMessage<Messages.Error>().Text);
            }
        }

        /// <summary>
        /// The link is closed too, so the register's later requests reach no proxy.
        /// </summary>
        [Fact]
        public void ErrorAnswerToGetApFailsTheConnection()
        {
            using (var link = new Link())
            {
                link.Register.GetApError = "Not registered";
                // An Error answer to GetAp makes Connect throw OnlineException of type
                // CashRegisterError carrying the register's text.
                var e = Assert.Throws<OnlineException>(() => link.Connect());
                Assert.Equal(OnlineExceptionType.CashRegisterError, e.Type);
                Assert.Contains("Not registered", e.Message);
                // The register's later ping fails, showing the handler closed the link.
                Assert.ThrowsAny<Exception>(() => link.Register.Request(SimpleMessages.Ping, 500));
                Assert.Empty(link.Proxy.Calls);
            }
        }

        [Fact]
        public void UnparsableAnswerToGetApClosesTheLink()
        {
            using (var link = new Link())
            {
                // AE0x cannot be parsed as a version, so Connect throws FormatException and the
                // link is closed.
                link.Register.SoftwareVersion = "AE0x";
                Assert.Throws<FormatException>(() => link.Connect());
                Assert.ThrowsAny<Exception>(() => link.Register.Request(SimpleMessages.Ping, 500));
                Assert.Empty(link.Proxy.Calls);
            }
        }

        [Fact]
        public void RegisterThatAnnouncesItselfIsLearnedFromItsOwnRequest()
        {
            using (var link = new Link())
            {
                // The register ignores GetAp but sends PeriodClosed once it has seen the GetAp
                // request, so the handler must learn the AP number and version 4 from that request
                // instead.
                link.Register.AnswersGetAp = false;
                link.Register.SoftwareVersion = "AE04";
                var announcement = Task.Factory.StartNew(() =>
                {
                    string getAp;
                    Assert.True(link.Register.Requests.TryTake(out getAp, 3000));
                    return link.Ask(T.PeriodClosed, null);
                }, TaskCreationOptions.LongRunning);
                var register = (OnlineCashRegister)link.Connect().Callback;
                Assert.Equal(Ap, register.ApNumber);
                Assert.Equal(4, register.Version);
                Assert.Equal(T.Success, Link.Finish(announcement).DataType);
            }
        }

        [Fact]
        public void SilentRegisterOnALinkWithoutCertificateIsReportedAsMissingLicence()
        {
            // A 300 ms time-out keeps the silent wait short before Connect throws.
            using (var link = new Link(300))
            {
                link.Register.AnswersGetAp = false;
                Assert.Equal("License certificate missing!", Assert.Throws<InvalidCredentialException>(() => link.Connect()).Message);
            }
        }

        [Fact]
        public void DroppedLinkRemovesTheRegisterAndStopsTheProxyAfterAPing()
        {
            using (var link = new Link())
            {
                // A ping first shows the register is connected and reaches the proxy, so the drop
                // that follows hits a working link.
                Assert.Equal(SimpleMessages.Pong, link.Connect().Register.Request(SimpleMessages.Ping, 3000));
                Assert.Equal(Ap + " Ping", link.NextCall());
                // Disposing the register drops the link; the handler then calls Proxy.Stop and
                // forgets the register's Config.
                link.Register.Dispose();
                Assert.True(link.Proxy.Stopped.Wait(3000));
                Assert.Throws<OnlineException>(() => OnlineProxyHandler.Instance.GetCashregisterState(link.Comm.Config));
            }
        }
    }
}
