using System;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegisterComm
{
    /// <summary>
    /// A link the PC opens to the register. The derived class opens the device and assigns
    /// Stream; TLS, when asked for, runs over it with the PC as client.
    /// </summary>
    public abstract class CommClientBase : IComm
    {
        /// <summary>
        /// How long a read on a port that can time out waits before it looks for a stop.
        /// </summary>
        private const int ReadPollMilliseconds = 200;

        private readonly LinkStream link;
        private readonly bool zeroEndsLink;
        private Stream linkStream;
        private LinkStream securePort;
        private SslStream secureStream;

        protected CommClientBase()
            : this(true)
        {
        }

        protected CommClientBase(bool zeroEndsLink)
        {
            link = new LinkStream(LinkEnded, zeroEndsLink);
            this.zeroEndsLink = zeroEndsLink;
            TimeOut = 10000;
        }

        public event EventHandler OnClosed;

        public abstract ICommConfig Config { get; }

        public IMessenger Messenger { get; set; }

        public int TimeOut { get; set; }

        /// <summary>
        /// Judges the register's certificate on a TLS link; when null, the system's rules apply.
        /// </summary>
        public RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; set; }

        public Stream Stream
        {
            get { return link; }
            protected set
            {
                linkStream = value;
                if (value.CanTimeout)
                    value.ReadTimeout = ReadPollMilliseconds;
                link.Attach(value);
            }
        }

        /// <summary>
        /// Drops what an earlier Open left, so the derived class opens a fresh link.
        /// </summary>
        public virtual void Open()
        {
            CloseSecureStream();
        }

        public void Open(FuncX509Certificate2 getCertificate)
        {
            OpenSecureConnection(getCertificate());
        }

        public void OpenSecureConnection(X509Certificate2 certificate)
        {
            Open();
            // An SslStream fails for good once the stream beneath it times out or reads 0, so the
            // port is read through a LinkStream of its own, which waits those out until stopped.
            securePort = new LinkStream(LinkEnded, zeroEndsLink);
            securePort.Attach(linkStream);
            var secure = new SslStream(securePort, false, RemoteCertificateValidationCallback);
            secure.AuthenticateAsClient(string.Empty, new X509CertificateCollection { certificate }, SslProtocols.Tls12, false);
            secureStream = secure;
            Stream = secure;
        }

        /// <summary>
        /// Ends the reader side and the TLS layer; the derived class then closes the device.
        /// </summary>
        public virtual void Close()
        {
            link.CloseReader();
            CloseSecureStream();
        }

        public virtual void ReaderClose()
        {
            link.CloseReader();
            if (securePort != null)
                securePort.CloseReader();
        }

        private void CloseSecureStream()
        {
            if (securePort != null)
                securePort.CloseReader();
            securePort = null;
            if (secureStream == null)
                return;
            secureStream.Dispose();
            secureStream = null;
        }

        private void LinkEnded()
        {
            var handler = OnClosed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
