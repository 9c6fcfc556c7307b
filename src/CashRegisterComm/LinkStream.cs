using System;
using System.IO;
using System.Threading;

namespace Ixledex.CashRegisterComm
{
    /// <summary>
    /// The stream a comm hands to its messenger. A read waits for a link and for data, and gives 0
    /// only once the reader side is closed; when the other end ends the link, the comm is told
    /// once, on the thread pool, and the read waits for the next link.
    /// </summary>
    internal sealed class LinkStream : Stream
    {
        private readonly object sync = new object();
        private readonly Action ended;
        // USB gives 0 when no data has arrived yet, so there a read of 0 does not end the link.
        private readonly bool zeroEndsLink;
        private Stream link;
        private bool closed;

        internal LinkStream(Action ended, bool zeroEndsLink)
        {
            this.ended = ended;
            this.zeroEndsLink = zeroEndsLink;
        }

        internal void Attach(Stream stream)
        {
            lock (sync)
            {
                link = stream;
                closed = false;
                Monitor.PulseAll(sync);
            }
        }

        internal void CloseReader()
        {
            lock (sync)
            {
                closed = true;
                Monitor.PulseAll(sync);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            while (true)
            {
                Stream current;
                lock (sync)
                {
                    while (link == null && !closed)
                        Monitor.Wait(sync);
                    if (closed)
                        return 0;
                    current = link;
                }

                int read;
                try
                {
                    read = current.Read(buffer, offset, count);
                }
                catch (TimeoutException)
                {
                    // A serial port polls, so that a stop is seen while nothing arrives.
                    continue;
                }
                catch (IOException)
                {
                    read = 0;
                }
                catch (ObjectDisposedException)
                {
                    read = 0;
                }
                catch (AggregateException)
                {
                    // Mono's SslStream wraps the failure of the stream beneath it, such as a socket
                    // closed under a read.
                    read = 0;
                }

                if (read > 0)
                    return read;
                if (!zeroEndsLink)
                    continue;

                lock (sync)
                {
                    if (closed || link != current)
                        continue;
                    link = null;
                }
                ThreadPool.QueueUserWorkItem(state => ended());
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            var current = link;
            if (current == null)
                throw new IOException("The link is not open");
            current.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            var current = link;
            if (current != null)
                current.Flush();
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
