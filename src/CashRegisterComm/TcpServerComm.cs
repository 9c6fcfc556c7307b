using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegisterComm
{
    /// <summary>
    /// TCP link on which the PC listens on its port and the register connects.
    /// </summary>
    public class TcpServerComm : IComm
    {
        private readonly TcpServerConfig config;
        private readonly LinkStream link;
        private readonly object sync = new object();
        private TcpListener listener;
        private TcpClient client;

        public TcpServerComm()
            : this(new TcpServerConfig())
        {
        }

        public TcpServerComm(TcpServerConfig config)
        {
            this.config = config;
            link = new LinkStream(LinkEnded, true);
            TimeOut = 10000;
        }

        public event EventHandler OnClosed;

        public ICommConfig Config
        {
            get { return config; }
        }

        public int Port
        {
            get { return config.Port; }
            set { config.Port = value; }
        }

        /// <summary>
        /// Judges the other end's certificate on a TLS link; when null, the system's rules apply.
        /// </summary>
        public RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; set; }

        public IMessenger Messenger { get; set; }

        public Stream Stream
        {
            get { return link; }
        }

        public int TimeOut { get; set; }

        /// <summary>
        /// Waits for the register to connect, then stops listening.
        /// </summary>
        public void Open()
        {
            Accept();
            link.Attach(client.GetStream());
        }

        /// <summary>
        /// Waits for the register to connect and authenticates as TLS server with certificate.
        /// </summary>
        public void OpenSecureConnection(X509Certificate2 certificate)
        {
            Accept();
            link.Attach(Authenticate(client, certificate, false));
        }

        /// <summary>
        /// Listener mode: returns at once and accepts clients in the background, one link at a
        /// time. A client must present a certificate that RemoteCertificateValidationCallback
        /// accepts; the messenger's reader then reads its requests.
        /// </summary>
        public void Open(FuncX509Certificate2 getCertificate)
        {
            Listen();
            var server = listener;
            new Thread(() => AcceptClients(server, getCertificate)) { IsBackground = true }.Start();
        }

        public void Close()
        {
            lock (sync)
            {
                link.CloseReader();
                DropClient();
                if (listener != null)
                    listener.Stop();
                listener = null;
            }
        }

        public void ReaderClose()
        {
            lock (sync)
            {
                link.CloseReader();
                DropClient();
            }
        }

        private void Listen()
        {
            listener = new TcpListener(IPAddress.Any, config.Port);
            listener.Start();
        }

        private void Accept()
        {
            Listen();
            try
            {
                client = listener.AcceptTcpClient();
            }
            finally
            {
                listener.Stop();
                listener = null;
            }
        }

        private SslStream Authenticate(TcpClient tcpClient, X509Certificate2 certificate, bool clientCertificateRequired)
        {
            var secure = new SslStream(tcpClient.GetStream(), false, RemoteCertificateValidationCallback);
            secure.AuthenticateAsServer(certificate, clientCertificateRequired, SslProtocols.Tls12, false);
            return secure;
        }

        private void AcceptClients(TcpListener server, FuncX509Certificate2 getCertificate)
        {
            while (true)
            {
                TcpClient next;
                try
                {
                    next = server.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }

                try
                {
                    // A client silent in the handshake holds up the others for TimeOut at most.
                    next.ReceiveTimeout = TimeOut;
                    var secure = Authenticate(next, getCertificate(), true);
                    next.ReceiveTimeout = 0;
                    lock (sync)
                    {
                        // Closed during the handshake: the link must not come back to life.
                        if (listener != server)
                        {
                            next.Close();
                            return;
                        }
                        DropClient();
                        client = next;
                        link.Attach(secure);
                        Messenger.StartReader();
                    }
                }
                catch (Exception)
                {
                    // A refused or failed handshake ends only this client.
                    next.Close();
                }
            }
        }

        private void DropClient()
        {
            var current = client;
            client = null;
            if (current == null)
                return;
            if (current.Connected)
                current.Client.Shutdown(SocketShutdown.Both);
            current.Close();
        }

        private void LinkEnded()
        {
            var handler = OnClosed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
