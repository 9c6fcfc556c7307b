/*
 * Carries text requests and responses over an IComm stream. SendMessage numbers each request and
 * registers it. It then writes the request under a lock on this object and blocks until the reader
 * thread, through OnReceive, finds a Response with the same counter. Other messages go through
 * IncomingMessage to OnIncomingMessage handlers. The expected order is Start, then StartReader
 * before any waiting send, and finally Stop, which joins the reader and then closes and drops the
 * connection.
 */
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Ixledex.CashRegister.Interfaces;
using Message = Ixledex.CashRegister.Interfaces.Message;

namespace Ixledex.CashRegisterComm
{
    public class Messenger : IMessenger
    {
        /// <summary>
        /// Captured at construction. Without a current context, a plain SynchronizationContext is
        /// used, whose Post queues work to the thread pool and whose Send runs inline.
        /// </summary>
        private readonly SynchronizationContext currentContext;
        private readonly IMessengerCallback callback;
        /// <summary>
        /// Non-null from StartReader until Stop or a reader failure; StartReader checks it to avoid
        /// starting a second reader.
        /// </summary>
        private CancellationTokenSource readerCancellationTokenSource;
        /// <summary>
        /// Holds requests still waiting for a response, keyed by their counter; fire-and-forget
        /// sends are never added.
        /// </summary>
        private readonly ConcurrentDictionary<int, RequestResponsePair> pendingRequests;
        private readonly ILogger logger;

        internal ILogger Logger
        {
            get { return logger; }
        }

        private int counter;
        private Thread readerTask;

        public event MessageEventHandler OnIncomingMessage;
        private IComm comm;

        public Messenger(IComm comm, ILogger logger = null, IMessengerCallback callback = null)
        {
            currentContext = SynchronizationContext.Current ?? new SynchronizationContext();
            this.logger = logger;

            this.comm = comm;
            this.callback = callback;
            this.comm.Messenger = this;
            pendingRequests = new ConcurrentDictionary<int, RequestResponsePair>();
        }

        public void Start(X509Certificate2 certificate = null)
        {
            if (certificate == null)
            {
                comm.Open();
            }
            else
            {
                Log(string.Format("Certificate {0}", certificate));
                comm.OpenSecureConnection(certificate);
            }
            this.Log("Messenger started");
        }

        public void Start(FuncX509Certificate2 getCertificate)
        {
            comm.Open(getCertificate);
        }

        void LogMessage(object message)
        {
            logger.Log(message.ToString());
        }

        private void Log(string message)
        {
            if (logger == null)
                return;
            // Log entries are posted to the captured context, so logger calls run there rather
            // than on the reader or sending thread.
            currentContext.Post(LogMessage, message);
        }

        public string SendMessage(string messageStr)
        {
            return SendMessage(messageStr, comm.TimeOut);
        }

        public string SendMessage(string messageStr, int timeOut)
        {
            int messageId;
            return SendMessage(messageStr, timeOut, out messageId);
        }

        public string SendMessage(string messageStr, out int messageId)
        {
            return SendMessage(messageStr, comm.TimeOut, out messageId);
        }

        /// <summary>
        /// Feeds a message through the same dispatch as the reader, on the caller's thread, so a
        /// Response given here can complete a waiting SendMessage.
        /// </summary>
        public void PostMessage(Message message)
        {
            OnReceive(message);
        }

        private string SendMessage(string messageStr, int timeOut, out int messageId)
        {
            // Ids start at 1 and are unique across threads; the counter wraps to negative values
            // after int.MaxValue.
            messageId = Interlocked.Increment(ref counter);

            var message = new Message()
                              {
                                  Counter = messageId,
                                  Type = MessageType.Request,
                                  Text = messageStr
                              };
            var pair = new RequestResponsePair(message);
            // Registering before the write means a response the reader gets back at once still
            // finds its pair. A timeOut of -1 is fire-and-forget: nothing is registered, and the
            // call returns an empty string right after writing.
            if (timeOut != -1)
                pendingRequests.TryAdd(message.Counter, pair);

            this.Log(string.Format(">>> Id:{0} Message:{1}", message.Counter, message.Text));

            var messageData = Message.GetMessageData(message);
            // The lock keeps frames from concurrent SendMessage and SendResponse calls from
            // interleaving on the stream. The wait below stays outside the lock, so other threads
            // can send meanwhile.
            lock (this)
            {
                comm.Stream.Write(messageData, 0, messageData.Length);
            }

            if (timeOut == -1)
                return string.Empty;

            // A positive timeOut bounds the wait; zero or any negative value other than -1 waits
            // without limit.
            var received = timeOut > 0
                               ? pair.Latch.Wait(timeOut)
                               : pair.Latch.Wait();

            // On a timeout the pair stays in pendingRequests, so a late response is still matched
            // and removed there.
            if (!received)
                throw new TimeoutException(messageStr);

            var response = pair.Response;
            this.Log(string.Format("<<< Id:{0} Message:{1}", response.Counter, response.Text));
            return response.Text;
        }

        private void ThrowException(Exception e)
        {
            // Without a callback the exception is rethrown to the caller of SendResponse; with
            // one, the callback receives it.
            if (callback == null)
                throw e;
            callback.ThrowException(e);
        }

