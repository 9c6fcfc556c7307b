using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Ixledex.CashRegister.Interfaces
{
    /// <summary>
    /// Marker for the settings of a link; configs compare equal when they name the same link.
    /// </summary>
    public interface ICommConfig
    {
    }

    /// <summary>
    /// Gives the certificate a listening link authenticates with.
    /// </summary>
    public delegate X509Certificate2 FuncX509Certificate2();

    /// <summary>
    /// A link to a register that a Messenger reads and writes frames on.
    /// </summary>
    public interface IComm
    {
        /// <summary>
        /// Raised once when the other end ends the link.
        /// </summary>
        event EventHandler OnClosed;

        ICommConfig Config { get; }

        IMessenger Messenger { get; set; }

        Stream Stream { get; }

        /// <summary>
        /// Milliseconds a request waits for its response: -1 sends without waiting, 0 waits
        /// without limit.
        /// </summary>
        int TimeOut { get; }

        void Open();

        void Open(FuncX509Certificate2 getCertificate);

        void OpenSecureConnection(X509Certificate2 certificate);

        void Close();

        /// <summary>
        /// Lets a blocked read on Stream return, so the reader can stop.
        /// </summary>
        void ReaderClose();
    }
}
