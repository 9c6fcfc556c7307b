using System.Threading;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegisterComm
{
    /// <summary>
    /// A sent request; its latch opens when the response with the same counter arrives.
    /// </summary>
    public class RequestResponsePair
    {
        public RequestResponsePair(Message request)
        {
            Request = request;
            Latch = new Latch();
        }

        public Message Request { get; private set; }

        public Message Response { get; set; }

        public Latch Latch { get; private set; }
    }

    /// <summary>
    /// Opens once; waits return at once from then on.
    /// </summary>
    public class Latch
    {
        private readonly ManualResetEventSlim signaled = new ManualResetEventSlim(false);

        public bool Wait()
        {
            signaled.Wait();
            return true;
        }

        public bool Wait(int millisecondsTimeout)
        {
            return signaled.Wait(millisecondsTimeout);
        }

        public void Signal()
        {
            signaled.Set();
        }
    }
}
