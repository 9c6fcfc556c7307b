/*
 * Process-wide singleton that runs one certificate-checked TCP listener and forwards the messages
 * it receives to its own event. StartListener builds a TcpServerComm on the given port, wraps it
 * in a Messenger and starts it with the supplied certificate source. StopListener stops and drops
 * that messenger, and SendResponse replies through it. A remote certificate is accepted only if it
 * validates against an issuer certificate read from an embedded resource.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegisterComm
{
    public class CashRegisterSetuperServer
    {
        private static readonly object syncRoot = new Object();
        private static volatile CashRegisterSetuperServer instance;

        public static CashRegisterSetuperServer Instance
        {
            get
            {
                // Double-checked locking: the lock is taken only while no instance exists, and the
                // volatile field lets other threads see the finished instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new CashRegisterSetuperServer();
                    }
                }
                return instance;
            }
        }

        private Messenger messenger;

        public event MessageEventHandler OnIncomingMessage;

        private CashRegisterSetuperServer()
        {}

        public void StartListener(FuncX509Certificate2 getCertificate, int port)
        {
            // A second start while a listener exists is ignored, so the port and certificate
            // source of the first call stay in effect.
            if (messenger != null)
                return;

            var comm = new TcpServerComm();
            comm.Port = port;
            comm.RemoteCertificateValidationCallback = RemoteCertificateValidationCallback;
            messenger = new Messenger(comm, null, null);

            messenger.Start(getCertificate);
            messenger.OnIncomingMessage += messenger_OnIncomingMessage;
        }

        public void StopListener()
        {
            if (messenger == null)
                return;
            messenger.Stop(false);
            // Clearing the field lets a later StartListener build a fresh listener. Until then
            // SendResponse does nothing.
            messenger = null;
        }

        public void SendResponse(string response, int messageCounter )
        {
            if (messenger == null)
                return;
            messenger.SendResponse(response, messageCounter);
        }

        private bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain,
                                                         SslPolicyErrors sslpolicyerrors)
        {
            var currentIssuer = ResourceHandler.ExtractResource("CashRegisterSetupIssuer.cer");
            // Without the embedded issuer certificate, every remote certificate is rejected.
            if (currentIssuer == null)
                return false;
            return CertificateHelper.ValidateByIssuer(new X509Certificate2(currentIssuer), new X509Certificate2(certificate));
        }

        private void messenger_OnIncomingMessage(object sender, MessageEventArgs e)
        {
            // The sender passed on is the messenger, not this server.
            if (OnIncomingMessage != null)
                OnIncomingMessage(sender, e);
        }
    }
}