        /// <summary>
        /// messageCounter should be the Counter of the incoming request, because OnReceive matches
        /// responses by counter.
        /// </summary>
        public void SendResponse(string response, int messageCounter)
        {
            var message = new Message()
            {
                Counter = messageCounter,
                Text = response,
                Type = MessageType.Response
            };

            this.Log(string.Format(">>> Id:{0} Message:{1}", message.Counter, message.Text));

            var messageData = Message.GetMessageData(message);
            lock (this)
            {
                try
                {
                    comm.Stream.Write(messageData, 0, messageData.Length);
                }
                catch (Exception e)
                {
                    Log(string.Format("Messenger.SendResponse error: {0}", e.Message));
                    ThrowException(e);
                }
            }
        }

        /// <summary>
        /// A second call while the reader runs does nothing, because the token source is still set,
        /// and neither does a call after Stop.
        /// </summary>
        public void StartReader()
        {
            if (readerCancellationTokenSource != null || comm == null)
                return;
            readerCancellationTokenSource = new CancellationTokenSource();
            var token = readerCancellationTokenSource.Token;

            var readerStarted = new ManualResetEvent(false);

            readerTask = new Thread((state) =>
                                    {
                                        try
                                        {
                                            var reader = new MessageReader(this, comm.Stream, readerCancellationTokenSource.Token);
                                            this.Log("Message reader started");
                                            readerStarted.Set();

                                            // Messages are handled on this thread one at a time,
                                            // so handlers run here. A handler that waits on
                                            // SendMessage holds up the very thread that would read
                                            // its response.
                                            while (!readerCancellationTokenSource.Token.IsCancellationRequested)
                                            {
                                                var message = reader.ReadMessage();
                                                if (message != null)
                                                    this.OnReceive(message);
                                            }

                                            this.Log("Message reader stoped");
                                        }
                                        catch (Exception e)
                                            {
                                            // A reader that fails before it is built releases StartReader too.
                                            readerStarted.Set();
                                            ReaderTaskExceptionHandler(e);
                                        }
                                    })
                             {IsBackground = true};
            
            readerTask.Start(token);

            // Blocks until the reader is built and logging has been posted, or the reader has
            // failed, so callers see a running reader on return unless it faulted.
            readerStarted.WaitOne();
        }

        /// <summary>
        /// Runs on the failing reader thread. It posts the exception to the context and sleeps 100
        /// ms. It then clears the token source so that StartReader will proceed, and posts that
        /// restart to the context, which starts a fresh thread.
        /// </summary>
        private void ReaderTaskExceptionHandler(Exception exception)
        {
            this.Log(string.Format("Message reader faulted, so RESTARTED: {0}", exception));
            currentContext.Post(ThrowMessageReaderException, exception);
            Thread.Sleep(100);
            readerCancellationTokenSource = null;
            currentContext.Post(StartReader, null);
        }

        void StartReader(object message)
        {
            this.StartReader();
        }

        void ThrowMessageReaderException(object message)
        {
            // Only an inner exception is rethrown on the context; an exception without one ends
            // with its log entry.
            var ex = message as Exception;
            if(ex != null && ex.InnerException != null)
                 throw ex.InnerException;
        }

        private void OnReceive(Message message)
        {
            // Response is set before Signal so the woken sender reads it, and the pair is removed
            // afterwards. Unmatched responses, such as those to fire-and-forget sends, are only
            // logged.
            if (message.Type == MessageType.Response)
            {
                RequestResponsePair pair;
                if (pendingRequests.TryGetValue(message.Counter, out pair))
                {
                    pair.Response = message;
                    pair.Latch.Signal();
                    pendingRequests.TryRemove(message.Counter, out pair);
                }
                else
                {
                    this.Log(string.Format("<<< Id:{0} Message:{1}", message.Counter, message.Text));
                }

                return;
            }

            // Every message that is not a response is logged and passed on, including those given
            // to PostMessage.
            this.Log(string.Format("<<< Id:{0} Message:{1}", message.Counter, message.Text));
            this.IncomingMessage(message);
        }

        protected virtual void IncomingMessage(Message message)
        {
            this.IncomingMessage(new MessageEventArgs
                                     {
                                         Message = message
                                     });
        }

        private void IncomingMessage(MessageEventArgs e)
        {
            var handler = OnIncomingMessage;
            if (handler == null)
                return;
            handler(this, e);
        }

        private void StopSync(object state)
        {
            if (comm == null)
                return;

            try
            {
                // Cancel first so the loop stops after its current read, then call
                // ReaderBeforeClose, then Join to wait for the thread. Only after that are the
                // token source and thread cleared.
                if (readerCancellationTokenSource != null && readerTask != null)
                {
                    if (readerCancellationTokenSource != null)
                        readerCancellationTokenSource.Cancel();
                    ReaderBeforeClose();
                    if (readerTask != null)
                        readerTask.Join();
                    readerCancellationTokenSource = null;
                    readerTask = null;
                }

                if (comm != null)
                {
                    comm.Close();
                    this.Log("Messenger stoped");
                }
                // comm is dropped after Close, so later StartReader and StopSync calls return at
                // once. If Close throws, the error is only logged and comm stays set.
                comm = null;
            }
            catch (Exception e)
            {
                this.Log(string.Format("Error: {0}", e.Message));
            }
        }

        protected virtual void ReaderBeforeClose()
        {
            comm.ReaderClose();
        }

        public void Stop(bool sync = false)
        {
            // With sync, Send returns only after StopSync has finished; otherwise Post queues
            // StopSync and Stop returns at once.
            if (sync)
                currentContext.Send(StopSync, null);
            else
                currentContext.Post(StopSync, null);
        }

        public Thread ReaderTask
        {
            get { return readerTask; }
        }
    }
}
