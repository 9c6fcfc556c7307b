/*
 * Declares the contracts between a messenger and its users: a logger, the event that delivers
 * incoming messages, a callback for exceptions, and the IMessenger operations. Those operations
 * open a link (optionally with a TLS certificate or a function supplying one), start the reader,
 * send requests and answers, and stop.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Ixledex.CashRegister.Interfaces
{
    public interface ILogger
    {
        void Log(string message);
    }

    public class MessageEventArgs : EventArgs
    {
        public Message Message { get; set; }
    }

    public delegate void MessageEventHandler(object sender, MessageEventArgs e);

    public interface IMessengerCallback
    {
        void ThrowException(Exception e);
    }

    public interface IMessenger
    {
        event MessageEventHandler OnIncomingMessage;

        void Start(X509Certificate2 certificate = null);

        void Start(FuncX509Certificate2 getCertificate);

        void StartReader();

        string SendMessage(string messageStr);

        string SendMessage(string messageStr, out int messageId);

        void PostMessage(Message message);

        /// <summary>
        /// messageCounter is the Counter of the incoming message being answered, as the tests pass
        /// e.Message.Counter.
        /// </summary>
        void SendResponse(string response, int messageCounter);

        void Stop(bool sync = false);
    }
}
